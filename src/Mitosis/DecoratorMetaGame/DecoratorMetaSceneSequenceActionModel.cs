/*
 * Describes a sequence step that groups other actions by their keys and runs them together or one
 * after another depending on isParallel. The base-model constructor turns a generic action into an
 * empty sequence that keeps its shared base fields. The copy constructor duplicates another
 * sequence.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// if true, will run all actions at once. False, will execute in order
        /// </summary>
        public bool isParallel = false;

        /// <summary>
        /// Keys of the child actions. The copy constructor gives each copy its own list, so adding
        /// or removing keys in one list leaves the other unchanged.
        /// </summary>
        public List<string> actionKeys = new List<string>();

        public DecoratorMetaSceneSequenceActionModel()
        {
            this.ActionType = ActionTypes.Sequence;
            this.isParallel = false;
            this.Delay = 0.0f;
            actionKeys.Clear();
        }

        public DecoratorMetaSceneSequenceActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            this.ActionType = ActionTypes.Sequence; ;
            this.isParallel = false;
            this.Delay = root.Delay;
            actionKeys.Clear();
        }

        public DecoratorMetaSceneSequenceActionModel(DecoratorMetaSceneSequenceActionModel root) : base(root)
        {
            this.isParallel = root.isParallel;
            this.Delay = root.Delay;
            this.actionKeys = new List<string>(root.actionKeys);
        }
    }
}

/*
 * Stores a look-at action: a flag, the character name and the name of the object to face. New and
 * converted actions set the flag to true and leave both names empty. The copy constructor takes
 * all three values from the source.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceLookAtActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Starts as true in both non-copy constructors, so it must be cleared explicitly.
        /// </summary>
        public bool LookAt;

        public string CharacterName;

        public string LookAtObjectName;

        public DecoratorMetaSceneSequenceLookAtActionModel()
        {
            ActionType = ActionTypes.LookAt;
            LookAt = true;
            CharacterName = string.Empty;
            LookAtObjectName = string.Empty;
        }

        public DecoratorMetaSceneSequenceLookAtActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.LookAt;
            LookAt = true;
            CharacterName = string.Empty;
            LookAtObjectName = string.Empty;
        }

        public DecoratorMetaSceneSequenceLookAtActionModel(DecoratorMetaSceneSequenceLookAtActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            LookAt = root.LookAt;
            CharacterName = root.CharacterName;
            LookAtObjectName = root.LookAtObjectName;
        }
    }
}

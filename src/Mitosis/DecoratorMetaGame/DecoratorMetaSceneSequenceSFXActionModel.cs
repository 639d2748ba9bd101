/*
 * Describes a sound-effect action by the scene object it targets. Empty and converted instances
 * start with no target, while the copy constructor keeps the source's target along with its base
 * fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceSFXActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Target Object - Key must be on current scene
        /// </summary>
        public string TargetObjectKey;

        public DecoratorMetaSceneSequenceSFXActionModel()
        {
            ActionType = ActionTypes.SFX;
            TargetObjectKey = string.Empty;
        }

        /// <summary>
        /// Base fields such as Key, AssetKey and Delay come through base(root).
        /// </summary>
        public DecoratorMetaSceneSequenceSFXActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.SFX;
            TargetObjectKey = string.Empty;
        }

        public DecoratorMetaSceneSequenceSFXActionModel(DecoratorMetaSceneSequenceSFXActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            TargetObjectKey = root.TargetObjectKey;

        }
    }
}

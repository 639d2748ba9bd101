using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Represents data that a VFX action would need to have
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSceneSequenceVFXActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Optional string for an anchor to attach the VFX to
        /// </summary>
        public string TargetAnchor;

        /// <summary>
        /// seconds the text should live before destorying itself
        /// </summary>
        public float TimeToLive;

        /// <summary>
        /// Target Object
        /// </summary>
        public string TargetObjectKey;

        /// <summary>
        /// Text to display
        /// </summary>
        public string TextInfo;

        /// <summary>
        /// The default lifetime is 1 second, and the anchor, target and text start empty.
        /// </summary>
        public DecoratorMetaSceneSequenceVFXActionModel()
        {
            ActionType = ActionTypes.VFX;
            TargetObjectKey = string.Empty;
            TextInfo = string.Empty;
            TargetAnchor = string.Empty;
            TimeToLive = 1.0f;
        }

        /// <summary>
        /// Converts a base model. Base fields are kept and the text and target reset.
        /// </summary>
        public DecoratorMetaSceneSequenceVFXActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.VFX;
            TextInfo = string.Empty;
            TargetObjectKey = string.Empty;
        }

        /// <summary>
        /// Copies the text, target, anchor and lifetime from another VFX action.
        /// </summary>
        public DecoratorMetaSceneSequenceVFXActionModel(DecoratorMetaSceneSequenceVFXActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            TextInfo = root.TextInfo;
            TargetObjectKey = root.TargetObjectKey;
            TargetAnchor = root.TargetAnchor;
            TimeToLive = root.TimeToLive;
        }
    }
}

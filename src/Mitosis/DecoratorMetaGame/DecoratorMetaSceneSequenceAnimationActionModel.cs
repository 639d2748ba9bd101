using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Plays an animator state on a scene object, optionally waiting for a trigger first.
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSceneSequenceAnimationActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Animation override key.
        /// </summary>
        public string AnimationKey;
        /// <summary>
        /// Object to play on object's animation in. Key must be on current scene
        /// </summary>
        public string TargetObjectKey;

        /// <summary>
        /// Animation layer on target object to play on
        /// </summary>
        public string AnimationLayer;

        /// <summary>
        /// State Name to play on target animation.
        /// </summary>
        public string AnimationStateName;

        /// <summary>
        /// The target object will wait for trigger before animating.
        /// </summary>
        public string TriggerKey;

        /// <summary>
        ///On playing animation state, will reset layer weight if true
        /// </summary>
        public bool ResetLayerWeight;

        /// <summary>
        /// All string fields start empty instead of null. ResetLayerWeight defaults to true.
        /// </summary>
        public DecoratorMetaSceneSequenceAnimationActionModel()
        {
            ActionType = ActionTypes.Animation;
            AnimationKey = string.Empty;
            TargetObjectKey = string.Empty;
            AnimationLayer = string.Empty;
            TriggerKey = string.Empty;
            AnimationStateName = string.Empty;
            ResetLayerWeight = true;
        }

        /// <summary>
        /// Converts a base model into an animation action. Base fields are kept and
        /// animation-specific fields are reset to their defaults.
        /// </summary>
        public DecoratorMetaSceneSequenceAnimationActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            AnimationKey = string.Empty;
            TargetObjectKey = string.Empty;
            ActionType = ActionTypes.Animation;
            AnimationLayer = string.Empty;
            TriggerKey = string.Empty;
            AnimationStateName = string.Empty;
            ResetLayerWeight = true;
        }

        /// <summary>
        /// Field-by-field copy. Every member here is a string, bool or enum, so no collection is
        /// shared with the source.
        /// </summary>
        public DecoratorMetaSceneSequenceAnimationActionModel(DecoratorMetaSceneSequenceAnimationActionModel root) : base(root)
        {
            AnimationKey = root.AnimationKey;
            TargetObjectKey = root.TargetObjectKey;
            ActionType = root.ActionType;
            AnimationLayer = root.AnimationLayer;
            TriggerKey = root.TriggerKey;
            AnimationStateName = root.AnimationStateName;
            ResetLayerWeight = root.ResetLayerWeight;
        }
    }
}

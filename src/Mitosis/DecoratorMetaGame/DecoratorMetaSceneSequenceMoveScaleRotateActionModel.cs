using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Tweens an object's position, rotation and/or scale over Duration. The Should* flags pick
    /// which channels change.
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSceneSequenceMoveScaleRotateActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Duration of the movement in seconds
        /// </summary>
        public float Duration;

        /// <summary>
        /// Should the object Rotate to target during movement
        /// </summary>
        public bool ShouldRotate;

        /// <summary>
        /// ShouldLookAt
        /// </summary>
        public bool LookAtRotate;

        /// <summary>
        /// Should the object Move during movement
        /// </summary>
        public bool ShouldMove;

        /// <summary>
        /// Should the object Scale during movement
        /// </summary>
        public bool ShouldScale;

        /// <summary>
        /// Target Object
        /// </summary>
        public string StartObjectKey;

        /// <summary>
        /// Target Object
        /// </summary>
        public string EndObjectKey;

        /// <summary>
        /// Target object key - Where we should move, scale, or rotate towards it target over duration
        /// </summary>
        public string TargetObjectKey;

        /// <summary>
        /// Serialized by name, so JSON must use the EasingUtil.Type member names.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type EaseType;


        /// <summary>
        /// Every channel starts off with a zero duration and linear easing, so a new model changes
        /// nothing until it is configured.
        /// </summary>
        public DecoratorMetaSceneSequenceMoveScaleRotateActionModel()
        {
            ActionType = ActionTypes.MoveScaleRotate;
            Duration = 0.0f;
            ShouldRotate = false;
            LookAtRotate = false;
            ShouldMove = false;
            ShouldScale = false;
            StartObjectKey = string.Empty;
            EndObjectKey = string.Empty;
            TargetObjectKey = string.Empty;
            EaseType = EasingUtil.Type.Linear;
        }

        /// <summary>
        /// Converts a base model. Base fields are kept and all tween settings reset to the same
        /// defaults as the default constructor.
        /// </summary>
        public DecoratorMetaSceneSequenceMoveScaleRotateActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.MoveScaleRotate; ;
            Duration = 0.0f;
            ShouldRotate = false;
            LookAtRotate = false;
            ShouldMove = false;
            ShouldScale = false;
            StartObjectKey = string.Empty;
            EndObjectKey = string.Empty;
            TargetObjectKey = string.Empty;
            EaseType = EasingUtil.Type.Linear;
        }

        /// <summary>
        /// Copies every tween setting, including the easing type, from another move/scale/rotate
        /// action.
        /// </summary>
        public DecoratorMetaSceneSequenceMoveScaleRotateActionModel(DecoratorMetaSceneSequenceMoveScaleRotateActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            Duration = root.Duration;
            ShouldRotate = root.ShouldRotate;
            LookAtRotate = root.LookAtRotate;
            ShouldMove = root.ShouldMove;
            ShouldScale = root.ShouldScale;
            StartObjectKey = root.StartObjectKey;
            EndObjectKey = root.EndObjectKey;
            TargetObjectKey = root.TargetObjectKey;
            EaseType = root.EaseType;

        }

    }
}

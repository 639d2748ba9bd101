using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Common data for every scene sequence action. Subclasses set ActionType in their constructors
    /// so the serialized type names the concrete model.
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Seconds to wait before the action starts. 0 means start immediately.
        /// </summary>
        public float Delay = 0.0f;
        /// <summary>
        /// If true will not move onto next action or next sequence step until this one finish 
        /// </summary>
        public bool isBlocking = true;

        /// <summary>
        /// Action Key
        /// </summary>
        public string Key = string.Empty;

        /// <summary>
        /// Asset key of the action model
        /// </summary>
        public string AssetKey = string.Empty;

        /// <summary>
        /// Anim, MoveRotateScale, NavMesh, DialogBubble, Timeline, UIDialog, Sequence
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ActionTypes ActionType = ActionTypes.None;

        /// <summary>
        /// Serialized by name through StringEnumConverter, so renaming a member breaks existing
        /// JSON, while reordering members does not.
        /// </summary>
        public enum ActionTypes
        {
            /// <summary>
            /// Play animation on object
            /// </summary>
            Animation,
            /// <summary>
            /// Step in a sequence
            /// </summary>
            Sequence,
            /// <summary>
            /// Move, scale, or rotate object.
            /// </summary>
            MoveScaleRotate,
            /// <summary>
            /// Have character walk/run to location
            /// </summary>
            NavMesh,
            /// <summary>
            /// Have object display a dialog bubble
            /// </summary>
            DialogBubble,
            /// <summary>
            /// Scrub Timeline
            /// </summary>
            Timeline,
            /// <summary>
            ///Plays a sound Effect with the sound asset key
            /// </summary>
            SFX,
            /// <summary>
            /// Displays a VFX as a text bubble
            /// </summary>
            VFX,
            /// <summary>
            /// Displays the characters name as a vfx
            /// </summary>
            PlayerName,
            /// <summary>
            /// Displays a UI dialog on screen
            /// </summary>
            UIDialog,
            /// <summary>
            /// Displays the converstion  UI on screen
            /// </summary>
            Conversation,
            /// <summary>
            /// Tells a gameobject to look at other gameobject
            /// </summary>
            LookAt,
            /// <summary>
            /// Displays collected and giveable inventory
            /// </summary>
            Inventory,
            /// <summary>
            /// Empty.
            /// </summary>
            None,
        }

        /// <summary>
        /// Defaults are None and blocking, with empty keys and no delay.
        /// </summary>
        public DecoratorMetaSceneSequenceBaseActionModel()
        {
            this.isBlocking = true;
            Key = string.Empty;
            AssetKey = string.Empty;
            Delay = 0.0f;
            ActionType = ActionTypes.None;
        }
        
        /// <summary>
        /// Copies only the base fields. Subclasses that take a base model rely on this and then
        /// overwrite ActionType with their own.
        /// </summary>
        public DecoratorMetaSceneSequenceBaseActionModel(DecoratorMetaSceneSequenceBaseActionModel root)
        {
            this.ActionType = root.ActionType;
            this.isBlocking = root.isBlocking;
            this.AssetKey = root.AssetKey;
            this.Delay = root.Delay;
            this.Key = root.Key;
        }
    }
}

/*
 * Serializable descriptions of anchor points in a scene. Each has a type, a key and a prefab name,
 * and camera anchors also carry a preset flag plus task and subtask keys. The Type field is
 * written to JSON as the enum name, not a number.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    public class AnchorModel
    {
        public enum CheckpointType
        {
            Checkpoint,
            Camera,
            DynamicObjects
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public CheckpointType Type;

        public string Key = string.Empty;
        public string PrefabName = string.Empty;
    }

    public class CameraAnchorModel : AnchorModel
    {
        public bool GameplayPreset;

        public DecoratorMetaTaskKeyModel TaskValue = new DecoratorMetaTaskKeyModel();
        public DecoratorMetaSubTaskKeyModel SubTaskValue = new DecoratorMetaSubTaskKeyModel();
    }
}

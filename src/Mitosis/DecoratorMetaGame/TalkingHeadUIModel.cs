/*
 * UI setup for a talking head: character key, UI prefab and screen position, with Position written
 * to JSON as the name Left or Right. A new instance is Left with empty strings, and the copy
 * constructor copies all three fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class TalkingHeadUIModel
    {
        public enum ScreenPosition
        {
            Left,
            Right
        }

        public string CharacterKey = string.Empty;
        public string UIPrefab = string.Empty;

        [JsonConverter(typeof(StringEnumConverter))]
        public ScreenPosition Position; // 0 left - 1 right consistant position regardless of camera orientation.

        public TalkingHeadUIModel()
        {
            CharacterKey = string.Empty;
            UIPrefab = string.Empty;
            Position = ScreenPosition.Left;
        }

        public TalkingHeadUIModel(TalkingHeadUIModel root)
        {
            CharacterKey = root.CharacterKey;
            UIPrefab = root.UIPrefab;
            Position = root.Position;
        }
    }
}

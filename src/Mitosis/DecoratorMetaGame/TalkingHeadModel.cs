/*
 * State of one talking head on a dialogue line: character key, pose, and whether it is Visible or
 * Hidden, with State written to JSON as the enum name. A new head is Visible with empty strings,
 * and the copy constructor copies all three fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class TalkingHeadModel
    {
        public enum CharacterState
        {
            Visible,
            Hidden
        }

        public string CharacterKey = string.Empty;
        public string CharacterPose = string.Empty;
        
        [JsonConverter(typeof(StringEnumConverter))]
        public CharacterState State;

        public TalkingHeadModel()
        {
            CharacterKey = string.Empty;
            CharacterPose = string.Empty;
            State = CharacterState.Visible;
        }

        public TalkingHeadModel(TalkingHeadModel root)
        {
            CharacterKey = root.CharacterKey;
            CharacterPose = root.CharacterPose;
            State = root.State;
        }
    }
}

/*
 * One line of dialogue: its text, speaking character and sequence name, the left and right
 * talking-head states, what happens when the line ends, and an optional task banner. A new line
 * auto-advances and shows no banner. The copy constructor creates new talking-head and banner
 * objects, so nested objects are not shared with the source. OnCompleteBehavior is written to JSON
 * as the enum name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class DialogueLineModel
    {
        public enum OnComplete
        {
            AutoAdvance,
            ManualAdvance,
            HideUI
        }

        public string Text = string.Empty;
        public string CharacterKey = string.Empty;
        public string SequenceName = string.Empty;

        public TalkingHeadModel LeftTalkingHead;
        public TalkingHeadModel RightTalkingHead;

        [JsonConverter(typeof(StringEnumConverter))]
        public OnComplete OnCompleteBehavior;
        public bool ShowTaskBanner;
        public TaskBannerModel TaskBanner;

        public DialogueLineModel()
        {
            Text = string.Empty;
            CharacterKey = string.Empty;
            SequenceName = string.Empty;
            LeftTalkingHead = new TalkingHeadModel();
            RightTalkingHead = new TalkingHeadModel();
            OnCompleteBehavior = OnComplete.AutoAdvance;
            ShowTaskBanner = false;
            TaskBanner = new TaskBannerModel();
        }

        public DialogueLineModel(DialogueLineModel root)
        {
            Text = root.Text;
            CharacterKey = root.CharacterKey;
            SequenceName = root.SequenceName;
            LeftTalkingHead = new TalkingHeadModel(root.LeftTalkingHead);
            RightTalkingHead = new TalkingHeadModel(root.RightTalkingHead);
            OnCompleteBehavior = root.OnCompleteBehavior;
            ShowTaskBanner = root.ShowTaskBanner;
            TaskBanner = new TaskBannerModel(root.TaskBanner);
        }

    }
}

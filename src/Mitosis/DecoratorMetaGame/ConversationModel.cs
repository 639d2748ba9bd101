/*
 * Holds one conversation: its key, dialogue lines, left and right talking heads, and whether the
 * UI hides when it ends. The default constructor puts the left head on the Left position and the
 * right head on the Right position. The copy constructor builds new line and head objects from the
 * source, so editing the copy leaves the source's nested objects untouched.
 */
using System;
using System.Collections.Generic;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class ConversationModel
    {
        public string Key = string.Empty;
        public List<DialogueLineModel> DialogueLines = new List<DialogueLineModel>();
        public TalkingHeadUIModel LeftTalkingHead;
        public TalkingHeadUIModel RightTalkingHead;

        public bool HideUIOnComplete = true;

        public ConversationModel()
        {
            Key = string.Empty;
            DialogueLines = new List<DialogueLineModel>();

            LeftTalkingHead = new TalkingHeadUIModel();
            LeftTalkingHead.Position = TalkingHeadUIModel.ScreenPosition.Left;

            RightTalkingHead = new TalkingHeadUIModel();
            RightTalkingHead.Position = TalkingHeadUIModel.ScreenPosition.Right;

            HideUIOnComplete = true;
        }

        public ConversationModel(ConversationModel root)
        {
            Key = root.Key;

            foreach (DialogueLineModel line in root.DialogueLines)
            {
                DialogueLines.Add(new DialogueLineModel(line));
            }

            LeftTalkingHead = new TalkingHeadUIModel(root.LeftTalkingHead);
            RightTalkingHead = new TalkingHeadUIModel(root.RightTalkingHead);
            HideUIOnComplete = root.HideUIOnComplete;
        }
    }
}

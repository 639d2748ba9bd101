using MiderelGameCore;
using Mitosis.DecoratorMetaGame;
using UnityEngine;
using Xunit;

namespace Game.Tests.Meta
{
    public class ConversationTests
    {
        [Fact]
        public void ConversationRunsItsLinesToTheEnd()
        {
            Meta.Fresh();
            Meta.ReturningPlayer(0, new[] { "1.0" });
            Meta.LoadZone();
            var conversation = Meta.Dialog<ConversationDialog>("ConversationDialog");
            string Text() { return conversation.DialogueText._textField.text; }
            bool done = false;
            DecoratorMetaPlayer.Instance.SequenceHandler.PlaySequence("Act_Conv_Intro", () => done = true);

            // The first line types out letter by letter under its speaker, the other head hidden.
            StandInPlayer.RunFrames(3);
            Assert.StartsWith("W", Text());
            Assert.NotEqual("Welcome to my garden!", Text());
            Assert.Equal("Granny Rose", conversation.CharacterName.text);
            Assert.True(conversation.LeftHeadAnchor.gameObject.activeSelf);
            Assert.False(conversation.RightHeadAnchor.gameObject.activeSelf);

            // It moves on by itself; the second line waits for a tap.
            Assert.True(StandInPlayer.RunUntil(() => Text() == "It needs some love.", 600));
            StandInPlayer.RunFrames(300);
            Assert.Equal("It needs some love.", Text());
            Assert.False(done);
            Program.Typed("tap TextBox");

            // The third line hides the text and heads and hands back to the sequence, the
            // letterbox still up.
            Assert.True(StandInPlayer.RunUntil(() => done, 600));
            Assert.Equal("Here, take these crystals.", Text());
            Assert.False(conversation.TextBox.activeSelf);
            Assert.True(conversation.LetterBox.activeSelf);
            Assert.True(conversation.IsDialogShowing());

            // Continued, the last line is the player's and shows its task's banner; at the end
            // the conversation's UI goes.
            done = false;
            DecoratorMetaPlayer.Instance.SequenceHandler.PlaySequence("Act_Conv_Continue", () => done = true);
            StandInPlayer.RunFrames(1);
            Assert.Equal("You", conversation.CharacterName.text);
            Assert.True(conversation.RightHeadAnchor.gameObject.activeSelf);
            var banner = Meta.Dialog<TaskBannerDialog>("TaskBannerDialog");
            Assert.True(banner.IsDialogShowing());
            Assert.Equal("Fix the table", banner.taskName.text);
            Assert.True(StandInPlayer.RunUntil(() => done, 600));
            Assert.Equal("Let's fix it up!", Text());
            Assert.False(conversation.IsDialogShowing());
            Assert.False(conversation.LetterBox.activeSelf);
        }
    }
}

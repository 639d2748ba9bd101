/*
 * Checks a new player's first zone load: which assets and camera the scene gets, and how the intro
 * sequence plays through a conversation that waits for a tap. The test steps frames with
 * StandInPlayer. It taps the conversation, then checks the action log, the camera, the crystals
 * given and the quest and task state that the intro leaves behind.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine;
using Xunit;

namespace Game.Tests.Meta
{
    public class ZoneTests
    {
        [Fact]
        public void NewPlayerZoneLoadPlaysTheIntroToItsEnd()
        {
            Meta.Fresh();
            // The crystal count is read before the load, so the gift can be checked as a
            // difference of exactly 10.
            ulong crystals = Meta.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals);

            Meta.LoadZone();

            // The scene is built from Zone_1: anchors, zone objects and the camera under the player.
            DecoratorMetaSceneAssetFactory factory = DecoratorMetaPlayer.Instance.View.Factory;
            Assert.NotNull(factory.RequestAsset("Table"));
            Assert.Equal(new Vector3(2, 0, 3), factory.RequestAsset("Table").transform.position);
            Assert.Equal("Main_Camera", DecoratorMetaPlayer.Instance.View.GameCamera.name);
            Assert.True(DecoratorMetaPlayer.Instance.TaskManager.IsPlayingSequence);

            // The intro's conversation waits on its second line for a tap.
            var conversation = Meta.Dialog<ConversationDialog>("ConversationDialog");
            Assert.True(StandInPlayer.RunUntil(() => conversation.DialogueText._textField.text == "It needs some love.", 1200));
            // After 120 more frames the text is still the same, which shows that the conversation
            // is waiting and not moving on by itself.
            StandInPlayer.RunFrames(120);
            Assert.Equal("It needs some love.", conversation.DialogueText._textField.text);
            // A null pointer event is enough to act as the tap that lets the conversation go on.
            conversation.OnPointerClick(null);

            // The intro gives task 1.0 by the time it ends, so waiting for 1.0 to become current
            // waits for the whole sequence.
            Assert.True(StandInPlayer.RunUntil(() => Meta.Tasks.CurrentTasks.Contains("1.0"), 1200));
            // The conversation hands back while the crystals are given, then goes on to its end.
            Assert.Equal(new[] { "Started Seq_Intro", "Started Act_Camera_Intro", "Completed Act_Camera_Intro", "Started Act_Conv_Intro",
                "Completed Act_Conv_Intro", "Started Act_Give_Crystals", "Completed Act_Give_Crystals",
                "Started Act_Conv_Continue", "Completed Act_Conv_Continue", "Completed Seq_Intro" }, Meta.Log);
            Assert.Equal("Let's fix it up!", conversation.DialogueText._textField.text);
            Assert.Equal(new Vector3(2, 5, -3), DecoratorMetaPlayer.Instance.View.GameCamera.transform.position);
            // Exactly 10 crystals were added by Act_Give_Crystals.
            Assert.Equal(crystals + 10, Meta.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals));
            Assert.Equal("quest_1", Meta.Tasks.CurrentActiveQuestGUID);
            Assert.Contains("1.0", Meta.Tasks.PendingUnlockTaskUI);
            Assert.False(conversation.IsDialogShowing());
        }
    }
}

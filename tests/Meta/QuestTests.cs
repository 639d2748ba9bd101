/*
 * Drives a returning player through the end of quest_1 and quest_2 in the loaded zone. Pressing
 * the last task's button opens the completion dialog, and a click on it pays the rewards and moves
 * to the next quest. The final task of quest_2 opens the chapter's dialog instead. Progress is
 * read back through the player model and the task data provider.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine;
using Xunit;

namespace Game.Tests.Meta
{
    public class QuestTests
    {
        [Fact]
        public void AQuestWhoseTasksAreDoneGivesItsRewardsAndAdvances()
        {
            Meta.Fresh();
            // Three crystals, task 1.1 current, and tasks 1.0 and 1.1 each marked with one
            // finished subtask.
            Meta.ReturningPlayer(3, new[] { "1.1" }, ("1.0", 1), ("1.1", 1));
            // Read before the zone loads, so the quest's 100 coins can be checked as a difference.
            ulong coins = Meta.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
            Meta.LoadZone();
            StandInPlayer.RunFrames(5);

            // The last subtask of quest_1's last task: the quest's dialog lists its rewards.
            Meta.Press(Meta.OpenTask("1.1"));
            var dialog = Meta.Dialog<QuestCompleteDialog>("QuestCompleteDialog");
            Assert.True(StandInPlayer.RunUntil(() => dialog.IsDialogShowing(), 600));
            Assert.Equal("The garden is ready for guests!", dialog.QuestText.text);
            Assert.Equal("+100", dialog.RewardsContainer.Find("Prize1").GetComponent<QuestCompleteRewardView>().RewardText.text);
            Assert.Equal("+5", dialog.RewardsContainer.Find("Prize2").GetComponent<QuestCompleteRewardView>().RewardText.text);
            Assert.Equal("quest_1", Meta.Tasks.PendingCompletedQuestGUID);

            // The click claims the rewards and clears the pending quest.
            dialog.OnPointerClick(null);

            Assert.Equal(coins + 100, Meta.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
            Assert.Equal(5ul, Meta.Crystals);
            Assert.Equal("quest_2", Meta.Tasks.CurrentActiveQuestGUID);
            Assert.Equal(string.Empty, Meta.Tasks.PendingCompletedQuestGUID);
            // The next quest's task, unlocked by the last one, is current.
            Assert.True(StandInPlayer.RunUntil(() => !DecoratorMetaPlayer.Instance.TaskManager.IsPlayingSequence, 1200));
            Assert.Equal(new[] { "1.2" }, Meta.Tasks.CurrentTasks);
            Assert.False(dialog.IsDialogShowing());

            // quest_2 ends the chapter: its last task shows the chapter's dialog.
            Meta.Press(Meta.OpenTask("1.2"));
            Assert.True(StandInPlayer.RunUntil(() => UIDialogManager.IsDialogShowing("ChapterCompleteDialog"), 600));
            Assert.Equal("The fence shines.", Meta.Dialog<QuestCompleteDialog>("ChapterCompleteDialog").QuestText.text);
            global::Program.Typed("tap QuestCompleteDialog");
            Assert.False(UIDialogManager.IsDialogShowing("ChapterCompleteDialog"));
        }
    }
}

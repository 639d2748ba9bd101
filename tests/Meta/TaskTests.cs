/*
 * Checks how pressing a task's button spends crystals, records progress, changes the current tasks
 * and queues sequences. Each test loads the zone for a returning player with a given crystal
 * count, current tasks and completed-subtask counts. It opens the task dialog, presses the task
 * and reads Meta.Tasks before and after the queued sequences have run.
 */
using System.Linq;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine;
using Xunit;

namespace Game.Tests.Meta
{
    public class TaskTests
    {
        [Fact]
        public void CompletingATaskSpendsItsCostMarksItDoneUnlocksItsDependantsAndPlaysItsSequence()
        {
            Meta.Fresh();
            // The player starts with 5 crystals, and 1.0 is the only current task.
            Meta.ReturningPlayer(5, new[] { "1.0" });
            Meta.LoadZone();
            StandInPlayer.RunFrames(5);
            Meta.Log.Clear();

            // Crystals go from 5 to 4, so the subtask pressed here costs one crystal.
            Meta.Press(Meta.OpenTask("1.0"));

            Assert.Equal(4ul, Meta.Crystals);
            // CompletedTasks counts the finished subtasks of each task. Task 1.0 has only one, so
            // completing it removes 1.0 from CurrentTasks and unlocks 1.1.
            Assert.Equal(1, Meta.Tasks.CompletedTasks["1.0"]);
            Assert.Equal(new[] { "1.1" }, Meta.Tasks.CurrentTasks);
            Assert.False(Meta.Dialog<MiderelGameCore.TaskDialog>("TaskDialog").IsDialogShowing());
            Assert.True(DecoratorMetaPlayer.Instance.TaskManager.IsPlayingSequence);

            // The completion sequence, then the unlocked task's start sequence, then the camera
            // back to the preset's checkpoint.
            Assert.True(StandInPlayer.RunUntil(() => !DecoratorMetaPlayer.Instance.TaskManager.IsPlayingSequence, 1200));
            var done = Meta.Log.Where(l => l.StartsWith("Completed Seq_Task")).ToArray();
            Assert.Equal(new[] { "Completed Seq_Task_1_0_Done", "Completed Seq_Task_1_1_Start" }, done);
            Assert.Empty(Meta.Tasks.PendingCompletedTaskSequences);
            Assert.Empty(Meta.Tasks.PendingUnlockTaskSequences);
            Assert.Equal(new Vector3(4, 0, 1), DecoratorMetaPlayer.Instance.View.Factory.RequestAsset("Crate").transform.position);
            // The camera's final position is that of the preset's checkpoint, which comes after
            // both sequences.
            Assert.Equal(new Vector3(0, 10, -10), DecoratorMetaPlayer.Instance.View.GameCamera.transform.position);
        }

        [Fact]
        public void AnEarlierSubtaskRecordsProgressOnlyAndTooFewCrystalsSpendNothing()
        {
            Meta.Fresh();
            // The player has 2 crystals and task 1.1 current, and 1.0 has already been completed
            // once.
            Meta.ReturningPlayer(2, new[] { "1.1" }, ("1.0", 1));
            Meta.LoadZone();
            StandInPlayer.RunFrames(5);

            // Subtask 0 of 1.1 costs 2: progress, its own sequence, the task stays current and
            // nothing is unlocked.
            Meta.Press(Meta.OpenTask("1.1"));
            // Crystals go from 2 to 0, which is subtask 0's cost.
            Assert.Equal(0ul, Meta.Crystals);
            Assert.Equal(1, Meta.Tasks.CompletedTasks["1.1"]);
            Assert.Equal(new[] { "1.1" }, Meta.Tasks.CurrentTasks);
            Assert.Contains("1.1", Meta.Tasks.PendingSubTaskProgressUI);
            Assert.True(StandInPlayer.RunUntil(() => !DecoratorMetaPlayer.Instance.TaskManager.IsPlayingSequence, 1200));
            Assert.Contains("Completed Seq_Task_1_1_Step", Meta.Log);

            // Subtask 1 costs 3, with none left: no spend, no progress.
            Meta.Press(Meta.OpenTask("1.1"));
            // The count stays at 1 and the dialog stays open, because the 3-crystal subtask could
            // not be paid for.
            Assert.Equal(1, Meta.Tasks.CompletedTasks["1.1"]);
            Assert.Equal(new[] { "1.1" }, Meta.Tasks.CurrentTasks);
            Assert.True(Meta.Dialog<MiderelGameCore.TaskDialog>("TaskDialog").IsDialogShowing());
        }
    }
}

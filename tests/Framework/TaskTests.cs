/*
 * Checks the framework's task lifecycle on a fresh engine per test. Action tasks finish in the
 * state their action reports, a dependent task waits for all its tasks, and a cancel task ends
 * cancelled.
 */
using Mitosis;
using Mitosis.UnitTests.Tasks;
using Xunit;

namespace Game.Tests.Framework
{
    public class TaskTests
    {
        public TaskTests() { Engine.Fresh(); }

        [Fact]
        public void ActionTaskFinishesAsItsActionReports()
        {
            var ok = new ActionTask("ok", t => t.ExecutionComplete(true));
            var failed = new ActionTask("failed", t => t.ExecutionComplete(false, "no"));
            // A failure from a task made with required: false counts as Skipped, not Failure.
            var skipped = new ActionTask("skipped", t => t.ExecutionComplete(false), required: false);
            ITask finished = null;
            ok.FinishedEvent += t => finished = t;
            ok.Start(); failed.Start(); skipped.Start();
            // Just after Start the task still reads Executing; its finish and FinishedEvent come
            // with the next frame.
            Assert.Equal(TaskUtil.Status.Executing, ok.Status);
            Engine.Frames(1);
            Assert.Same(ok, finished);
            Assert.Equal(TaskUtil.FinishingState.Successful, ok.FinishingState);
            Assert.Equal(TaskUtil.FinishingState.Failure, failed.FinishingState);
            Assert.Equal(TaskUtil.FinishingState.Skipped, skipped.FinishingState);
        }

        [Fact]
        public void DependentTaskWaitsForAllItsTasks()
        {
            ActionTask pending = null;
            var first = new ActionTask("first", t => t.ExecutionComplete(true));
            // This action keeps its task without completing it, which holds the dependent task in
            // Waiting.
            var second = new ActionTask("second", t => pending = t);
            var dependent = new DependentTask("dependent", first, second);
            dependent.Start();
            Engine.Frames(3);
            Assert.Equal(TaskUtil.Status.Finished, first.Status);
            Assert.Equal(TaskUtil.Status.Waiting, dependent.Status);
            pending.ExecutionComplete(true);
            // Two frames after the last task completes, the dependent task is Finished and its
            // flag is set.
            Engine.Frames(2);
            Assert.Equal(TaskUtil.Status.Finished, dependent.Status);
            Assert.True(dependent.FinishedFlag.Value);
        }

        [Fact]
        public void CancellingARunningTaskFinishesItCancelled()
        {
            var task = new CancelTask("cancel", 1f);
            task.Start();
            Engine.Frames(10);
            Assert.Equal(TaskUtil.Status.Finished, task.Status);
            Assert.Equal(TaskUtil.FinishingState.Cancelled, task.FinishingState);
            Assert.True(task.FinishedFlag.Value);
        }
    }
}

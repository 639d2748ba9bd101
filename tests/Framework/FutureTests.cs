/*
 * Builds a future from its own task, two chained tasks and a joined task that finishes only when
 * the test says so. It checks that the chain runs in order while completion waits for the join.
 */
using System.Collections.Generic;
using Mitosis;
using Xunit;

namespace Game.Tests.Framework
{
    public class FutureTests
    {
        public FutureTests() { Engine.Fresh(); }

        [Fact]
        public void ChainRunsInOrderAndJoinHoldsCompletion()
        {
            var order = new List<string>();
            ActionTask joinedTask = null;
            // The joined task's action only keeps its task, so the future stays open until the
            // test completes it.
            var future = new Future(new FutureTask(new ActionTask("own", t => { order.Add("own"); t.ExecutionComplete(true); })))
                .Chain(new ActionTask("a", t => { order.Add("a"); t.ExecutionComplete(true); }))
                .Chain(new ActionTask("b", t => { order.Add("b"); t.ExecutionComplete(true); }))
                .Join(new ActionTask("joined", t => joinedTask = t));
            bool completed = false;
            future.OnComplete(() => completed = true).Run();
            Engine.Frames(5);
            Assert.Equal(new[] { "own", "a", "b" }, order);
            Assert.False(completed);
            Assert.False(future.HasCompleted());
            joinedTask.ExecutionComplete(true);
            Assert.True(completed);
            Assert.Equal(1f, future.GetProgressPercent());
        }
    }
}

/*
 * Checks Updater's frame-driven scheduling: actions queued for the next frame, after a delay, a
 * set number of times or until removed, each counting its runs in a captured integer while
 * Engine.Frames advances the loop. The constructor's Engine.Fresh gives every test an empty
 * schedule.
 */
using Mitosis;
using Xunit;

namespace Game.Tests.Framework
{
    public class UpdaterTests
    {
        public UpdaterTests() { Engine.Fresh(); }

        [Fact]
        public void NextFrameAndDelayedActionsRunWhenDue()
        {
            int nextFrame = 0, delayed = 0;
            Updater.ExecuteNextFrame(() => nextFrame++);
            Updater.ExecuteDelayed(() => delayed++, 0.1f);
            Assert.Equal(0, nextFrame);
            Engine.Frames(1);
            Assert.Equal(1, nextFrame);
            Assert.Equal(0, delayed);
            // Eleven frames in, the 0.1 delay has passed, yet the next-frame action has still run
            // only once.
            Engine.Frames(10);
            Assert.Equal(1, nextFrame);
            Assert.Equal(1, delayed);
        }

        [Fact]
        public void CyclicActionRunsItsCountAndUntilRemovedStopsWhenRemoved()
        {
            int cyclic = 0, untilRemoved = 0;
            Updater.ExecuteCyclic(() => cyclic++, 3, 0f);
            UpdateableAction forever = Updater.ExecuteUntilRemoved(() => untilRemoved++);
            Engine.Frames(5);
            Assert.Equal(3, cyclic);
            Assert.Equal(5, untilRemoved);
            Updater.RemoveAction(forever);
            Engine.Frames(3);
            Assert.Equal(5, untilRemoved);
        }
    }
}

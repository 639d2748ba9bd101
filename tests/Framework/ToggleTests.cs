/*
 * Checks the framework's toggles on a fresh engine: logic toggles over two bool toggles,
 * comparison toggles bound to observable numbers, and a delay toggle driven by frames.
 */
using Mitosis;
using Xunit;

namespace Game.Tests.Framework
{
    public class ToggleTests
    {
        public ToggleTests() { Engine.Fresh(); }

        [Fact]
        public void OperatorTogglesFollowTheirChildren()
        {
            var a = new BoolToggle(false);
            var b = new BoolToggle(true);
            var and = new AndToggle(a, b);
            var or = new OrToggle(a, b);
            var xor = new XorToggle(a, b);
            var not = new NotToggle(a);
            // With a false and b true, and/or/xor/not give false, true, true, true; after a turns
            // true they give true, true, false, false.
            Assert.False(and.Value); Assert.True(or.Value); Assert.True(xor.Value); Assert.True(not.Value);
            int andChanges = 0;
            and.ChangedEvent += t => andChanges++;
            a.SetValue(true);
            Assert.True(and.Value); Assert.True(or.Value); Assert.False(xor.Value); Assert.False(not.Value);
            // The and toggle raised its change event once, for its one change; with no children it
            // is false.
            Assert.Equal(1, andChanges);
            Assert.False(new AndToggle().Value);
        }

        [Fact]
        public void ComparisonTogglesTrackTheObservedValue()
        {
            var count = new ObservableValue<int>(5);
            // Exclusive bounds -10 and 10 hold 5 but not 10, while GreaterOrEqual 10 turns true at
            // 10.
            var between = new IntComparisonToggle(count, Core.NumericComparision.BetweenExclusive, -10, 10);
            var atLeast = new IntComparisonToggle(count, Core.NumericComparision.GreaterOrEqual, 10);
            Assert.True(between.Value); Assert.False(atLeast.Value);
            count.Value = 10;
            Assert.False(between.Value); Assert.True(atLeast.Value);

            var ratio = new ObservableValue<float>(0.5f);
            var inclusive = new FloatComparisonToggle(ratio, Core.NumericComparision.BetweenInclusive, 0f, 1f);
            Assert.True(inclusive.Value);
            // Inclusive bounds keep 1 inside; 1.5 falls out.
            ratio.Value = 1f;
            Assert.True(inclusive.Value);
            ratio.Value = 1.5f;
            Assert.False(inclusive.Value);
        }

        [Fact]
        public void DelayToggleCallsBackAfterItsDelay()
        {
            var delay = new DelayToggle(0.1f);
            bool done = false;
            delay.StartDelay(() => done = true);
            // The 0.1 s delay has not fired after 3 frames but has after 8.
            Engine.Frames(3);
            Assert.False(done);
            Engine.Frames(5);
            Assert.True(done);
        }
    }
}

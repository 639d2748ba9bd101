/*
 * Records every change event of an observable int as a (new, old) pair.
 */
using System.Collections.Generic;
using Mitosis;
using Xunit;

namespace Game.Tests.Framework
{
    public class ObservableValueTests
    {
        [Fact]
        public void ChangeEventCarriesNewAndOldValueOnlyOnChange()
        {
            var value = new ObservableValue<int>(1);
            var seen = new List<(int, int)>();
            value.ChangedEvent += (now, before) => seen.Add((now, before));
            // Setting 1 over 1 raises nothing and 1 to 4 gives (4, 1), while ChangeValue(4) gives
            // (4, 4) though the value is unchanged.
            value.Value = 1;
            value.Value = 4;
            value.ChangeValue(4);
            Assert.Equal(new[] { (4, 1), (4, 4) }, seen);
        }
    }
}

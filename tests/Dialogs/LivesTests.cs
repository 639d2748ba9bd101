using System;
using Mitosis;
using UnityEngine;
using Xunit;

namespace Game.Tests.Dialogs
{
    public class LivesTests
    {
        const string Lives = "Lives";
        const string Infinite = "Infinite_Lives_Boost";

        static TimeSpan Remaining(string key) { return Dlg.Player.TimedInventoryData.EntryMap[key].remainingTime; }

        [Fact]
        public void TimedLivesRegenerateAndInfiniteLivesExpire()
        {
            Dlg.Fresh();
            Engine.Frames(61);
            MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(3);
            Assert.Equal(2UL, Dlg.Player.TotalAmount(Lives));

            // A life comes back after 30 minutes of play (the timer ticks once a real-time second).
            StandInPlayer.RunFrames(60 * 29 * 60);
            Assert.Equal(2UL, Dlg.Player.TotalAmount(Lives));
            StandInPlayer.RunFrames(60 * 60 * 2);
            Assert.Equal(3UL, Dlg.Player.TotalAmount(Lives));

            // Time spent away counts on return: 65 minutes give two lives, and the cap of 5 holds.
            StandInPlayer.SetFocus(false);
            Dlg.Player.TimedInventoryData.lastAppMinimizeOrCloseTimestamp = DateTime.UtcNow.AddMinutes(-65);
            StandInPlayer.SetFocus(true);
            Assert.Equal(5UL, Dlg.Player.TotalAmount(Lives));

            // Away past the running interval and ten seconds into the next: two lives, and the
            // next one is due in the rest of that interval.
            MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(2);
            StandInPlayer.SetFocus(false);
            Dlg.Player.TimedInventoryData.lastAppMinimizeOrCloseTimestamp = DateTime.UtcNow - Remaining(Lives) - TimeSpan.FromSeconds(1810);
            StandInPlayer.SetFocus(true);
            Assert.Equal(5UL, Dlg.Player.TotalAmount(Lives));
            Assert.Equal(TimeSpan.FromSeconds(1790), Remaining(Lives));

            // While infinite lives are on, a loss takes no life; the boost runs out after its
            // duration (7200 s in the common data).
            Dlg.Player.EnableInfiniteLives();
            MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(1);
            Assert.Equal(5UL, Dlg.Player.TotalAmount(Lives));
            Assert.Equal(TimeSpan.FromSeconds(7200), Remaining(Infinite));
            Dlg.Player.TimedInventoryData.lastAppMinimizeOrCloseTimestamp = DateTime.UtcNow.AddSeconds(-7190);
            StandInPlayer.SetFocus(true);
            Assert.True(Dlg.Player.IsInfiniteLivesBoostEnabled());
            Engine.Frames(60 * 11);
            Assert.False(Dlg.Player.IsInfiniteLivesBoostEnabled());
            MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(1);
            Assert.Equal(4UL, Dlg.Player.TotalAmount(Lives));
        }
    }
}

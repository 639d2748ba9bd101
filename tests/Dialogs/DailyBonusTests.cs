/*
 * Drives the daily bonus by reporting session start times through SessionEndpointModel and
 * checking what DailyBonusRewardCache offers. Cache builds the rewards from data and a time
 * checker from the global minimum and maximum wait times, and hands the same rewards object to
 * both. The first test claims a bonus through the dialog and follows later sessions on the same
 * day, on the next day and after a gap. The second starts a player on the last day of a streak.
 */
using System.Linq;
using Mitosis;
using Xunit;

namespace Game.Tests.Dialogs
{
    public class DailyBonusTests
    {
        static void SessionAt(string created)
        {
            // Only the created time is set in the response passed to the session-started action.
            SessionEndpointModel.InvokeSessionStartedAction(new SessionEndpointModel.Response { created = created });
        }

        static DailyBonusRewardCache Cache()
        {
            DailyBonusRewardModel rewards = DailyBonusRewardModel.BuildRewardsFromData();
            var checker = new DailyBonusTimeChecker(GlobalGameDataManager.GlobalCommonData.DailyBonusMinWaitTimeForReward, GlobalGameDataManager.GlobalCommonData.DailyBonusMaxWaitTimeForReward, rewards);
            return new DailyBonusRewardCache(checker, rewards);
        }

        [Fact]
        public void BonusIsOfferedOnceADayAndTheClaimAddsTheRewards()
        {
            Dlg.Fresh();
            DailyBonusRewardCache cache = Cache();
            ulong coins = Dlg.Player.TotalAmount("Coins");

            SessionAt("2026-03-02T10:45:30");
            Assert.True(cache.HasRewardToDisply());
            Assert.Equal(2, cache.Rewards.Count);
            // Sums the quantities of the coin rewards only, so the balance check holds however
            // many of today's rewards are coins.
            ulong won = (ulong)cache.Rewards.Where(r => r.itemInventoryId == "Coins").Sum(r => r.quantity);

            var dialog = UIDialogManager.ShowDialog("DailyBonusDialog", cache);
            Assert.Equal("Day 1", ((DailyBonusDialog)dialog).DayText.text);
            // Pressing the claim button adds the rewards to the player, clears the offer and
            // closes the dialog.
            Dlg.Press(dialog, "ClaimButton");

            Assert.Equal(coins + won, Dlg.Player.TotalAmount("Coins"));
            Assert.False(cache.HasRewardToDisply());
            Assert.False(UIDialogManager.IsDialogShowing("DailyBonusDialog"));

            // Later the same day nothing is offered; the next day's window opens at 1 AM (day 2,
            // three chests); a streak left for more than two days starts over at day 1.
            SessionAt("2026-03-02T23:30:00");
            Assert.False(cache.HasRewardToDisply());
            SessionAt("2026-03-03T01:30:00");
            Assert.True(cache.HasRewardToDisply());
            Assert.Equal(3, cache.Rewards.Count);
            SessionAt("2026-03-06T12:00:00");
            // A session three days after the last check-in resets the count to 1 and offers the
            // two rewards of day 1 again.
            Assert.Equal(1, Dlg.Player.NumConsecutiveDailyBonusCheckIns);
            Assert.Equal(2, cache.Rewards.Count);
        }

        [Fact]
        public void AfterTheLastDayOfTheStreakTheNextRewardWaitsForTheNextDay()
        {
            Dlg.Fresh();
            DailyBonusRewardCache cache = Cache();
            int lastDay = DailyBonusRewardModel.BuildRewardsFromData().dailyRewardList.Count;
            // Puts the player on the last configured day of the streak, with the reward taken at 1
            // AM and nothing pending.
            Dlg.Player.NumConsecutiveDailyBonusCheckIns = lastDay;
            Dlg.Player.LastDailyBonusRewardTimestamp = new System.DateTime(2026, 3, 2, 1, 0, 0);
            Dlg.Player.HasPendingDailyBonusToConsume = false;

            SessionAt("2026-03-02T23:30:00");
            Assert.False(cache.HasRewardToDisply());
            // A later session on the same day neither offers a reward nor moves the count.
            Assert.Equal(lastDay, Dlg.Player.NumConsecutiveDailyBonusCheckIns);
            SessionAt("2026-03-03T01:30:00");
            Assert.True(cache.HasRewardToDisply());
            // The next day's session wraps the streak back to day 1 instead of going past the last
            // day.
            Assert.Equal(1, Dlg.Player.NumConsecutiveDailyBonusCheckIns);
        }
    }
}

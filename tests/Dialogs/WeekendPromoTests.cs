/*
 * Runs the weekend promo with server data forced on around the current time. It checks how wins,
 * pending and confirmed losses and milestones move the player's promo counters, and how the cake
 * and reward dialogs pay a milestone out. It also checks that processing the third milestone's
 * rewards resets progress and ends the promo.
 */
using System;
using System.Reflection;
using Mitosis;
using TMPro;
using Xunit;

namespace Game.Tests.Dialogs
{
    public class WeekendPromoTests
    {
        static WeekendPromoManager Promo { get { return WeekendPromoManager.Instance; } }

        // The session's weekend promo: live from yesterday to tomorrow.
        static void StartPromo()
        {
            // Start and end lie a day either side of now, so the promo is active on the test
            // clock.
            Promo.SetServerData(new WeekendPromoServerData { forceEnabled = true, startDate = DateTime.UtcNow.AddDays(-1), endDate = DateTime.UtcNow.AddDays(1), cooldownSeconds = 3600 });
        }

        [Fact]
        public void WinsCountTowardMilestonesAndTheCakeGrantsThem()
        {
            Dlg.Fresh();
            StartPromo();
            Assert.True(Promo.IsWeekendPromoActive());
            ulong coins = Dlg.Player.TotalAmount("Coins");

            // Two board wins reach the first milestone (layer 2).
            Promo.RegisterWin();
            Promo.RegisterWin();
            // After two wins progress is 2, and one milestone is counted and stays pending until
            // collected.
            Assert.Equal(2, Dlg.Player.PromoProgress);
            Assert.Equal(1, Dlg.Player.PromoMilestoneProgress);
            Assert.True(Dlg.Player.PendingPromoMilestone);

            var cake = UIDialogManager.ShowDialog("WeekendPromoCakeDialog", false);
            Engine.Frames(40);
            // The milestone number's animation ends by showing the reward dialog (the stand-in's
            // animator runs no state callbacks, so its callback is called here).
            typeof(WeekendPromoCakeDialog).GetMethod("ShowRewardDialog", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cake, null);
            var reward = UIDialogManager.GetLoadedDialog<WeekendPromoRewardDialog>("WeekendPromoRewardDialog");
            Assert.Equal("+100", reward.transform.Find("Prizes/One/Reward1/Amount").GetComponent<TextMeshProUGUI>().text);
            Dlg.Press(reward, "CollectButton");

            Assert.Equal(coins + 100, Dlg.Player.TotalAmount("Coins"));
            Assert.False(Dlg.Player.PendingPromoMilestone);
            Assert.False(Dlg.Player.PendingPromoWin);
        }

        [Fact]
        public void ALossDropsBackToTheLastMilestoneAndTheLastLayerStartsTheCooldown()
        {
            Dlg.Fresh();
            StartPromo();
            for (int i = 0; i < 3; i++) Promo.RegisterWin();
            // Three wins then a pending loss: progress drops only on ConfirmLoss, from 3 back to
            // the milestone at 2.
            Promo.RegisterPendingLoss();
            Assert.Equal(1, Dlg.Player.PendingPromoLoss);
            Promo.ConfirmLoss();
            Assert.Equal(2, Dlg.Player.PromoProgress);

            // A milestone is counted once, even when its layer is reached again.
            Promo.RegisterWin();
            Promo.RegisterWin();
            // From 2, two wins reach 4 and the count goes from 1 to 2, so reaching the milestone
            // at 2 a second time added nothing.
            Assert.Equal(2, Dlg.Player.PromoMilestoneProgress);
            Promo.RegisterWin();
            Promo.RegisterWin();
            Assert.Equal(3, Dlg.Player.PromoMilestoneProgress);
            ulong rainbows = Dlg.Player.TotalAmount("Rainbow_Boost");
            Promo.ProcessMilestoneRewards();
            Assert.Equal(rainbows + 1, Dlg.Player.TotalAmount("Rainbow_Boost"));
            Assert.Equal(0, Dlg.Player.PromoProgress);
            Assert.False(Promo.IsWeekendPromoActive());
        }
    }
}

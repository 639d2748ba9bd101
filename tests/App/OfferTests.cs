using System;
using Mitosis;
using Xunit;

namespace Game.Tests.App
{
    // The offers a returning player meets in the zone: the task dialog's ad row, the play button's and
    // the level entry's ad offers and the weekend promo's HUD button, reached as host/'s "tap <name>"
    // reaches them.
    public class OfferTests
    {
        static MiderelPlayerModel Player { get { return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(); } }

        [Fact]
        public void TheTaskDialogsAdRowGrantsItsRewardAndTheNextOfferWaitsForTheCooldown()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                Player.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Lives, 2);
                WatchToEarnModel.RewardPackage reward = AdsManager.Instance.GetAdWatchReward();
                var item = MiderelInventoryConstants.KeyFromString(reward.RewardKey);
                ulong before = Player.TotalAmount(item);

                Program.Typed("tap TasksButton");
                Program.Typed("tap WatchAdButton");
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 10));
                Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 200));
                Assert.Equal(before + reward.RewardAmount, Player.TotalAmount(item));

                // Opened again within the watch cooldown, the task dialog offers no ad.
                Dialogs.Dlg.Press(UIDialogManager.GetLoadedDialog("TaskDialog"), "CloseButton");
                launch.Until(() => false, 2);
                Program.Typed("tap TasksButton");
                Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name.StartsWith("WatchAdButton") && b.interactable);
                Assert.InRange((Player.AdWatchTimestamp - DateTime.UtcNow).TotalSeconds, 290, 300);
            }
        }

        [Fact]
        public void ThePlayButtonsAdOfferDismissedLeadsToTheLevelEntryWhoseFloaterPlaysTheAd()
        {
            using (var server = Launch.NewServer())
            {
                // The session's ads data (gameData.ads): coins only, the bundle's cooldowns.
                server.GameData = Newtonsoft.Json.Linq.JObject.Parse(
                    "{ 'ads': { 'enabled': true, 'watchResetInterval': -1, 'dismissResetInterval': -1, 'rewards': [ { 'key': 'Coins', 'amount': 25, 'weight': 1 } ] } }");
                using (var launch = new Launch(server: server))
                {
                    launch.Start();
                    Assert.True(launch.PlayReturning());
                    ulong coins = Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);

                    Program.Typed("tap HudPlayButton");
                    var offer = UIDialogManager.GetLoadedDialog<WatchToEarnDialog>("Watch2EarnDialog");
                    Assert.True(offer.IsDialogShowing());
                    Assert.Equal("REVENGE!", offer.Title.text);
                    Dialogs.Dlg.Press(offer, "CloseButton");
                    Assert.True(UIDialogManager.IsDialogShowing("LevelEntryDialog"));
                    Assert.InRange((Player.AdDismissTimestamp - DateTime.UtcNow).TotalSeconds, 50, 60);

                    Program.Typed("tap FloaterButton");
                    Assert.Equal("FREE COINS!", offer.Title.text);
                    Program.Typed("tap WatchButton");
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 10));
                    Assert.False(UIDialogManager.IsDialogShowing("Watch2EarnFloaterDialog"));
                    Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 200));
                    Assert.Equal(coins + 25, Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                }
            }
        }

        [Fact]
        public void TheGameDatasWeekendPromoShowsTheCakeButtonUnlessItIsNotEnabled()
        {
            using (var server = Launch.NewServer())
            {
                // README's gamedata.json example.
                server.GameData = Newtonsoft.Json.Linq.JObject.Parse(
                    "{ 'store': { 'weekendPromo': { 'forceEnabled': true, 'startDate': '2020-01-01T00:00:00Z', 'endDate': '2099-12-31T00:00:00Z', 'cooldownSeconds': 3600 } } }");
                using (var launch = new Launch(server: server))
                {
                    launch.Start();
                    Assert.True(launch.PlayReturning());
                    Program.Typed("tap PromoCakeButton");
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("WeekendPromoCakeDialog"), 60));
                }

                server.GameData["store"]["weekendPromo"]["forceEnabled"] = false;
                using (var launch = new Launch(server: server))
                {
                    launch.Start();
                    Assert.True(launch.PlayReturning());
                    launch.Until(() => false, 2);
                    Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name.StartsWith("PromoCakeButton") && b.interactable);
                }
            }
        }
    }
}

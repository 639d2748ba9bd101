using Mitosis;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.App
{
    // The zone's HUD (the dialog MetaUI) as a returning player reaches it from the intro's Play, its
    // buttons pressed as host/'s "tap <name>" presses them.
    public class HudTests
    {
        static MiderelPlayerModel Player { get { return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(); } }
        static ulong Crystals { get { return Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals); } }

        static string Count(string widget)
        {
            var hud = Object.FindObjectOfType<MetaUIDialog>();
            return hud.transform.Find("TopButtons/" + widget).GetComponent<TextMeshProUGUI>().text;
        }

        [Fact]
        public void TheHudFollowsTheInventoryAndItsTasksButtonBuysASubtaskWithCrystals()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning(crystals: 1));
                Assert.Equal("5", Count("Lives(Clone)/NumLives"));
                Assert.Equal("Full", Count("Lives(Clone)/Timer"));
                Assert.Equal("1", Count("Crystals(Clone)/NumCrystals"));
                CUDLR.Console.Run("player inventory Coins 100");
                launch.Until(() => false, 1);
                Assert.Equal(Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins).ToString(), Count("Coins(Clone)/NumCoins"));

                Assert.True(Launch.Tap("TasksButton"));
                Assert.True(UIDialogManager.IsDialogShowing("TaskDialog"));
                Assert.True(Launch.Tap("ActionButton"));
                Assert.Equal(0ul, Crystals);
                Assert.Equal(1, Player.CompletedTasks["1.0"]);
                launch.Until(() => false, 1);
                Assert.Equal("0", Count("Crystals(Clone)/NumCrystals"));
            }
        }

        [Fact]
        public void EachHudButtonOpensItsDialog()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                foreach (var (button, key) in new[] { ("SettingsButton", "SettingsDialog"), ("DailyBonusButton", "DailyBonusDialog"), ("LivesButton", "CombinedStoreDialog"), ("CoinsButton", "CombinedStoreDialog") })
                {
                    Assert.True(Launch.Tap(button), button);
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing(key), 60), key);
                    UIDialogManager.CloseDialog(key);
                }
            }
        }
    }
}

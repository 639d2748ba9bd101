using Game.Tests.Ads;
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

        // A returning player's first launch on the server, played to the zone; its saved data.
        static string ReturningPlayerSaved(GameServer.Server server)
        {
            using (var first = new Launch(server: server))
            {
                first.Start();
                Assert.True(first.PlayReturning());
                return first.Persistent;
            }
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
                foreach (var (button, key) in new[] { ("SettingsButton", "SettingsDialog"), ("DailyBonusButton", "DailyBonusDialog"), ("LivesButton", "CombinedStoreDialog"), ("CoinsButton", "CombinedStoreDialog"), ("CrystalsButton", "CrystalsDialog"), ("ReplayButton", "ReplayDialog"), ("InboxButton", "ConnectToFacebookDialog") })
                {
                    Assert.True(Launch.Tap(button), button);
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing(key), 60), key);
                    UIDialogManager.CloseDialog(key);
                }
            }
        }

        [Fact]
        public void ARatingBelowFourStarsFromTheSettingsOpensTheSupportDialog()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                Assert.True(Launch.Tap("SettingsButton"));
                Assert.True(Launch.Tap("RateButton"));
                launch.Until(() => false, 1);
                Assert.False(Launch.Tap("SubmitRatingButton"));

                Assert.True(Launch.Tap("Star3"));
                Assert.True(Launch.Tap("SubmitRatingButton"));
                Assert.True(UIDialogManager.IsDialogShowing("SupportEmailDialog"));
                Assert.True(Launch.Tap("OkButton"));
                Assert.False(UIDialogManager.IsDialogShowing("SupportEmailDialog"));
                Assert.False(UIDialogManager.IsDialogShowing("RateUsDialog"));

                Assert.True(Launch.Tap("SupportButton"));
                Assert.True(UIDialogManager.IsDialogShowing("SupportEmailDialog"));
            }
        }

        [Fact]
        public void WithTooFewCrystalsTheTaskOpensTheInsufficientCrystalsDialogAndSpendsNothing()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning(crystals: 0));
                Assert.True(Launch.Tap("TasksButton"));
                Assert.True(Launch.Tap("ActionButton"));

                Assert.True(UIDialogManager.IsDialogShowing("InsufficientCrystalsDialog"));
                Assert.Equal(0ul, Crystals);
                Assert.False(Player.CompletedTasks.ContainsKey("1.0"));
                Assert.True(Launch.Tap("OkButton"));
                Assert.False(UIDialogManager.IsDialogShowing("InsufficientCrystalsDialog"));
            }
        }

        [Fact]
        public void WithAnInfiniteLivesBoostTheLivesButtonOpensItsTimer()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                Player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost, 1);
                Assert.True(Launch.Tap("LivesButton"));
                Assert.True(UIDialogManager.IsDialogShowing("InfiniteLivesTimerDialog"));
                Assert.False(UIDialogManager.IsDialogShowing("CombinedStoreDialog"));
            }
        }

        [Fact]
        public void AGiftFromAnotherPlayerIsAcceptedFromTheInboxIntoTheInventory()
        {
            using (var server = Launch.NewServer())
            {
                string saved = ReturningPlayerSaved(server);
                var peer = new Peer(server);
                peer.Send("/gifts", server.Users[0].Id, "Coins", 50);

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.PlayToHud());
                    Assert.Equal(1, (int)GiftingManager.Instance.GiftCount);
                    ulong coins = Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                    Assert.True(Launch.Tap("InboxButton"));
                    Assert.True(UIDialogManager.IsDialogShowing("InboxDialog"));
                    Assert.True(Launch.Tap("AcceptButton"));

                    Assert.Equal(coins + 50, Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                    Assert.Equal(0, (int)GiftingManager.Instance.GiftCount);
                    Assert.True(second.Until(() => server.Gifts.Count == 0, 60));
                    Assert.False(Launch.Tap("AcceptButton"));
                }
            }
        }

        [Fact]
        public void ThePurchaseSuccessDialogFollowsAPaidCoinPurchaseFromTheHudsStore()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                ulong coins = Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                Assert.True(Launch.Tap("CoinsButton"));
                UnityEngine.Purchasing.StandardPurchasingModule.StandInPayNextPurchase();
                Assert.True(Launch.Tap("ProductButton"));
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("PurchaseSuccessDialog"), 60));
                Assert.True(Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins) > coins);
                Assert.True(Launch.Tap("OkButton"));
                Assert.False(UIDialogManager.IsDialogShowing("PurchaseSuccessDialog"));
            }
        }

        [Fact]
        public void TheInboxsSendLivesButtonSendsAHeartToAFriend()
        {
            using (var server = Launch.NewServer())
            {
                string saved = ReturningPlayerSaved(server);
                var peer = new Peer(server);
                server.MakeFriends(server.Users[0].Id, peer.Id);
                peer.Send("/gifts", server.Users[0].Id, "Coins", 50);

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.PlayToHud());
                    Assert.True(Launch.Tap("InboxButton"));
                    Assert.True(Launch.Tap("SendLivesButton"));
                    Assert.True(UIDialogManager.IsDialogShowing("FriendsDialog"));
                    Assert.True(Launch.Tap("SendLifeButton"));

                    Assert.True(second.Until(() => !UIDialogManager.IsDialogShowing("FriendsDialog"), 60));
                    GameServer.GiftRecord heart = Assert.Single(server.Gifts, g => g.RecipientId == peer.Id);
                    Assert.Equal(("Hearts", false), (heart.Item, heart.IsRequest));
                }
            }
        }

        [Theory]
        [InlineData("DeviceDataButton")]
        [InlineData("ServerDataButton")]
        public void AReturningPlayerWhoseSavesDifferChoosesASideAndTheLaunchGoesOn(string side)
        {
            using (var server = Launch.NewServer())
            {
                string saved;
                ulong deviceCoins;
                using (var first = new Launch(server: server))
                {
                    first.Start();
                    Assert.True(first.PlayReturning());
                    deviceCoins = Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                    Assert.True(first.Until(() => server.Users[0].PlayerData != null, 300));
                    saved = first.Persistent;
                }
                // Another device saved more coins to the server since.
                var serverSave = server.Users[0].PlayerData;
                serverSave["InventoryData"]["Coins"]["_amount"] = (ulong)serverSave["InventoryData"]["Coins"]["_amount"] + 100;

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.Until(() => UIDialogManager.IsDialogShowing("SaveGameConflictDialog"), 900));
                    Assert.Null(Launch.WaitingIntro());
                    Assert.True(Launch.Tap(side));

                    Assert.True(second.PlayToHud());
                    Assert.False(UIDialogManager.IsDialogShowing("SaveGameConflictDialog"));
                    Assert.Equal(side == "ServerDataButton" ? deviceCoins + 100 : deviceCoins, Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                    Assert.NotNull(Mitosis.DecoratorMetaGame.DecoratorMetaPlayer.Instance);
                }
            }
        }

        [Fact]
        public void AFailedFacebookLoginOnTheIntroLeavesPlayUsable()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Until(() => Launch.WaitingIntro() != null, 900));
                Assert.True(Launch.Tap("FBConnectButton"));
                Assert.True(UIDialogManager.IsDialogShowing("ConnectingDialog"));
                Assert.False(Launch.Tap("PlayButton"));

                launch.Until(() => false, 2);
                Assert.False(UIDialogManager.IsDialogShowing("ConnectingDialog"));
                Assert.False(FacebookManager.Instance.IsLoggedIn);
                Assert.True(Launch.Tap("PlayButton"));
                Assert.True(launch.Until(() => MitosisApp.Status == MitosisApp.AppStatus.Running, 900));
            }
        }
    }
}

/*
 * Checks the zone HUD and the dialogs it leads to after a launch is played to the zone, reading
 * the HUD's counters from TextMeshPro labels under its TopButtons and pressing buttons by name
 * with Program.Typed. Tests that need earlier history or a second player share one
 * Launch.NewServer: ReturningPlayerSaved or AsFacebookUser runs a first launch and returns its
 * Persistent string, a Peer or the server's own methods add gifts and friendships, and a second
 * launch on that string checks the result. AsFacebookUser sets the FACEBOOK_STAND_IN_USER
 * environment variable only for one launch and clears it in a finally block, so a failing
 * assertion inside play does not carry that identity into later launches.
 */
using System.Linq;
using Game.Tests.Ads;
using Mitosis;
using TMPro;
using UnityEngine;
using Xunit;
using Dlg = Game.Tests.Dialogs.Dlg;

namespace Game.Tests.App
{
    // The zone's HUD (the dialog MetaUI) as a returning player reaches it from the intro's Play, its
    // buttons pressed as host/'s "tap <name>" presses them.
    public class ZoneHudTests
    {
        /// <summary>
        /// Reads the current total on each use rather than keeping a snapshot, so checks before and
        /// after a tap see different values.
        /// </summary>
        static ulong Crystals { get { return Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals); } }

        /// <summary>
        /// Builds the path "TopButtons/" + widget under the HUD, e.g. "Lives(Clone)/NumLives"
        /// becomes "TopButtons/Lives(Clone)/NumLives", and returns the label's text, so comparisons
        /// are on strings such as "5"; a missing path makes Find return null and the GetComponent
        /// call then throws.
        /// </summary>
        static string Count(string widget)
        {
            var hud = Object.FindObjectOfType<MetaUIDialog>();
            return hud.transform.Find("TopButtons/" + widget).GetComponent<TextMeshProUGUI>().text;
        }

        // A returning player's first launch on the server, played to the zone; its saved data.
        static string ReturningPlayerSaved(GameServer.Server server)
        {
            // Persistent is returned from inside the using block, so it is read before the launch
            // is disposed.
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
                // Starting with exactly 1 crystal lets the task purchase below spend it all and
                // leave 0.
                Assert.True(launch.PlayReturning(crystals: 1));
                Assert.Equal("5", Count("Lives(Clone)/NumLives"));
                Assert.Equal("Full", Count("Lives(Clone)/Timer"));
                Assert.Equal("1", Count("Crystals(Clone)/NumCrystals"));
                Program.Typed("player inventory Coins 100");
                // A wait of 1 lets the HUD label catch up before it is compared with the
                // inventory's own total as a string.
                launch.Until(() => false, 1);
                Assert.Equal(Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins).ToString(), Count("Coins(Clone)/NumCoins"));

                Program.Typed("tap TasksButton");
                Assert.True(UIDialogManager.IsDialogShowing("TaskDialog"));
                Program.Typed("tap ActionButton");
                // The crystal total drops right after the tap and task "1.0" is recorded once,
                // while the HUD label is checked only after a further wait.
                Assert.Equal(0ul, Crystals);
                Assert.Equal(1, Dlg.Player.CompletedTasks["1.0"]);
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
                foreach (var (button, key) in new[] { ("SettingsButton", "SettingsDialog"), ("DailyBonusButton", "DailyBonusDialog"), ("LivesButton", "LIVES"), ("CoinsButton", "COINS"), ("CrystalsButton", "CrystalsDialog"), ("ReplayButton", "ReplayDialog"), ("InboxButton", "ConnectToFacebookDialog") })
                {
                    Program.Typed("tap " + button);
                    // The lives and coins buttons open the store on their context's tab.
                    string dialog = key.EndsWith("Dialog") ? key : "CombinedStoreDialog";
                    Assert.True(UIDialogManager.IsDialogShowing(dialog), dialog);
                    if (dialog != key) Assert.Equal(key, UIDialogManager.GetLoadedDialog<CombinedStoreDialog>(dialog).Title.text);
                    // Each dialog is closed before the next tap, so every check sees only the
                    // dialog its own button opened.
                    UIDialogManager.CloseDialog(dialog);
                }
            }
        }

        static int RatingEvents(Launch launch)
        {
            // Counts server events whose data has nameMajor "crm" and nameMinor "rating"; a
            // missing field casts to null and simply does not match.
            return launch.Server.Events.Count(e => (string)e.Data["nameMajor"] == "crm" && (string)e.Data["nameMinor"] == "rating");
        }

        [Fact]
        public void ARatingBelowFourStarsFromTheSettingsOpensTheSupportDialog()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                Program.Typed("tap SettingsButton");
                Program.Typed("tap RateButton");
                launch.Until(() => false, 1);
                Program.Typed("tap SubmitRatingButton");
                // Submitting before any star is chosen must not open the support dialog.
                Assert.False(UIDialogManager.IsDialogShowing("SupportEmailDialog"));

                // Three stars is below four, so this submit opens the support dialog.
                Program.Typed("tap Star3");
                Program.Typed("tap SubmitRatingButton");
                Assert.True(UIDialogManager.IsDialogShowing("SupportEmailDialog"));
                // The dialog's first show in the launch: one submit is one rating event.
                Assert.True(launch.Until(() => RatingEvents(launch) > 0, 300));
                // The extra wait of 60 after the first event arrives shows no second event
                // follows, so the count stays at exactly 1.
                launch.Until(() => false, 60);
                Assert.Equal(1, RatingEvents(launch));
                Program.Typed("tap OkButton");
                Assert.False(UIDialogManager.IsDialogShowing("SupportEmailDialog"));
                Assert.False(UIDialogManager.IsDialogShowing("RateUsDialog"));

                // The settings' support button opens the same dialog without any rating.
                Program.Typed("tap SupportButton");
                Assert.True(UIDialogManager.IsDialogShowing("SupportEmailDialog"));
            }
        }

        [Fact]
        public void WithTooFewCrystalsTheTaskOpensTheInsufficientCrystalsDialogAndSpendsNothing()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                // Starting with no crystals, the purchase must open the insufficient-crystals
                // dialog, spend nothing and record no task.
                Assert.True(launch.PlayReturning(crystals: 0));
                Program.Typed("tap TasksButton");
                Program.Typed("tap ActionButton");

                Assert.True(UIDialogManager.IsDialogShowing("InsufficientCrystalsDialog"));
                Assert.Equal(0ul, Crystals);
                Assert.False(Dlg.Player.CompletedTasks.ContainsKey("1.0"));
                Program.Typed("tap OkButton");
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
                // One boost changes where the lives button leads: the timer dialog instead of the
                // store.
                Dlg.Player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost, 1);
                Program.Typed("tap LivesButton");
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
                // The gift of 50 Coins goes to the first user on the server, the player saved
                // above, before the second launch, so it is waiting there when that launch starts.
                peer.Send("/gifts", server.Users[0].Id, "Coins", 50);

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.PlayToHud());
                    Assert.Equal(1, (int)GiftingManager.Instance.GiftCount);
                    ulong coins = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                    // The inbox badge shows the one pending gift.
                    Assert.Equal("1", Count("Inbox(Clone)/InboxButton/Full/Count"));
                    Program.Typed("tap InboxButton");
                    Assert.True(UIDialogManager.IsDialogShowing("InboxDialog"));
                    Program.Typed("tap AcceptButton");

                    Assert.Equal(coins + 50, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                    Assert.Equal(0, (int)GiftingManager.Instance.GiftCount);
                    // The local inventory changes at once, but the gift's removal from the server
                    // arrives later, hence the wait.
                    Assert.True(second.Until(() => server.Gifts.Count == 0, 60));
                    Assert.True(UIDialogManager.GetLoadedDialog<InboxDialog>("InboxDialog").EmptyContainer.activeSelf);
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
                ulong coins = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                Program.Typed("tap CoinsButton");
                // Called before the product tap, so the purchase that tap starts can complete and
                // lead to the success dialog.
                UnityEngine.Purchasing.StandardPurchasingModule.StandInPayNextPurchase();
                Program.Typed("tap ProductButton");
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("PurchaseSuccessDialog"), 60));
                // Only checks that the total grew, not by how much.
                Assert.True(Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins) > coins);
                Program.Typed("tap OkButton");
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
                    Program.Typed("tap InboxButton");
                    Program.Typed("tap SendLivesButton");
                    Assert.True(UIDialogManager.IsDialogShowing("FriendsDialog"));
                    Program.Typed("tap SendLifeButton");

                    Assert.True(second.Until(() => !UIDialogManager.IsDialogShowing("FriendsDialog"), 60));
                    // Assert.Single with a filter requires exactly one gift addressed to the peer;
                    // it must be Hearts and not a request.
                    GameServer.GiftRecord heart = Assert.Single(server.Gifts, g => g.RecipientId == peer.Id);
                    Assert.Equal(("Hearts", false), (heart.Item, heart.IsRequest));
                }
            }
        }

        // A launch of the player saved at persistent (null: a new player) with the Facebook stand-in's user "<id> <name>", set for this launch only; its saved data.
        static string AsFacebookUser(GameServer.Server server, string persistent, string facebookUser, System.Action<Launch> play)
        {
            // Set before the Launch is built, so the launch sees this user from Start on.
            System.Environment.SetEnvironmentVariable("FACEBOOK_STAND_IN_USER", facebookUser);
            try
            {
                using (var launch = new Launch(persistent: persistent, server: server))
                {
                    launch.Start();
                    play(launch);
                    return launch.Persistent;
                }
            }
            finally { System.Environment.SetEnvironmentVariable("FACEBOOK_STAND_IN_USER", null); }
        }

        /// <summary>
        /// The play step for a new player: wait for the intro, connect through the intro's button,
        /// wait for the connected dialog, then play to the zone.
        /// </summary>
        static void ConnectOnTheIntroAndPlay(Launch launch)
        {
            Assert.True(launch.Until(() => Launch.WaitingIntro() != null, 900));
            Program.Typed("tap FBConnectButton");
            Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("ConnectedToFacebookDialog"), 300));
            Assert.True(launch.PlayReturning());
        }

        [Fact]
        public void PlayersConnectedToFacebookAreFriendsAndOnesLifeAndRequestReachTheOthersInbox()
        {
            using (var server = Launch.NewServer())
            {
                // A and B are created in that order, so the server lists their Facebook IDs as
                // "100" then "200" and Users[0] is A.
                string a = AsFacebookUser(server, null, "100 Al", ConnectOnTheIntroAndPlay);
                string b = AsFacebookUser(server, null, "200 Bea", ConnectOnTheIntroAndPlay);
                Assert.Equal(new[] { "100", "200" }, server.Users.Select(u => u.FacebookId));
                // A third launch on A's save as the same Facebook user sends B a life and then a
                // request.
                AsFacebookUser(server, a, "100 Al", launch =>
                {
                    Assert.True(launch.PlayToHud());
                    Program.Typed("tap InboxButton");
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("InboxDialog"), 300));
                    Program.Typed("tap SendLivesButton");
                    Program.Typed("tap SendLifeButton");
                    Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("FriendsDialog"), 60));
                    // The launch's second send: its rows start selected too.
                    Program.Typed("tap RequestLivesButton");
                    Program.Typed("tap RequestLifeButton");
                    // A count of 2 shows both the life and the request reached the server.
                    Assert.True(launch.Until(() => server.Gifts.Count == 2, 60));
                });
                AsFacebookUser(server, b, "200 Bea", launch =>
                {
                    Assert.True(launch.PlayToHud());
                    // One heart is removed first so the life accepted below has an effect; Lives
                    // must then read 5.
                    Program.Typed("player inventory Hearts -1");
                    Program.Typed("tap InboxButton");
                    Program.Typed("tap AcceptButton 1");
                    Assert.Equal(5ul, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
                    // Answering A's request sends A a life.
                    Program.Typed("tap AcceptButton");
                    // After B accepts both, one gift is left on the server, a life for A
                    // (Users[0]), so both of A's gifts are gone.
                    Assert.True(launch.Until(() => server.Gifts.Count == 1 && server.Gifts[0].RecipientId == server.Users[0].Id, 60));
                    Assert.Equal(("Hearts", false), (server.Gifts[0].Item, server.Gifts[0].IsRequest));
                });
            }
        }

        /// <summary>
        /// Runs once per button of the conflict dialog.
        /// </summary>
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
                    deviceCoins = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                    // Waits for the server to hold the first launch's player data, so there is a
                    // server save to edit below.
                    Assert.True(first.Until(() => server.Users[0].PlayerData != null, 300));
                    saved = first.Persistent;
                }
                // Another device saved more coins to the server since.
                var serverSave = server.Users[0].PlayerData;
                // Adds 100 to the server copy's coins, e.g. 300 on the device against 400 on the
                // server.
                serverSave["InventoryData"]["Coins"]["_amount"] = (ulong)serverSave["InventoryData"]["Coins"]["_amount"] + 100;

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.Until(() => UIDialogManager.IsDialogShowing("SaveGameConflictDialog"), 900));
                    // The conflict dialog comes before the intro.
                    Assert.Null(Launch.WaitingIntro());
                    Program.Typed("tap " + side);

                    Assert.True(second.PlayToHud());
                    Assert.False(UIDialogManager.IsDialogShowing("SaveGameConflictDialog"));
                    // ServerDataButton keeps the server's total (device coins + 100),
                    // DeviceDataButton the device's.
                    Assert.Equal(side == "ServerDataButton" ? deviceCoins + 100 : deviceCoins, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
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
                Program.Typed("tap FBConnectButton");
                // While ConnectingDialog shows, tapping Play does nothing: the intro stays with
                // its PlayButton disabled.
                Assert.True(UIDialogManager.IsDialogShowing("ConnectingDialog"));
                Program.Typed("tap PlayButton");
                Assert.NotNull(Launch.WaitingIntro());
                Assert.False(Launch.WaitingIntro().PlayButton.enabled);

                // After a wait of 2 the connecting dialog is gone and the login has failed; Play
                // must then bring the app to Running.
                launch.Until(() => false, 2);
                Assert.False(UIDialogManager.IsDialogShowing("ConnectingDialog"));
                Assert.False(FacebookManager.Instance.IsLoggedIn);
                Program.Typed("tap PlayButton");
                Assert.True(launch.Until(() => MitosisApp.Status == MitosisApp.AppStatus.Running, 900));
            }
        }
    }
}

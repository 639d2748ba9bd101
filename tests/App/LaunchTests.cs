/*
 * Drives the whole app through Launch, whose Start boots it and whose Play, PlayReturning and
 * Until advance it, against a game server that is either the launch's own or one shared through
 * Launch.NewServer. Tests that check what survives a restart run two or three Launch instances in
 * sequence on one server, handing the earlier one's Persistent string to the next. Player state is
 * read back through Dlg.Player and scene state through Launch.Loaded, while input arrives as typed
 * commands through Program.Typed or CUDLR.Console.Run. Each launch sits in a using block, so it is
 * disposed before the next one is built.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;
using Mitosis.MatchThreeGame;
using Xunit;
using Dlg = Game.Tests.Dialogs.Dlg;

namespace Game.Tests.App
{
    public class LaunchTests
    {
        /// <summary>
        /// A fresh player's launch reaches the intro while the app still reports Loading, with
        /// exactly one server session, the Zone_1 scene already loaded behind the intro and
        /// AppLoadScene gone; Play then brings up the meta player in that zone, which is also
        /// recorded as the player's last loaded zone.
        /// </summary>
        [Fact]
        public void LaunchStartsASessionAndPlaysThePlayersZone()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                // Until returns whether its condition came true within its bound (900 here), so
                // wrapping it in Assert.True turns a timeout into a test failure instead of
                // letting the test run on with the app in the wrong state.
                Assert.True(launch.Until(() => Launch.WaitingIntro() != null, 900));
                Assert.Equal(MitosisApp.AppStatus.Loading, MitosisApp.Status);
                Assert.True(NetworkManager.SessionValid.Value);
                Assert.Single(launch.Server.Sessions);
                Assert.True(Launch.Loaded("Zone_1"));
                Assert.False(Launch.Loaded("AppLoadScene"));

                Assert.True(launch.Play());
                Assert.NotNull(DecoratorMetaPlayer.Instance);
                Assert.Equal("Zone_1", Dlg.Player.LastLoadedZone);
            }
        }

        [Fact]
        public void WithAnUnlockedTaskToShowTheLaunchPlaysTheQuickPlayBoard()
        {
            using (var server = Launch.NewServer())
            {
                string saved;
                using (var first = new Launch(server: server))
                {
                    first.Start();
                    Assert.True(first.Play());
                    // The unlock is made after Play and only then is Persistent read, so the saved
                    // string carries the unlocked initial task into the second launch, which then
                    // goes straight to the Match3 scene on the QuickPlay board instead of the
                    // zone.
                    Dlg.Player.MarkTaskUnlocked(Dlg.Player.InitialTask);
                    saved = first.Persistent;
                }

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.Play());
                    Assert.True(Launch.Loaded("Match3"));
                    Assert.False(Launch.Loaded("Zone_1"));
                    // Assert.Same checks reference identity: the game factory's current player
                    // must be this very Match3Player, not just another one.
                    Assert.Same(Match3Player.Instance, MitosisApp.Instance.gameFactory.GamePlayerInstance);
                    Assert.Equal("QuickPlay", Match3Player.Instance.State.Model.Name);
                    Assert.True(Dlg.Player.IsWaitingForLevelResultForHeart);
                }
            }
        }

        // A backend that no longer serves the shipped key: the session fails, the forced update
        // dialog (no close button) shows the server's message, and its store button saves the reward.
        [Fact]
        public void AServerThatDeprecatesTheShippedKeyForcesTheClientUpdate()
        {
            using (var server = Launch.NewServer())
            using (var launch = new Launch(server: server))
            {
                // The server's own ApiKey is put on its deprecated list before Start, so the
                // client's very first request already uses a rejected key.
                server.DeprecatedApiKeys.Add(server.ApiKey);
                launch.Start();
                Assert.True(launch.Until(() => UnityEngine.Object.FindObjectOfType<ClientUpdateDialog>() != null, 900));
                Assert.True(UIDialogManager.IsDialogShowing("ClientUpdateDialog"));
                Assert.True(NetworkManager.Instance.DeprecatedAPI);
                var dialog = UnityEngine.Object.FindObjectOfType<ClientUpdateDialog>();
                Assert.False(dialog.CloseButton.gameObject.activeSelf);
                Assert.Contains("out of date", dialog.ForceUpdateText.text);
                // A negative wait: over a bound of 300 neither a valid session nor a fall back to
                // offline mode may appear, and the empty Sessions list confirms the server never
                // created one.
                Assert.False(launch.Until(() => NetworkManager.SessionValid.Value || NetworkManager.Session == NetworkManager.SessionType.Offline, 300));
                Assert.Empty(server.Sessions);

                Program.Typed("tap OpenStoreButton");
                Assert.Equal(1000ul, Dlg.Player.OnUpdateCoinReward);
            }
        }

        // The conversation advances only on a click on the dialog itself: a typed tap of its text box.
        [Fact]
        public void TheIntroConversationAdvancesByTapAndTheIntroGivesItsGift()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Play());
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("ConversationDialog"), 900));
                // Nothing is tapped during this wait of 600, and no crystals may arrive, so the
                // gift checked below depends on the tap and not on time passing.
                Assert.False(launch.Until(() => Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals) > 0, 600));

                Program.Typed("tap TextBox");
                Assert.True(launch.Until(() => Launch.Loaded("Match3"), 900));
                Assert.Equal(10ul, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals));
                Assert.Equal(new[] { "1.0" }, Dlg.Player.CurrentTasks);
            }
        }

        // The phone going to the background saves the player locally and on the server.
        [Fact]
        public void CoinsGivenBeforeAPauseAreThereOnTheNextLaunch()
        {
            using (var server = Launch.NewServer())
            {
                string saved;
                ulong coins;
                using (var first = new Launch(server: server))
                {
                    first.Start();
                    Assert.True(first.Play());
                    // The expected total is taken before the console adds 100, e.g. a player with
                    // 500 coins expects 600, so the test does not depend on the starting balance.
                    coins = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins) + 100;
                    Program.Typed("player inventory Coins 100");
                    Program.Typed("pause");
                    // The ulong? cast turns a missing token or a missing player record into null,
                    // which compares unequal, so the wait keeps polling until the server copy at
                    // InventoryData.Coins._amount holds the new total instead of throwing.
                    Assert.True(first.Until(() => (ulong?)server.PlayerData(1)?.SelectToken("InventoryData.Coins._amount") == coins, 60));
                    // Persistent is read only after the server has the coins, so both the local
                    // save and the server save carry them into the second launch.
                    saved = first.Persistent;
                }

                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.Play());
                    Assert.Equal(coins, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                }
            }
        }

        // The zone's HUD puts the touch manager in multi-touch mode on the zone camera: a drag on the ground pans it.
        [Fact]
        public void ADragOnTheZoneGroundPansTheCameraAndOneOnTheSkyDoesNot()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                // The launch sale's dialog covers the zone first.
                Program.Typed("tap CloseButton");
                Assert.False(UIDialogManager.AnyFullscreenShowing());
                // Until with a condition that never holds serves as a plain wait: the app runs for
                // the whole bound of 30 and the false result is ignored.
                launch.Until(() => false, 30);
                UnityEngine.Transform camera = DecoratorMetaPlayer.Instance.View.GameCamera.transform;
                UnityEngine.Vector3 before = camera.position;

                // This drag, from (540, 1500) to (300, 1700), is the one the test name calls the
                // sky: the camera position must come out exactly unchanged.
                Program.Typed("drag 540 1500 300 1700");
                launch.Until(() => false, 60);
                Assert.Equal(before, camera.position);

                Program.Typed("drag 540 300 300 500");
                launch.Until(() => false, 60);
                // The second drag moves the finger 240 left and 200 along y, starting at (540,
                // 300); the camera must move more than 1 toward +x and more than 1 toward −z while
                // its height stays exactly the same, so the pan stays on the ground plane.
                Assert.True(camera.position.x > before.x + 1f);
                Assert.True(camera.position.z < before.z - 1f);
                Assert.Equal(before.y, camera.position.y);
            }
        }

        [Fact]
        public void TheShippedCampaignShowsTheSaleOnEnteringTheZoneUpToItsRepeatCount()
        {
            using (var server = Launch.NewServer())
            {
                string saved;
                using (var first = new Launch(server: server))
                {
                    first.Start();
                    Assert.True(first.Play());
                    Assert.False(UIDialogManager.IsDialogShowing("SaleDialog"));
                    // Past the intro, as the console's "board unlock 1" leaves a player.
                    CUDLR.Console.Run("board unlock 1");
                    saved = first.Persistent;
                }

                // The second launch shows the sale at 50% and closes it; the third is given the
                // first launch's saved string, not the second's, so the one recorded view is not
                // carried in by that string.
                using (var second = new Launch(persistent: saved, server: server))
                {
                    second.Start();
                    Assert.True(second.Play());
                    Assert.True(second.Until(() => UIDialogManager.IsDialogShowing("SaleDialog"), 300));
                    Assert.Equal("50%", UIDialogManager.GetLoadedDialog<SaleDialog>("SaleDialog").PercentText.text);
                    Dlg.Press(UIDialogManager.GetLoadedDialog("SaleDialog"), "CloseButton");
                }

                using (var third = new Launch(persistent: saved, server: server))
                {
                    third.Start();
                    Assert.True(third.Play());
                    // This wait is not asserted: it gives the sale up to 300 to appear, and the
                    // assertions after it expect that it did not.
                    third.Until(() => UIDialogManager.IsDialogShowing("SaleDialog"), 300);
                    Assert.NotNull(DecoratorMetaPlayer.Instance);
                    Assert.False(UIDialogManager.IsDialogShowing("SaleDialog"));
                    Assert.Equal(1, Dlg.Player.campaignTouchpointTracker["LaunchSale_Campaign_meta_entry_any"].numberOfViews);
                }
            }
        }

        // The first board as the player reaches it, on its last move: a swipe that matches but misses the
        // goals loses the level; the lose dialog's close goes back to the zone with a life spent.
        [Fact]
        public void TheFirstBoardLostOnItsLastMoveSpendsALifeAndGoesBackToTheZone()
        {
            using (var launch = new Launch())
            {
                Match3Player player = Views.HudTests.FirstBoard(launch);
                ulong lives = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives);
                // With one move left, the single swap below is the level's last move and ends it
                // out of moves.
                player.State.Board.Hud.Moves.Value = 1;

                Views.Level.Swap(player, 2, 1, 1, 1);
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("M3LoseDialog"), 900));
                Assert.Equal(Match3State.PlayPhase.EndLoseOutOfMoves, player.State.Phase.Value);
                Program.Typed("tap CloseButton");
                // The level entry offers the board again; its close goes back to the zone.
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("LevelEntryDialog"), 300));
                Program.Typed("tap CloseButton");
                Assert.True(launch.Until(() => DecoratorMetaPlayer.Instance != null && !Launch.Loaded("Match3"), 900));
                // Exactly one life is spent, and the board is not recorded as completed.
                Assert.Equal(lives - 1, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
                Assert.False(Dlg.Player.CompletedBoards.ContainsKey("zone01-level-001"));
            }
        }

        [Fact]
        public void WithoutTheServerANewPlayerWaitsAndASavedPlayerPlaysOffline()
        {
            string saved;
            // The online launch exists only to produce a save for the offline launch further down.
            using (var online = new Launch())
            {
                online.Start();
                Assert.True(online.Play());
                saved = online.Persistent;
            }

            using (var fresh = new Launch(withServer: false))
            {
                fresh.Start();
                Assert.True(fresh.Until(() => UIDialogManager.IsDialogShowing("NoInternetDialog"), 900));
                Assert.False(NetworkManager.InternetConnected.Value);
                // The close button's handler is invoked directly; the dialog must be gone right
                // after and then come back on its own within 900, so closing it does not let a new
                // player past the missing server.
                UnityEngine.Object.FindObjectOfType<NoInternetDialog>()._closeButton.onClick.Invoke();
                Assert.False(UIDialogManager.IsDialogShowing("NoInternetDialog"));
                Assert.True(fresh.Until(() => UIDialogManager.IsDialogShowing("NoInternetDialog"), 900));
                // No intro appears and the app stays Loading: a new player without a server and
                // without a save goes no further.
                Assert.Null(Launch.WaitingIntro());
                Assert.Equal(MitosisApp.AppStatus.Loading, MitosisApp.Status);
            }

            using (var offline = new Launch(withServer: false, persistent: saved))
            {
                offline.Start();
                // With the earlier save, the same missing server still lets the player into the
                // zone, with a player ID from that save.
                Assert.True(offline.Play());
                Assert.False(NetworkManager.InternetConnected.Value);
                Assert.False(string.IsNullOrEmpty(Dlg.Player.PlayerID));
                Assert.NotNull(DecoratorMetaPlayer.Instance);
            }
        }

        [Fact]
        public void TypedConsoleCommandsChangeThePlayer()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Play());
                ulong coins = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);

                CUDLR.Console.Run("player inventory Coins 100");
                CUDLR.Console.Run("player inventory Coins -30");
                CUDLR.Console.Run("player data print");

                // 100 and then −30 net +70, e.g. 200 coins become 270, and the printed JSON must
                // show that same amount after "_amount".
                Assert.Equal(coins + 70, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                // The console's last line is taken as the print's output, so the data print has to
                // be the last command run before this read.
                string printed = CUDLR.Console.Lines[CUDLR.Console.Lines.Count - 1];
                Assert.Contains("\"PlayerID\": \"" + Dlg.Player.PlayerID + "\"", printed);
                Assert.Contains("\"_amount\": " + (coins + 70), printed);
            }
        }

        [Fact]
        public void PlayBoardPlaysTheNamedBoard()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Play());

                // The first word after "play board" is the bundle and the second the board, as the
                // bad-name test below shows by failing each one in turn.
                CUDLR.Console.Run("play board m3bzone01 QuickPlay");
                Assert.True(launch.Until(() => Match3Player.Instance != null && Match3Player.Instance.State != null, 900));
                Assert.Equal("QuickPlay", Match3Player.Instance.State.Model.Name);
                Assert.True(Launch.Loaded("Match3"));
                Assert.False(Launch.Loaded("Zone_1"));
            }
        }

        [Fact]
        public void PlayBoardWithABadBundleOrBoardNameAnswersSoAndLeavesTheGame()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Play());

                // One line names a missing board in a real bundle, the other a missing bundle;
                // both must get the same answer as the console's last line.
                foreach (string line in new[] { "play board m3bzone01 Nope", "play board nobundle QuickPlay" })
                {
                    CUDLR.Console.Run(line);
                    Assert.Equal("Bundle or board does not exist.", CUDLR.Console.Lines[CUDLR.Console.Lines.Count - 1]);
                }
                // A wait of 30 gives any scene change from the failed commands time to show; the
                // zone must still be loaded with its meta player.
                launch.Until(() => false, 30);
                Assert.True(Launch.Loaded("Zone_1"));
                Assert.NotNull(DecoratorMetaPlayer.Instance);
            }
        }

        [Fact]
        public void RelaunchLoadsTheGameAgain()
        {
            using (var launch = new Launch())
            {
                // Start returns the MitosisApp, kept here to call Relaunch on it.
                MitosisApp app = launch.Start();
                Assert.True(launch.Play());
                PlayerDataManager before = PlayerDataManager.Instance;

                app.Relaunch();
                // Either status counts as the relaunch having begun, so the check does not depend
                // on which of the two the app passes through.
                Assert.True(launch.Until(() => MitosisApp.Status == MitosisApp.AppStatus.Loading || MitosisApp.Status == MitosisApp.AppStatus.Reloading, 60));
                Assert.True(launch.Play());
                Assert.NotNull(DecoratorMetaPlayer.Instance);
                // A new PlayerDataManager holding the same player ID shows the relaunch rebuilds
                // the manager but reloads the same player.
                Assert.NotSame(before, PlayerDataManager.Instance);
                Assert.Equal(before.GetBasePlayerModel().PlayerID, PlayerDataManager.BasePlayerModel.PlayerID);
            }
        }
    }
}

/*
 * Exercises the ad and promo offers end to end from a played launch, tapping buttons by name
 * through Program.Typed or Dlg.Press and checking rewards, dialogs and the player's ad timestamps.
 * Two tests shape the offers by setting server.GameData to a JSON object before their Launch is
 * created, so the session started by Start reads it. Tappable is the shared probe for whether an
 * offer's button can be pressed at all.
 */
using System;
using Mitosis;
using Xunit;
using Dlg = Game.Tests.Dialogs.Dlg;

namespace Game.Tests.App
{
    // The offers a player meets: the task dialog's ad row, the lose dialog's, the play button's and the
    // level entry's ad offers and the weekend promo's HUD button, reached as host/'s "tap <name>"
    // reaches them.
    public class OfferTests
    {
        // An active, interactable button of that name (or a prefab instance of it), as host's tap finds one.
        static bool Tappable(string name)
        {
            // StartsWith lets a name match instances such as "WatchAdButton(Clone)", and a found
            // button that is not interactable counts as absent; FindObjectsOfType in this form
            // skips inactive objects, so a hidden button is absent too.
            return Array.Exists(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name.StartsWith(name) && b.interactable);
        }

        [Fact]
        public void TheTaskDialogsAdRowGrantsItsRewardAndTheNextOfferWaitsForTheCooldown()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.PlayReturning());
                Dlg.Player.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Lives, 2);
                // The reward is read before the ad is watched and its key turned into an inventory
                // item, so the check works whatever item it is, e.g. a reward of 25 Coins expects
                // the coin total to rise by 25.
                WatchToEarnModel.RewardPackage reward = AdsManager.Instance.GetAdWatchReward();
                var item = MiderelInventoryConstants.KeyFromString(reward.RewardKey);
                ulong before = Dlg.Player.TotalAmount(item);

                Program.Typed("tap TasksButton");
                Program.Typed("tap WatchAdButton");
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 10));
                // The reward dialog must first appear within 10 and then close within 200; the
                // inventory is checked only after it closes.
                Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 200));
                Assert.Equal(before + reward.RewardAmount, Dlg.Player.TotalAmount(item));

                // Opened again within the watch cooldown, the task dialog offers no ad.
                Dlg.Press(UIDialogManager.GetLoadedDialog("TaskDialog"), "CloseButton");
                // A short wait lets the close take effect before the task dialog is opened again.
                launch.Until(() => false, 2);
                Program.Typed("tap TasksButton");
                Assert.False(Tappable("WatchAdButton"));
                // The stored watch timestamp lies 290 to 300 seconds ahead of now, about five
                // minutes; the lower bound leaves room for the time spent since the watch.
                Assert.InRange((Dlg.Player.AdWatchTimestamp - DateTime.UtcNow).TotalSeconds, 290, 300);
            }
        }

        // The first board lost on its last move (as in LaunchTests), swiped as the player does.
        [Fact]
        public void TheLoseDialogsAdGivesTheContinuesMovesAndTheNextLossInTheCooldownOffersNone()
        {
            using (var launch = new Launch())
            {
                Mitosis.MatchThreeGame.Match3Player player = Views.HudTests.FirstBoard(launch);
                var state = player.State;
                state.Board.Hud.Moves.Value = 1;
                Views.Level.Swap(player, 2, 1, 1, 1);
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("M3LoseDialog"), 900));
                Program.Typed("tap WatchAdButton");
                Assert.True(launch.Until(() => state.Phase.Value == Mitosis.MatchThreeGame.Match3State.PlayPhase.WaitingForStaticMove, 300));
                // The ad puts the board back to waiting for a move with 5 moves, and the lose
                // dialog is closed.
                Assert.Equal(5, state.Board.Hud.Moves.Value);
                Assert.False(UIDialogManager.IsDialogShowing("M3LoseDialog"));

                state.Board.Hud.Moves.Value = 1;
                // The second loss uses the board's first valid move from MoveList instead of a
                // fixed swap, since the board has changed since the first swap and a fixed pair of
                // cells may no longer make a move.
                Mitosis.MatchThreeGame.ValidMove move = state.MoveList[0];
                Views.Level.Swap(player, move.First.Row, move.First.Col, move.Second.Row, move.Second.Col);
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("M3LoseDialog"), 900));
                // The lose dialog's Watch2EarnChunk child is inactive this time, so no ad is
                // offered.
                Assert.False(UIDialogManager.GetLoadedDialog("M3LoseDialog").transform.Find("Watch2EarnChunk").gameObject.activeSelf);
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
                    ulong coins = Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);

                    // The play button brings up the offer dialog before the level entry, titled
                    // "REVENGE!" here.
                    Program.Typed("tap HudPlayButton");
                    var offer = UIDialogManager.GetLoadedDialog<WatchToEarnDialog>("Watch2EarnDialog");
                    Assert.True(offer.IsDialogShowing());
                    Assert.Equal("REVENGE!", offer.Title.text);
                    Dlg.Press(offer, "CloseButton");
                    Assert.True(UIDialogManager.IsDialogShowing("LevelEntryDialog"));
                    // Dismissing stores a timestamp 50 to 60 seconds ahead of now.
                    Assert.InRange((Dlg.Player.AdDismissTimestamp - DateTime.UtcNow).TotalSeconds, 50, 60);

                    Program.Typed("tap FloaterButton");
                    // The floater reuses the same dialog object, now titled "FREE COINS!", which
                    // is why the earlier offer reference is read again.
                    Assert.Equal("FREE COINS!", offer.Title.text);
                    Program.Typed("tap WatchButton");
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 10));
                    Assert.False(UIDialogManager.IsDialogShowing("Watch2EarnFloaterDialog"));
                    Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 200));
                    // With 25 Coins as the only reward in the game data, the total rises by
                    // exactly 25.
                    Assert.Equal(coins + 25, Dlg.Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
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

                // The flag is flipped on the same JObject after the first launch is disposed, so
                // the second launch on this server reads forceEnabled false with every other promo
                // setting unchanged.
                server.GameData["store"]["weekendPromo"]["forceEnabled"] = false;
                using (var launch = new Launch(server: server))
                {
                    launch.Start();
                    Assert.True(launch.PlayReturning());
                    launch.Until(() => false, 2);
                    // After a wait of 2 the cake button must not be tappable, whether it is
                    // missing, inactive or not interactable.
                    Assert.False(Tappable("PromoCakeButton"));
                }
            }
        }
    }
}

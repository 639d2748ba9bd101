/*
 * Each test launches the app, opens the first board through typed host lines and drives the HUD by
 * typing "tap" and "drag" lines, so the clicks reach the buttons as a player's would. FirstBoard
 * sets up the inventory, unlocks the board, waits for the level to accept a move and settles it.
 * Until waits on the model's phase. The assertions then read three things together: the model's
 * boost totals, the player's inventory and the HUD's texts and button states.
 */
using System.Collections.Generic;
using Game.Tests.App;
using Game.Tests.Dialogs;
using Mitosis;
using Mitosis.MatchThreeGame;
using UnityEngine;
using Xunit;
using Item = MiderelInventoryConstants.InventoryItemType;

namespace Game.Tests.Views
{
    // The level HUD's boost buttons as a player reaches them from host: the launch, typed lines
    // ("player inventory <item> <n>", "board unlock 1") and taps on the Match3 scene's buttons.
    public class HudTests
    {
        /// <summary>
        /// The inventory lines run before "board unlock 1", so the boosts are already owned when
        /// the HUD first reads them. The level counts as reached only once the singleton player has
        /// a state waiting for a static move, with a limit of 900. It is settled before it is
        /// returned.
        /// </summary>
        internal static Match3Player FirstBoard(Launch launch, params string[] typed)
        {
            launch.Start();
            Assert.True(launch.Play());
            foreach (string line in typed) Program.Typed(line);
            Program.Typed("board unlock 1");
            Assert.True(launch.Until(() => Match3Player.Instance != null && Match3Player.Instance.State != null
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove, 900));
            Level.Settle(Match3Player.Instance);
            return Match3Player.Instance;
        }

        /// <summary>
        /// Both conditions are needed: a phase that has only been requested but not yet applied
        /// still sits in PendingPhase, and this wait does not accept it. The failure message names
        /// the phase that never came.
        /// </summary>
        static void Until(Match3State state, Match3State.PlayPhase phase)
        {
            Assert.True(StandInPlayer.RunUntil(() => state.Phase.Value == phase && state.PendingPhase.Value == Match3State.PlayPhase.None, 60), "no " + phase);
        }

        [Fact]
        public void TheShuffleButtonArmsTheBoostAndATapOnTheBoardShufflesIt()
        {
            using (var launch = new Launch())
            {
                // Two shuffle boosts are owned, so the count reads "2" and one can be spent with
                // one left.
                Match3Player player = FirstBoard(launch, "player inventory shuffle_boost 2");
                Match3State state = player.State;
                HudView hud = player.View.Hud;
                Assert.Equal("2", hud.ShuffleCount.text);

                Program.Typed("tap ShuffleButton");
                // Tapping the shuffle button only arms the boost: the phase changes and the scrim
                // covers the board, but nothing is shuffled until the board is tapped.
                Until(state, Match3State.PlayPhase.StartShuffleBoost);
                Assert.True(player.View.Scrim.gameObject.activeSelf);
                Program.Typed("tap BoardButton");
                Level.Settle(player);

                Assert.Equal(1, state.TotalShuffleBoost);
                // Cell (1, 0) serves as a sample that the shuffle marked the board's gems.
                Assert.True(state.Board.Cells[1, 0].Gem.WasShuffled);
                // One boost is spent from the inventory: 2 becomes 1, and the HUD count follows
                // it.
                Assert.Equal(1UL, Dlg.Player.Amount(Item.Shuffle_Boost));
                Assert.Equal("1", hud.ShuffleCount.text);
                Assert.False(hud.BoardButton.activeSelf);
                // The boost left can be armed again.
                Assert.True(hud.ShuffleButton.interactable);
                Assert.False(hud.ShuffleDeactivateButton.gameObject.activeSelf);
                Level.AssertViewsFollowTheBoard(player);
            }
        }

        [Fact]
        public void TheBoardButtonIsThereOnlyInTheBoostAndTheDeactivateButtonCancelsItUnspent()
        {
            using (var launch = new Launch())
            {
                Match3Player player = FirstBoard(launch, "player inventory shuffle_boost 1");
                Match3State state = player.State;
                HudView hud = player.View.Hud;
                // With the boost not armed, neither the board button nor the deactivate button is
                // shown.
                Assert.False(hud.BoardButton.activeSelf);
                Assert.False(hud.ShuffleDeactivateButton.gameObject.activeSelf);
                // A tap on the hidden board button changes nothing, so no shuffle is counted.
                Program.Typed("tap BoardButton");
                Level.Settle(player);
                Assert.Equal(0, state.TotalShuffleBoost);

                Program.Typed("tap ShuffleButton");
                Until(state, Match3State.PlayPhase.StartShuffleBoost);
                // While the boost is armed, its own button cannot be tapped again.
                Assert.False(hud.ShuffleButton.interactable);
                Program.Typed("tap ShuffleDeactivateButton");
                Level.Settle(player);

                Assert.Equal(0, state.TotalShuffleBoost);
                Assert.Equal(1UL, Dlg.Player.Amount(Item.Shuffle_Boost));
                Assert.True(hud.ShuffleButton.interactable);
                Assert.False(hud.ShuffleDeactivateButton.gameObject.activeSelf);
                Assert.False(hud.BoardButton.activeSelf);
                // The scrim may take frames to hide, so this waits up to 30 for it.
                Assert.True(StandInPlayer.RunUntil(() => !player.View.Scrim.gameObject.activeSelf, 30));
            }
        }

        [Fact]
        public void TheSlingshotButtonArmsTheBoostAndATouchedGemIsShot()
        {
            using (var launch = new Launch())
            {
                Match3Player player = FirstBoard(launch, "player inventory slingshot_boost 1");
                Match3State state = player.State;
                Assert.Equal("1", player.View.Hud.SlingshotCount.text);

                Program.Typed("tap SlingshotButton");
                Until(state, Match3State.PlayPhase.StartSlingshotBoost);
                GemElement shot = state.Board.Cells[4, 4].Gem;
                Vector3 at = Level.OnScreen(player, 4, 4);
                // A drag whose start and end are the same point acts as a touch on cell (4, 4).
                Program.Typed(System.FormattableString.Invariant($"drag {at.x} {at.y} {at.x} {at.y}"));
                Level.Settle(player);

                Assert.Equal(1, state.TotalSlingshotBoost);
                // The shot gem is gone from its cell, so a different gem now sits there.
                Assert.NotSame(shot, state.Board.Cells[4, 4].Gem);
                Assert.Equal(0UL, Dlg.Player.Amount(Item.Slingshot_Boost));
                // With the last slingshot spent, the count shows "+", the same mark as for a
                // player who owns none.
                Assert.Equal("+", player.View.Hud.SlingshotCount.text);
            }
        }

        [Fact]
        public void WithoutBoostsTheButtonsAskTheStoreForTheirContexts()
        {
            var logged = new List<string>();
            // Every log message is kept, so the store's message for an unknown context can be
            // found afterwards. The handler is removed in finally so it does not outlive the test.
            Application.LogCallback record = (text, stack, type) => logged.Add(text);
            Application.logMessageReceived += record;
            try
            {
                using (var launch = new Launch())
                {
                    Match3Player player = FirstBoard(launch);
                    Assert.Equal("+", player.View.Hud.ShuffleCount.text);
                    foreach (string context in new[] { "Shuffles", "Slingshots" })
                    {
                        Program.Typed(context == "Shuffles" ? "tap ShuffleButton" : "tap SlingshotButton");
                        // Two frames give the tap time to act; the phase must still be waiting for
                        // a move, because with nothing owned no boost is armed.
                        Engine.Frames(2);
                        Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, player.State.Phase.Value);
                        // A context the store data lacks is answered as none of that name.
                        if (StoreManager.TryGetContext(context) == null)
                            Assert.Contains("[StoreManager] Show: Context not found: " + context, logged);
                        else
                        {
                            Assert.True(UIDialogManager.IsDialogShowing("CombinedStoreDialog"));
                            UIDialogManager.CloseDialog("CombinedStoreDialog");
                        }
                    }
                }
            }
            finally { Application.logMessageReceived -= record; }
        }
    }
}

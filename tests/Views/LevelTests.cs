/*
 * Each test builds a board from rows of letters, starts it through Level.Start, plays it with
 * Level.Swap and Level.Settle (or calls the state's methods directly), and then checks the model's
 * phase, moves and totals against the HUD texts and the dialogs. The end of a level is reached in
 * steps. The model first reaches an end phase. A dialog then shows. Only pressing that dialog's
 * button raises GameOverEvent with the result. Most tests also check that every gem's view sits
 * under its cell's anchor.
 */
using Game.Tests.MatchThree;
using Mitosis.MatchThreeGame;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    public class LevelTests
    {
        /// <summary>
        /// Swapping (2, 1) with (1, 1) moves the red up into row 1, which becomes "R R R B": three
        /// reds in a row. Swapping (3, 0) with (3, 1) instead gives "B G Y O" with no line in any
        /// row or column.
        /// </summary>
        static readonly string[] Rows =
        {
            "E E E E",
            "R G R B",
            "B R G Y",
            "G B Y O",
        };

        [Fact]
        public void ASwapCollectsTheGoalAndTheWonLevelEndsFromTheWinDialog()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 5, new[] { "CollectGems:Red:3" }));
            Match3Constants.GameResults? results = null;
            player.GameOverEvent += r => results = r;
            Assert.Equal("5", player.View.Hud.MovesText.text);
            Level.AssertViewsFollowTheBoard(player);

            Level.Swap(player, 2, 1, 1, 1);
            // The move is taken from the count as soon as the swap ends, before the match has
            // settled: 5 becomes 4 and the HUD shows it.
            Assert.True(StandInPlayer.RunUntil(() => !Level.Selector(player).IsSwapInProgress, 60));
            Assert.Equal(4, player.State.Board.Hud.Moves.Value);
            Assert.Equal("4", player.View.Hud.MovesText.text);
            Assert.Equal(1, player.State.TotalMovesMade);

            // The reds fly to the goal; the moves left become bombs in the finale and go off.
            Level.Settle(player);
            Assert.Equal(Match3State.PlayPhase.EndWin, player.State.Phase.Value);
            Assert.True(player.View.Effects.CheckVisualsComplete());
            Assert.Equal(0, player.State.Board.Hud.GoalAmounts[0].Value);
            Assert.Equal("0", player.View.Hud.HudGoal1a.CountText.text);
            Assert.Equal(0, player.State.Board.Hud.Moves.Value);
            Level.AssertViewsFollowTheBoard(player);
            // Winning does not raise GameOverEvent yet; the result only arrives once the win
            // dialog's next button is pressed.
            Assert.Null(results);

            var exceptions = new System.Collections.Generic.List<string>();
            // Only exceptions are kept, so other log output from the dialog does not fail the
            // test.
            Application.LogCallback record = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            Application.logMessageReceived += record;
            try
            {
                Assert.True(StandInPlayer.RunUntil(() => UIDialogManager.GetLoadedDialog("M3WinDialog") != null, 60));
                // The three stars fill one after another.
                var win = (M3WinDialog)UIDialogManager.GetLoadedDialog("M3WinDialog");
                // The board from Level.Board sets the star scores at 10, 20 and 30, so the
                // finale's score reaches all three stars.
                Assert.True(StandInPlayer.RunUntil(() => win.Star3.Fill.fillAmount == 1f, 120));
                Assert.Equal(1f, win.Star1.Fill.fillAmount);
                Assert.Empty(exceptions);
            }
            finally { Application.logMessageReceived -= record; }
            Level.Press("M3WinDialog", "NextButton");
            Assert.Equal(Match3Constants.GameResults.ResultType.Winner, results.Value.Result);
            Assert.Equal(player.State.Board.Hud.Score.Value, results.Value.Score);
            Assert.True(results.Value.Score > 0);
        }

        [Fact]
        public void AWinThatReachesOnlyTheBronzeScoreEarnsOneStar()
        {
            // The silver and gold scores are out of reach, so only the bronze score of 10 is met.
            Match3Player player = Level.Start(M3.Board(Rows, 5, new[] { "CollectGems:Red:3" }, extra: "{\"Visuals\": {}, \"BronzeScore\": 10, \"SilverScore\": 100000, \"GoldScore\": 200000}"));
            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.True(StandInPlayer.RunUntil(() => UIDialogManager.GetLoadedDialog("M3WinDialog") != null, 60));
            // The finale's reaction text is what marks this one-star win.
            Assert.Equal("Nice!", UIDialogManager.GetLoadedDialog<M3FinaleMiderel>("M3FinaleMiderel").ReactionText.text);
        }

        [Fact]
        public void ASwipeThatMatchesNothingIsSwappedBackAndCostsNoMove()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 5, new[] { "CollectGems:Red:3" }));
            string before = string.Join(" ", M3.Gems(player.State.Board));

            Level.Swap(player, 3, 0, 3, 1);
            // Right after the three swipe frames, the swap animation is still running.
            Assert.True(Level.Selector(player).IsSwapInProgress);
            Level.Settle(player);
            // The board string is unchanged, no move was spent and no move was counted, so the
            // swap was undone.
            Assert.Equal(before, string.Join(" ", M3.Gems(player.State.Board)));
            Assert.Equal(5, player.State.Board.Hud.Moves.Value);
            Assert.Equal(0, player.State.TotalMovesMade);
            Level.AssertViewsFollowTheBoard(player);
        }

        [Fact]
        public void WhileThePiggyBankCampaignRunsAWonLevelBanksItsCoinsBeforeTheWinDialog()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 5, new[] { "CollectGems:Red:3" }));
            // The campaign as the session sets it from the server's store data.
            PiggyBankManager.SetServerData(new Mitosis.PiggyBankServerData { forceEnabled = true, startDate = System.DateTime.UtcNow.AddDays(-1), endDate = System.DateTime.UtcNow.AddDays(1), multiplier = 2, maxCoinCount = 10000 });

            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.True(StandInPlayer.RunUntil(() => UIDialogManager.IsDialogShowing("M3PiggyBank"), 60));
            // The bank receives the level's coins times the campaign's multiplier of 2: for
            // example, 7 coins from bombs and stars put 14 into the bank.
            int coins = player.State.CoinsFromBombs + player.State.CoinsFromStars;
            Assert.True(coins > 0);
            Assert.Equal((ulong)(2 * coins), Dialogs.Dlg.Player.Amount(MiderelInventoryConstants.InventoryItemType.Piggy_Bank_Coins));
            // While the piggy bank dialog shows, the win dialog has not been loaded yet.
            Assert.Null(UIDialogManager.GetLoadedDialog("M3WinDialog"));

            // With no animator callbacks the dialog closes on its own safety time and the win dialog follows.
            Assert.True(StandInPlayer.RunUntil(() => UIDialogManager.IsDialogShowing("M3WinDialog"), 600));
            Assert.False(UIDialogManager.IsDialogShowing("M3PiggyBank"));
        }

        [Fact]
        public void WhenTheMovesRunOutTheLoseDialogEndsTheLevelLost()
        {
            // The board has no purple gem and only one move, so the single swap spends the last
            // move and the goal is still unmet.
            Match3Player player = Level.Start(Level.Board(Rows, 1, new[] { "CollectGems:Purple:5" }));
            Match3Constants.GameResults? results = null;
            player.GameOverEvent += r => results = r;

            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(Match3State.PlayPhase.EndLoseOutOfMoves, player.State.Phase.Value);
            Assert.Equal(0, player.State.Board.Hud.Moves.Value);
            Assert.Null(results);

            // The lose dialog's close button is what finally reports the loss.
            Level.Press("M3LoseDialog", "CloseButton");
            Assert.Equal(Match3Constants.GameResults.ResultType.Loser, results.Value.Result);
        }

        [Fact]
        public void ABoardWhoseChainedGemsCannotMoveEndsOutOfShuffles()
        {
            // Every gem in rows 1 to 3 carries the "c" suffix, and the level is already lost right
            // after Start, with no swipe made.
            Match3Player player = Level.Start(Level.Board(new[] { "E E E E", "Rc Gc Bc Rc", "Gc Bc Rc Gc", "Bc Rc Gc Bc" }, 5, new[] { "CollectGems:Red:3" }));
            Assert.Equal(Match3State.PlayPhase.EndLoseOutOfShuffles, player.State.Phase.Value);
        }

        [Fact]
        public void MovesBoughtAfterALossLetPlayGoOn()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 1, new[] { "CollectGems:Purple:5" }));
            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(Match3State.PlayPhase.EndLoseOutOfMoves, player.State.Phase.Value);

            // Buying five moves after the loss puts the level back to waiting for a move, with the
            // HUD, the option button and the move list usable again.
            player.OnExtraMovesPurchased(5);
            Level.Settle(player);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, player.State.Phase.Value);
            Assert.Equal("5", player.View.Hud.MovesText.text);
            Assert.True(player.View.UI.OptionButton.interactable);
            Assert.True(player.State.MoveList.HasMoves);
        }

        [Fact]
        public void ABoardWithoutMovesIsShuffledByTheGemLayer()
        {
            // No swap on these rows makes a line, so the level shuffles the gems while it starts.
            // Cell (0, 0) is checked as a sample of that shuffle.
            Match3Player player = Level.Start(Level.Board(new[] { "R G B R", "G B R G", "B R G B" }, 5, new[] { "CollectGems:Purple:5" }));

            Assert.True(player.State.MoveList.HasMoves);
            Assert.True(player.State.Board.Cells[0, 0].Gem.WasShuffled);
            Level.AssertViewsFollowTheBoard(player);
        }

        [Fact]
        public void AFilledWidgetPlaysItsTriggerAndItsGemsLandAsViews()
        {
            // Swapping (2, 0) with (2, 1) stacks reds in column 0 at rows 1 to 3. This fills the
            // widget's three-red goal, and the widget then turns gems into the spawned kind.
            Match3Player player = Level.Start(M3.Board(new[] { "Y B O P", "R G P B", "G R B O", "R Y Y G" }, 10, null, false,
                @"{ Visuals: {}, Widgets: [ { Name: 'Cannon', Effect: 'TransformGems', Amount: 2, SpawnGemName: 'RadialBomb',
                Goal: { Type: 'CollectGems', Name: 'Red', Amount: 3 } } ] }"));
            WidgetElement widget = player.State.Board.Widgets[0];
            WidgetView view = player.View.Board.WidgetsByRuid[widget.Ruid];
            bool finished = false;
            view.WidgetFinishedEvent += () => finished = true;

            Level.Swap(player, 2, 0, 2, 1);
            Level.Settle(player);

            Assert.True(widget.HasBeenTriggered);
            Assert.False(widget.IsInProcess);
            // The view played its trigger and, as the widget triggers more than once, counts down
            // its next three.
            Assert.True(finished);
            Assert.Equal("3", view.CountdownText.text);
            // This counts the X letters in the board's gem string. Splitting on X gives one more
            // piece than there are X letters, so two X letters give a length of 3.
            Assert.Equal(2, string.Join(" ", M3.Gems(player.State.Board)).Split('X').Length - 1);
            Level.AssertViewsFollowTheBoard(player);
        }

        [Theory]
        [InlineData("B O P G Y")]
        // The ice at (3, 1) breaks first, and its pooled fatigue effect is reused for the chain.
        [InlineData("B Oi P G Y")]
        public void AChainedBoxSwipedOpenBreaksItsBoxThenItsChain(string lastRow)
        {
            // The greens' line breaks both boxes; the freed reds' line hits (1, 3)'s chain while its
            // box still stands, and the chain's hit waits for the box to open.
            BoardModel board = BoardGoalTests.ChainedBoxBoard(lastRow: lastRow);
            // An empty visuals model is set on the board, as Level.Board does through "Visuals":
            // {}.
            board.Visuals = new BoardVisualsModel();
            Match3Player player = Level.Start(board);
            // The gem at (1, 3) is kept so it can still be found after its box and chain are gone.
            GemElement chained = player.State.Board.Cells[1, 3].Gem;
            var exceptions = new System.Collections.Generic.List<string>();
            Application.LogCallback record = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            Application.logMessageReceived += record;
            try
            {
                Level.Swap(player, 2, 3, 3, 3);
                Level.Settle(player);
            }
            finally { Application.logMessageReceived -= record; }

            Assert.Empty(exceptions);
            // The chained gem still has a view, so it stayed on the board while losing both its
            // box and its chain.
            Assert.True(player.View.Board.GemLayerView.GemsByRuid.ContainsKey(chained.Ruid));
            Assert.Null(chained.Box);
            Assert.Null(chained.Chain);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, player.State.Phase.Value);
            Level.AssertViewsFollowTheBoard(player);
        }

        [Fact]
        public void ARestartedLevelIsBuiltAgainAndPlaysAndAQuitEndsIt()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 5, new[] { "CollectGems:Purple:5" }));
            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(4, player.State.Board.Hud.Moves.Value);
            BoardView before = player.View.Board;

            var task = new Mitosis.RestartMatch3Task("Restart", null);
            task.Start();
            Assert.True(StandInPlayer.RunUntil(() => task.Status == Mitosis.TaskUtil.Status.Finished, 10));
            Level.Settle(player);
            // Unity's == reports a destroyed object as null, so this shows that the old board view
            // was destroyed by the restart.
            Assert.True(before == null);
            Assert.Equal(5, player.State.Board.Hud.Moves.Value);
            Assert.Equal("5", player.View.Hud.MovesText.text);
            Level.AssertViewsFollowTheBoard(player);
            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(4, player.State.Board.Hud.Moves.Value);

            Match3Constants.GameResults? results = null;
            player.GameOverEvent += r => results = r;
            // A quit raises GameOverEvent at once, with no dialog in between.
            player.OnPlayerQuit();
            Assert.Equal(Match3Constants.GameResults.ResultType.Quit, results.Value.Result);
        }

        [Fact]
        public void BoostsShuffleTheBoardAndShootAGemUnderTheScrim()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 5, new[] { "CollectGems:Purple:5" }));
            Match3State state = player.State;
            // The boosts are set straight on the HUD values rather than through the inventory.
            state.Board.Hud.ShuffleBoosts.Value = 1;
            state.Board.Hud.SlingshotBoosts.Value = 1;

            // The state's own methods are called here in place of button taps; the shuffle is only
            // executed after the armed phase has been reached.
            state.StartShuffleBoost();
            Assert.True(StandInPlayer.RunUntil(() => state.Phase.Value == Match3State.PlayPhase.StartShuffleBoost, 30));
            Assert.True(player.View.Scrim.gameObject.activeSelf);
            state.ExecuteBoostShuffle();
            Level.Settle(player);
            Assert.Equal(1, state.TotalShuffleBoost);
            // With the only shuffle boost spent, the count shows "+".
            Assert.Equal("+", player.View.Hud.ShuffleCount.text);
            Level.AssertViewsFollowTheBoard(player);

            state.StartSlingshotBoost();
            Assert.True(StandInPlayer.RunUntil(() => state.Phase.Value == Match3State.PlayPhase.StartSlingshotBoost, 30));
            GemElement shot = state.Board.Cells[1, 0].Gem;
            state.ExecuteSlingshot(shot);
            Level.Settle(player);
            Assert.NotSame(shot, state.Board.Cells[1, 0].Gem);
            Assert.Equal(1, state.TotalSlingshotBoost);
            // Neither boost costs a move, so the count stays at the starting 5.
            Assert.Equal(5, state.Board.Hud.Moves.Value);
            Assert.False(player.View.Scrim.gameObject.activeSelf);
            Level.AssertViewsFollowTheBoard(player);
        }
    }
}

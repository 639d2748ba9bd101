using Mitosis.MatchThreeGame;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    public class LevelTests
    {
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
            Assert.Null(results);

            Assert.True(StandInPlayer.RunUntil(() => UIDialogManager.GetLoadedDialog("M3WinDialog") != null, 60));
            Level.Press("M3WinDialog", "NextButton");
            Assert.Equal(Match3Constants.GameResults.ResultType.Winner, results.Value.Result);
            Assert.Equal(player.State.Board.Hud.Score.Value, results.Value.Score);
            Assert.True(results.Value.Score > 0);
        }

        [Fact]
        public void WhenTheMovesRunOutTheLoseDialogEndsTheLevelLost()
        {
            Match3Player player = Level.Start(Level.Board(Rows, 1, new[] { "CollectGems:Purple:5" }));
            Match3Constants.GameResults? results = null;
            player.GameOverEvent += r => results = r;

            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(Match3State.PlayPhase.EndLoseOutOfMoves, player.State.Phase.Value);
            Assert.Equal(0, player.State.Board.Hud.Moves.Value);
            Assert.Null(results);

            Level.Press("M3LoseDialog", "CloseButton");
            Assert.Equal(Match3Constants.GameResults.ResultType.Loser, results.Value.Result);
        }
    }
}

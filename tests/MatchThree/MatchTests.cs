using Mitosis.MatchThreeGame;
using Xunit;

namespace Game.Tests.MatchThree
{
    public class MatchTests
    {
        public MatchTests()
        {
            M3.Fresh();
        }

        [Fact]
        public void SwapMakingALineOfThreeRemovesItScoresAndCascades()
        {
            Match3State state = M3.Start(M3.Board(new[]
            {
                "Y B O P",
                "R G P B",
                "G R B O",
                "R Y Y G",
            }));
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, state.Phase.Value);

            Assert.True(M3.Swap(state, 2, 0, 2, 1));
            M3.Settle(state);

            // The reds in column 0 go, the yellow above falls into line with the yellows of the
            // bottom row, and that line goes too: two lines of three at 20 points a gem. Gems
            // beside the emptied column slide down into it.
            string board = string.Join(" ", M3.Gems(state.Board));
            Assert.DoesNotContain("R", board);
            Assert.DoesNotContain("Y", board);
            Assert.Equal(10, board.Replace(".", "").Replace(" ", "").Length);
            Assert.Equal(120, state.Board.Hud.Score.Value);
            Assert.Equal(9, state.Board.Hud.Moves.Value);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, state.Phase.Value);
        }
        [Fact]
        public void SwapThatMatchesNothingIsRefused()
        {
            string[] rows = { "Y B O P", "R G P B", "G R B O", "R Y Y G" };
            Match3State state = M3.Start(M3.Board(rows));

            Assert.False(M3.Swap(state, 0, 0, 0, 1));
            Assert.Null(state.Move);
            Assert.Equal(rows, M3.Gems(state.Board));
            Assert.Equal(10, state.Board.Hud.Moves.Value);
            Assert.False(state.Board.Cells[0, 0].IsLocked);
        }

        [Theory]
        // A line of four along a row makes the rule's first bomb (horizontal), down a column its
        // second (vertical); five make a rainbow; an L makes a radial bomb. Each at the cell the
        // moved gem landed in, scoring its gems times the rule's multiplier.
        [InlineData(new[] { "B O P Y", "G P R B", "R R G R" }, 1, 2, 2, 2, 160, new[] { "B O P Y", "G P G B", ". . H ." })]
        [InlineData(new[] { "B R O", "O R Y", "Y G R", "G R P" }, 2, 1, 2, 2, 160, new[] { "B . O", "O . Y", "Y V G", "G . P" })]
        [InlineData(new[] { "B O P Y B", "G P R B O", "R R G R R" }, 1, 2, 2, 2, 300, new[] { "B O P Y B", "G P G B O", ". . W . ." })]
        [InlineData(new[] { "B R O Y", "G R P B", "R O R R" }, 2, 0, 2, 1, 200, new[] { "B . O Y", "G . P B", "O X . ." })]
        public void LongerLinesAndShapesMakeTheirBombs(string[] rows, int row1, int col1, int row2, int col2, int score, string[] after)
        {
            Match3State state = M3.Start(M3.Board(rows));

            Assert.True(M3.Swap(state, row1, col1, row2, col2));

            // The board as the move leaves it, before anything falls (H, V, W, X: the bombs).
            Assert.Equal(after, M3.Gems(state.Board));
            Assert.Equal(score, state.Board.Hud.Score.Value);
        }

        [Fact]
        public void BombsClearTheirShapeAndSetOffTheBombsTheyHit()
        {
            // A double-tapped horizontal bomb clears its row; the vertical bomb it hits clears
            // its column.
            Match3State state = M3.Start(M3.Board(new[]
            {
                "B O P Y",
                "G R O B",
                "Y H V G",
                "R B G O",
            }));
            Assert.True(M3.DoubleTap(state, 2, 1));
            Assert.Equal(new[] { "B O . Y", "G R . B", ". . . .", "R B . O" }, M3.Gems(state.Board));
            // Two bombs at 50, five gems at 20.
            Assert.Equal(200, state.Board.Hud.Score.Value);

            // A radial bomb clears the five by five square around it but its corners.
            M3.Fresh();
            state = M3.Start(M3.Board(new[]
            {
                "R G B R G",
                "B O P B O",
                "Y R X Y R",
                "G B O G B",
                "O Y R O Y",
            }));
            Assert.True(M3.DoubleTap(state, 2, 2));
            Assert.Equal(new[] { "R . . . G", ". . . . .", ". . . . .", ". . . . .", "O . . . Y" }, M3.Gems(state.Board));
        }

        [Fact]
        public void RainbowSwappedWithAGemClearsThatColorAndTwoBombsMerge()
        {
            Match3State state = M3.Start(M3.Board(new[]
            {
                "B O P Y",
                "G W R B",
                "R Y B O",
                "Y G R P",
            }));
            Assert.True(M3.Swap(state, 1, 1, 1, 2));
            Assert.Equal(new[] { "B O P Y", "G . . B", ". Y B O", "Y G . P" }, M3.Gems(state.Board));

            // Two linear bombs swapped together blast their row and their column.
            M3.Fresh();
            state = M3.Start(M3.Board(new[]
            {
                "B O P Y",
                "G H V B",
                "R Y B O",
                "Y G R P",
            }));
            Assert.True(M3.Swap(state, 1, 1, 1, 2));
            Assert.Equal(new[] { "B O . Y", ". . . .", "R Y . O", "Y G . P" }, M3.Gems(state.Board));
        }

    }
}

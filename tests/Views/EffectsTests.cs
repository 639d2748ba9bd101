using Game.Tests.MatchThree;
using Mitosis.MatchThreeGame;
using Xunit;

namespace Game.Tests.Views
{
    // The effects make the board's changes as they finish; a move played through the views leaves
    // the same gems, score and moves as the model alone (boards without emitters, so no new gems
    // are drawn; where a gem slides in beside a hole depends on when the hole opens, so only which
    // gems are left is compared).
    public class EffectsTests
    {
        [Theory]
        // a line of four makes a horizontal bomb; five make a rainbow bomb
        [InlineData(new[] { "B O P Y", "G P R B", "R R G R" }, 1, 2, 2, 2)]
        [InlineData(new[] { "B O P Y B", "G P R B O", "R R G R R" }, 1, 2, 2, 2)]
        // two bombs merge and go off; a rainbow bomb swapped with a gem beams every gem of its color
        [InlineData(new[] { "H V B O", "G P R B", "R O G Y" }, 0, 0, 0, 1)]
        [InlineData(new[] { "W R O Y", "G P R B", "R O G R" }, 0, 0, 0, 1)]
        // a gem under ice in the line loses its ice and stays; a box takes a hit
        [InlineData(new[] { "R Ri G R", "B O R Y", "G Y B O" }, 1, 2, 0, 2)]
        [InlineData(new[] { "R R G R", "B Ob R Y", "G Y B O" }, 1, 2, 0, 2)]
        // digs under the matched gems are dug; on a carpet board the carpet spreads from a covered
        // cell of the match
        [InlineData(new[] { "R Rd G Rd", "B O R Y", "G Y B O" }, 1, 2, 0, 2)]
        [InlineData(new[] { "Rd R G R", "B O R Y", "G Y B O" }, 1, 2, 0, 2, true)]
        public void AMovePlayedThroughTheViewsEndsAsTheModelAloneEndsIt(string[] rows, int row1, int col1, int row2, int col2, bool carpet = false)
        {
            string[] goals = { "CollectGems:Purple:9" };
            M3.Fresh();
            Match3State model = M3.Start(Level.Board(rows, 5, goals, carpet));
            Assert.True(M3.Swap(model, row1, col1, row2, col2));
            M3.Settle(model);

            Match3Player player = Level.Start(Level.Board(rows, 5, goals, carpet));
            Level.Swap(player, row1, col1, row2, col2);
            Level.Settle(player);

            Assert.Equal(Left(model), Left(player.State));
            Assert.Equal(Dug(model), Dug(player.State));
            Assert.Equal(model.Board.Hud.Score.Value, player.State.Board.Hud.Score.Value);
            Assert.Equal(4, player.State.Board.Hud.Moves.Value);
            Assert.True(player.View.Effects.CheckVisualsComplete());
            Level.AssertViewsFollowTheBoard(player);
        }

        // Each cell's dig HP and carpet, as the model has them.
        static string Dug(Match3State state)
        {
            var cells = new System.Text.StringBuilder();
            BoardState board = state.Board;
            for (int row = 0; row < board.Rows; row++)
            {
                for (int col = 0; col < board.Columns; col++)
                {
                    cells.Append(board.Digs[row, col] == null ? "-" : board.Digs[row, col].CurrentHP.ToString());
                    cells.Append(board.Carpets != null && board.Carpets[row, col].Covered ? "c" : " ");
                }
            }
            return cells.ToString();
        }

        static string Left(Match3State state)
        {
            char[] gems = string.Concat(M3.Gems(state.Board)).Replace(" ", "").Replace(".", "").ToCharArray();
            System.Array.Sort(gems);
            return new string(gems);
        }
    }
}

using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// Deals the free gems of a board out again at random: gems under blockers, in locked cells or
	/// marked NotShuffled stay where they are. A deal makes no line on its own, and deals are
	/// retried until the moves on the board fall within the board's MinMatchShuffle and
	/// MaxMatchShuffle for the difficulty, keeping the last deal when no try does.
	/// </summary>
	public static class BoardShuffler
	{
		private const int MAX_ATTEMPTS = 20;

		public static void Shuffle(BoardState state)
		{
			List<GemElement> gems = new List<GemElement>();
			List<CellCoord> coords = new List<CellCoord>();

			for (int row = 0; row < state.Rows; ++row)
			{
				for (int col = 0; col < state.Columns; ++col)
				{
					CellElement cell = state.Cells[row, col];
					GemElement gem = cell.Gem;
					if (gem == null)
					{
						continue;
					}

					gem.WasShuffled = false;
					if (cell.IsContainer && !cell.IsLocked && gem.IsStatic && !gem.IsPendingDestruction &&
						gem.TryGetNextBlocker() == null && !gem.Data.HasProperty(Match3.GemProperties.NotShuffled))
					{
						gems.Add(gem);
						coords.Add(cell.Coord);
					}
				}
			}

			int minMoves = state.Model.MinMatchShuffle[(int)state.Difficulty];
			int maxMoves = state.Model.MaxMatchShuffle[(int)state.Difficulty];
			ValidMoveList moves = new ValidMoveList();

			for (int attempt = 0; attempt < MAX_ATTEMPTS; ++attempt)
			{
				Deal(state, gems, coords);
				Match3Data.Evaluator.FindMoves(state, moves);
				if (moves.Count >= minMoves && moves.Count <= maxMoves)
				{
					break;
				}
			}
			moves.Dispose();

			foreach (GemElement gem in gems)
			{
				gem.WasShuffled = true;
			}
			state.ResetColorGrid();
		}

		/// <summary>
		/// Empties the cells, then fills them in board order, each with a random remaining gem that
		/// does not complete a line with the gems already there, or any remaining gem when none
		/// fits.
		/// </summary>
		static void Deal(BoardState state, List<GemElement> gems, List<CellCoord> coords)
		{
			foreach (CellCoord coord in coords)
			{
				state.Cells[coord.Row, coord.Col].ClearForShuffle();
			}
			state.ResetColorGrid();

			List<GemElement> remaining = new List<GemElement>(gems);
			foreach (CellCoord coord in coords)
			{
				int start = RandomService.Inst.Master.Next(remaining.Count);
				int pick = start;
				for (int i = 0; i < remaining.Count; ++i)
				{
					int index = (start + i) % remaining.Count;
					if (!MakesLine(state, coord.Row, coord.Col, (int)remaining[index].Data.Color))
					{
						pick = index;
						break;
					}
				}

				state.ShuffleGemTo(remaining[pick], coord.Row, coord.Col);
				remaining.RemoveAt(pick);
			}
		}

		static bool MakesLine(BoardState state, int row, int col, int color)
		{
			return Shares(state, row, col - 2, row, col - 1, color) ||
				Shares(state, row, col - 1, row, col + 1, color) ||
				Shares(state, row, col + 1, row, col + 2, color) ||
				Shares(state, row - 2, col, row - 1, col, color) ||
				Shares(state, row - 1, col, row + 1, col, color) ||
				Shares(state, row + 1, col, row + 2, col, color);
		}

		static bool Shares(BoardState state, int row1, int col1, int row2, int col2, int color)
		{
			return state.IsOnBoard(row1, col1) && state.IsOnBoard(row2, col2) &&
				(state.ColorGrid[row1, col1] & state.ColorGrid[row2, col2] & color) != 0;
		}
	}
}

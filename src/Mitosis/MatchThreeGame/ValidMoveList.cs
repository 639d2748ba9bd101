using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// The moves found on a static board. The list owns its moves' results and hands them back to
	/// the MoveResult pool on Reset.
	/// </summary>
	public class ValidMoveList : DisposableObject
	{
		private readonly List<ValidMove> _moves = new List<ValidMove>();

		public bool HasMoves { get { return _moves.Count > 0; } }
		public int Count { get { return _moves.Count; } }
		public ValidMove this[int index] { get { return _moves[index]; } }

		protected override void CustomDispose()
		{
			Reset();
		}

		public void Add(ValidMove move)
		{
			_moves.Add(move);
		}

		public void Reset()
		{
			foreach (ValidMove move in _moves)
			{
				MoveResult.ReturnToPool(move.Result);
			}
			_moves.Clear();
		}

		/// <summary>
		/// The swap of the two cells in either order, or null when it makes nothing.
		/// </summary>
		public ValidMove FindMove(CellCoord first, CellCoord second)
		{
			foreach (ValidMove move in _moves)
			{
				if (!move.IsDoubleTap && move.Matches(first, second))
				{
					return move;
				}
			}
			return null;
		}

		public ValidMove FindDoubleTapMove(CellCoord coord)
		{
			foreach (ValidMove move in _moves)
			{
				if (move.IsDoubleTap && move.First == coord)
				{
					return move;
				}
			}
			return null;
		}

		/// <summary>
		/// The move that takes the most cells; the first one found wins a tie. Null when there are
		/// no moves.
		/// </summary>
		public ValidMove FindHint()
		{
			ValidMove hint = null;
			foreach (ValidMove move in _moves)
			{
				if (hint == null || move.Result.TargetCount > hint.Result.TargetCount)
				{
					hint = move;
				}
			}
			return hint;
		}
	}
}

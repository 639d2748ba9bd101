namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// A move the player can make: swap First with Second (the same cell for a double tap) and get
	/// Result.
	/// </summary>
	public class ValidMove
	{
		public ValidMove(CellCoord first, CellCoord second, MoveResult result)
		{
			First = first;
			Second = second;
			Result = result;
		}

		public CellCoord First { get; private set; }
		public CellCoord Second { get; private set; }
		public MoveResult Result { get; private set; }

		public bool IsDoubleTap { get { return First == Second; } }

		/// <summary>
		/// Holds both cells while the swap plays, so nothing falls into or out of them.
		/// </summary>
		public void LockForSwap(BoardState state)
		{
			state.Cells[First.Row, First.Col].LockForSwapping();
			state.Cells[Second.Row, Second.Col].LockForSwapping();
		}

		public void UnlockForSwap(BoardState state)
		{
			state.Cells[First.Row, First.Col].UnlockForSwapping();
			state.Cells[Second.Row, Second.Col].UnlockForSwapping();
		}

		/// <summary>
		/// A swap is the same move in either order.
		/// </summary>
		public bool Matches(CellCoord first, CellCoord second)
		{
			return (First == first && Second == second) || (First == second && Second == first);
		}
	}
}

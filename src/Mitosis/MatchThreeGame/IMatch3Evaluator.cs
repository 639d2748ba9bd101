namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// Finds matches on a board by the rules in Match3Data: the moves a static board offers, the
	/// match a settled gem makes, and whether a swap or double tap made while the board moves would
	/// match.
	/// </summary>
	public interface IMatch3Evaluator
	{
		void FindMoves(BoardState state, ValidMoveList moves);
		MoveResult CheckForDynamicMatch(BoardState state, int row, int col);
		ValidMove EvaluateDynamicSwap(BoardState state, CellCoord first, CellCoord second);
		ValidMove EvaluateDynamicDoubleTap(BoardState state, int row, int col);
	}
}

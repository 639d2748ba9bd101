/*
 * Base for board elements placed on a grid cell, holding a row and column that subclasses move
 * through SetCoord and copy between board states through the clone constructor or CopyData.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public abstract class OnboardElement : BoardElement
{
	/// <summary>
	/// Marks an element not placed on the grid; both default constructor arguments use it.
	/// </summary>
	public const int UNDEFINED_COORD = -1;
	protected CellCoord _coord = default(CellCoord);

	public abstract bool IsFatigableViaAdjacentMatch
	{
		get;
	}

	public OnboardElement(BoardState state, int row = UNDEFINED_COORD, int col = UNDEFINED_COORD) : base(state)
	{
		_coord.Row = row;
		_coord.Col = col;
	}

	public OnboardElement(BoardState state, OnboardElement clone) : base(state, clone)
	{
		_coord.Row = clone.Row;
		_coord.Col = clone.Col;
	}

	public int Row
	{
		get { return _coord.Row; }
	}

	public int Col
	{
		get { return _coord.Col; }
	}

	public CellCoord Coord
	{
		get { return _coord; }
	}

	public void CopyData(OnboardElement that)
	{
		base.CopyData(that);
		_coord.Row = that._coord.Row;
		_coord.Col = that._coord.Col;
	}

	public override bool IsOnboard
	{
		get { return true; }
	}

	public virtual void SetCoord(int row, int col)
	{
		_coord.Row = row;
		_coord.Col = col;
	}
};
}

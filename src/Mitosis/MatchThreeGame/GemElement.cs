/*
 * Models one gem on the match-three board: its type data, the cell it sits in, up to three
 * blockers (ice, chain, box) that restrict it, and its falling motion. The placement methods set
 * the coordinate, look up the cell in the shared BoardState, notify that cell and leave the gem
 * Static. On each tick UpdateSimulation tries to start a fall from Static, or moves a Moving gem
 * forward by velocity and acceleration, passing into the next cell through CheckStartFalling until
 * no move is left and the gem settles. When a blocker is destroyed, OnBlockerDestroyed calls
 * UpdateSyntheticProperties, which recomputes the cached swappable, immobile and matchable flags.
 */
using System;
using UnityEngine;
using static Mitosis.MatchThreeGame.Match3;


namespace Mitosis.MatchThreeGame
{
public class GemElement : OnboardElement
{
	/// <summary>
	/// Speed in units of ParametricMoveDistance per second. It resets to the global drop velocity
	/// when a fall starts from rest, then grows by DropAccel each tick up to MaxVelocity.
	/// </summary>
	private float _currentVel;
	/// <summary>
	/// Distance travelled past the end of the current cell, carried into the next move so chained
	/// falls keep their progress; reaching 1.15 leaves 0.15 as the next cell's starting progress.
	/// </summary>
	private float _overshoot;

	/// <summary>
	/// Cached by UpdateSyntheticProperties; the public Is* properties also require Static state and
	/// no pending destruction.
	/// </summary>
	private bool _isSwappable;

	private bool _isImmobile;

	private bool _isMatchable;

	public event Action<GemElement> MovedEvent;

	public event Action<GemElement> MoveCompleteEvent;

	public event Action<GemElement> AllBlockersRemovedEvent;

	public enum GemStateType
	{
		Detached,
		Static,
		Moving
	}

	public GemData Data { get; private set; }

	public string Name
	{
		get { return Data.Name; }
	}

	public Match3Constants.Color Color
	{
		get { return Data.Color; }
	}

	public Match3Constants.GemEffect Effect
	{
		get { return Data.Effect; }
	}

	public GemStateType GemState { get; private set; }
	public CellElement Cell { get; private set; }
	public CellElement PrevCell { get; private set; }

	/// <summary>
	/// Progress of the current move, from 0 at the previous cell to 1 at this cell.
	/// </summary>
	public float ParametricMoveDistance { get; private set; }

	public bool IsStatic
	{
		get { return GemState == GemStateType.Static; }
	}

	public float DynamicCheckTime { get; set; }

	public bool IsSwappable
	{
		get { return !IsPendingDestruction && GemState == GemStateType.Static && _isSwappable; }
	}

	public bool IsBomb
	{
		get
		{
			return (Color == Match3Constants.Color.HorzBomb || Color == Match3Constants.Color.VertBomb || Color == Match3Constants.Color.RadialBomb || Color == Match3Constants.Color.RainbowBomb);
		}
	}

	public bool IsImmobile
	{
		get { return !IsPendingDestruction && GemState == GemStateType.Static && _isImmobile; }
	}

	public bool IsMatchable
	{
		get { return !IsPendingDestruction && GemState == GemStateType.Static && _isMatchable; }
	}

	public bool IsImmobilizedByChain { get; private set; }
	public bool IsImmobilizedByBox { get; private set; }

	public bool HasBlockers { get; private set; }

	public BlockerElement Ice { get; private set; }
	public BlockerElement Chain { get; private set; }
	public BlockerElement Box { get; private set; }

	public bool WasShuffled { get; set; }

	public bool IsPendingDestruction { get; private set; }

	/// <summary>
	/// The gem starts Detached with no cell and becomes Static only through one of the placement
	/// methods.
	/// </summary>
	public GemElement(BoardState state, string gemName) : base(state)
	{
		Data = Match3Data.Gems[gemName];
		Cell = null;

		GemState = GemStateType.Detached;
		IsPendingDestruction = false;
		UpdateSyntheticProperties();
	}

	/// <summary>
	/// Cell is looked up in the new board state from the coordinates the base constructor copied
	/// from the clone.
	/// </summary>
	public GemElement(BoardState state, GemElement clone) : base(state, clone)
	{
		Data = clone.Data;
		Cell = state.Cells[Row, Col];
		GemState = clone.GemState;
	}

	/// <summary>
	/// Existing blocker objects are reused and only overwritten; a blocker is created and
	/// subscribed only when this gem lacks one, and it is dropped when the source has none.
	/// UpdateSyntheticProperties is not called here; the cached flags are copied directly.
	/// </summary>
	public void CopyData(GemElement that)
	{
		base.CopyData(that);
		Data = that.Data;
		GemState = that.GemState;
		Cell = State.Cells[this.Row, this.Col];

		IsImmobilizedByChain = that.IsImmobilizedByChain;
		IsImmobilizedByBox = that.IsImmobilizedByBox;

		HasBlockers = that.HasBlockers;

		if (that.Ice != null)
		{
			if (Ice == null)
			{
				Ice = new BlockerElement(State, that.Ice);
				Ice.DestroyedEvent += OnBlockerDestroyed;
			}
			Ice.CopyData(that.Ice, this);
		}
		else
		{
			Ice = null;
		}

		if (that.Chain != null)
		{
			if (Chain == null)
			{
				Chain = new BlockerElement(State, that.Chain);
				Chain.DestroyedEvent += OnBlockerDestroyed;
				IsImmobilizedByChain = Chain.Mobility == MobilityModifier.Immobilize;
			}
			Chain.CopyData(that.Chain, this);
		}
		else
		{
			Chain = null;
		}

		if (that.Box != null)
		{
			if (Box == null)
			{
				Box = new BlockerElement(State, that.Box);
				Box.DestroyedEvent += OnBlockerDestroyed;
				IsImmobilizedByBox = Box.Mobility == MobilityModifier.Immobilize;
			}
			Box.CopyData(that.Box, this);
		}
		else
		{
			Box = null;
		}

		WasShuffled = that.WasShuffled;
		IsPendingDestruction = that.IsPendingDestruction;

		_isSwappable = that._isSwappable;
		_isImmobile = that._isImmobile;
		_isMatchable = that._isMatchable;

	}

	/// <summary>
	/// Creates each blocker from the level content with its name and starting HP. A chain or box
	/// with Immobilize mobility pins the gem until MarkAsChainMobilized or MarkAsBoxMobilized
	/// clears the flag.
	/// </summary>
	public void CreateInitialBlockers(CellContentModel content)
	{
		if (content.Ice != null)
		{
			Ice = new BlockerElement(State, content.Ice.Name, this, content.Ice.HP);
			Ice.DestroyedEvent += OnBlockerDestroyed;
		}

		if (content.Chain != null)
		{
			Chain = new BlockerElement(State, content.Chain.Name, this, content.Chain.HP);
			Chain.DestroyedEvent += OnBlockerDestroyed;
			IsImmobilizedByChain = Chain.Mobility == MobilityModifier.Immobilize;
		}
		else
		{
			IsImmobilizedByChain = false;
		}

		if (content.Box != null)
		{
			Box = new BlockerElement(State, content.Box.Name, this, content.Box.HP);
			Box.DestroyedEvent += OnBlockerDestroyed;
			IsImmobilizedByBox = Box.Mobility == MobilityModifier.Immobilize;
		}
		else
		{
			IsImmobilizedByBox = false;
		}

		// HasBlockers is set before UpdateSyntheticProperties, so that call sees no change and
		// does not fire AllBlockersRemovedEvent during setup.
		HasBlockers = (Ice != null || Chain != null || Box != null);

		UpdateSyntheticProperties();
	}

	/// <summary>
	/// Unsubscribing keeps a blocker destroyed later from calling back into this disposed gem.
	/// </summary>
	protected override void CustomDispose()
	{
		Data = null;

		Cell = null;
		PrevCell = null;

		if (Ice != null)
		{
			Ice.DestroyedEvent -= OnBlockerDestroyed;
			Ice = null;
		}
		if (Chain != null)
		{
			Chain.DestroyedEvent -= OnBlockerDestroyed;
			Chain = null;
		}
		if (Box != null)
		{
			Box.DestroyedEvent -= OnBlockerDestroyed;
			Box = null;
		}
	}

	public override BoardElement.TypeOfElement ElementType
	{
		get { return BoardElement.TypeOfElement.Gem; }
	}

	/// <summary>
	/// Swappable needs a swappable gem type and NoChange mobility on every blocker present.
	/// Immobile holds if ice immobilizes or a chain or box flag is still set. Matchable needs a
	/// color and every blocker present to be Matchable. On the change from some blockers to none,
	/// the gem goes to the dynamic checker and AllBlockersRemovedEvent fires, once per change.
	/// </summary>
	public void UpdateSyntheticProperties()
	{
		_isSwappable = (!Data.HasProperty(GemProperties.Unswapable)
						 && (Ice == null || Ice.Mobility == MobilityModifier.NoChange)
						 && (Chain == null || Chain.Mobility == MobilityModifier.NoChange)
						 && (Box == null || Box.Mobility == MobilityModifier.NoChange)
						 );

		_isImmobile = ((Ice != null && Ice.Mobility == MobilityModifier.Immobilize) || IsImmobilizedByChain || IsImmobilizedByBox);

		_isMatchable = (Color != Match3Constants.Color.None &&
					   (Ice == null || Ice.HasProperty(BlockerProperties.Matchable)) &&
					   (Chain == null || Chain.HasProperty(BlockerProperties.Matchable)) &&
					   (Box == null || Box.HasProperty(BlockerProperties.Matchable)));

		bool prevHasBlockers = HasBlockers;
		HasBlockers = (Ice != null || Chain != null || Box != null);

		if (HasBlockers == false && prevHasBlockers == true)
		{
			State.DynamicChecker.AddCandidate(this);

			if (AllBlockersRemovedEvent != null)
			{
				AllBlockersRemovedEvent(this);
			}
		}
	}

	/// <summary>
	/// From here on IsSwappable, IsImmobile and IsMatchable report false, whatever the cached flags
	/// say.
	/// </summary>
	public void MarkAsPendingDestruction()
	{
		IsPendingDestruction = true;
		UpdateSyntheticProperties();
	}

	/// <summary>
	/// Clears only the flag; the cached immobile value follows at the next
	/// UpdateSyntheticProperties call.
	/// </summary>
	public void MarkAsChainMobilized()
	{
		IsImmobilizedByChain = false;
	}

	public void MarkAsBoxMobilized()
	{
		IsImmobilizedByBox = false;
	}

	public void SnapGem(CellCoord coord)
	{
		SnapGem(coord.Row, coord.Col);
	}

	public void SnapGem(int row, int col)
	{
		SetCoord(row, col);
		Cell = State.Cells[Row, Col];
		Cell.NotifyEntering(this);
		GemState = GemStateType.Static;
		_overshoot = 0;
	}

	/// <summary>
	/// State is set to Static first so that MoveGemTo starts the move into the downstream cell from
	/// rest at the global drop velocity.
	/// </summary>
	public void EmitGem(int row, int col)
	{
		SetCoord(row, col);
		Cell = State.Cells[Row, Col];
		Cell.NotifyEmit(this);
		GemState = GemStateType.Static;
		_overshoot = 0;
		MoveGemTo(Cell.Downstream);
	}

	public void SpawnGem(int row, int col)
	{
		SetCoord(row, col);
		Cell = State.Cells[Row, Col];
		Cell.NotifySpawn(this);
		GemState = GemStateType.Static;
		_overshoot = 0;
	}

	/// <summary>
	/// MovedEvent fires before the state is set to Static, so listeners still see the state from
	/// before the swap.
	/// </summary>
	public void SwapGemTo(int row, int col)
	{
		SetCoord(row, col);
		Cell = State.Cells[Row, Col];
		Cell.NotifySwapIn(this);
		_overshoot = 0;
		if (MovedEvent != null) MovedEvent(this);
		GemState = GemStateType.Static;
	}

	public void WidgetSpawnGem(int row, int col)
	{
		SetCoord(row, col);
		Cell = State.Cells[Row, Col];
		Cell.NotifyWidgetSpawn(this);
		GemState = GemStateType.Static;
		_overshoot = 0;
	}

	/// <summary>
	/// The old cell gets NotifyExiting and the new one NotifyEntering, and the coordinates change
	/// at once, before the visual move. From rest, velocity resets and progress starts at 0; during
	/// a fall, velocity is kept and progress starts at the carried overshoot.
	/// </summary>
	protected void MoveGemTo(CellElement cell)
	{
		PrevCell = Cell;
		PrevCell.NotifyExiting(this);
		Cell = cell;

		SetCoord(Cell.Row, Cell.Col);

		Cell.NotifyEntering(this);

		if (GemState == GemStateType.Static)
		{
			_currentVel = Match3Data.Global.DropVelocity;
			ParametricMoveDistance = 0;
			_overshoot = 0;
		}
		else
		{
			ParametricMoveDistance = _overshoot;
			_overshoot = 0;
		}

		GemState = GemStateType.Moving;
	}

	public void UpdateSimulation(float timeDelta)
	{
		switch (GemState)
		{
		case GemStateType.Detached:
			break;

		case GemStateType.Static:
			{
				if (IsMovable())
				{
					CheckStartFalling();
				}
				break;
			}

		case GemStateType.Moving:
			{
				float prevDistance = ParametricMoveDistance;

				float distDelta = _currentVel * timeDelta;
				// Caps one tick's progress at 0.4 of a cell, so a single step cannot pass both the
				// halfway check and the arrival check.
				distDelta = Math.Min(distDelta, .4f);

				ParametricMoveDistance += distDelta;
				_currentVel += Match3Data.Global.DropAccel * timeDelta;
				_currentVel = Math.Min(_currentVel, Match3Data.Global.MaxVelocity);

				// At the halfway point the previous cell is told the gem has fully left.
				if (prevDistance < 0.5f && ParametricMoveDistance > 0.5f)
				{
					PrevCell.NotifyExited(this);
				}
				else if (ParametricMoveDistance > 1)
				{
					// Move onto next cell, or snap into place.
					_overshoot = ParametricMoveDistance - 1.0f;

					// On arrival, CheckStartFalling either starts the next move, with the
					// overshoot as its starting progress, or the gem settles with no leftover
					// motion.
					if (CheckStartFalling() == false)
					{
						GemState = GemStateType.Static;
						_overshoot = 0;
					}
				}

				if (MovedEvent != null)
					MovedEvent(this);

				// Settling fires MoveCompleteEvent first and then tells the board state.
				if (GemState == GemStateType.Static)
				{
					if (MoveCompleteEvent != null)
						MoveCompleteEvent(this);
					State.NotifyGemSettled(this);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Checks from outside in: box, chain, ice. A blocker counts only while its PendingHP is above
	/// zero.
	/// </summary>
	public BlockerElement TryGetNextBlocker()
	{
		if (Box != null && Box.PendingHP > 0)
		{
			return Box;
		}

		if (Chain != null && Chain.PendingHP > 0)
		{
			return Chain;
		}

		if (Ice != null && Ice.PendingHP > 0)
		{
			return Ice;
		}

		return null;
	}

	/// <summary>
	/// Same box, chain, ice order, skipping blockers marked ImmuneToBombs.
	/// </summary>
	public BlockerElement GetBlockerFatiguableByBomb()
	{
		if (Box != null && Box.HasProperty(BlockerProperties.ImmuneToBombs) == false && Box.PendingHP > 0)
		{
			return Box;
		}
		else if (Chain != null && Chain.HasProperty(BlockerProperties.ImmuneToBombs) == false && Chain.PendingHP > 0)
		{
			return Chain;
		}
		else if (Ice != null && Ice.HasProperty(BlockerProperties.ImmuneToBombs) == false && Ice.PendingHP > 0)
		{
			return Ice;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Same order, counting only blockers that have the Matchable property.
	/// </summary>
	public BlockerElement GetBlockerFatiguableByMatch()
	{
		if (Box != null && Box.HasProperty(BlockerProperties.Matchable) && Box.PendingHP > 0)
		{
			return Box;
		}
		else if (Chain != null && Chain.HasProperty(BlockerProperties.Matchable) && Chain.PendingHP > 0)
		{
			return Chain;
		}
		else if (Ice != null && Ice.HasProperty(BlockerProperties.Matchable) && Ice.PendingHP > 0)
		{
			return Ice;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Same order, skipping blockers marked ImmuneToFatigue.
	/// </summary>
	public BlockerElement GetBlockerFatiguableByAdjacentMatch()
	{
		if (Box != null && Box.HasProperty(BlockerProperties.ImmuneToFatigue) == false && Box.PendingHP > 0)
		{
			return Box;
		}
		else if (Chain != null && Chain.HasProperty(BlockerProperties.ImmuneToFatigue) == false && Chain.PendingHP > 0)
		{
			return Chain;
		}
		else if (Ice != null && Ice.HasProperty(BlockerProperties.ImmuneToFatigue) == false && Ice.PendingHP > 0)
		{
			return Ice;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// True if any blocker can still take adjacent-match fatigue, or if the gem type itself is
	/// Fatigable.
	/// </summary>
	public override bool IsFatigableViaAdjacentMatch
	{
		get
		{
			return ((Ice != null && Ice.HasProperty(BlockerProperties.ImmuneToFatigue) == false && Ice.PendingHP > 0) ||
					(Chain != null && Chain.HasProperty(BlockerProperties.ImmuneToFatigue) == false && Chain.PendingHP > 0) ||
					(Box != null && Box.HasProperty(BlockerProperties.ImmuneToFatigue) == false && Box.PendingHP > 0) ||
					(Data.HasProperty(GemProperties.Fatigable)));
		}
	}

	public bool IsDoubleTappable()
	{
		return (IsStatic && !HasBlockers && Data.HasProperty(GemProperties.DoubleTappable));
	}

	/// <summary>
	/// Reads blocker mobility directly rather than the cached chain and box flags, and also refuses
	/// when the cell is locked.
	/// </summary>
	public bool IsMovable()
	{
		return (!Cell.IsLocked &&
				(Ice == null || Ice.Mobility != MobilityModifier.Immobilize) &&
				(Chain == null || Chain.Mobility != MobilityModifier.Immobilize) &&
				(Box == null || Box.Mobility != MobilityModifier.Immobilize));
	}

	/// <summary>
	/// A fatigable gem can be destroyed this way only when no blocker is left to absorb the
	/// fatigue.
	/// </summary>
	public bool IsDestroyableByAdjacentFatigue()
	{
		return (GetBlockerFatiguableByAdjacentMatch() == null && Data.HasProperty(GemProperties.Fatigable));
	}

	public override string ToString()
	{
		return String.Format("Gem: {0}", Data.Name);
	}

	/// <summary>
	/// Runs one fall attempt outside the timed simulation. A started move is applied at once: the
	/// previous cell is told of the exit immediately, a gem that lands on an Import cell is
	/// reported destroyed there, and the gem is left Static. Returns whether it moved.
	/// </summary>
	public bool MCFall()
	{
		if (IsMovable())
		{
			//Attempt to move the gem down since it is movable
			var start=CheckStartFalling();

			if (PrevCell != null&&start) PrevCell.NotifyExited(this);
			if (Cell.CellType == CellType.Import) Cell.NotifyDestroyed(this);

			GemState = GemStateType.Static;
			return start;
		}
		else
		{
			GemState = GemStateType.Static;
			return false;
		}
	}

	/// <summary>
	/// Priority order: locked or consumer cells never release the gem. A dropper drops into an
	/// empty consumer below when the cell's gem has no blocker with HP left, and fails outright if
	/// that consumer is occupied. An import below takes the gem only if it can import, with no
	/// fallback. Otherwise the cell straight down takes it if it accepts and its gem is not pending
	/// destruction. Failing that, the diagonals are tried.
	/// </summary>
	protected bool CheckStartFalling()
	{
		if (Cell.IsLocked)
			return false;

		if (Cell.CellType == Match3.CellType.Consumer)
		{
			return false;
		}

		if (Cell.Downstream != null)
		{
			if (Cell.Downstream.CellType == Match3.CellType.Consumer && Data.IsDropper && Cell.Gem.TryGetNextBlocker() == null)
			{
				if (Cell.Downstream.Gem == null)
				{
					MoveGemTo(Cell.Downstream);
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (Cell.Downstream.CellType == Match3.CellType.Import)
			{
				ImportElement import = Cell.Downstream as ImportElement;
				if (import.CanImport)
				{
					MoveGemTo(Cell.Downstream);
					import.Import(this);
					State.CallImport(import);
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				if (Cell.Downstream.HasGem() && Cell.Downstream.Gem.IsPendingDestruction)
					return false;
				if (Cell.Downstream.IsAcceptingUpstream())
				{
					MoveGemTo(Cell.Downstream);
					return true;
				}
			}
		}

		bool leftDiag = Cell.DownstreamLeft != null && Cell.DownstreamLeft.IsAcceptingDiagonalRight();
		bool rightDiag = Cell.DownstreamRight != null && Cell.DownstreamRight.IsAcceptingDiagonalLeft();

		// When both diagonals are open, LastDiagonalExitedLeft alternates the choice so gems from
		// this cell split left and right; when only one is open, it is taken.
		if (leftDiag)
		{
			if (rightDiag == false || !Cell.LastDiagonalExitedLeft)
			{
				Cell.LastDiagonalExitedLeft = true;
				MoveGemTo(Cell.DownstreamLeft);
				return true;
			}
		}

		if (rightDiag)
		{
			Cell.LastDiagonalExitedLeft = false;
			MoveGemTo(Cell.DownstreamRight);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Clearing the chain or box immobilize flag here lets the gem move again once
	/// UpdateSyntheticProperties recomputes the cache.
	/// </summary>
	protected void OnBlockerDestroyed(BlockerElement blocker)
	{
		if (blocker == Ice)
		{
			Ice = null;
		}
		else if (blocker == Chain)
		{
			IsImmobilizedByChain = false;
			Chain = null;
		}
		else if (blocker == Box)
		{
			IsImmobilizedByBox = false;
			Box = null;
		}

		UpdateSyntheticProperties();
	}
}
}

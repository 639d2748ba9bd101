using System;
using System.Collections.Generic;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// One pooled unit of work of an action: what happens at one cell, after which delay and which
	/// unblocked ruid. Creating an element books the change on the board (pending destruction,
	/// pending HP, pending carpet, cell locks, goal and widget reservations) so later evaluations see
	/// it; Apply makes the change on the model and releases the locks. Without views an ActionList
	/// applies its elements at once; views apply each one as its effect finishes.
	/// </summary>
	public class ActionElement
	{
		public enum ActionType
		{
			None,
			BombBlast,
			Dig,
			ExplodeStandard,
			ExplodeRainbow,
			FatigueBlocker,
			RainbowSequence,
			RainbowBeam,
			RainbowDestroyGem,
			RainbowTransformBomb,
			RemoveBombedGem,
			RemoveGemConsume,
			RemoveGemDestroy,
			RemoveGemMatch,
			SpawnCoins,
			SpreadCarpet,
			SwapSpreadCarpet,
			SpawnGem,
			MergeGem,
			PregameTransform,
			WidgetTransform,
			FinaleTransform,
			SpawnBlocker,
			ImportGem,
			VisualBezier,
		}

		/// <summary>
		/// A cell hit by a rainbow: its beam's ruid, and the beam's length in cells and angle in
		/// degrees from the rainbow's cell (rows grow downward, so a target above has a positive
		/// angle).
		/// </summary>
		public class RainbowTarget
		{
			public int Row;
			public int Col;
			public int EffectRuid;
			public float Dist;
			public float Angle;
		}

		/// <summary>
		/// The ruid of an element that waits for nothing, or unblocks nothing.
		/// </summary>
		public const int NO_RUID = -1;
		private const int INITIAL_POOL_SIZE = 64;

		static SimpleObjectPool<ActionElement> _pool = new SimpleObjectPool<ActionElement>(INITIAL_POOL_SIZE);

		/// <summary>
		/// The gem that was in the cell when the element was made; the one removed or replaced.
		/// </summary>
		GemElement _cellGem;
		string _blockerName;

		public ActionElement()
		{
			RainbowTargets = new List<RainbowTarget>();
			Clear();
		}

		public BoardState State { get; private set; }
		public ActionType Action { get; private set; }
		public int Row { get; private set; }
		public int Col { get; private set; }
		public float Delay { get; private set; }
		public bool HasTrigger { get { return TriggerRuid != NO_RUID; } }
		/// <summary>
		/// The ruid whose unblocking starts this element.
		/// </summary>
		public int TriggerRuid { get; private set; }
		/// <summary>
		/// The ruid this element unblocks when it plays: the removed gem's, the blast's or the
		/// beam's.
		/// </summary>
		public int TargetRuid { get; private set; }
		public int Points { get; private set; }
		/// <summary>
		/// The gem acted on; for a spawn, merge or transform, the new gem.
		/// </summary>
		public GemElement Gem { get; private set; }
		public BlockerElement Blocker { get; private set; }
		/// <summary>
		/// For a removal, the widget that collects the gem; for a widget spawn, the widget.
		/// </summary>
		public WidgetElement Widget { get; set; }
		/// <summary>
		/// True when the removed gem counts toward a HUD goal.
		/// </summary>
		public bool CollectToHud { get; private set; }
		public Match3.Direction Direction { get; private set; }
		public Match3.DestroyVisualEffect DestroyEffect { get; private set; }
		public Match3.SpawnVisualEffect SpawnEffect { get; private set; }
		public List<RainbowTarget> RainbowTargets { get; private set; }
		public float RainbowExplodeDelay { get; set; }

		public void ReturnToPool()
		{
			Clear();
			_pool.Return(this);
		}

		void Clear()
		{
			State = null;
			Action = ActionType.None;
			Row = Col = -1;
			Delay = 0f;
			TriggerRuid = TargetRuid = NO_RUID;
			Points = 0;
			Gem = null;
			Blocker = null;
			Widget = null;
			CollectToHud = false;
			Direction = Match3.Direction.Left;
			DestroyEffect = Match3.DestroyVisualEffect.Match;
			SpawnEffect = Match3.SpawnVisualEffect.Match;
			RainbowTargets.Clear();
			RainbowExplodeDelay = 0f;
			_cellGem = null;
			_blockerName = null;
		}

		static ActionElement Request(BoardState state, ActionType action, int row, int col, float delay, int triggerRuid)
		{
			ActionElement element = _pool.Request();
			element.State = state;
			element.Action = action;
			element.Row = row;
			element.Col = col;
			element.Delay = delay;
			element.TriggerRuid = triggerRuid;
			return element;
		}

		#region Creators

		public static ActionElement CreateBombBlast(BoardState state, int row, int col, float delay, int bombRuid)
		{
			ActionElement element = Request(state, ActionType.BombBlast, row, col, delay, bombRuid);
			element.TargetRuid = BoardElement.GetNextRuid();
			return element;
		}

		public static ActionElement CreateDig(BoardState state, int row, int col, float delay, int triggerRuid)
		{
			state.Digs[row, col].PendingHP--;
			return Request(state, ActionType.Dig, row, col, delay, triggerRuid);
		}

		/// <summary>
		/// A bomb that goes off at once (finale, slingshot, the bomb of a move).
		/// </summary>
		public static ActionElement CreateExplodeStandard(BoardState state, int row, int col, int points, int gemRuid)
		{
			ActionElement element = CreateRemoval(state, ActionType.ExplodeStandard, row, col, points, Match3.DestroyVisualEffect.Bomb, 0f, NO_RUID);
			element.TargetRuid = gemRuid;
			return element;
		}

		/// <summary>
		/// A bomb set off by a blast that reaches it.
		/// </summary>
		public static ActionElement CreateExplodeStandard(BoardState state, int row, int col, int points, float delay, int triggerRuid)
		{
			return CreateRemoval(state, ActionType.ExplodeStandard, row, col, points, Match3.DestroyVisualEffect.Bomb, delay, triggerRuid);
		}

		public static ActionElement CreateExplodeRainbow(BoardState state, int row, int col, int points, int gemRuid)
		{
			ActionElement element = CreateRemoval(state, ActionType.ExplodeRainbow, row, col, points, Match3.DestroyVisualEffect.Rainbow, 0f, NO_RUID);
			element.TargetRuid = gemRuid;
			return element;
		}

		public static ActionElement CreateFatigueBlocker(BoardState state, BlockerElement blocker, int row, int col, float delay, int triggerRuid)
		{
			ActionElement element = Request(state, ActionType.FatigueBlocker, row, col, delay, triggerRuid);
			element.Blocker = blocker;
			element.Gem = blocker.Gem;
			element.TargetRuid = blocker.Ruid;
			blocker.ApplyPendingFatigue();
			state.Cells[row, col].LockForFatigue();
			return element;
		}

		public static ActionElement CreateRainbowSequence(BoardState state, int row, int col, float delay, int triggerRuid)
		{
			ActionElement element = Request(state, ActionType.RainbowSequence, row, col, delay, triggerRuid);
			element.Gem = state.Cells[row, col].Gem;
			return element;
		}

		/// <summary>
		/// Visual only: the beam from the rainbow's cell that unblocks its target's ruid.
		/// </summary>
		public static ActionElement CreateRainbowBeam(BoardState state, int row, int col, int effectRuid)
		{
			ActionElement element = Request(state, ActionType.RainbowBeam, row, col, 0f, NO_RUID);
			element.TargetRuid = effectRuid;
			return element;
		}

		public static ActionElement CreateRainbowDestroyGem(BoardState state, int row, int col, int points, float delay, int triggerRuid)
		{
			return CreateRemoval(state, ActionType.RainbowDestroyGem, row, col, points, Match3.DestroyVisualEffect.Rainbow, delay, triggerRuid);
		}

		/// <summary>
		/// The gem in the cell turns into the bomb of a rainbow merge (a linear bomb, either way at
		/// random, for RainbowLinear; a radial bomb otherwise), which then goes off; the new bomb
		/// never lands on the board.
		/// </summary>
		public static ActionElement CreateRainbowTransformBomb(BoardState state, int row, int col, Match3Constants.GemEffect effect, int triggerRuid)
		{
			GemElement target = state.Cells[row, col].Gem;
			ActionElement element = CreateRemoval(state, ActionType.RainbowTransformBomb, row, col, target.Data.Points, Match3.DestroyVisualEffect.Rainbow, 0f, triggerRuid);

			Match3Constants.Color bombColor = Match3Constants.Color.RadialBomb;
			if (effect == Match3Constants.GemEffect.RainbowLinear)
			{
				bombColor = RandomService.Inst.Master.Next(2) == 0 ? Match3Constants.Color.HorzBomb : Match3Constants.Color.VertBomb;
			}
			element.Gem = new GemElement(state, Match3Data.GemByColor[bombColor].Name);
			return element;
		}

		public static ActionElement CreateRemoveBombedGem(BoardState state, int row, int col, int points, Match3.DestroyVisualEffect dfx, float delay, int triggerRuid)
		{
			return CreateRemoval(state, ActionType.RemoveBombedGem, row, col, points, dfx, delay, triggerRuid);
		}

		public static ActionElement CreateRemoveGemConsume(BoardState state, int row, int col, int points)
		{
			return CreateRemoval(state, ActionType.RemoveGemConsume, row, col, points, Match3.DestroyVisualEffect.Match, 0f, NO_RUID);
		}

		public static ActionElement CreateRemoveGemDestroy(BoardState state, int row, int col, int points, Match3.DestroyVisualEffect dfx, int triggerRuid)
		{
			return CreateRemoval(state, ActionType.RemoveGemDestroy, row, col, points, dfx, 0f, triggerRuid);
		}

		public static ActionElement CreateRemoveGemMatch(BoardState state, int row, int col, int points)
		{
			return CreateRemoval(state, ActionType.RemoveGemMatch, row, col, points, Match3.DestroyVisualEffect.Match, 0f, NO_RUID);
		}

		/// <summary>
		/// Finale coins for the bomb whose explosion unblocks gemRuid.
		/// </summary>
		public static ActionElement CreateSpawnCoins(BoardState state, int row, int col, int gemRuid)
		{
			return Request(state, ActionType.SpawnCoins, row, col, 0f, gemRuid);
		}

		public static ActionElement CreateSpreadCarpet(BoardState state, int row, int col, float delay, int triggerRuid)
		{
			state.Carpets[row, col].PendingCovered = true;
			return Request(state, ActionType.SpreadCarpet, row, col, delay, triggerRuid);
		}

		/// <summary>
		/// Carpet pulled onto the cell by a bomb swapped off a covered cell, from the given side.
		/// </summary>
		public static ActionElement CreateSwapSpreadCarpet(BoardState state, int row, int col, Match3.Direction direction)
		{
			ActionElement element = Request(state, ActionType.SwapSpreadCarpet, row, col, 0f, NO_RUID);
			element.Direction = direction;
			state.Carpets[row, col].PendingCovered = true;
			return element;
		}

		/// <summary>
		/// The bomb a match makes; the cell waits for it while the spawn plays.
		/// </summary>
		public static ActionElement CreateSpawnGem(BoardState state, int row, int col, GemData data)
		{
			ActionElement element = Request(state, ActionType.SpawnGem, row, col, 0f, NO_RUID);
			element.Gem = new GemElement(state, data.Name);
			element.SpawnEffect = Match3.SpawnVisualEffect.Match;
			state.Cells[row, col].LockForSpawning();
			return element;
		}

		/// <summary>
		/// The bomb two merged bombs make; it goes off where it appears and never lands on the
		/// board, and its ruid starts the blast.
		/// </summary>
		public static ActionElement CreateMergeGem(BoardState state, int row, int col, GemData data)
		{
			ActionElement element = Request(state, ActionType.MergeGem, row, col, 0f, NO_RUID);
			element.Gem = new GemElement(state, data.Name);
			element.TargetRuid = element.Gem.Ruid;
			return element;
		}

		/// <summary>
		/// Replaces the gem in the cell with a new one (a pregame power-up, a widget's gem, a finale
		/// bomb); the cell is held for swapping until the new gem arrives.
		/// </summary>
		public static ActionElement CreateTransformGem(BoardState state, int row, int col, string gemName, ActionType action, Match3.SpawnVisualEffect spawnEffect)
		{
			ActionElement element = Request(state, action, row, col, 0f, NO_RUID);
			element._cellGem = state.Cells[row, col].Gem;
			element._cellGem.MarkAsPendingDestruction();
			element.Gem = new GemElement(state, gemName);
			// The new gem knows its cell before it lands there, so a view can fly it in.
			element.Gem.SetCoord(row, col);
			element.SpawnEffect = spawnEffect;
			state.Cells[row, col].LockForSwapping();
			return element;
		}

		/// <summary>
		/// Puts a new one-hit blocker of the given name on the gem in the cell.
		/// </summary>
		public static ActionElement CreateSpawnBlocker(BoardState state, int row, int col, string blockerName)
		{
			ActionElement element = Request(state, ActionType.SpawnBlocker, row, col, 0f, NO_RUID);
			element.Gem = state.Cells[row, col].Gem;
			element._blockerName = blockerName;
			return element;
		}

		/// <summary>
		/// The gem that fell into an import cell; its copy has already left the linked export.
		/// </summary>
		public static ActionElement CreateImportGem(BoardState state, int row, int col)
		{
			ActionElement element = Request(state, ActionType.ImportGem, row, col, 0f, NO_RUID);
			element._cellGem = element.Gem = state.Cells[row, col].Gem;
			element.TargetRuid = element.Gem.Ruid;
			element.Gem.MarkAsPendingDestruction();
			state.Cells[row, col].LockForMatching();
			return element;
		}

		/// <summary>
		/// Visual only: carries a piece along a path for a view effect.
		/// </summary>
		public static ActionElement CreateVisualBezier(BoardState state, int row, int col, float delay)
		{
			return Request(state, ActionType.VisualBezier, row, col, delay, NO_RUID);
		}

		/// <summary>
		/// A gem leaving the board: it is marked for destruction, its cell held, and it is reserved
		/// for the HUD goal of its color or, failing that, for a widget collecting that color.
		/// </summary>
		static ActionElement CreateRemoval(BoardState state, ActionType action, int row, int col, int points, Match3.DestroyVisualEffect dfx, float delay, int triggerRuid)
		{
			ActionElement element = Request(state, action, row, col, delay, triggerRuid);
			GemElement gem = state.Cells[row, col].Gem;
			element._cellGem = element.Gem = gem;
			element.TargetRuid = gem.Ruid;
			element.Points = points;
			element.DestroyEffect = dfx;

			gem.MarkAsPendingDestruction();
			state.Cells[row, col].LockForMatching();

			int color = (int)gem.Data.Color;
			if (state.Hud.IsAcceptingColor(color))
			{
				state.Hud.ReserveColorCollected(color);
				element.CollectToHud = true;
			}
			else
			{
				element.Widget = state.FindWidgetAcceptingColor(color);
				if (element.Widget != null)
				{
					element.Widget.ReserveColorCollected();
				}
			}
			return element;
		}

		#endregion

		public int AddRainbowTarget(int row, int col)
		{
			RainbowTarget target = new RainbowTarget();
			target.Row = row;
			target.Col = col;
			target.EffectRuid = BoardElement.GetNextRuid();

			float dx = col - Col;
			float dy = Row - row;
			target.Dist = (float)Math.Sqrt(dx * dx + dy * dy);
			target.Angle = (float)(Math.Atan2(dy, dx) * 180.0 / Math.PI);

			RainbowTargets.Add(target);
			return target.EffectRuid;
		}

		/// <summary>
		/// Makes the element's change on the model and releases what its creation held. Visual
		/// elements change nothing.
		/// </summary>
		public void Apply()
		{
			switch (Action)
			{
				case ActionType.Dig:
					State.Digs[Row, Col].Dig();
					break;

				case ActionType.FatigueBlocker:
					State.Cells[Row, Col].UnlockForFatigue();
					Blocker.ApplyFatigue();
					break;

				case ActionType.ExplodeStandard:
				case ActionType.ExplodeRainbow:
				case ActionType.RainbowDestroyGem:
				case ActionType.RainbowTransformBomb:
				case ActionType.RemoveBombedGem:
				case ActionType.RemoveGemConsume:
				case ActionType.RemoveGemDestroy:
				case ActionType.RemoveGemMatch:
					ApplyRemoval();
					break;

				case ActionType.SpawnCoins:
					State.Hud.NotifyFinaleCoinCollected();
					break;

				case ActionType.SpreadCarpet:
				case ActionType.SwapSpreadCarpet:
					// Two spreads can reach one cell; only the first covers it and counts.
					if (!State.Carpets[Row, Col].Covered)
					{
						State.Carpets[Row, Col].Cover();
						State.Hud.NotifyCollected(Match3Constants.GoalType.Carpet);
					}
					break;

				case ActionType.SpawnGem:
					State.Cells[Row, Col].UnlockForSpawning();
					Gem.SpawnGem(Row, Col);
					break;

				case ActionType.PregameTransform:
				case ActionType.WidgetTransform:
				case ActionType.FinaleTransform:
					RemoveCellGem();
					// Takes the cell and releases the swap lock taken at creation.
					Gem.WidgetSpawnGem(Row, Col);
					if (Action == ActionType.FinaleTransform)
					{
						State.Hud.Moves.Value -= 1;
					}
					break;

				case ActionType.SpawnBlocker:
					ApplySpawnBlocker();
					break;

				case ActionType.ImportGem:
					State.Cells[Row, Col].UnlockForMatching();
					RemoveCellGem();
					break;
			}
		}

		void ApplyRemoval()
		{
			State.Cells[Row, Col].UnlockForMatching();
			RemoveCellGem();
			State.Hud.AwardPoints(Points);

			if (CollectToHud)
			{
				State.Hud.NotifyColorCollected((int)_cellGem.Data.Color);
			}
			else if (Widget != null)
			{
				Widget.NotifyColorCollected();
			}

			// ExtraMove1 gives one move, ExtraMove2 two, and so on.
			if (Match3.IsExtraMoveEffect(_cellGem.Effect))
			{
				int moves = _cellGem.Effect - Match3Constants.GemEffect.ExtraMove1 + 1;
				State.Hud.NotifyExtraMovesCollected(moves);
				State.Hud.OnIncrementorGet(moves);
			}
		}

		/// <summary>
		/// A gem taken while still falling out of its last cell also frees that cell, which would
		/// otherwise wait for it to leave (an emitter stops emitting meanwhile).
		/// </summary>
		void RemoveCellGem()
		{
			CellElement cell = State.Cells[Row, Col];
			if (cell.Gem == _cellGem)
			{
				cell.NotifyDestroyed(_cellGem);
			}
			if (_cellGem.PrevCell != null && _cellGem.PrevCell.OutgoingGem == _cellGem)
			{
				_cellGem.PrevCell.NotifyExited(_cellGem);
			}
		}

		void ApplySpawnBlocker()
		{
			BlockerData data = Match3Data.Blockers[_blockerName];
			BlockerInstanceModel instance = new BlockerInstanceModel() { Name = _blockerName, HP = 1 };
			CellContentModel content = new CellContentModel();
			switch (data.Type)
			{
				case Match3.BlockerType.Ice:
					content.Ice = instance;
					break;
				case Match3.BlockerType.Chain:
					content.Chain = instance;
					break;
				case Match3.BlockerType.Box:
					content.Box = instance;
					break;
			}
			Gem.CreateInitialBlockers(content);
			State.UpdateConnectivity();
		}
	}
}

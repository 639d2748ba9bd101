using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// What one step of play does to the board, as pooled actions in order: the match or shot
	/// first, then every bomb it sets off, each chained bomb after the one that hit it. Each
	/// Evaluate starts a new list; the old actions go back to their pools. Apply plays the list on
	/// the model at once, which is how a board runs without views.
	/// </summary>
	public class ActionList
	{
		public List<IAction> Actions { get; private set; }

		readonly List<ActionElement> _chained = new List<ActionElement>();
		readonly List<Match3Constants.GemEffect> _chainedTypes = new List<Match3Constants.GemEffect>();

		public ActionList()
		{
			Actions = new List<IAction>();
		}

		public void Reset()
		{
			foreach (IAction action in Actions)
			{
				action.ReturnToPool();
			}
			Actions.Clear();
		}

		/// <summary>
		/// The player's move; a swap has already been made on the board, a merge has not.
		/// </summary>
		public void Evaluate(BoardState state, ValidMove move)
		{
			Reset();
			EvaluateResult(state, move.Result);
		}

		public void EvaluateDynamicMatch(BoardState state, MoveResult match)
		{
			Reset();
			EvaluateResult(state, match);
		}

		public void EvaluatePregamePowerups(BoardState state, List<Match3Constants.Color> powerups)
		{
			Reset();
			MatchAction action = MatchAction.Request();
			action.EvaluatePregamePowerups(state, powerups);
			Actions.Add(action);
		}

		public void EvaluateSlingshot(BoardState state, GemElement gem)
		{
			Reset();
			bool isBomb = gem.TryGetNextBlocker() == null && (gem.Data.IsBasicBomb || gem.Data.IsRainbowBomb);

			SlingshotAction shot = SlingshotAction.Request();
			shot.Evaluate(state, gem);
			Actions.Add(shot);

			if (isBomb)
			{
				BombAction bomb = BombAction.Request();
				bomb.EvaluateSlingShot(state, shot);
				AddWithChained(state, bomb);
			}
		}

		public void EvaluateWidgetTrigger(BoardState state, WidgetElement widget)
		{
			Reset();
			MatchAction action = MatchAction.Request();
			action.EvaluateWidgetTrigger(state, widget);
			Actions.Add(action);
		}

		public void EvaluateFinaleExplodeBombs(BoardState state, bool processRainbows, bool collectBombCoins)
		{
			Reset();
			BombAction bomb = BombAction.Request();
			bomb.EvaluateFinaleBombs(state, processRainbows, collectBombCoins);
			AddWithChained(state, bomb);
		}

		public void EvaluateFinaleGrantBombs(BoardState state)
		{
			Reset();
			MatchAction action = MatchAction.Request();
			action.EvaluateFinaleGrantBombs(state);
			Actions.Add(action);
		}

		public void EvaluateConsumption(BoardState state, CellElement cell)
		{
			Reset();
			ConsumptionAction action = ConsumptionAction.Request();
			action.Evaluate(state, cell);
			Actions.Add(action);
		}

		public void EvaluateImport(BoardState state, ImportElement cell)
		{
			Reset();
			MatchAction action = MatchAction.Request();
			action.EvaluateImport(state, cell);
			Actions.Add(action);
		}

		public void EvaluateCarpetSpreadViaSwap(BoardState state, CellCoord coord, Match3.Direction direction)
		{
			Reset();
			CarpetSwapAction action = CarpetSwapAction.Request();
			action.Evaluate(state, coord.Row, coord.Col, direction);
			Actions.Add(action);
		}

		/// <summary>
		/// Applies every element in order, then returns the actions to their pools. The list is
		/// emptied first: applying can settle a gem that makes a new match, which evaluates and
		/// applies its own list before this one goes on.
		/// </summary>
		public void Apply()
		{
			List<IAction> actions = new List<IAction>(Actions);
			Actions.Clear();

			foreach (IAction action in actions)
			{
				for (int i = 0; i < action.ElementCount; ++i)
				{
					if (action.Elements[i] != null)
					{
						action.Elements[i].Apply();
					}
				}
			}

			foreach (IAction action in actions)
			{
				action.ReturnToPool();
			}
		}

		void EvaluateResult(BoardState state, MoveResult result)
		{
			MatchAction match = MatchAction.Request();
			match.Evaluate(state, result);
			Actions.Add(match);

			if (Match3.IsAnyBombEffect(match.GemEffect))
			{
				BombAction bomb = BombAction.Request();
				bomb.Evaluate(state, match);
				AddWithChained(state, bomb);
			}
		}

		/// <summary>
		/// Adds the bomb, then a BombAction for each bomb its blast reaches, and so on down the
		/// chain; the chain list grows while it is walked.
		/// </summary>
		void AddWithChained(BoardState state, BombAction bomb)
		{
			Actions.Add(bomb);
			_chained.Clear();
			_chainedTypes.Clear();
			bomb.AppendChained(_chained, _chainedTypes);

			for (int i = 0; i < _chained.Count; ++i)
			{
				BombAction chained = BombAction.Request();
				chained.EvaluateChained(state, _chained[i], _chainedTypes[i]);
				Actions.Add(chained);
				chained.AppendChained(_chained, _chainedTypes);
			}
		}
	}
}

using System.Collections.Generic;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// The elements of one match (removals, blocker fatigue, digs, carpet, the spawned bomb) and of
	/// the other changes an ActionList makes outside bombs: pregame power-ups, a widget's effect,
	/// finale bombs and imports. For a bomb or a merge, the first element is at the bomb's cell, and
	/// GemEffect, Spawn and RainbowTargetGemName tell BombAction what goes off.
	/// </summary>
	public class MatchAction : ElementalAction
	{
		private const int INITIAL_POOL_SIZE = 8;
		private const int MAX_ELEMENTS = 512;

		static SimpleObjectPool<MatchAction> _pool = new SimpleObjectPool<MatchAction>(INITIAL_POOL_SIZE);

		public MatchAction() : base(MAX_ELEMENTS) {}

		public Match3Constants.GemEffect GemEffect { get; private set; }
		/// <summary>
		/// The gem the match spawns or the merge makes; null for other matches.
		/// </summary>
		public GemElement Spawn { get; private set; }
		public string RainbowTargetGemName { get; private set; }

		public static MatchAction Request()
		{
			return _pool.Request();
		}

		public override void ReturnToPool()
		{
			base.ReturnToPool();
			GemEffect = Match3Constants.GemEffect.None;
			Spawn = null;
			RainbowTargetGemName = string.Empty;
			_pool.Return(this);
		}

		/// <summary>
		/// Builds the match the result describes on the board as it is now: for a swap, after the
		/// gems have changed places (a merge does not swap).
		/// </summary>
		public void Evaluate(BoardState state, MoveResult result)
		{
			// Matched cells are marked so the adjacent fatigue below leaves them alone.
			state.SweepMarks();
			for (int i = 0; i < result.TargetCount; ++i)
			{
				state.Mark(result.Targets[i]);
			}

			switch (result.Type)
			{
				case Match3.MatchType.Removal:
				case Match3.MatchType.Spawn:
					EvaluateLine(state, result);
					break;

				case Match3.MatchType.Bomb:
					EvaluateBomb(state, result);
					break;

				case Match3.MatchType.Merge:
					EvaluateMerge(state, result);
					break;
			}
		}

		/// <summary>
		/// Free gems are removed and score their points times the rule's multiplier; a gem under a
		/// blocker keeps its place and the blocker takes the hit. A spawn rule puts its bomb at the
		/// spawn point, or at the first removed gem when the spawn point keeps its gem.
		/// </summary>
		void EvaluateLine(BoardState state, MoveResult result)
		{
			RuleData rule = result.Rule;
			bool hasCarpet = false;
			for (int i = 0; i < result.TargetCount; ++i)
			{
				hasCarpet |= IsCarpetCovered(state, result.Targets[i]);
			}

			int[] sourceRuids = new int[result.TargetCount];
			bool spawnPointFree = false;
			bool anyFree = false;
			CellCoord firstFree = result.SpawnPoint;

			for (int i = 0; i < result.TargetCount; ++i)
			{
				CellCoord coord = result.Targets[i];
				sourceRuids[i] = ActionElement.NO_RUID;

				GemElement gem = state.TryGetGemAt(coord.Row, coord.Col);
				if (gem == null || gem.IsPendingDestruction)
				{
					continue;
				}

				if (gem.TryGetNextBlocker() != null)
				{
					BlockerElement blocker = gem.GetBlockerFatiguableByMatch();
					if (blocker != null)
					{
						AddElement(ActionElement.CreateFatigueBlocker(state, blocker, coord.Row, coord.Col, 0f, ActionElement.NO_RUID));
						sourceRuids[i] = blocker.Ruid;
					}
				}
				else
				{
					AddElement(ActionElement.CreateRemoveGemMatch(state, coord.Row, coord.Col, gem.Data.Points * rule.PointMultiplier));
					TryAddDig(state, coord.Row, coord.Col, 0f, gem.Ruid);
					sourceRuids[i] = gem.Ruid;

					if (coord == result.SpawnPoint)
					{
						spawnPointFree = true;
					}
					else if (!anyFree)
					{
						firstFree = coord;
					}
					anyFree = true;
				}

				if (hasCarpet && sourceRuids[i] != ActionElement.NO_RUID)
				{
					TryAddCarpet(state, coord.Row, coord.Col, sourceRuids[i]);
				}
			}

			for (int i = 0; i < result.TargetCount; ++i)
			{
				if (sourceRuids[i] != ActionElement.NO_RUID)
				{
					TryAddAdjacentFatigue(state, result.Targets[i].Row, result.Targets[i].Col, sourceRuids[i]);
				}
			}

			if (result.Type == Match3.MatchType.Spawn && anyFree)
			{
				// A linear rule spawns its first bomb for a match along a row, its second for one
				// along a column.
				GemData spawnData = (rule.Effect == Match3.RuleEffect.SpawnLinearBomb && !result.Horizontal) ? rule.AltSpawn : rule.Spawn;
				CellCoord point = spawnPointFree ? result.SpawnPoint : firstFree;
				ActionElement spawn = ActionElement.CreateSpawnGem(state, point.Row, point.Col, spawnData);
				AddElement(spawn);
				Spawn = spawn.Gem;
			}
		}

		/// <summary>
		/// The bomb goes off from its own cell. A rainbow takes the gems named like the one it was
		/// swapped with, or on a double tap the most common free color.
		/// </summary>
		void EvaluateBomb(BoardState state, MoveResult result)
		{
			CellCoord origin = result.Targets[0];
			GemElement bomb = state.Cells[origin.Row, origin.Col].Gem;
			GemEffect = bomb.Data.Effect;

			if (bomb.Data.IsRainbowBomb)
			{
				if (result.TargetCount > 1)
				{
					RainbowTargetGemName = state.Cells[result.Targets[1].Row, result.Targets[1].Col].Gem.Name;
				}
				else
				{
					RainbowTargetGemName = Match3Data.GemByColor[state.FindMaxUnblockedColor()].Name;
				}
				AddElement(ActionElement.CreateExplodeRainbow(state, origin.Row, origin.Col, bomb.Data.Points, bomb.Ruid));
			}
			else
			{
				AddElement(ActionElement.CreateExplodeStandard(state, origin.Row, origin.Col, bomb.Data.Points, bomb.Ruid));
			}
		}

		/// <summary>
		/// Both bombs leave the board and the merged bomb the rule names appears at the destination.
		/// A rainbow merge takes the most common free color.
		/// </summary>
		void EvaluateMerge(BoardState state, MoveResult result)
		{
			GemData merged = Match3Data.Gems[result.Rule.Model.SpawnName];
			GemEffect = merged.Effect;

			for (int i = 0; i < result.TargetCount; ++i)
			{
				CellCoord coord = result.Targets[i];
				GemElement gem = state.Cells[coord.Row, coord.Col].Gem;
				AddElement(ActionElement.CreateRemoveBombedGem(state, coord.Row, coord.Col, gem.Data.Points, Match3.DestroyVisualEffect.Bomb, 0f, ActionElement.NO_RUID));
			}

			ActionElement spawn = ActionElement.CreateMergeGem(state, result.Targets[0].Row, result.Targets[0].Col, merged);
			AddElement(spawn);
			Spawn = spawn.Gem;

			if (GemEffect == Match3Constants.GemEffect.RainbowLinear || GemEffect == Match3Constants.GemEffect.RainbowRadial)
			{
				RainbowTargetGemName = Match3Data.GemByColor[state.FindMaxUnblockedColor()].Name;
			}
		}

		/// <summary>
		/// Each color turns one free basic gem, picked at random, into the first gem of that color.
		/// </summary>
		public void EvaluatePregamePowerups(BoardState state, List<Match3Constants.Color> powerups)
		{
			List<CellCoord> candidates = FindFreeGems(state, string.Empty);
			foreach (Match3Constants.Color color in powerups)
			{
				if (candidates.Count == 0)
				{
					break;
				}
				CellCoord coord = TakeRandom(candidates);
				AddElement(ActionElement.CreateTransformGem(state, coord.Row, coord.Col, Match3Data.GemByColor[color].Name, ActionElement.ActionType.PregameTransform, Match3.SpawnVisualEffect.Pregame));
			}
		}

		/// <summary>
		/// The widget's effect on up to Amount gems picked at random: free basic gems, or for
		/// transform and destroy the gems named TargetGemName (topped up with basic gems when
		/// AllowNonTargets), or for RemoveUndesirables the dud gems.
		/// </summary>
		public void EvaluateWidgetTrigger(BoardState state, WidgetElement widget)
		{
			WidgetInstanceModel model = widget.InstanceData;
			List<CellCoord> candidates;
			switch (model.Effect)
			{
				case Match3.WidgetEffect.TransformGems:
				case Match3.WidgetEffect.DestroyGems:
					candidates = FindFreeGems(state, model.TargetGemName);
					if (model.AllowNonTargets || model.TargetGemName == string.Empty)
					{
						foreach (CellCoord coord in FindFreeGems(state, string.Empty))
						{
							if (!candidates.Contains(coord))
							{
								candidates.Add(coord);
							}
						}
					}
					break;

				case Match3.WidgetEffect.RemoveUndesirables:
					candidates = FindDudGems(state);
					break;

				default:
					candidates = FindFreeGems(state, string.Empty);
					break;
			}

			for (int i = 0; i < model.Amount && candidates.Count > 0; ++i)
			{
				CellCoord coord = TakeRandom(candidates);
				GemElement gem = state.Cells[coord.Row, coord.Col].Gem;
				ActionElement element = null;
				switch (model.Effect)
				{
					case Match3.WidgetEffect.SpawnGems:
					case Match3.WidgetEffect.TransformGems:
						element = ActionElement.CreateTransformGem(state, coord.Row, coord.Col, model.SpawnGemName, ActionElement.ActionType.WidgetTransform, model.SpawnEffect);
						break;

					case Match3.WidgetEffect.SpawnWeightedBombs:
						element = ActionElement.CreateTransformGem(state, coord.Row, coord.Col, state.Factory.NextWeightedBomb(model.WeightedBombs).Name, ActionElement.ActionType.WidgetTransform, model.SpawnEffect);
						break;

					case Match3.WidgetEffect.DestroyGems:
					case Match3.WidgetEffect.RemoveUndesirables:
						element = ActionElement.CreateRemoveGemDestroy(state, coord.Row, coord.Col, model.Points, model.DestroyEffect, ActionElement.NO_RUID);
						AddElement(element);
						TryAddDig(state, coord.Row, coord.Col, 0f, gem.Ruid);
						element = null;
						break;

					case Match3.WidgetEffect.SpawnBlockers:
						element = ActionElement.CreateSpawnBlocker(state, coord.Row, coord.Col, model.SpawnBlockerName);
						break;
				}

				if (element != null)
				{
					element.Widget = widget;
					AddElement(element);
				}
			}
		}

		/// <summary>
		/// Each move left turns a free basic gem into a weighted bomb, and each transform takes a
		/// move as it lands. With no gem to turn, the moves left are dropped so the finale can end.
		/// </summary>
		public void EvaluateFinaleGrantBombs(BoardState state)
		{
			List<CellCoord> candidates = FindFreeGems(state, string.Empty);
			if (candidates.Count == 0)
			{
				state.Hud.Moves.Value = 0;
				return;
			}

			WeightedBombModel weights = WeightedBombModel.Create();
			for (int i = 0; i < state.Hud.Moves.Value && candidates.Count > 0; ++i)
			{
				CellCoord coord = TakeRandom(candidates);
				AddElement(ActionElement.CreateTransformGem(state, coord.Row, coord.Col, state.Factory.NextWeightedBomb(weights).Name, ActionElement.ActionType.FinaleTransform, Match3.SpawnVisualEffect.Pregame));
			}
		}

		public void EvaluateImport(BoardState state, ImportElement import)
		{
			AddElement(ActionElement.CreateImportGem(state, import.Row, import.Col));
		}

		bool IsCarpetCovered(BoardState state, CellCoord coord)
		{
			return state.Model.UseCarpet && state.Carpets[coord.Row, coord.Col] != null && state.Carpets[coord.Row, coord.Col].IsCovered;
		}

		void TryAddCarpet(BoardState state, int row, int col, int triggerRuid)
		{
			CarpetElement carpet = state.Carpets[row, col];
			if (carpet != null && !carpet.IsCovered)
			{
				AddElement(ActionElement.CreateSpreadCarpet(state, row, col, 0f, triggerRuid));
			}
		}

		/// <summary>
		/// Gems that nothing else is using: in an unlocked cell, not leaving, with no blocker. With
		/// a name, only gems of that name; without, only basic colored gems.
		/// </summary>
		static List<CellCoord> FindFreeGems(BoardState state, string name)
		{
			List<CellCoord> gems = new List<CellCoord>();
			for (int row = 0; row < state.Rows; ++row)
			{
				for (int col = 0; col < state.Columns; ++col)
				{
					GemElement gem = state.TryGetGemAt(row, col);
					if (gem == null || !state.Cells[row, col].IsContainer || state.Cells[row, col].IsLocked || gem.IsPendingDestruction || gem.TryGetNextBlocker() != null)
					{
						continue;
					}

					if (name == string.Empty ? gem.Data.IsBasicColor : gem.Name == name)
					{
						gems.Add(CellCoord.Create(row, col));
					}
				}
			}
			return gems;
		}

		static List<CellCoord> FindDudGems(BoardState state)
		{
			List<CellCoord> gems = new List<CellCoord>();
			for (int row = 0; row < state.Rows; ++row)
			{
				for (int col = 0; col < state.Columns; ++col)
				{
					GemElement gem = state.TryGetGemAt(row, col);
					if (gem != null && !state.Cells[row, col].IsLocked && !gem.IsPendingDestruction && gem.Data.IsDud && gem.TryGetNextBlocker() == null)
					{
						gems.Add(CellCoord.Create(row, col));
					}
				}
			}
			return gems;
		}

		static CellCoord TakeRandom(List<CellCoord> coords)
		{
			int index = RandomService.Inst.Master.Next(coords.Count);
			CellCoord coord = coords[index];
			coords.RemoveAt(index);
			return coord;
		}
	}
}

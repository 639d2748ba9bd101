namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// Finds matches on BoardState.ColorGrid by the rules in Match3Data.Rules. A line match is the
	/// row and column runs through one cell of gems sharing a color bit; its shape picks the
	/// pattern (Linear3-5, LShape5, TShape5-8, Cross5-8), falling back to the smaller patterns
	/// until one has a rule for the color. Two bombs swapped together merge by a Merge rule, a
	/// bomb swapped or double tapped goes off by a Singleton rule. Locked cells take no part.
	/// </summary>
	public class Match3Evaluator : IMatch3Evaluator
	{
		public void FindMoves(BoardState state, ValidMoveList moves)
		{
			moves.Reset();
			state.ResetColorGrid();

			for (int row = 0; row < state.Rows; ++row)
			{
				for (int col = 0; col < state.Columns; ++col)
				{
					CellCoord coord = CellCoord.Create(row, col);
					AddMove(moves, EvaluateSwap(state, coord, CellCoord.Create(row, col + 1)));
					AddMove(moves, EvaluateSwap(state, coord, CellCoord.Create(row + 1, col)));
					AddMove(moves, EvaluateDoubleTap(state, row, col));
				}
			}
		}

		public MoveResult CheckForDynamicMatch(BoardState state, int row, int col)
		{
			state.ResetDynamicColorGrid();
			return FindMatch(state, row, col);
		}

		public ValidMove EvaluateDynamicSwap(BoardState state, CellCoord first, CellCoord second)
		{
			state.ResetDynamicColorGrid();
			return EvaluateSwap(state, first, second);
		}

		public ValidMove EvaluateDynamicDoubleTap(BoardState state, int row, int col)
		{
			return EvaluateDoubleTap(state, row, col);
		}

		static void AddMove(ValidMoveList moves, ValidMove move)
		{
			if (move != null)
			{
				moves.Add(move);
			}
		}

		/// <summary>
		/// Both cells must be unlocked and each hold a swappable gem or be an empty container, with
		/// at least one gem. Targets are given as they stand after the swap.
		/// </summary>
		ValidMove EvaluateSwap(BoardState state, CellCoord first, CellCoord second)
		{
			if (!state.IsOnBoard(first.Row, first.Col) || !state.IsOnBoard(second.Row, second.Col))
			{
				return null;
			}

			CellElement firstCell = state.Cells[first.Row, first.Col];
			CellElement secondCell = state.Cells[second.Row, second.Col];
			if (firstCell.IsLocked || secondCell.IsLocked)
			{
				return null;
			}

			GemElement firstGem = state.HasSwappableGem(first.Row, first.Col) ? firstCell.Gem : null;
			GemElement secondGem = state.HasSwappableGem(second.Row, second.Col) ? secondCell.Gem : null;
			if ((firstGem == null && !firstCell.IsEmptyContainer()) ||
				(secondGem == null && !secondCell.IsEmptyContainer()) ||
				(firstGem == null && secondGem == null))
			{
				return null;
			}

			MoveResult result = null;
			if (firstGem != null && secondGem != null)
			{
				result = EvaluateMerge(firstGem, secondGem, first, second);
				if (result == null)
				{
					result = EvaluateBombSwap(firstGem, secondGem, first, second);
				}
			}

			if (result == null)
			{
				result = EvaluateMatchSwap(state, first, second);
			}

			return result == null ? null : new ValidMove(first, second, result);
		}

		/// <summary>
		/// Two bombs that a Merge rule pairs, in either order. The merged bomb appears where the
		/// second gem is, so that cell comes first.
		/// </summary>
		MoveResult EvaluateMerge(GemElement firstGem, GemElement secondGem, CellCoord first, CellCoord second)
		{
			if (!firstGem.Data.IsBomb || !secondGem.Data.IsBomb)
			{
				return null;
			}

			foreach (RuleData rule in Match3Data.Rules[Match3.RulePattern.Merge])
			{
				if ((rule.Model.Merge1 == firstGem.Color && rule.Model.Merge2 == secondGem.Color) ||
					(rule.Model.Merge1 == secondGem.Color && rule.Model.Merge2 == firstGem.Color))
				{
					MoveResult result = CreateResult(rule, second);
					result.AddTarget(second.Row, second.Col);
					result.AddTarget(first.Row, first.Col);
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// A bomb with a Singleton rule swapped with another gem goes off where it lands; a rainbow
		/// only with a basic colored gem, whose name it then targets.
		/// </summary>
		MoveResult EvaluateBombSwap(GemElement firstGem, GemElement secondGem, CellCoord first, CellCoord second)
		{
			MoveResult result = EvaluateBombSwapOf(firstGem, secondGem, second, first);
			if (result == null)
			{
				result = EvaluateBombSwapOf(secondGem, firstGem, first, second);
			}
			return result;
		}

		MoveResult EvaluateBombSwapOf(GemElement bomb, GemElement other, CellCoord bombLandsAt, CellCoord otherLandsAt)
		{
			RuleData rule = FindSingletonRule(bomb);
			if (rule == null || (bomb.Data.IsRainbowBomb && !other.Data.IsBasicColor))
			{
				return null;
			}

			MoveResult result = CreateResult(rule, bombLandsAt);
			result.AddTarget(bombLandsAt.Row, bombLandsAt.Col);
			result.AddTarget(otherLandsAt.Row, otherLandsAt.Col);
			return result;
		}

		/// <summary>
		/// Swaps the two colors on the grid and looks for a match at both cells; when both match,
		/// the larger match leads and takes in the cells of the other.
		/// </summary>
		MoveResult EvaluateMatchSwap(BoardState state, CellCoord first, CellCoord second)
		{
			int firstColor = state.ColorGrid[first.Row, first.Col];
			int secondColor = state.ColorGrid[second.Row, second.Col];
			state.ColorGrid[first.Row, first.Col] = secondColor;
			state.ColorGrid[second.Row, second.Col] = firstColor;

			MoveResult atSecond = FindMatch(state, second.Row, second.Col);
			MoveResult atFirst = FindMatch(state, first.Row, first.Col);

			state.ColorGrid[first.Row, first.Col] = firstColor;
			state.ColorGrid[second.Row, second.Col] = secondColor;

			if (atSecond == null || atFirst == null)
			{
				return atSecond != null ? atSecond : atFirst;
			}

			MoveResult lead = atSecond.TargetCount >= atFirst.TargetCount ? atSecond : atFirst;
			MoveResult other = lead == atSecond ? atFirst : atSecond;
			for (int i = 0; i < other.TargetCount; ++i)
			{
				if (!lead.HasTarget(other.Targets[i]))
				{
					lead.AddTarget(other.Targets[i].Row, other.Targets[i].Col);
				}
			}
			MoveResult.ReturnToPool(other);
			return lead;
		}

		/// <summary>
		/// A double-tappable gem with a Singleton rule goes off in place.
		/// </summary>
		ValidMove EvaluateDoubleTap(BoardState state, int row, int col)
		{
			GemElement gem = state.TryGetGemAt(row, col);
			if (gem == null || state.Cells[row, col].IsLocked || !gem.IsDoubleTappable())
			{
				return null;
			}

			RuleData rule = FindSingletonRule(gem);
			if (rule == null)
			{
				return null;
			}

			CellCoord coord = CellCoord.Create(row, col);
			MoveResult result = CreateResult(rule, coord);
			result.AddTarget(row, col);
			return new ValidMove(coord, coord, result);
		}

		/// <summary>
		/// The line match through the cell, by the color it has on the grid, or null.
		/// </summary>
		MoveResult FindMatch(BoardState state, int row, int col)
		{
			int color = state.ColorGrid[row, col];
			if (color == 0)
			{
				return null;
			}

			int left = col;
			while (IsSameColor(state, row, left - 1, color)) --left;
			int right = col;
			while (IsSameColor(state, row, right + 1, color)) ++right;
			int up = row;
			while (IsSameColor(state, up - 1, col, color)) --up;
			int down = row;
			while (IsSameColor(state, down + 1, col, color)) ++down;

			int across = right - left + 1;
			int along = down - up + 1;
			if (across < 3 && along < 3)
			{
				return null;
			}

			RuleData rule = FindLineRule(color, across, along, col == left || col == right, row == up || row == down);
			if (rule == null)
			{
				return null;
			}

			MoveResult result = CreateResult(rule, CellCoord.Create(row, col));
			result.Horizontal = across >= along;
			if (across >= 3)
			{
				for (int c = left; c <= right; ++c)
				{
					result.AddTarget(row, c);
				}
			}
			if (along >= 3)
			{
				for (int r = up; r <= down; ++r)
				{
					if (r != row || across < 3)
					{
						result.AddTarget(r, col);
					}
				}
			}
			return result;
		}

		static bool IsSameColor(BoardState state, int row, int col, int color)
		{
			return state.IsOnBoard(row, col) && (state.ColorGrid[row, col] & color) != 0 && !state.Cells[row, col].IsLocked;
		}

		/// <summary>
		/// Crossing runs make an L when the cell ends both, a T when it ends one and a cross when it
		/// ends neither, sized by their cell count (up to 8). A shape with no rule for the color
		/// falls back to its 5-cell form, then to the longest run as a line, then to shorter lines.
		/// </summary>
		static RuleData FindLineRule(int color, int across, int along, bool endsAcross, bool endsAlong)
		{
			RuleData rule = null;
			if (across >= 3 && along >= 3)
			{
				int extra = System.Math.Min(across + along - 1, 8) - 5;
				Match3.RulePattern shape;
				if (endsAcross && endsAlong)
				{
					shape = Match3.RulePattern.LShape5;
					extra = 0;
				}
				else if (endsAcross || endsAlong)
				{
					shape = Match3.RulePattern.TShape5;
				}
				else
				{
					shape = Match3.RulePattern.Cross5;
				}

				rule = FindRule(shape + extra, color);
				if (rule == null && extra > 0)
				{
					rule = FindRule(shape, color);
				}
			}

			int longest = System.Math.Min(System.Math.Max(across, along), 5);
			for (int length = longest; rule == null && length >= 3; --length)
			{
				rule = FindRule(Match3.RulePattern.Linear3 + (length - 3), color);
			}
			return rule;
		}

		static RuleData FindRule(Match3.RulePattern pattern, int color)
		{
			foreach (RuleData rule in Match3Data.Rules[pattern])
			{
				if (((int)rule.Color & color) != 0)
				{
					return rule;
				}
			}
			return null;
		}

		static RuleData FindSingletonRule(GemElement gem)
		{
			RuleData rule = FindRule(Match3.RulePattern.Singleton, (int)gem.Color);
			return (rule != null && rule.Effect == Match3.RuleEffect.DetonateBomb) ? rule : null;
		}

		static MoveResult CreateResult(RuleData rule, CellCoord spawnPoint)
		{
			MoveResult result = MoveResult.Request();
			result.Rule = rule;
			result.SpawnPoint = spawnPoint;
			result.Horizontal = true;
			switch (rule.Effect)
			{
				case Match3.RuleEffect.Clear:
					result.Type = Match3.MatchType.Removal;
					break;
				case Match3.RuleEffect.DetonateBomb:
					result.Type = Match3.MatchType.Bomb;
					break;
				case Match3.RuleEffect.DetonateMerged:
					result.Type = Match3.MatchType.Merge;
					break;
				default:
					result.Type = Match3.MatchType.Spawn;
					break;
			}
			return result;
		}
	}
}

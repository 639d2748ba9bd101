using Quavinix;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// What a move or a settled gem would do: the kind of match, the rule that matched and the cells
	/// it takes. For a bomb or a merge the first target is the bomb's own cell, and the second,
	/// when there is one, the gem it was swapped with.
	/// </summary>
	public class MoveResult
	{
		public const int MAX_TARGETS = 32;
		private const int INITIAL_POOL_SIZE = 32;

		static SimpleObjectPool<MoveResult> _pool = new SimpleObjectPool<MoveResult>(INITIAL_POOL_SIZE);

		public MoveResult()
		{
			Targets = new CellCoord[MAX_TARGETS];
		}

		public Match3.MatchType Type { get; set; }
		public RuleData Rule { get; set; }
		/// <summary>
		/// True when the longer line of the match runs along a row; picks the linear bomb spawned.
		/// </summary>
		public bool Horizontal { get; set; }
		public int TargetCount { get; private set; }
		public CellCoord[] Targets { get; private set; }
		/// <summary>
		/// Where a spawned or merged bomb appears: the cell the moved gem landed in, or the settled
		/// gem that was checked.
		/// </summary>
		public CellCoord SpawnPoint { get; set; }

		public static MoveResult Request()
		{
			return _pool.Request();
		}

		/// <summary>
		/// Clears the result before it goes back, so a pooled result starts empty.
		/// </summary>
		public static void ReturnToPool(MoveResult result)
		{
			result.Rule = null;
			result.TargetCount = 0;
			_pool.Return(result);
		}

		/// <summary>
		/// Targets past MAX_TARGETS are dropped.
		/// </summary>
		public void AddTarget(int row, int col)
		{
			if (TargetCount < MAX_TARGETS)
			{
				Targets[TargetCount] = CellCoord.Create(row, col);
				TargetCount++;
			}
		}

		public bool HasTarget(CellCoord coord)
		{
			for (int i = 0; i < TargetCount; ++i)
			{
				if (Targets[i] == coord)
				{
					return true;
				}
			}
			return false;
		}
	}
}

using Quavinix;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// The slingshot boost's shot at one gem: a blocker on it takes a hit, a bomb goes off (its
	/// blast is a BombAction built from BombCoord) and any other gem is destroyed.
	/// </summary>
	public class SlingshotAction : ElementalAction
	{
		private const int INITIAL_POOL_SIZE = 1;
		private const int MAX_ELEMENTS = 2;

		static SimpleObjectPool<SlingshotAction> _pool = new SimpleObjectPool<SlingshotAction>(INITIAL_POOL_SIZE);

		public SlingshotAction() : base(MAX_ELEMENTS) {}

		public CellCoord BombCoord { get; private set; }

		public static SlingshotAction Request()
		{
			return _pool.Request();
		}

		public override void ReturnToPool()
		{
			base.ReturnToPool();
			_pool.Return(this);
		}

		public void Evaluate(BoardState state, GemElement gem)
		{
			BombCoord = gem.Coord;
			int row = gem.Row;
			int col = gem.Col;

			if (gem.TryGetNextBlocker() != null)
			{
				BlockerElement blocker = gem.GetBlockerFatiguableByBomb();
				if (blocker != null)
				{
					AddElement(ActionElement.CreateFatigueBlocker(state, blocker, row, col, 0f, ActionElement.NO_RUID));
				}
			}
			else if (gem.Data.IsRainbowBomb)
			{
				AddElement(ActionElement.CreateExplodeRainbow(state, row, col, gem.Data.Points, gem.Ruid));
			}
			else if (gem.Data.IsBasicBomb)
			{
				AddElement(ActionElement.CreateExplodeStandard(state, row, col, gem.Data.Points, gem.Ruid));
			}
			else
			{
				AddElement(ActionElement.CreateRemoveGemDestroy(state, row, col, gem.Data.Points, Match3.DestroyVisualEffect.Bomb, ActionElement.NO_RUID));
				TryAddDig(state, row, col, 0f, gem.Ruid);
			}
		}
	}
}

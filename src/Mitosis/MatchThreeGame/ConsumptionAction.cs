/*
 * Pooled action holding at most one element. Evaluate records a consume-removal of the gem in the
 * given cell, scored with that gem's points, and Request and ReturnToPool cycle instances through
 * one shared static pool.
 */
using Quavinix;

namespace Mitosis.MatchThreeGame
{
	public class ConsumptionAction : ElementalAction
	{
		private const int INITIAL_POOL_SIZE = 8;
		private const int MAX_ELEMENTS = 1;
		static SimpleObjectPool<ConsumptionAction> _pool = new SimpleObjectPool<ConsumptionAction>(INITIAL_POOL_SIZE);

		public ConsumptionAction() : base(MAX_ELEMENTS) {}

		public Match3.MatchType MatchType
		{
			get; 
			private set; 
		}

		public static ConsumptionAction Request()
		{
			return _pool.Request();
		}
		
		public override void ReturnToPool()
		{
			base.ReturnToPool();
			_pool.Return(this);
		}
		
		/// <summary>
		/// The cell must hold a gem, because a null Gem throws before anything is added.
		/// </summary>
		public void Evaluate(BoardState state, CellElement cell)
		{
			AddElement(ActionElement.CreateRemoveGemConsume(state, cell.Row, cell.Col, cell.Gem.Data.Points));	
		}
	}
}

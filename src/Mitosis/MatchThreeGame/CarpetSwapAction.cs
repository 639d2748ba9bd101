/*
 * Pooled action that, when evaluated, stores one element built by
 * ActionElement.CreateSwapSpreadCarpet for a cell and direction; ReturnToPool releases that
 * element before putting the instance back.
 */
using Quavinix;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public class CarpetSwapAction : ElementalAction
	{
		private const int INITIAL_POOL_SIZE = 1;
		/// <summary>
		/// Two slots allow two Evaluate calls before ReturnToPool, and a third call overflows the
		/// array.
		/// </summary>
		private const int MAX_ELEMENTS = 2;
		
		static SimpleObjectPool<CarpetSwapAction> _pool = new SimpleObjectPool<CarpetSwapAction>(INITIAL_POOL_SIZE);

		public CarpetSwapAction() : base(MAX_ELEMENTS) {}

		public static CarpetSwapAction Request()
		{
			return _pool.Request();
		}

		public override void ReturnToPool()
		{
			base.ReturnToPool();
			_pool.Return(this);
		}
		
		public void Evaluate(BoardState state, int row, int col, Match3.Direction direction)
		{
			AddElement(ActionElement.CreateSwapSpreadCarpet(state, row, col, direction));
		}
	}
}

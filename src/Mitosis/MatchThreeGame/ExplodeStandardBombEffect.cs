
/*
 * Explodes a standard bomb. It unblocks the parent as soon as processing starts, then finishes
 * once both the cell-unlock callback, which synchronizes with the parent, and the destroy callback
 * have fired, in either order.
 */
namespace Mitosis.MatchThreeGame
{
	public class ExplodeStandardBombEffect : BaseExtractableGemEffect
	{
		#region Construction and Init

		public ExplodeStandardBombEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void CustomStart()
		{
			// Resetting the flags keeps a reused instance from starting half finished.
			_syncProcessed = false;
			_destroyProcessed = false;
			_gem.SetExtractionLayerZ( true );
		}

		protected override void CustomProcess()
		{
			Parent.UnblockEffect(this);
			_gem.TriggerBombExplode( OnUnlockCell, OnDestroyCompleted );
		}

		protected void OnUnlockCell(GemView gem)
		{
			Parent.SyncronizeEffect( this );
			_syncProcessed = true;
			CheckFinished();
		}

		protected void OnDestroyCompleted(GemView gem)
		{
			_destroyProcessed = true;
			CheckFinished();
		}

		protected void CheckFinished()
		{
			if( _syncProcessed && _destroyProcessed )
			{
				Parent.FinishEffect(this);
			}
		}
				
		#endregion
		
		#region Data Members (protected)

		protected bool _syncProcessed;
		protected bool _destroyProcessed;
		
		#endregion
	}
}

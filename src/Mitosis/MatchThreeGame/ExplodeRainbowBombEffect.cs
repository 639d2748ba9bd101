
/*
 * Explodes a rainbow bomb in two stages. CustomProcess starts its extraction and unblocks the
 * parent when the beams start. The explosion waits until the parent reports the rainbow sequence
 * done for this cell. The effect finishes only after both the cell-unlock callback, which
 * synchronizes with the parent, and the destroy callback have fired, in either order.
 */
namespace Mitosis.MatchThreeGame
{
	public class ExplodeRainbowBombEffect : BaseExtractableGemEffect
	{
		#region Construction and Init

		public ExplodeRainbowBombEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void CustomStart()
		{
			_syncProcessed = false;
			_destroyProcessed = false;
			_gem.SetExtractionLayerZ( true );
			Parent.RainbowSequenceCompleteEvent += Parent_RainbowSequenceCompleteEvent;
		}

		protected override void CustomProcess()
		{
			_gem.TriggerRainbowExtract( OnStartBeams );
		}

		private void OnStartBeams(GemView gem)
		{
			Parent.UnblockEffect(this);
		}

		private void Parent_RainbowSequenceCompleteEvent(int row, int col)
		{
			// The event is shared, so it fires for other cells too; those calls are ignored and
			// the handler stays subscribed.
			if( Element.Row != row || Element.Col != col )
			{
				return;
			}
			Parent.RainbowSequenceCompleteEvent -= Parent_RainbowSequenceCompleteEvent;
			_gem.TriggerRainbowExplode( OnUnlockCell, OnDestroyCompleted );
			GenericAudioPlayer.PlaySFX( "SFX_bomb_rainbow_explosion" );
		}

		protected void OnUnlockCell(GemView gem)
		{
			Parent.SyncronizeEffect(this);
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

/*
 * Waits for the trigger ruid that matches this element, then unblocks and finishes the effect on
 * the next frame; it shows nothing itself.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public class DigEffect : BaseEffect
	{
		#region Construction and Init

		public DigEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void OnReturnToFactory()
		{
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
		}

		public override void StartEffect(ElementalAction action, float delay)
		{
			Parent.RuidUnblockedEvent += OnRuidTriggered;
		}

		private void OnRuidTriggered(int ruid)
		{
			if( ruid != Element.TriggerRuid )
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			Updater.ExecuteNextFrame(OnFinished);
		}

		private void OnFinished()
		{
			Parent.UnblockEffect(this);
			Parent.FinishEffect(this);
		}
		
		#endregion
	}
}

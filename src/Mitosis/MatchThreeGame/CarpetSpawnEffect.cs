/*
 * Covers a cell with carpet and credits the carpet goal. A bomb-swap spread covers the cell at
 * once in the swap direction. Any other carpet waits for its trigger ruid and then Element.Delay,
 * and covers with a sound. In both cases, after CarpetAwardDelay, the HUD is notified and the
 * effect unblocks and finishes.
 */
using System;
using static Mitosis.MatchThreeGame.Match3;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public class CarpetSpawnEffect : BaseEffect
	{
		#region Construction and Init
		
		public CarpetSpawnEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void OnReturnToFactory()
		{
			if( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect(ElementalAction action, float delay)
		{
			if( Element.Action == ActionElement.ActionType.SwapSpreadCarpet )
			{
				DigLayer.Carpets[ Element.Row, Element.Col ].VisuallyCoverViaBombSwap( Element.Direction );
				Updater.ExecuteDelayed( ProcessDelayed, Match3Data.Global.CarpetAwardDelay );
			}
			else
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
		}

		private void OnRuidTriggered(int ruid)
		{
			if( ruid != Element.TriggerRuid )
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			// Element.Delay is counted from the trigger.
			Updater.ExecuteDelayed( BeginVisualCarpet, Element.Delay );
		}

		private void BeginVisualCarpet()
		{
			DigLayer.Carpets[ Element.Row, Element.Col ].VisuallyCover();

			GenericAudioPlayer.PlaySFX( "SFX_carpet_spawn" );
			Updater.ExecuteDelayed( ProcessDelayed, Match3Data.Global.CarpetAwardDelay );
		}

		private void ProcessDelayed()
		{
			Hud.NotifyCollected(Match3Constants.GoalType.Carpet);
			Parent.UnblockEffect(this);
			Parent.FinishEffect(this);
		}
		
		#endregion
	}
}

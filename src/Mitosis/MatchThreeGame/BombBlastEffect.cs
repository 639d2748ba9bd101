/*
 * Shows a bomb blast reaching a cell: after its trigger ruid or a delay, it unblocks the parent at
 * once, highlights the cell's container, and finishes the effect after BlastWaveUnblockTime.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public class BombBlastEffect : BaseEffect
	{
		#region Construction and Init

		public BombBlastEffect()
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
			if( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				// Without a trigger the delay argument is used; with one, Element.Delay is counted
				// from the trigger.
				Updater.ExecuteDelayed( ProcessDelayed, delay );
			}
		}

		protected void OnRuidTriggered(int ruid)
		{
			if( ruid != Element.TriggerRuid )
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;

			if( Element.Delay > 0f )
				Updater.ExecuteDelayed( ProcessDelayed, Element.Delay );
			else
				ProcessDelayed();
		}

		protected void ProcessDelayed()
		{
			if( Parent == null )
			{
				Debug.Log( "In BombBlastEffect.ProcessDelayed(): Parent is null" );
				return;
			}
			// Unblocking comes before the highlight, so the parent can go on while the blast
			// shows.
			Parent.UnblockEffect(this);

			Board.CellObjects[ Element.Row, Element.Col ].GetComponent<ContainerView>().TriggerHighlight();
			Updater.ExecuteDelayed( OnFinished, Match3Data.Global.BlastWaveUnblockTime );
		}

		protected void OnFinished()
		{
			if( Parent == null )
			{
				Debug.Log( "In BombBlastEffect.OnFinished(): Parent is null" );
				return;
			}
			
			Parent.FinishEffect(this);
		}
		
		#endregion
	}
}

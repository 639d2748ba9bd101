/*
 * Applies one round of fatigue to an ice, chain or box blocker once two conditions hold. The first
 * is that its trigger ruid has been unblocked; the second is that a box that immobilizes the cell
 * has released its contents. Each condition sets a flag, CheckProcessDelayed applies fatigue once
 * both are set, and the blocker's fatigue-complete event then unblocks and finishes the effect.
 */
using System;
using static Mitosis.MatchThreeGame.Match3;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public class BlockerFatigueEffect : BaseEffect
	{
		#region Construction and Init

		public BlockerFatigueEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void OnReturnToFactory()
		{
			_gem     = null;
			_blocker = null;
			_triggered = false;
			_unboxed   = false;
			_processed = false;
			if( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect(ElementalAction action, float delayIgnored)
		{
			// Ice is found on the gem, while chain and box live on the cell's container view.
			_gem = GemLayer.GemsByRuid[ Element.Blocker.Gem.Ruid ];
			switch( Element.Blocker.Type )
			{
				case BlockerType.Ice:
					_blocker = _gem.Ice;
					break;
			
				case BlockerType.Chain:
					_blocker = ((ContainerView)Board.CellObjects[Element.Row, Element.Col]).Chain;
					break;
				
				case BlockerType.Box:
					_blocker = ((ContainerView)Board.CellObjects[Element.Row, Element.Col]).Box;
					break;
			}
			if( _blocker.Blocker.Type != BlockerType.Box && ((ContainerView)Board.CellObjects[Element.Row, Element.Col]).IsBoxImmobilized )
				// this assumes box is on top of other blockers, open the box before you can fatigue the other blockers
			{
				((ContainerView)Board.CellObjects[Element.Row, Element.Col]).Box.BoxMobilizeContentsEvent += OnBoxMobilizeContents;
			}
			else
			{
				_unboxed = true;
			}
			Debug.LogFormat( "GemFatigue [{0},{1}] {2}: HP {3}", Element.Row, Element.Col, Element.Blocker.Name, Element.Blocker.PendingHP );
			// Without a trigger, fatigue is applied at once if the cell is already unboxed, and
			// Element.Delay is skipped.
			if( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				_triggered = true;
				CheckProcessDelayed();
			}
		}

		private void OnBoxMobilizeContents(BlockerView blocker)
		{
			blocker.BoxMobilizeContentsEvent -= OnBoxMobilizeContents;
			_unboxed = true;
			// Element.Delay is counted from whichever condition arrives, so it can run after each
			// event; only the first check that finds both flags set applies fatigue.
			if( Element.Delay > 0 )
			{
				Updater.ExecuteDelayed( CheckProcessDelayed, Element.Delay );
			}
			else
			{
				CheckProcessDelayed();
			}
		}

		private void OnRuidTriggered(int ruid)
		{
			if( ruid != Element.TriggerRuid )
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			_triggered = true;
			if( Element.Delay > 0 )
			{
				Updater.ExecuteDelayed( CheckProcessDelayed, Element.Delay );
			}
			else
			{
				CheckProcessDelayed();
			}
		}

		private void CheckProcessDelayed()
		{
			// _processed stops a second check from applying fatigue twice.
			if( _triggered && _unboxed && !_processed )
			{
				_processed = true;
				Debug.LogFormat( "(T) GemFatigue [{0},{1}] {2}: HP {3}", Element.Row, Element.Col, Element.Blocker.Name, Element.Blocker.PendingHP );
				// Subscribing before ApplyFatigue keeps a completion raised during the call from
				// being missed.
				_blocker.FatigueCompleteEvent += OnFatigueApplied;
				_blocker.ApplyFatigue();
			}
		}

		private void OnFatigueApplied(BlockerView ignored)
		{
			_blocker.FatigueCompleteEvent -= OnFatigueApplied;
			Parent.UnblockEffect(this);
			Parent.FinishEffect(this);
		}
		
		#endregion

		#region Data Members (protected)

		protected GemView _gem;
		protected BlockerView _blocker;
		protected bool _triggered;
		protected bool _unboxed;
		private bool _processed;
		
		#endregion
	}
}

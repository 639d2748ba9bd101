/*
 * Turns a board gem into a bomb during the finale. After its trigger or delay, and once the target
 * has no blockers, a bomb gem flies from the HUD to the cell while the target is destroyed in
 * place. When the flight ends the bomb is snapped into the gem layer and the effect unblocks and
 * finishes. The target's view leaves the layer and goes back to the factory when its destroy
 * animation ends.
 */
using System;
using static Mitosis.MatchThreeGame.Match3;

namespace Mitosis.MatchThreeGame
{
	public class FinaleTransformEffect : BaseEffect
	{
		#region Construction and Init

		public FinaleTransformEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void OnReturnToFactory()
		{
			if( _target != null && _target.Gem != null )
			{
				_target.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
			}
			_target = null;
			_bomb = null;
			
			transform.localScale = UnityEngine.Vector3.one;
			
			if( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect(ElementalAction action, float delay)
		{
			_target = ExtractElementGem( Element.Row, Element.Col );
			if( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				// Without a trigger, the delay argument and Element.Delay add up; with a trigger,
				// neither applies.
				Updater.ExecuteDelayed( ProcessDelayed, delay + Element.Delay );
			}
		}

		private void OnRuidTriggered(int ruid)
		{
			if( ruid != Element.TriggerRuid )
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			ProcessDelayed();
		}

		private void ProcessDelayed()
		{
			// A blocked target puts off the whole launch; OnBlockersRemoved calls back here once
			// all blockers are gone.
			if( _target.Gem.HasBlockers )
			{
				_target.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
			}
			else
			{
				_bezier = BezierEffect.CreateFinaleBomb( Parent, Element.Gem, OnComplete );
				Parent.StartVisualEffect(_bezier);

				// Remove the target gem simultaneously (while the bomb shoots over there)
				_target.TriggerDestroyViaMatch( OnTargetDestroyed );
				Parent.Parent.Hud.NotifyFinaleBombAwarded();
			
				// The move a finale transformation takes is taken when its element is applied
				if( Element.Action == ActionElement.ActionType.FinaleTransform )
				{
					GenericAudioPlayer.PlaySFX( "SFX_extra_moves_to_bombs" );
				}
			}
		}

		private void OnBlockersRemoved(GemElement element)
		{
			_target.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
			ProcessDelayed();
		}

		private void OnTargetDestroyed(GemView gem)
		{
			GemLayer.RemoveGemView(_target);
			Parent.Parent.Factory.ReturnGemView( _target );
		}

		private void OnComplete(BezierEffect bezier)
		{
			// The bomb comes from the bezier's Gem, which is still set while its callback runs.
			_bomb = _bezier.Gem;
			// The bomb is put on the board first, so it joins the gem layer at its cell.
			Parent.SyncronizeEffect(this);
			_bomb.AssignToGemLayer( GemView.CreationMethod.Snap );
			GemLayer.AddGemView( _bomb );
			Parent.UnblockEffect(this);
			Parent.FinishEffect(this);
		}
		
		#endregion
		
		#region Data Members (private)

		private GemView    _target;
		private GemView    _bomb;
		private BezierEffect _bezier;
		
		#endregion
	}
}

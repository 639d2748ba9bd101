
/*
 * Plays one finale coin flying from a cell to the HUD. The coin's BezierEffect is created when the
 * effect starts but launched only after the trigger ruid or the delay. The coin's completion
 * unblocks and finishes this effect.
 */
namespace Mitosis.MatchThreeGame
{
	public class FinaleCoinEffect : BaseEffect
	{
		#region Construction and Init
		
		public FinaleCoinEffect()
		{
		}
		
		#endregion
		
		#region Public Methods

		protected override void OnReturnToFactory()
		{
			_coin = null;
			_hud = null;
			
			transform.localScale = UnityEngine.Vector3.one;
			
			if( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect(ElementalAction action, float delay)
		{
			_hud = Parent.Parent.Hud;
			// Index 0 sends the coin along the upward branch every time.
			_coin = BezierEffect.CreateCoinToHud(
				Parent, Element.Row, Element.Col, 0, OnComplete );
			
			if( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				Updater.ExecuteDelayed(StartCollect, delay);
			}
		}

		private void OnRuidTriggered(int ruid)
		{
			if( ruid != Element.TriggerRuid )
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			StartCollect();
		}

		private void StartCollect()
		{
			Parent.StartVisualEffect(_coin);
		}

		private void OnComplete(BezierEffect effect)
		{
			Parent.UnblockEffect(this);
			Parent.FinishEffect(this);
		}
		
		#endregion

		#region Data Members (private)

		private BezierEffect _coin;
		private HudView _hud;

		#endregion
	}
}

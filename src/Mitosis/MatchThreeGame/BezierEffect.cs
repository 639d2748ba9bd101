/*
 * Flies a gem, coin or bomb along a cubic Bezier curve between a board cell and a HUD goal, a
 * widget or the one-up point. A static Create method requests an instance from the view's factory
 * and records its EffectAction and callback. StartEffect runs ProcessDelayed at once or after
 * Element.Delay. ProcessDelayed resolves the views that kind needs, and ProcessPathing turns them
 * into control points, a scale and a duration. A TransformEasingToggle plays the curve once
 * _startToggle turns true, and OnCompleted calls back, then unblocks and finishes the effect with
 * its parent.
 */
using System;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public class BezierEffect : BaseEffect
	{
		#region Public Properties

		/// <summary>
		/// The flying gem view. FinaleBomb and WidgetSpawnGem set it at creation, the collect kinds
		/// take it from the board in ProcessDelayed, and OnReturnToFactory clears it.
		/// </summary>
		public GemView Gem
		{
			get { return _gem; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Each Create method builds a visual Bezier action for the start cell, requests a
		/// BezierEffect from the factory and stores the kind and callback; nothing moves until the
		/// effect is started.
		/// </summary>
		public static BezierEffect CreateCollectToHud(EffectsView view, int row, int col, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, row, col, 0f);
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action   = EffectAction.CollectToHud;
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateConsumeToHud(EffectsView view, int row, int col, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, row, col, 0f);
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action   = EffectAction.ConsumeToHud;
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateCollectToWidget(EffectsView view, int row, int col, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, row, col, 0f);
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action   = EffectAction.CollectToWidget;
			effect._callback = callback;
			return effect;
		}

		/// <summary>
		/// coinIndex0or1 picks one of two short-term directions, so a pair of coins emitted
		/// together splits apart.
		/// </summary>
		public static BezierEffect CreateCoinToHud(EffectsView view, int row, int col, int coinIndex0or1, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, row, col, 0f);
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action          = EffectAction.CoinToHud;
			effect._coinIndex0or1 = coinIndex0or1;
			effect._callback        = callback;
			return effect;
		}

		public static BezierEffect CreateOneUpToHud(EffectsView view, int row, int col, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, row, col, 0f);
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action          = EffectAction.OneUpToHud;
			effect._callback        = callback;
			return effect;
		}

		/// <summary>
		/// Unlike the collect kinds, the bomb's gem view is built right away from the element and
		/// parented under this effect.
		/// </summary>
		public static BezierEffect CreateFinaleBomb(EffectsView view, GemElement element, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, element.Row, element.Col, 0f);
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action   = EffectAction.FinaleBomb;
			effect._gem      = effect.CreateGem(element);
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateWidgetSpawnGem(EffectsView view, GemElement element, WidgetElement widget, CompletionCallback callback)
		{
			var action = ActionElement.CreateVisualBezier(view.State.Board, element.Row, element.Col, 0f);
			// The widget rides on the action so ProcessDelayed can find its view by Ruid.
			action.Widget = widget;
			var effect = view.Parent.Factory.RequestEffect(typeof(BezierEffect), view, action) as BezierEffect;
			effect._action   = EffectAction.WidgetSpawnGem;
			effect._gem      = effect.CreateGem(element);
			effect._callback = callback;
			return effect;
		}

		/// <summary>
		/// Resetting _startToggle to false means a reused instance waits for its own start instead
		/// of keeping the last flight's state.
		/// </summary>
		protected override void OnReturnToFactory()
		{
			_gem        = null;
			_hudGoal    = null;
			_widgetView = null;
			_hud        = null;
			_icon       = null;
			_easement   = null;
			_actionToggle = null;
			_startToggle.SetValue( false );
			
			transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Uses Element.Delay; the delay argument is not read.
		/// </summary>
		public override void StartEffect(ElementalAction action, float delay)
		{
			if( Element.Delay > 0f )
			{
				Updater.ExecuteDelayed( ProcessDelayed, Element.Delay );
			}
			else
			{
				ProcessDelayed();
			}
		}

		/// <summary>
		/// The first switch must run before ProcessPathing, which reads the _hudGoal, _widgetView,
		/// _hud and _gem it sets.
		/// </summary>
		private void ProcessDelayed()
		{
			switch( _action )
			{
				case EffectAction.CollectToHud:
				case EffectAction.ConsumeToHud:
					_gem = ExtractElementGem( Element.Row, Element.Col );
					_gem.TriggerCollect();
					// The HUD goal slot is indexed by the gem's color.
					_hudGoal = Parent.Parent.Hud.GoalByColor[ (int)_gem.Data.Color ];
					break;

				case EffectAction.CollectToWidget:
					_gem = ExtractElementGem( Element.Row, Element.Col );
					_widgetView = Board.FindWidgetByColor( (int)_gem.Gem.Color );
					break;

				case EffectAction.CoinToHud:
					gameObject.SetActive( true );
					transform.SetParent( Parent.transform );
					_hud = Parent.Parent.Hud;
					// The coin icon is created under this transform so it moves with the curve;
					// OnCompleted destroys it.
					_icon = Parent.Parent.Factory.CreateFinaleCoin( transform );
					break;

				case EffectAction.OneUpToHud:
					_gem = ExtractElementGem( Element.Row, Element.Col );
					_gem.TriggerCollect();
					_hud = Parent.Parent.Hud;
					break;

				case EffectAction.FinaleBomb:
					_hud = Parent.Parent.Hud;
					_gem.TriggerEmit();
					break;
				
				case EffectAction.WidgetSpawnGem:
					_widgetView = Board.WidgetsByRuid[ Element.Widget.Ruid ];
					_gem.TriggerEmit();
					break;

				case EffectAction.WidgetCreateIcon:
					gameObject.SetActive( true );
					transform.SetParent( Parent.transform );
					_widgetView = Board.FindWidgetByColor( (int)_gem.Gem.Color );
					break;
			}

			ProcessPathing();
			// Placing the object at P0 before easing stops the first frame from starting at its
			// previous position.
			transform.position = P0;
			// The easing and the ActionToggle are both built before _startToggle flips true, so
			// the motion and the completion hook are in place when it starts.
			_easement = new TransformEasingToggle( transform, _duration, _easeType, _startToggle );
			_easement.EaseBezier( P0, P1, P2, P3 );
			_easement.EaseScale( new Vector3( _destScale, _destScale, _destScale ) );
			_easement.EaseScaleBasedOnZ( 1f );
			_actionToggle = new ActionToggle( OnCompleted, _easement );
			
			_startToggle.SetValue( true );
		}

		private void ProcessPathing()
		{
			switch( _action )
			{
				case EffectAction.CollectToHud:
					// Collect kinds start from the cell's anchor, while ConsumeToHud starts from
					// the gem's current position.
					var collectPoint = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( collectPoint.x, collectPoint.y, -2f );
					collectPoint = _hudGoal.CollectionWorldPostion;
					P3 = new Vector3( collectPoint.x, collectPoint.y, -2f );
					break;
				
				case EffectAction.ConsumeToHud:
					var consumePoint = _gem.transform.position;
					P0 = new Vector3( consumePoint.x, consumePoint.y, -2f );
					consumePoint = _hudGoal.CollectionWorldPostion;
					P3 = new Vector3( consumePoint.x, consumePoint.y, -2f );
					break;
				
				case EffectAction.CollectToWidget:
					var widgetPoint = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( widgetPoint.x, widgetPoint.y, -2f );
					widgetPoint = _widgetView.CollectionWorldPostion;
					P3 = new Vector3( widgetPoint.x, widgetPoint.y, -2f );
					break;

				case EffectAction.CoinToHud:
					var coinPoint = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( coinPoint.x, coinPoint.y, -2f );
					coinPoint = _hud.HudGoal1a.CollectionWorldPostion;
					P3 = new Vector3( coinPoint.x, coinPoint.y, -2f );
					break;

				case EffectAction.OneUpToHud:
					var oneUpPoint = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( oneUpPoint.x, oneUpPoint.y, -2f );
					oneUpPoint = _hud.OneUpCollectionWorldPostion;
					P3 = new Vector3( oneUpPoint.x, oneUpPoint.y, -2f );
					break;

				case EffectAction.FinaleBomb:
					// The finale bomb runs the other way, from the HUD one-up point down to the
					// cell.
					var bombPoint = _hud.OneUpCollectionWorldPostion;
					P0 = new Vector3( bombPoint.x, bombPoint.y, -2f );
					bombPoint = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P3 = new Vector3( bombPoint.x, bombPoint.y, -2f );
					break;

				case EffectAction.WidgetSpawnGem:
					var spawnPoint = _widgetView.SpawnWorldPosition;
					P0 = new Vector3( spawnPoint.x, spawnPoint.y, -2f );
					spawnPoint = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P3 = new Vector3( spawnPoint.x, spawnPoint.y, -2f );
					break;
			}

			// Both ends still sit at z -2 here, so chord has no z part and dist is the flat
			// distance between them.
			Vector3 chord = P3 - P0;
			float dist = Vector3.Magnitude( chord );
			switch( _action )
			{
				case EffectAction.CollectToHud:
					// Example: P0 (0,0,-2) and P3 (6,8,-2) give dist 10. Both ends move to z -12,
					// P1 becomes (2.7,3.6,-12) and P2 (3.3,4.4,-12), and both then drop by the arc
					// depth, so the path bows out in z mid-flight.
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * chord;
					P2 = P0 + 0.55f * chord;
					float arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					// The duration is distance over speed, so speed stays fixed; for example, dist
					// 10 at velocity 20 lasts 0.5.
					_destScale = _hudGoal.GemScale / Board.Layout.BoardScale;
					_duration  = dist / Match3Data.Global.CollectionVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;
				
				case EffectAction.ConsumeToHud:
					P0.z -= dist;
					P3.z -= dist;
					// Fixed offsets from the start, not fractions of the chord, give this loop the
					// same shape at any distance.
					P1 = P0 + new Vector3( 0, -6f, 0f );
					P2 = P0 + new Vector3( 8f, 0, 0f );
					float consumeZ = CalcCollectionArcZ( dist );
					P1.z -= consumeZ;
					P2.z -= consumeZ;
					_destScale = _hudGoal.GemScale / Board.Layout.BoardScale;
					_duration  = dist / Match3Data.Global.ConsumeVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;
				
				case EffectAction.CollectToWidget:
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * chord;
					P2 = P0 + 0.55f * chord;
					float widgetZ = CalcCollectionArcZ( dist );
					P1.z -= widgetZ;
					P2.z -= widgetZ;
					_destScale = 1f;
					_duration  = dist / Match3Data.Global.WidgetCollectVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;

				case EffectAction.CoinToHud:
					// Index 0 or 1 determines the short term direction since we are emitting in pairs
					P0.z -= dist;
					P3.z -= dist;
					if( _coinIndex0or1 == 0 )
					{
						// Both coins share P1; P2 goes up for index 0 and down for index 1.
						P1 = P0 + new Vector3( 1f, 1f, 0f );
						P2 = P0 + new Vector3( 0f, 2f, 0f );
					}
					else
					{
						P1 = P0 + new Vector3( 1f, 1f, 0f );
						P2 = P0 + new Vector3( 0f, -2f, 0f );
					}
					float coinZ = CalcCollectionArcZ( dist );
					P1.z -= coinZ;
					P2.z -= coinZ;
					_destScale = _hud.CoinGemScale / Board.Layout.BoardScale;
					_duration  = dist / Match3Data.Global.CoinVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;

				case EffectAction.OneUpToHud:
					// Index 0 or 1 determines the short term direction since we are emitting in pairs
					P0.z -= dist;
					P3.z -= dist;
					if( _coinIndex0or1 == 0 )
					{
						P1 = P0 + new Vector3( 1f, 1f, 0f );
						P2 = P0 + new Vector3( 0f, 2f, 0f );
					}
					else
					{
						P1 = P0 + new Vector3( 1f, 1f, 0f );
						P2 = P0 + new Vector3( 0f, -2f, 0f );
					}
					float oneUpZ = CalcCollectionArcZ( dist );
					P1.z -= oneUpZ;
					P2.z -= oneUpZ;
					_destScale = 1f;
					_duration  = dist / Match3Data.Global.ExtraMovesVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;

				case EffectAction.FinaleBomb:
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * chord;
					P2 = P0 + 0.55f * chord;
					float finaleBombZ = CalcCollectionArcZ( dist );
					P1.z -= finaleBombZ;
					P2.z -= finaleBombZ;
					_destScale = Board.Layout.BoardScale;
					_duration  = dist / Match3Data.Global.FinaleBombVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;
				
				case EffectAction.WidgetSpawnGem:
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * chord;
					P2 = P0 + 0.55f * chord;
					float spawnZ = CalcCollectionArcZ( dist );
					P1.z -= spawnZ;
					P2.z -= spawnZ;
					_destScale = Board.Layout.BoardScale;
					_duration  = dist / Match3Data.Global.WidgetSpawnVelocity;
					_easeType  = Match3Data.Global.CollectEasing;
					break;
			}
		}

		/// <summary>
		/// Arc depth grows with distance and is clamped. For example, with PerUnitCollectArcZ 0.5
		/// and bounds 1 to 4, dist 10 gives 5, cut to 4, and dist 1 gives 0.5, raised to 1.
		/// </summary>
		private float CalcCollectionArcZ( float dist )
		{
			float arcZ = dist * Match3Data.Global.PerUnitCollectArcZ;
			arcZ = Math.Max( arcZ, Match3Data.Global.MinCollectArcZ );
			arcZ = Math.Min( arcZ, Match3Data.Global.MaxCollectArcZ );
			return arcZ;
		}

		protected void OnCompleted(Action ignored)
		{
			switch( _action )
			{
				case EffectAction.CoinToHud:
					DestroyObject( _icon );
					break;
			}

			// The callback runs before the parent finishes the effect, while _gem is still set;
			// FinaleTransformEffect reads Gem inside it.
			_callback( this );
			if( Parent != null )
			{
				Parent.UnblockEffect(this);
				Parent.FinishEffect(this);
			}
		}

		/// <summary>
		/// Activates this effect under the parent view, requests a gem view for the element and
		/// centers it under this transform, whose scale is set to the board scale vector.
		/// </summary>
		protected GemView CreateGem(GemElement element)
		{
			gameObject.SetActive(true);
			transform.SetParent(Parent.transform);
			GemView gemView = null;
			gemView = Parent.Parent.Factory.RequestGemView(Board, element);
			gemView.transform.SetParent(transform);
			transform.localScale = Parent.Parent.Layout.BoardScaleVector;
			gemView.transform.localPosition = Vector3.zero;
			gemView.gameObject.SetActive(true);
			return gemView;
		}

		#endregion

		#region Data Members (protected)

		/// <summary>
		/// Cubic control points: P0 is the start and P3 the end, while P1 and P2 shape the arc.
		/// ProcessPathing rebuilds all four on each start.
		/// </summary>
		protected Vector3    P0              = Vector3.zero;
		protected Vector3    P1              = Vector3.zero;
		protected Vector3    P2              = Vector3.zero;
		protected Vector3    P3              = Vector3.zero;
		protected EasingUtil.Type _easeType;
		protected float      _destScale      = 1f;
		protected float      _duration       = 1f;
		protected float      _baseZ          = 2f;
		protected float      _scalePerDeltaZ = 0.1f;
		protected EffectAction _action;
		protected GemView   _gem;
		private HudGoalView _hudGoal;
		private WidgetView _widgetView;
		private HudView   _hud;
		private int  _coinIndex0or1;
		private GameObject _icon;
		protected CompletionCallback _callback;
		protected TransformEasingToggle _easement = null;
		/// <summary>
		/// Both the easing and the completion toggle share this gate; it stays false until
		/// ProcessDelayed has built them.
		/// </summary>
		protected BoolToggle _startToggle = new BoolToggle(false);
		protected ActionToggle _actionToggle = null;

		#endregion

		#region Nested Types

		public enum EffectAction
		{
			CollectToHud,
			CollectToWidget,
			ConsumeToHud,
			CoinToHud,
			OneUpToHud,
			FinaleBomb,
			WidgetSpawnGem,
			WidgetCreateIcon,
		}
		
		public delegate void CompletionCallback(BezierEffect effect);

		#endregion
	}
}

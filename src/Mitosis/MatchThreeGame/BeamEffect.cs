using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public class BeamEffect : BaseEffect {
		// ============================
		// declarations
		// ============================
		public delegate void CompletionCallback(BeamEffect effect);
		public enum EffectAction { Rainbow }

		// ============================
		// properties
		// ============================
		protected EffectAction _action;
		protected CompletionCallback _onHitCallback;

		// ============================
		// protected members
		// ============================
		private ActionElement.RainbowTarget _target = null;
		private BeamView _beam = null;
		private Vector3 _source;
		private Vector3 _dest;

		protected bool _syncProcessed = false;
		protected bool _destroyProcessed = false;

		// ============================
		// constructor
		// ============================
		public BeamEffect() {}

		// ============================
		// methods
		// ============================
		public static BeamEffect CreateRainbowBeam(EffectsView view, int row, int col,
			ActionElement.RainbowTarget target, CompletionCallback onHitCallback)
        {
			// queue spawn action
			var element = ActionElement.CreateRainbowBeam(view.State.Board, row, col, target.EffectRuid);
			var effect = view.Parent.Factory.RequestEffect(typeof(BeamEffect), view, element) as BeamEffect;

			// set stuff
			effect._action = EffectAction.Rainbow;
			effect._target = target;
			effect._onHitCallback = onHitCallback;
			// Each beam gets its own view object, destroyed when the effect returns to the
			// factory.
			effect._beam = view.Parent.Factory.CreateRainbowBeam(view.transform);

			return effect;
		}

		// ============================
		protected override void OnReturnToFactory() {
			// Destroyed rather than pooled, so a fresh beam must be set up on every request.
			UnityEngine.Object.DestroyObject(_beam.gameObject);
			_beam = null;

			transform.localScale = Vector3.one;
		}

		// ============================
		public override void StartEffect(ElementalAction action, float delay) {
			_syncProcessed = false;
			_destroyProcessed = false;

			// Element.Delay is in the same units as ExecuteDelayed; zero or less starts the beam
			// at once.
			if (Element.Delay > 0) {
				// automatic delay
				Updater.ExecuteDelayed(ProcessDelayed, Element.Delay);
			} else {
				// no delay, process immediately
				ProcessDelayed();
			}
		}

		// ============================
		public void NotifySequenceComplete() {
			Parent.SyncronizeEffect(this);
			_syncProcessed = true;
			CheckFinished();
		}

		// ============================
		/// <summary>
		/// Processes the beam.
		/// </summary>
		private void ProcessDelayed() {
			_source = GemLayer.AnchorsWorldCoords[Element.Row, Element.Col];
			_dest = GemLayer.AnchorsWorldCoords[_target.Row, _target.Col];

			_beam.transform.position = _source;
			_beam.transform.eulerAngles = new Vector3(0f, 0f, _target.Angle);
			// Stretches the beam along x to the target distance; e.g. distance 3, beam length 1.5
			// and board scale 0.5 give an x scale of 1.
			_beam.transform.localScale = new Vector3(
				_target.Dist / _beam.BeamLength * Parent.Board.Layout.BoardScale, 
				1f, 1f);

			_beam.Trigger(OnHit, OnCompleted);
		}

		// ============================
		/// <summary>
		/// Called when the beam hits it gem target.
		/// </summary>
		protected void OnHit() {
			// Unblocks the effect when the beam hits, before the caller's hit handler runs.
			Parent.UnblockEffect(this);
			_onHitCallback(this);
		}

		// ============================
		/// <summary>
		/// Called when the beam is finished processing.
		/// </summary>
		protected void OnCompleted() {
			_destroyProcessed = true;
			CheckFinished();
		}

		// ============================
		/// <summary>
		/// Checks if this effect is completely finished, useful for 
		/// checking if we can remove it off being removed from
		/// the factory.
		/// </summary>
		protected void CheckFinished() {
			// The effect finishes only after both the sequence sync and the beam animation are
			// done, in either order.
			if (_syncProcessed && _destroyProcessed) {
				Parent.FinishEffect(this);
			}
		}
	}

} // end namespace

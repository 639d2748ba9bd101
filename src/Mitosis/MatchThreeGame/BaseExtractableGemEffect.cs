/*
 * Drives effects that act on a gem already on the board: StartEffect lifts the gem off the gem
 * layer and lets the subclass prepare it. It then waits either for a matching unblock id from the
 * effects view or for a plain delay. CustomProcess runs only once the gem has no blockers; while
 * any remain, the effect waits for the gem's all-blockers-removed event and checks again.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public abstract class BaseExtractableGemEffect : BaseEffect {
		// ============================
		// properties
		// ============================
		protected GemView _gem = null;
		protected bool _triggered = false;
		protected int origRow, origCol;

		// ============================
		// constructor
		// ============================
		protected BaseExtractableGemEffect() {}

		// ============================
		// BaseEffect Impl
		// ============================
		protected override void OnReturnToFactory() {
			// Subclass cleanup runs first, while _gem is still set.
			CustomOnReturnToFactory();

			if (_gem != null && _gem.Gem != null) {
				_gem.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
			}
			GemLayer.RemoveGemView(_gem);
			Parent.Parent.Factory.ReturnGemView(_gem);
			_gem = null;
			transform.localScale = Vector3.one;

			if (Parent != null) {
				Parent.RuidUnblockedEvent -= OnTriggered;
			}
		}
		protected virtual void CustomOnReturnToFactory() {}

		// ============================
		public override void StartEffect(ElementalAction action, float delay) {
            _triggered = false;
			_gem = ExtractElementGem(Element.Row, Element.Col);
			origRow = Element.Row;
			origCol = Element.Col;
			CustomStart();

			// A triggered element ignores the delay argument and uses Element.Delay once its
			// trigger fires.
			if (Element.HasTrigger) { // custom trigger, used for cascades
				Parent.RuidUnblockedEvent += OnTriggered;
			} else { // simple delay
                Updater.ExecuteDelayed(CheckReadyToProcess, delay);
			}
		}
		
		// ============================
		// helper methods
		// ============================
		protected void OnTriggered(int ruid) {
			// Every effect listening on the view receives every unblocked id, so only the matching
			// one unsubscribes and proceeds.
			if (ruid != Element.TriggerRuid) {
				return;
			}
			Parent.RuidUnblockedEvent -= OnTriggered;
			_triggered = true;

			if (Element.Delay > 0) {
				// automatic delay
				Updater.ExecuteDelayed(CheckReadyToProcess, Element.Delay);
			} else {
				CheckReadyToProcess();
			}
		}

		protected void CheckReadyToProcess() {
			if (_gem.Gem.HasBlockers) {
				// hook into blocker removed event
				_gem.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
			} else {
				CustomProcess();
			}
		}
		private void OnBlockersRemoved(GemElement element) {
			// Unsubscribing before the re-check means a gem that still has blockers subscribes
			// exactly once again.
			_gem.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
			CheckReadyToProcess();
		}

		// ============================
		protected abstract void CustomStart();
		protected abstract void CustomProcess();
	}

} // end namespace

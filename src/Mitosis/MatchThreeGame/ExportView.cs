/*
 * Animates an export cell: OnStartImport sets the activate animator trigger and OnEndImport resets
 * it.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public class ExportView : BaseCellView {
		// ============================================================
		// protected vars
		// ============================
		private static int TRIGGER_EXPORT = Animator.StringToHash("activate");

		// ============================
		// constructor
		// ============================
		public ExportView() {}

		// ============================
		#region public methods
		public void OnEndImport(GemElement gem) {
			// Resetting clears a trigger the animator has not yet consumed, so it cannot fire
			// after the import ends.
			Animator.ResetTrigger(TRIGGER_EXPORT);
		}
		public void OnStartImport(GemElement gem) {
			TriggerExport();
		}
		#endregion // public methods
		// ============================
		private void TriggerExport() {
			Animator.SetTrigger(TRIGGER_EXPORT);
		}

		// ============================
		// BaseCellView impl
		// ============================
		protected override void InternalDispose() {}
		protected override void InternalFactoryInitialize() {}
	}

} // end namespace

/*
 * Plays the cell's activate animation and a teleport sound effect when an import starts; the view
 * keeps no state of its own.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public class ImportView : BaseCellView {
		// ============================================================
		// protected vars
		// ============================
		private static int TRIGGER_IMPORT = Animator.StringToHash("activate");

		// ============================
		// constructor
		// ============================
		public ImportView() {}

		// ============================
		// public method
		// ============================
		public void OnStartImport(GemElement gem) {
			TriggerImport();
			// The sound is played by name through the shared audio player on every start,
			// regardless of the animator state.
			PlayImportSFX();
		}

		// ============================
		// helper methods
		// ============================
		private void TriggerImport() {
			Animator.SetTrigger(TRIGGER_IMPORT);
		}
		private void PlayImportSFX() {
			GenericAudioPlayer.PlaySFX("SFX_teleport");
		}

		// ============================
		// BaseCellView impl
		// ============================
		protected override void InternalDispose() {}
		protected override void InternalFactoryInitialize() {}
	}

} // end namespace

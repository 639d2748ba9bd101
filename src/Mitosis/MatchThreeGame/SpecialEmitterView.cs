/*
 * Cell view for a special emitter that shows an icon chosen by the cell's content tag and plays an
 * animation and sound each time it emits.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public class SpecialEmitterView : BaseCellView {
		// ============================================================
		// public vars
		// ============================
		public SpriteRenderer EmitIcon;
		public Animator ParticlesAnimator;

		// ============================
		// protected vars
		// ============================
		private static int TRIGGER_EMIT = Animator.StringToHash("activate");

		// ============================
		// constructor
		// ============================
		public SpecialEmitterView() {}

		// ============================
		// methods
		// ============================
		public void TriggerEmit( GemElement Gem ) {
            Animator.SetTrigger(TRIGGER_EMIT);

            GenericAudioPlayer.PlaySFX("SFX_special_emit");
		}

		// ============================
		// BaseCellView Impl
		// ============================
		protected override void InternalDispose() {
			
		}
		protected override void InternalFactoryInitialize() {
			// The icon is chosen by indexing the board's SpecialEmitterIcons with the element's
			// content tag and is applied only if EmitIcon is assigned.
			var emitIcon = Board.Parent.Factory.CreateCellSprite(
				Board.Board.SpecialEmitterIcons[Element.Content.Tag]);

			if (EmitIcon != null) {
				EmitIcon.sprite = emitIcon;
			}
		}
	}

} // end namespace

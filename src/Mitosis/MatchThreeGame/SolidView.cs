/*
 * Cell view with no behaviour beyond its base class; both lifecycle hooks are empty, so
 * initialization and disposal add nothing.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public class SolidView : BaseCellView {
		// ============================================================
		// constructor
		// ============================
		public SolidView() {}

		// ============================
		// BaseCellView impl
		// ============================
		protected override void InternalDispose() {}
		protected override void InternalFactoryInitialize() {}
	}

} // end namespace

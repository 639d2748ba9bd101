/*
 * Cell view that shows box and chain blockers over a gem and relays their events to that gem.
 * SetChain and SetBox create the blocker views under Blockers and subscribe to them; a box hides
 * any chain until the box reveals or frees its contents. Destroyed blockers are disposed one frame
 * later, and IsBoxImmobilized and IsChainLocked record whether the gem is still held.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public class ContainerView : BaseCellView {
		// ============================================================
		// ============================
		public ContainerView() {}

		// ============================
		// public vars
		// ============================
		public GameObject Blockers;

		// ============================
		// properties
		// ============================
		public BlockerView Box { get; private set; }
		public GemView BoxedGem { get; private set; }
		public bool IsBoxImmobilized { get; private set; }
		public BlockerView Chain { get; private set; }
		public GemView ChainedGem { get; private set; }
		public bool IsChainLocked { get; private set; }

		// ============================
		// methods
		// ============================

		public void SetChain(GemView chainedGem, BlockerElement chain) {
			ChainedGem = chainedGem;
			Chain = Board.Parent.Factory.CreateBlockerView(
				Board, chain, Blockers.transform);
			Chain.BoxMobilizeContentsEvent += OnChainUnlockContents;
			Chain.DestroyedEvent += OnChainDestroyed;

			IsChainLocked = true;
		}
		public void SetBox(GemView boxedGem, BlockerElement box) {
			BoxedGem = boxedGem;
			Box = Board.Parent.Factory.CreateBlockerView(
				Board, box, Blockers.transform);
			Box.BoxRevealContentsEvent += OnBoxRevealContents;
			Box.BoxMobilizeContentsEvent += OnBoxMobilzeContents;
			Box.DestroyedEvent += OnBoxDestroyed;

			// While the box is present the chain view is hidden, and the box handlers below call
			// UnboxBlocker on it.
			IsBoxImmobilized = true;
			if (Chain != null) {
				Chain.gameObject.SetActive(false);
			}
		}

		// ============================
		public void TriggerHighlight() {
			Animator.SetTrigger("activate");
		}

		// ============================
		// BaseCellView Impl
		// ============================
		protected override void InternalDispose() {
			DestroyBox();
			DestroyChain();
		}
		protected override void InternalFactoryInitialize() {
			// Only the flags and the blocker offset are reset here; Box and Chain are cleared by
			// InternalDispose instead.
			IsBoxImmobilized = false;
			IsChainLocked = false;
			Blockers.transform.localPosition = new Vector3(0f, 0f, 0f);
		}

		// ============================
		// event handlers
		// ============================
		protected void OnChainUnlockContents(BlockerView blocker) {
			IsChainLocked = false;
			if (ChainedGem != null) {
				ChainedGem.UnlockChainedContents();
			}
		}
		protected void OnChainDestroyed(BlockerView blocker) {
			// Disposal waits a frame, so the chain is not disposed while it is still raising this
			// event.
			Updater.ExecuteNextFrame(DestroyChain);
		}
		protected void DestroyChain() {
			// The null check turns a deferred call into a no-op when InternalDispose or an earlier
			// call has already removed the chain.
			if (Chain != null) {
				Chain.Dispose();
				Chain = null;
				ChainedGem = null;
			}
		}

		// ============================
		protected void OnBoxRevealContents(BlockerView blocker) {
			// Revealing unboxes the chain even when no gem is boxed; mobilizing below does so only
			// when a boxed gem exists.
			if (Chain != null) {
				Chain.UnboxBlocker();
			}
			if (BoxedGem != null) {
				BoxedGem.RevealBoxedContents();
			}
		}
		protected void OnBoxMobilzeContents(BlockerView blocker) {
			IsBoxImmobilized = false;
			if (BoxedGem != null) {		
				if (Chain != null) {
					Chain.UnboxBlocker();
				}
				BoxedGem.UnlockBoxedContents();
			}
		}
		protected void OnBoxDestroyed(BlockerView blocker) {
			Updater.ExecuteNextFrame(DestroyBox);
		}
		protected void DestroyBox() {
			if (Box != null) {
				Box.Dispose();
				Box = null;
				BoxedGem = null;
			}
		}
	}

} // end namespace

/*
 * Queues emit requests for a cell and serves them in arrival order, at most one per frame,
 * whenever the cell below the emitter is not marked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{

	// ============================================================
	public class EmitterView : BaseCellView {
		// ============================================================
		// protected vars
		// ============================
		private Queue<IEmitterHandler> _queue = null;
		private CellCoord _emitLocation;

		// ============================
		// constructor
		// ============================
		public EmitterView() {}

		// ============================
		// BaseCellView impl
		// ============================
		protected override void InternalDispose() {
			_queue.Clear();
			_queue = null;
		}
		protected override void InternalFactoryInitialize() {
			_queue = new Queue<IEmitterHandler>();
			// The emit target is the neighbour in the Down direction, fixed when the view is
			// initialized.
			_emitLocation = Coord.CoordInDirection(Match3.Direction.Down);
		}


		// ============================
		// methods
		// ============================
		public void RequestEmit(IEmitterHandler emitHandler) {
			_queue.Enqueue(emitHandler);
		}

		// ============================
		// Unity functions
		// ============================
		public void Update() {
			// The queue is null before initialization and after disposal, so Update does nothing
			// then; a blocked head request waits and holds back those behind it.
			if (_queue != null && _queue.Count > 0) {
				// check to make sure no one is moving into the emitter
				if (!Element.State.IsMarked(_emitLocation)) {
					var handler = _queue.Dequeue();
					handler.HandleEmit(this);
				}
			}
		}

		// ============================================================
		public interface IEmitterHandler {
			void HandleEmit(EmitterView view);
		}
	}

} // end namespace

/*
 * Holds the per-cell dig, carpet and relic views that make up the board's dig layer, along with
 * anchor grids sized to the board. Initialize must run first to bind the board view and allocate
 * the grids. AddDig then fills one cell, BindRelics builds the relic views from board state, and
 * CustomDispose releases every view created.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================
	public class DigLayerView : DisposableBehaviour {
		// ============================
		// constructor
		// ============================
		public DigLayerView() {}

		// ============================
		// properties
		// ============================
		private BoardView Parent { get; set; }
		/// <summary>
		/// These getters all go through Parent, so they fail before Initialize and after disposal.
		/// </summary>
		private Layout Layout { get { return Parent.Parent.Layout; } }
		private BoardState State { get { return Parent.Parent.State.Board; } }
        private BoardModel Board { get { return Parent.Parent.State.Model; } }

		public GameObject[,] Anchors { get; private set; }
		public Vector3[,] AnchorsWorldCoords { get; private set; }
		public DigElementView[,] Digs { get; private set; }
		public CarpetView[,] Carpets { get; private set; }
		public RelicElementView[] Relics { get; private set; }

        // ============================
        // methods
        // ============================
		public void Initialize(BoardView parent) {
			Parent = parent;
            // Anchors and their world coordinates are only allocated here; this class never fills
            // them.
            Anchors = new  GameObject[Board.Rows, Board.Columns];
            AnchorsWorldCoords = new Vector3[Board.Rows, Board.Columns];

			Digs = new DigElementView[Board.Rows, Board.Columns];
            // Carpets stays null when the model does not use carpets, which CustomDispose checks
            // and AddDig respects.
            if (State.Model.UseCarpet) {
                Carpets = new CarpetView[Board.Rows, Board.Columns];
            }
        }

		// ============================
		// DisposableBehaviour Impl
		// ============================
		protected override void CustomDispose() {
			// Relics
			if (Relics != null) {
				foreach (var relic in Relics) {
					relic.Dispose();
				}
				Relics = null;
			}

			// Digs
			for (int row = 0; row < State.Rows; row++) {
				for (int col = 0; col < State.Columns; col++) {
					if (Digs[row, col] != null) {
						Digs[row, col].Dispose();
						Digs[row, col] = null;
					}
					if (Carpets != null && Carpets[row, col] != null) {
						Carpets[row, col].Dispose();
						Carpets[row, col] = null;
					}
				}
			}
			// Parent is cleared last because the loop bounds above read State through Parent.
			Parent = null;
        }

		// ============================
		public void AddDig(int row, int col) {
			Digs[row, col] = Parent.Parent.Factory.CreateDigElementView(
				Parent, State.Digs[row, col], transform);
            if (State.Model.UseCarpet) {
                Carpets[row, col] = Parent.Parent.Factory.CreateCarpetView(
                    Parent, State.Carpets[row, col], transform);
            }
        }

		// ============================
		/// <summary>
		/// Binds the relics to the board.
		/// </summary>
		public void BindRelics() {
            // Boards without relics leave Relics null, which CustomDispose skips.
            if (Board.ContainsRelics == false) {
                Relics = null;
                return;
            }
			// One view is created per relic in state order, so Relics[i] matches State.Relics[i].
			Relics = new RelicElementView[State.Relics.Length];
			for (int idx = 0; idx < State.Relics.Length; idx++) {
				Relics[idx] = Parent.Parent.Factory.CreateRelic(Parent, State.Relics[idx], transform);
			}
        }
	}

} // end namespace

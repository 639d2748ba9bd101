using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Base of the views of the board's cells (container, solid, emitter, import, export): one per
    /// cell, built by the factory from the cell's prefab and kept in BoardView.CellObjects.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public abstract class BaseCellView : MonoBehaviour
    {
        public BoardView Board { get; private set; }
        public CellElement Element { get; private set; }
        public CellCoord Coord { get { return Element.Coord; } }
        public Animator Animator { get; private set; }

        public void FactoryInitialize(BoardView board, CellElement element)
        {
            Board = board;
            Element = element;
            Animator = GetComponent<Animator>();
            InternalFactoryInitialize();
        }

        public void Dispose()
        {
            InternalDispose();
            Board = null;
            Element = null;
        }

        protected abstract void InternalDispose();
        protected abstract void InternalFactoryInitialize();
    }
}

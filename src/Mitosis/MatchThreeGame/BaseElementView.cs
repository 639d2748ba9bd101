namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Base of the views bound to one board element (gems, digs, relics, widgets, blockers,
    /// carpets): the factory hands each its board view and element, then lets the view set itself
    /// up in InternalFactoryCreation.
    /// </summary>
    public abstract class BaseElementView : DisposableBehaviour
    {
        public BoardElement Element { get; private set; }
        public BoardView View { get; private set; }
        public BoardState State { get { return View.State; } }
        public int Ruid { get { return Element.Ruid; } }

        public void FactoryInitialize(BoardView view, BoardElement element)
        {
            View = view;
            Element = element;
            Disposed = false;
            InternalFactoryCreation();
        }

        protected abstract void InternalFactoryCreation();
    }
}

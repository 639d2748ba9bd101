
/*
 * Base for every board piece, giving each a Ruid and a link to its BoardState. New elements draw
 * Ruids from a static counter shared by all states, while clones and CopyData reuse the source
 * Ruid, so an element keeps its identity across copied board states.
 */
namespace Mitosis.MatchThreeGame
{
    public abstract class BoardElement : DisposableObject
    {
        static int _nextRuid = 0;

        public enum TypeOfElement
        {
            Cell,
            Gem,
            Blocker,
            Dig,
            Relic,
            Widget,
            Link,
        }

        /// <summary>
        /// Private, so subclasses must pass a BoardState.
        /// </summary>
        BoardElement() { }

        public BoardElement(BoardState state)
        {
            Ruid = GetNextRuid();
            State = state;
        }

        public BoardElement(BoardState state, BoardElement clone)
        {
            State = state;
            Ruid = clone.Ruid;
        }

        public static int GetNextRuid()
        {
            // Returns the current value, then advances it: the first call returns 0, the next 1.
            int temp = _nextRuid;
            _nextRuid++;
            return temp;
        }

        public int Ruid { get; private set; }

        public BoardState State { get; private set; }
        public BoardModel Model { get { return State.Model; } }

        public void CopyData(BoardElement that)
        {
            Ruid = that.Ruid;
        }

        public abstract TypeOfElement ElementType { get; }
        public abstract bool IsOnboard { get; }
    }
}

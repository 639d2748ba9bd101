
/*
 * A cell that may consume its gem only while it holds one and has no lock of any kind.
 */
namespace Mitosis.MatchThreeGame
{
    public class ConsumerElement : CellElement
    {
        public ConsumerElement(BoardState state, int row, int col) : base(state, row, col)
        {
        }

        public bool CheckForConsumption()
        {
            return (Gem != null && !IsLocked);
        }
    }
}

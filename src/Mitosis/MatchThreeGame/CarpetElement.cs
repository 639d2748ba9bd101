
/*
 * Tracks whether a cell is covered by carpet, starting covered when the model gives the cell a
 * positive DigHP. Covered changes only through Cover, while PendingCovered can also be set from
 * outside, and IsCovered reports either one.
 */
namespace Mitosis.MatchThreeGame
{
    public class CarpetElement : OnboardElement
    {
        public CarpetElement(BoardState state, int row, int col) : base(state, row, col)
        {
            CellContentModel cell = State.Model.Cells[row, col];
            Covered = (cell.DigHP > 0);
            PendingCovered = Covered;
        }

        public CarpetElement(BoardState state, CarpetElement clone) : base(state, clone)
        {
            Covered = clone.Covered;
            PendingCovered = clone.PendingCovered;
        }

        public bool IsCovered
        {
            get { return Covered || PendingCovered; }
        }

        public bool Covered { get; private set; }
        public bool PendingCovered { get; set; }

        protected override void CustomDispose()
        {
        }

        public void CopyData(CarpetElement that)
        {
            base.CopyData(that);

            Covered = that.Covered;
            PendingCovered = that.PendingCovered;
        }

        /// <summary>
        /// Reports Dig, the same element type DigElement returns.
        /// </summary>
        public override BoardElement.TypeOfElement ElementType
        {
            get { return BoardElement.TypeOfElement.Dig; }
        }

        public override bool IsFatigableViaAdjacentMatch
        {
            get { return false; }
        }

        /// <summary>
        /// Does nothing once covered; otherwise sets both flags so the pending and actual state
        /// agree.
        /// </summary>
        public void Cover()
        {
            if (Covered == false)
            {
                Covered = true;
                PendingCovered = true;
            }
        }
    }
}

/*
 * Holds the dig hit points of a cell, read from the model's DigHP unless the model uses carpet, in
 * which case the count is zero. Dig lowers CurrentHP and raises DigEvent on each successful dig;
 * PendingHP is set from outside and is not changed by Dig.
 */
using System;

namespace Mitosis.MatchThreeGame
{
    public class DigElement : OnboardElement
    {
        public DigElement(BoardState state, int row, int col) : base(state, row, col)
        {
            CellContentModel cell = State.Model.Cells[row, col];
            int digHP = State.Model.UseCarpet ? 0 : cell.DigHP;
            InitialHP = digHP;
            CurrentHP = digHP;
            PendingHP = digHP;
        }

        public DigElement(BoardState state, DigElement clone) : base(state, clone)
        {
            InitialHP = clone.InitialHP;
            CurrentHP = clone.CurrentHP;
        }

        public int InitialHP { get; private set; }
        public int CurrentHP { get; private set; }
        public int PendingHP { get; set; }

        public event Action<DigElement> DigEvent;

        protected override void CustomDispose()
        {
        }

        public void CopyData(DigElement that)
        {
            base.CopyData(that);

            CurrentHP = that.CurrentHP;
            PendingHP = that.PendingHP;
        }

        public override BoardElement.TypeOfElement ElementType
        {
            get { return BoardElement.TypeOfElement.Dig; }
        }

        public override bool IsFatigableViaAdjacentMatch
        {
            get { return false; }
        }

        /// <summary>
        /// Has no effect at zero, so no event fires once the dig is exhausted; starting from 2, two
        /// calls reach 0 and raise two events.
        /// </summary>
        public void Dig()
        {
            if (CurrentHP > 0)
            {
                CurrentHP--;
                if (DigEvent != null)
                {
                    DigEvent(this);
                }
            }
        }
    }
}

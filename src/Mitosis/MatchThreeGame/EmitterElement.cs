/*
 * A source cell that creates gems and sends them into the cell below. Emit runs only when nothing
 * is outgoing and the downstream cell is empty and unlocked. Downstream is read without a null
 * check, so Initialize must have linked a cell below. Without a gem name the factory picks one,
 * using its finale sequence during the finale. UpdateSimulation emits and raises GemEmittedEvent,
 * while MCEmit emits and clears the outgoing slot at once.
 */
using System;

namespace Mitosis.MatchThreeGame
{
    public class EmitterElement : CellElement
    {
        public event Action<GemElement> GemEmittedEvent;

        public BoardModel model;

        public EmitterElement(BoardState state, int row, int col) : base(state, row, col)
        {
            model = state.Model;
        }

        public void UpdateSimulation()
        {
            GemElement gem = Emit();
            if (gem != null
             && GemEmittedEvent != null)
            {
                GemEmittedEvent(gem);
            }
        }

        public bool CanEmit
        {
            get { return ((OutgoingGem == null) && (Downstream.Gem == null) && (Downstream.IsLocked == false)); }
        }

        public GemElement Emit(string gemName = "")
        {
            if ((OutgoingGem == null) && (Downstream.Gem == null) && (Downstream.IsLocked == false))
            {
                // An empty name means the factory chooses; any other name is created as given.
                if (gemName == string.Empty)
                {
                    GemData gemData = null;
                    if (State.Finale)
                    {
                        gemData = State.Factory.NextGemFinale();
                    }
                    else
                    {
                        gemData = NextGem();
                    }
                    gemName = gemData.Name;
                }
                GemElement gem = new GemElement(State, gemName);
                if (gem.Data.IsDropper)
                {
                    State.NotifyDropperEmitted();
                }
                gem.EmitGem(Coord.Row, Coord.Col);
                return gem;
            }
            return null;
        }

        protected virtual GemData NextGem()
        {
            GemData gemData = null;
            // Droppers come only from an emitter configured for them, while the state allows more,
            // and only when this emitter holds the dropper token; comparing by Ruid keeps this
            // working in copied states.
            if (Content.EmitDroppers && State.AdditionalDroppersAllowed && State.EmitterWithDropperToken.Ruid == this.Ruid)
            {
                gemData = State.Factory.NextGem();
            }
            else
            {
                gemData = State.Factory.NextGemNoDroppers();
            }
            return gemData;
        }

        public GemElement MCEmit(string gemName = "")
        {
            GemElement gem = Emit(gemName);
            if (gem != null)
            {
                // Clears OutgoingGem at once instead of waiting for the gem to leave.
                NotifyExited(gem);
            }

            return gem;
        }

    }
}

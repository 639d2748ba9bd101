/*
 * A source cell that re-emits a gem: Export creates a new gem with the old gem's name at this cell
 * and raises StartExportEvent, leaving the old gem untouched. CanExport uses the same downstream
 * test as an emitter.
 */
using System;

namespace Mitosis.MatchThreeGame
{
    public class ExportElement : CellElement
    {
        public event Action<GemElement> StartExportEvent;

        public ImportElement Importer;

        public ExportElement(BoardState state, int row, int col) : base(state, row, col)
        {
        }

        public bool CanExport
        {
            get { return ((OutgoingGem == null) && (Downstream.Gem == null) && (Downstream.IsLocked == false)); }
        }

        public void Export(GemElement oldGem)
        {
            GemElement gem = new GemElement(State, oldGem.Name);
            gem.EmitGem(Coord.Row, Coord.Col);

            if (StartExportEvent != null)
            {
                StartExportEvent(gem);
            }
        }
    }
}

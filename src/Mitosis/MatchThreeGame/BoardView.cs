/*
 * Builds the view hierarchy for one board and tears it down again. Create attaches the view to the
 * Match3View, and Build then sets the position and scale from the layout before adding the cell
 * views, the dig layer, the gem layer and the widget views, in that order. State, model, layout
 * and factory are all read through Parent each time they are used, so they always follow
 * Parent.State. While built, the view listens to events from import, export and special-emitter
 * cells and from widgets. CustomDispose removes those handlers and disposes the views it created.
 */
using System.Collections.Generic;
using UnityEngine;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// The board of one level, placed and scaled by the layout: a view per cell, the dig layer
    /// (digs, carpets, relics) under the gem layer, and a view per widget. Cell views follow their
    /// cells' imports, exports and special emissions; widget views play their model's trigger.
    /// </summary>
    public class BoardView : DisposableBehaviour
    {
        public Match3View Parent { get; private set; }
        public BoardState State { get { return Parent.State.Board; } }
        public BoardModel Board { get { return Parent.State.Model; } }
        public Layout Layout { get { return Parent.Layout; } }

        public GemLayerView GemLayerView { get; private set; }
        public DigLayerView DigLayerView { get; private set; }
        public BaseCellView[,] CellObjects { get; private set; }
        public Dictionary<int, WidgetView> WidgetsByRuid { get; private set; }

        public static BoardView Create(Match3View parent)
        {
            BoardView board = ObjectUtil.CreateObjectWithComponent<BoardView>("BoardView", parent.transform);
            board.Parent = parent;
            board.Build();
            return board;
        }

        private void Build()
        {
            // Applied before any children are added, so child views are laid out in board-local
            // units.
            transform.localPosition = Layout.BoardPosition;
            transform.localScale = Layout.BoardScaleVector;

            // Cells come first: gems read their container views for chains and boxes.
            CellObjects = new BaseCellView[State.Rows, State.Columns];
            Transform cells = ObjectUtil.CreateEmptyObject("Cells", transform).transform;
            for (int row = 0; row < State.Rows; row++)
            {
                for (int col = 0; col < State.Columns; col++)
                {
                    CellElement cell = State.Cells[row, col];
                    BaseCellView view = Parent.Factory.CreateCellView(this, cell, cells);
                    CellObjects[row, col] = view;

                    // Each hookup casts the view to the type matching its cell, so a cell's prefab
                    // must carry that view type.
                    if (cell is ImportElement)
                    {
                        (cell as ImportElement).StartImportEvent += (view as ImportView).OnStartImport;
                    }
                    else if (cell is ExportElement)
                    {
                        (cell as ExportElement).StartExportEvent += (view as ExportView).OnStartImport;
                    }
                    else if (cell is SpecialEmitterElement)
                    {
                        (cell as SpecialEmitterElement).GemEmittedEvent += (view as SpecialEmitterView).TriggerEmit;
                    }
                }
            }

            // The layer is initialized with this board before any dig is added.
            DigLayerView = ObjectUtil.CreateObjectWithComponent<DigLayerView>("DigLayer", transform);
            DigLayerView.Initialize(this);
            for (int row = 0; row < State.Rows; row++)
            {
                for (int col = 0; col < State.Columns; col++)
                {
                    // A dig gets a view only if it starts with HP above zero, or on any board that
                    // uses carpet. For example, a dig with InitialHP 0 on a board without carpet
                    // gets no view.
                    if (State.Digs[row, col] != null && (State.Digs[row, col].InitialHP > 0 || Board.UseCarpet))
                    {
                        DigLayerView.AddDig(row, col);
                    }
                }
            }
            // Runs once, after every dig on the board has been added.
            DigLayerView.BindRelics();

            GemLayerView = ObjectUtil.CreateObjectWithComponent<GemLayerView>("GemLayer", transform);
            GemLayerView.Initialize(this);
            // World anchors are set up only after the layer knows its board.
            GemLayerView.InitializeWorldAnchors();

            WidgetsByRuid = new Dictionary<int, WidgetView>();
            Transform widgets = ObjectUtil.CreateEmptyObject("Widgets", transform).transform;
            foreach (WidgetElement widget in State.Widgets)
            {
                // Dictionary.Add throws if two widgets share a Ruid.
                WidgetsByRuid.Add(widget.Ruid, Parent.Factory.CreateWidget(this, widget, widgets));
                // The handler is attached only after the view is stored, because OnWidgetTriggered
                // looks the view up by Ruid.
                widget.WidgetTriggeredEvent += OnWidgetTriggered;
            }
        }

        protected override void CustomDispose()
        {
            // Handlers are removed before the widget views are disposed, so no trigger can reach a
            // disposed view through this board.
            foreach (WidgetElement widget in State.Widgets)
            {
                widget.WidgetTriggeredEvent -= OnWidgetTriggered;
            }
            foreach (WidgetView view in WidgetsByRuid.Values)
            {
                view.Dispose();
            }

            for (int row = 0; row < State.Rows; row++)
            {
                for (int col = 0; col < State.Columns; col++)
                {
                    CellElement cell = State.Cells[row, col];
                    BaseCellView view = CellObjects[row, col];
                    // Mirrors the hookups in Build, with the same casts, before each cell view is
                    // disposed.
                    if (cell is ImportElement)
                    {
                        (cell as ImportElement).StartImportEvent -= (view as ImportView).OnStartImport;
                    }
                    else if (cell is ExportElement)
                    {
                        (cell as ExportElement).StartExportEvent -= (view as ExportView).OnStartImport;
                    }
                    else if (cell is SpecialEmitterElement)
                    {
                        (cell as SpecialEmitterElement).GemEmittedEvent -= (view as SpecialEmitterView).TriggerEmit;
                    }
                    view.Dispose();
                }
            }

            // The layers are disposed after all the cell views.
            GemLayerView.Dispose();
            DigLayerView.Dispose();
        }

        /// <summary>
        /// The widget collecting the gem color, or null.
        /// </summary>
        public WidgetView FindWidgetByColor(int color)
        {
            // Returns the first match in dictionary order. If two widgets share a color, the code
            // does not fix which one is returned.
            foreach (WidgetView view in WidgetsByRuid.Values)
            {
                if (view.Color == color)
                {
                    return view;
                }
            }
            return null;
        }

        public void TriggerWidgetIntro(bool showingFTUE)
        {
            foreach (WidgetView view in WidgetsByRuid.Values)
            {
                view.TriggerIntro(showingFTUE);
            }
        }

        public void ToggleWidgetInfo()
        {
            foreach (WidgetView view in WidgetsByRuid.Values)
            {
                view.ToggleInfoDialog();
            }
        }

        private void OnWidgetTriggered(WidgetElement widget)
        {
            // Every widget in State.Widgets was added in Build, so the lookup finds it. The
            // callback passed in is the empty OnWidgetEffect.
            WidgetsByRuid[widget.Ruid].ProcessTrigger(OnWidgetEffect);
        }

        /// <summary>
        /// The widget's effect itself is played from the action list the state evaluates for it.
        /// </summary>
        private void OnWidgetEffect()
        {
        }
    }
}

/*
 * Builds and runs the live match-three board from a BoardModel, holding per-cell elements, dig and
 * carpet layers, lookups of emitters, consumers, importers and exporters, relics, widgets, the HUD
 * and a per-cell color grid. The constructor creates every cell first, links importers to
 * exporters by tag, places fixed starting gems, then places random-startup gems once the color
 * grid holds the fixed ones, and finally computes how each cell is refilled. During play,
 * UpdateSimulation drives emitters, consumers and gems while in the Dynamic phase and drops to
 * Static once everything is idle. Settled gems are handed to the DynamicMatchChecker, which later
 * calls back into NotifyCheckForDynamicMatch. CopyData mirrors another state built from the same
 * model.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    public class BoardState : DisposableObject
    {
        public enum StatePhase
        {
            NotRunning,
            Static,
            Dynamic,
            UpdateConnectivity
        }

        /// <summary>
        /// The dropper color as an int, used as the key into the HUD's color-goal tables to find
        /// how many droppers the level needs.
        /// </summary>
        private const int DROPPER_GOAL_COLOR = (int)Match3Constants.Color.Dropper;

        public event System.Action<StatePhase, StatePhase> PhaseChangedEvent;
        public event System.Action<MoveResult> DynamicMatchEvent;
        public event System.Action<CellElement> ConsumptionEvent;
        public event System.Action<ImportElement> ImportEvent;

        public BoardModel Model { get; private set; }
        public Match3Constants.Difficulty Difficulty { get; private set; }
        public GemFactory Factory { get; private set; }
        public DynamicMatchChecker DynamicChecker { get; private set; }
        /// <summary>
        /// Droppers currently on the board: counted up when one is placed at start or emitted, and
        /// down for each successful consumer consumption in UpdateSimulation.
        /// </summary>
        public int ActiveDropperCount { get; set; }
        /// <summary>
        /// Droppers still to be emitted, set from the dropper goal minus those already placed at
        /// start and lowered by NotifyDropperEmitted.
        /// </summary>
        public int DroppersRemaining { get; protected set; }
        /// <summary>
        /// True only when the factory can produce droppers, some are still owed and the on-board
        /// count is under the model's cap; for example MaxDroppers 2 with ActiveDropperCount 2
        /// gives false.
        /// </summary>
        public bool AdditionalDroppersAllowed { get { return (Factory.ContainsDroppers && DroppersRemaining > 0 && ActiveDropperCount < Model.MaxDroppers); } }
        public StatePhase Phase { get; private set; }
        public int Rows { get { return Model.Rows; } }
        public int Columns { get { return Model.Columns; } }

        public CellElement[,] Cells { get; private set; }
        /// <summary>
        /// Only container cells get a DigElement; every other entry stays null.
        /// </summary>
        public DigElement[,] Digs { get; private set; }
        /// <summary>
        /// Stays null unless the model uses carpets, so callers must check Model.UseCarpet or null
        /// before indexing.
        /// </summary>
        public CarpetElement[,] Carpets { get; private set; }
        public RelicElement[] Relics { get; private set; }
        public WidgetElement[] Widgets { get; private set; }
        public HudState Hud { get; private set; }

        /// <summary>
        /// The Ruid and Tag maps are filled with Dictionary.Add, so a repeated Ruid or Tag of the
        /// same kind throws during construction.
        /// </summary>
        public Dictionary<int, EmitterElement> EmittersByRuid { get; private set; }
        public Dictionary<int, ConsumerElement> ConsumersByRuid { get; private set; }
        public Dictionary<int, RelicElement> RelicsByRuid { get; private set; }
        public Dictionary<int, WidgetElement> WidgetsByRuid { get; private set; }
        public Dictionary<int, ImportElement> ImportersByTag { get; private set; }
        public Dictionary<int,ExportElement> ExportersByTag { get; private set; }
        public List<EmitterElement> DropperEmitters { get; private set; }
        /// <summary>
        /// One dropper emitter picked at random; it is re-picked after every dropper emission and
        /// stays null when no emitter emits droppers.
        /// </summary>
        public EmitterElement EmitterWithDropperToken { get; private set; }

        /// <summary>
        /// Per-cell color values combined with bitwise AND and OR, so each color acts as a bit
        /// mask; 0 means the cell holds nothing matchable.
        /// </summary>
        public int[,] ColorGrid { get; set; }
        /// <summary>
        /// Scratch visited flags, cleared by SweepMarks and used by UpdateConnectivity to exclude
        /// cells and stop chain walks.
        /// </summary>
        public bool[,] Marked { get; set; }

        public int RelicSetIdx { get; private set; }
        /// <summary>
        /// Bitwise OR of every widget's collection color, used by FindWidgetAcceptingColor as a
        /// quick rejection test.
        /// </summary>
        public int WidgetCollectionColors = 0;
        public bool Finale;


        /// <summary>
        /// A relicSet of -1 means the relic set is picked at random; any other value is used
        /// directly as the set index.
        /// </summary>
        public BoardState(BoardModel board, Match3Constants.Difficulty difficulty, int relicSet = -1)
        {
            Model = board;
            Difficulty = difficulty;
            Factory = new GemFactory(Model, Difficulty, -1);

            // The checker subscribes to DynamicMatchEvent on creation, so it sees every dynamic
            // match this state raises.
            DynamicChecker = new DynamicMatchChecker(this);

            ActiveDropperCount = 0;
            DroppersRemaining = 0;

            Cells = new CellElement[Rows, Columns];
            Digs = new DigElement[Rows, Columns];
            if(Model.UseCarpet)
            {
                Carpets = new CarpetElement[Rows, Columns];
            }
            
            EmittersByRuid = new Dictionary<int, EmitterElement>();
            ConsumersByRuid = new Dictionary<int, ConsumerElement>();
            RelicsByRuid = new Dictionary<int, RelicElement>();
            WidgetsByRuid = new Dictionary<int, WidgetElement>();
            ImportersByTag = new Dictionary<int, ImportElement>();
            ExportersByTag = new Dictionary<int, ExportElement>();
            DropperEmitters = new List<EmitterElement>();
            EmitterWithDropperToken = null;

            ColorGrid = new int[Rows, Columns];
            Marked = new bool[Rows, Columns];

            for (int row = 0; row < Rows; ++row)
            {
                for (int col = 0; col < Columns; ++col)
                {
                    var cellData = Match3Data.Cells[board.Cells[row, col].Name];
                    switch (cellData.CellType)
                    {
                        case Match3.CellType.Emitter:
                            EmitterElement element = new EmitterElement(this, row, col);
                            Cells[row, col] = element;

                            EmittersByRuid.Add(element.Ruid, element);
                            // Only plain emitters flagged to emit droppers join DropperEmitters;
                            // special emitters are never added.
                            if (Model.Cells[row, col].EmitDroppers)
                            {
                                DropperEmitters.Add(element);
                            }
                            break;

                        case Match3.CellType.SpecialEmitter:
                            SpecialEmitterElement specialElement = new SpecialEmitterElement(this, row, col);
                            Cells[row, col] = specialElement;

                            EmittersByRuid.Add(specialElement.Ruid, specialElement);
                            break;

                        case Match3.CellType.Consumer:
                            ConsumerElement consumerElement = new ConsumerElement(this, row, col);
                            Cells[row, col] = consumerElement;

                            ConsumersByRuid.Add(consumerElement.Ruid, consumerElement);
                            break;

                        case Match3.CellType.Export:
                            ExportElement exportElement = new ExportElement(this, row, col);
                            Cells[row, col] = exportElement;

                            ExportersByTag.Add(exportElement.Tag, exportElement);
                            break;

                        case Match3.CellType.Import:
                            ImportElement importelement = new ImportElement(this, row, col);
                            Cells[row, col] = importelement;

                            ImportersByTag.Add(importelement.Tag, importelement);
                            break;

                        default:
                            Cells[row, col] = new CellElement(this, row, col);
                            break;

                    }
                }
            }

            // Links each importer to the exporter with the same tag; when none exists TryGetValue
            // leaves Exporter null, which later ends connectivity walks at that importer.
            foreach(var pair in ImportersByTag)
            {
                ExportersByTag.TryGetValue(pair.Key, out pair.Value.Exporter);
            }


            if (DropperEmitters.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Count - 1 can be chosen.
                EmitterWithDropperToken = DropperEmitters[Random.Range(0, DropperEmitters.Count)];
            }

            List<CellCoord> defferedCreateCoords = new List<CellCoord>();


            // Reset before counting droppers that are placed as starting gems in the loop below.
            ActiveDropperCount = 0;
            for (int row = 0; row < Rows; ++row)
            {
                for (int col = 0; col < Columns; ++col)
                {
                    // Runs only after the first pass has created every cell on the board.
                    Cells[row, col].Initialize();
                    Digs[row, col] = null;
                    if (Carpets != null)
                    {
                        Carpets[row, col] = null;
                    }

                    if (Cells[row, col].IsContainer)
                    {
                        Digs[row, col] = new DigElement(this, row, col);
                        if(Model.UseCarpet)
                        {
                            Carpets[row, col] = new CarpetElement(this, row, col);
                        }

                        // Only containers with a nonzero Tag receive a starting gem, named by the
                        // second entry of the model cell's Gem array.
                        if (Cells[row, col].Tag != 0)
                        {
                            string gemName = Model.Cells[row, col].Gem[1];
                            // Random-startup gems are deferred so ValidateRandomColor can see
                            // every fixed gem's color, including cells to the right and below that
                            // would not exist yet in a row-major pass.
                            if (Match3Data.Gems[gemName].HasProperty(Match3.GemProperties.RandomStartup))
                            {   // Defer.
                                defferedCreateCoords.Add(CellCoord.Create(row, col));
                            }
                            else
                            {   // Create, and create initial blockers.
                                CreateGemAt(row, col, gemName);
                                GetGemAt(row, col).CreateInitialBlockers(Model.Cells[row, col]);
                                if (GetGemAt(row, col).Data.IsDropper)
                                {
                                    ActiveDropperCount++;
                                }
                            }
                        }
                    }
                }
            }

            // Built after fixed gems are placed and before the dropper goal is read from it below.
            Hud = new HudState(this);

            // Rebuilds the grid from the placed gems, zeroing non-matchable ones, before random
            // picks are validated against it.
            ResetColorGrid();

            foreach(var coord in defferedCreateCoords)
            {
                CreateRandomGem(coord.Row, coord.Col);
            }

            // For example a dropper goal of 10 with 3 droppers placed at start leaves 7 to emit;
            // with no dropper goal DroppersRemaining stays 0.
            if(Hud.HasColorGoal(DROPPER_GOAL_COLOR))
            {
                DroppersRemaining = Hud.GoalAmounts[Hud.ColorToGoalIndex[DROPPER_GOAL_COLOR]].Value - ActiveDropperCount;
            }


            if (Model.ContainsRelics)
            {
                // A random index in [0, RelicSet.Count) is drawn from the shared master generator
                // unless a set index was passed in.
                int idx = relicSet == -1 ? RandomService.Inst.Master.Next(Model.RelicSet.Count) : relicSet;
                Relics = new RelicElement[Model.Relics.Count];
                for (int i = 0; i < Model.Relics.Count; i++)
                {
                    // Relic i pairs the model's i-th relic definition with entry i of the chosen
                    // relic set.
                    Relics[i] = new RelicElement(this, Match3Data.Relics[Model.Relics[i]], Model.RelicSet[idx][i]);
                }
                RelicSetIdx = idx;
            }

            Widgets = new WidgetElement[Model.Widgets.Count];
            WidgetCollectionColors = 0;
            if (Model.Widgets.Count > 0)
            {
                for (int i = 0; i < Model.Widgets.Count; i++)
                {
                    Widgets[i] = new WidgetElement(this, Model.Widgets[i]);
                    // Adds this widget's color bits to the mask; for example colors 1 and 4 give
                    // 5.
                    WidgetCollectionColors |= System.Convert.ToInt32(Widgets[i].CollectionGem.Color);
                    WidgetsByRuid.Add(Widgets[i].Ruid, Widgets[i]);
                }
            }

            // Rebuilt again because the deferred random gems have been placed since the last
            // reset.
            ResetColorGrid();

            UpdateConnectivity();

            // The board stays idle until BeginSimulation moves it to Dynamic.
            Phase = StatePhase.NotRunning;
        }

        /// <summary>
        /// SnapGem puts the new gem into the cell, after which GetGemAt returns it; its color is
        /// written straight into ColorGrid so later validations see it.
        /// </summary>
        void CreateGemAt(int row, int col, string gemName)
        {
            GemElement gemElement = new GemElement(this, gemName);
            gemElement.SnapGem(row, col);

            ColorGrid[row, col] = (int)gemElement.Data.Color;
        }

        /// <summary>
        /// Draws up to 20 gems from the factory stream named by the cell's placeholder color, then
        /// up to 20 from the no-dropper stream, and finally falls back to the "Red" gem, keeping
        /// the first draw that would not form a run of three.
        /// </summary>
        void CreateRandomGem(int row, int col)
        {
            string gemName = Model.Cells[row, col].Gem[1];
            GemData gemData = null;
            bool validColor = false;
            int tries = 20;

            for (; !validColor && tries > 0; --tries)
            {
                switch (Match3Data.Gems[gemName].Color)
                {
                    case Match3Constants.Color.Random1: gemData = Factory.NextGemRandom1(); break;
                    case Match3Constants.Color.Random2: gemData = Factory.NextGemRandom2(); break;
                    case Match3Constants.Color.Random3: gemData = Factory.NextGemRandom3(); break;
                }

                validColor = ValidateRandomColor(row, col, (int) gemData.Color);
            }

            if (!validColor)
            {
                tries = 20;
                for (; !validColor && tries > 0; --tries)
                {
                    gemData = Factory.NextGemNoDroppers();

                    validColor = ValidateRandomColor(row, col, (int) gemData.Color);
                }
            }

            if (!validColor)
            {
                gemData = Match3Data.Gems["Red"];
            }

            CreateGemAt(row, col, gemData.Name);
            GetGemAt(row, col).CreateInitialBlockers(Model.Cells[row, col]);
        }

        /// <summary>
        /// Rejects a color that would complete a line of three in any of the six windows containing
        /// this cell: two to the left, one each side, two to the right, and the same three
        /// vertically. A window is fine when the three masks share no bit, so two left neighbours
        /// of 4 reject color 4 (4 &amp; 4 &amp; 4 = 4) but accept color 2 (result 0). The bounds
        /// checks keep every index on the board.
        /// </summary>
        bool ValidateRandomColor(int row, int col, int color)
        {
            bool valid = true;
            if (col > 1 && valid)
            {
                valid = (ColorGrid[row, col - 2] & ColorGrid[row, col - 1] & color) == 0;
            }
            if (col > 0 && col < Columns - 1 && valid)
            {
                valid = (ColorGrid[row, col - 1] & ColorGrid[row, col + 1] & color) == 0;
            }
            if (col < Columns - 2 && valid)
            {
                valid = (ColorGrid[row, col + 2] & ColorGrid[row, col + 1] & color) == 0;
            }
            
            if (row > 1 && valid)
            {
                valid = (ColorGrid[row - 2, col] & ColorGrid[row - 1, col] & color) == 0;
            }
            if (row > 0 && row < Rows - 1 && valid)
            {
                valid = (ColorGrid[row - 1, col] & ColorGrid[row + 1, col] & color) == 0;
            }
            if (row < Rows - 2 && valid)
            {
                valid = (ColorGrid[row + 2, col] & ColorGrid[row + 1, col] & color) == 0;
            }

            return valid;
        }

        /// <summary>
        /// Only the HUD is disposed here; the other elements are left as they are.
        /// </summary>
        protected override void CustomDispose()
        {
            Hud.Dispose();
            Hud = null;
        }

        /// <summary>
        /// Copies another state built from the same model, so the arrays must have the same size.
        /// Dig and carpet elements are created here only when the source has one and this state
        /// does not; entries the source lacks are kept unchanged.
        /// </summary>
        public void CopyData(BoardState that)
        {
            Phase = that.Phase;

            for (int row = 0; row < that.Rows; ++row)
            {
                for (int col = 0; col < that.Columns; ++col)
                {
                    Cells[row, col].CopyData(that.Cells[row, col]);

                    if (that.Digs[row, col] != null)
                    {
                        if (Digs[row, col] == null)
                        {
                            Digs[row, col] = new DigElement(this, that.Digs[row, col]);
                        }

                        Digs[row, col].CopyData(that.Digs[row, col]);
                    }

                    // The source's carpet array is read only when the model uses carpets, the case
                    // in which that array exists.
                    if(Model.UseCarpet && that.Carpets[row,col] != null)
                    {
                        if(Carpets[row,col] == null)
                        {
                            Carpets[row, col] = new CarpetElement(this, that.Carpets[row, col]);
                        }

                        Carpets[row, col].CopyData(that.Carpets[row, col]);
                    }
                }
            }

            // Resolved by coordinates to this board's own cell, so the token never refers to an
            // element of the other state.
            EmitterWithDropperToken = that.EmitterWithDropperToken == null ? null : Cells[that.EmitterWithDropperToken.Row, that.EmitterWithDropperToken.Col] as EmitterElement;

            // Refill directions are recomputed because the copied cells may differ in
            // connectability.
            UpdateConnectivity();

            if (Model.ContainsRelics)
            {
                for (int i = 0; i < Relics.Length; i++)
                {
                    Relics[i].CopyData(that.Relics[i]);
                }
            }

            for (int i = 0; i < Widgets.Length; i++)
            {
                Widgets[i].CopyData(that.Widgets[i]);
            }

            Hud.CopyData(that.Hud);

            ActiveDropperCount = that.ActiveDropperCount;
            DroppersRemaining = that.DroppersRemaining;
        }

        /// <summary>
        /// The HUD starts first, then the phase change to Dynamic raises PhaseChangedEvent.
        /// </summary>
        public void BeginSimulation()
        {
            Hud.BeginSimulation();

            SetPhase(StatePhase.Dynamic);
        }

        public void EndSimulation()
        {
        }

        /// <summary>
        /// Setting the current phase again does nothing and raises no event. Choosing
        /// UpdateConnectivity recomputes refill directions and then recursively sets Dynamic, so
        /// listeners get two events; from Static they receive (Dynamic, UpdateConnectivity) first
        /// and then (Dynamic, Static), because Phase is already Dynamic when the outer call raises
        /// its event.
        /// </summary>
        public void SetPhase(StatePhase phase)
        {
            if (Phase == phase) { return; }

            StatePhase lastPhase = Phase;
            Phase = phase;

            switch (Phase)
            {
                default:
                case StatePhase.Static:
                    // do nothing.
                    break;

                case StatePhase.Dynamic:
                    // do nothing.
                    break;

                case StatePhase.UpdateConnectivity:
                    UpdateConnectivity();
                    SetPhase(StatePhase.Dynamic);
                    break;

                case StatePhase.NotRunning:
                    // do nothing.
                    break;
            }

            if (PhaseChangedEvent != null)
            {
                PhaseChangedEvent(Phase, lastPhase);
            }
        }

        /// <summary>
        /// The match checker and the HUD tick on every call whatever the phase; emitters, consumers
        /// and gems only run in Dynamic, which ends once every gem is static and not pending
        /// destruction and no cell is locked.
        /// </summary>
        public void UpdateSimulation(float timeDelta)
        {
            DynamicChecker.UpdateSimulation(timeDelta);

            switch (Phase)
            {
                default:
                case StatePhase.NotRunning:
                case StatePhase.Static:
                case StatePhase.UpdateConnectivity:
                    // do nothing
                    break;

                case StatePhase.Dynamic:
                    bool atRest = true;

                    // Ask each emitter to emit gems into it's respective column.
                    foreach (EmitterElement emitter in EmittersByRuid.Values)
                    {
                        emitter.UpdateSimulation();
                    }

                    // Ask each consumer to destroy gems inside it's space.
                    foreach (ConsumerElement consumer in ConsumersByRuid.Values)
                    {
                        if (consumer.CheckForConsumption())
                        {
                            // Each successful consumption counts as one dropper leaving the board.
                            --ActiveDropperCount;

                            if (ConsumptionEvent != null)
                            {
                                ConsumptionEvent(consumer);
                            }
                        }
                    }

                    // Ask each gem to simulate, in order from bottom to top, left to right.
                    for (int row = Rows - 1; row >= 0; --row)
                    {
                        for (int col = 0; col < Columns; ++col)
                        {
                            GemElement gemElement = Cells[row, col].Gem;
                            if (gemElement != null)
                            {
                                gemElement.UpdateSimulation(timeDelta);

                                atRest &= (gemElement.GemState == GemElement.GemStateType.Static);
                                atRest &= (gemElement.IsPendingDestruction == false);
                            }
                            atRest &= (Cells[row, col].IsLocked == false);
                        }
                    }

                    if (atRest == true)
                    {
                        // All elements are idle, end the Dyanmic phase.
                        SetPhase(StatePhase.Static);
                    }
                    break;
            }

            Hud.SimulationUpdate(timeDelta);
        }

        /// <summary>
        /// Resets every cell's refill flags, marks cells that cannot connect (importers and
        /// exporters excepted), then follows each emitter's Downstream chain flagging cells as fed
        /// directly from above and marking them. A walk stops at a null or already marked cell, and
        /// an importer hands the walk over to its linked exporter. Remaining unmarked cells get Up
        /// when the cell above can connect, and Left or Right bits when mixed falling is on or the
        /// cell lacks UpDirect.
        /// </summary>
        public void UpdateConnectivity()
        {
            SweepMarks();

            for (int r = 0; r < Rows; ++r)
            {
                for (int c = 0; c < Columns; ++c)
                {
                    Cells[r, c].UpstreamConnection = 0;
                    if (!Cells[r, c].IsConnectable && !Cells[r,c].IsImporter && !Cells[r,c].IsExporter)
                    {
                        Mark(r, c);
                    }
                }
            }

            foreach (var emitter in EmittersByRuid.Values)
            {
                var element = emitter.Downstream;
                while (element != null && !IsMarked(element.Coord))
                {
                    element.UpstreamConnection = (int) CellElement.UpstreamConnectionFlag.UpDirect | (int) CellElement.UpstreamConnectionFlag.Up;
                    Mark(element.Coord);

                    element = element.Downstream;

                    if(element != null && element.IsImporter)
                    {
                        // The importer itself is not flagged; the walk carries on from the linked
                        // exporter, or ends if none was linked.
                        element = (element as ImportElement).Exporter;
                    }
                }
            }

            // Determine how each cell will be filled if empty. 0 if cell is topped off.
            for (int r = 0; r < Rows; ++r)
            {
                for (int c = 0; c < Columns; ++c)
                {
                    CellElement cell = Cells[r, c];

                    if (IsMarked(cell.Coord))
                    {
                        continue;
                    }

                    if (cell.Upstream != null && cell.Upstream.IsConnectable)
                    {
                        cell.UpstreamConnection = (int) CellElement.UpstreamConnectionFlag.Up;
                    }

                    if (Match3Data.Global.UseMixedFalling || (cell.UpstreamConnection & (int) CellElement.UpstreamConnectionFlag.UpDirect) == 0)
                    {
                        if (cell.UpstreamLeft != null && cell.UpstreamLeft.IsConnectable)
                        {
                            cell.UpstreamConnection |= (int) CellElement.UpstreamConnectionFlag.Left;
                        }

                        if (cell.UpstreamRight != null && cell.UpstreamRight.IsConnectable)
                        {
                            cell.UpstreamConnection |= (int) CellElement.UpstreamConnectionFlag.Right;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts gems whatever their motion, whereas ResetDynamicColorGrid below also requires the
        /// gem to be static so moving gems never count toward a match.
        /// </summary>
        public void ResetColorGrid()
        {
            for (int row = 0; row < Rows; ++row)
            {
                for (int col = 0; col < Columns; ++col)
                {
                    var cell = Cells[row, col];
                    var gem = Cells[row, col].Gem;

                    bool eligable = cell.IsContainer && gem != null && gem.IsMatchable;

                    ColorGrid[row, col] = (int)(eligable ? gem.Data.Color : 0);
                }
            }
        }

        public void ResetDynamicColorGrid()
        {
            for (int row = 0; row < Rows; ++row)
            {
                for (int col = 0; col < Columns; ++col)
                {
                    var cell = Cells[row, col];
                    var gem = Cells[row, col].Gem;

                    bool eligable = cell.IsContainer && gem != null && gem.IsStatic && gem.IsMatchable;

                    ColorGrid[row, col] = (int)(eligable ? gem.Data.Color : 0);
                }
            }
        }

        /// <summary>
        /// Writes the gem's color without the container or matchable checks that ResetColorGrid
        /// applies.
        /// </summary>
        public void ShuffleGemTo(GemElement gem, int row, int col)
        {    
            gem.SnapGem(row, col);

            ColorGrid[row, col] = (int)gem.Data.Color;
        }

        public void SweepMarks()
        {
            // Array.Clear over the full Length clears every flag of the two-dimensional array.
            System.Array.Clear(Marked, 0, Marked.Length);
        }

        public bool IsMarked(int row, int col)
        {
            return Marked[row, col];
        }

        public bool IsMarked(CellCoord coord)
        {
            return Marked[coord.Row, coord.Col];
        }

        /// <summary>
        /// Passing false clears a single flag instead of setting it.
        /// </summary>
        public void Mark(int row, int col, bool value = true)
        {
            Marked[row, col] = value;
        }

        public void Mark(CellCoord coord, bool value = true)
        {
            Marked[coord.Row, coord.Col] = value;
        }

        public void Shuffle()
        {
            BoardShuffler.Shuffle(this);
        }

        public bool IsOnBoard(int row, int col)
        {
            return ((row >= 0 && row < Rows) && (col >= 0 && col < Columns));
        }

        /// <summary>
        /// Bounds-checked lookup that returns gems held by containers, importers or consumer cells,
        /// and null for off-board coordinates, other cell types and empty cells.
        /// </summary>
        public GemElement TryGetGemAt(int row, int col)
        {
            if (!IsOnBoard(row, col) || ((!Cells[row, col].IsContainer && !Cells[row,col].IsImporter && Cells[row,col].CellType != Match3.CellType.Consumer) || Cells[row, col].Gem == null))
            {
                return null;
            }

            return Cells[row, col].Gem;
        }

        /// <summary>
        /// Performs no bounds check and only counts container cells, unlike TryGetGemAt.
        /// </summary>
        public bool HasGem(int row, int col)
        {
            return Cells[row, col].IsContainer && Cells[row, col].Gem != null;
        }

        public GemElement GetGemAt(int row, int col)
        {
            return Cells[row, col].Gem;
        }

        public bool HasSwappableGem(int row, int col)
        {
            // IsOnBoard is tested first so HasGem never indexes outside the arrays.
            return IsOnBoard(row, col) && HasGem(row, col) && Cells[row, col].Gem.IsSwappable;
        }

        /// <summary>
        /// Both gems are looked up before either moves, so the second lookup is not affected by the
        /// first move. A side with no gem makes the cell that receives nothing call
        /// NotifyEmptySwapOut.
        /// </summary>
        public void SwapGems(int row1, int col1, int row2, int col2)
        {
            GemElement gemOne = TryGetGemAt(row1, col1);
            GemElement gemTwo = TryGetGemAt(row2, col2);
            if (gemOne != null)
            {
                gemOne.SwapGemTo(row2, col2);
            }
            else
            {
                Cells[row2, col2].NotifyEmptySwapOut();
            }

            if (gemTwo != null)
            {
                gemTwo.SwapGemTo(row1, col1);
            }
            else
            {
                Cells[row1, col1].NotifyEmptySwapOut();
            }
            
        }

        public void NotifyGemSettled(GemElement gem)
        {
            // Gems settling inside a consumer cell never become match candidates.
            if (Cells[gem.Row, gem.Col].CellType == Match3.CellType.Consumer) { return; }

            DynamicChecker.AddCandidate(gem);
        }

        /// <summary>
        /// Raises DynamicMatchEvent, which the checker uses to drop matched gems from its
        /// candidates, then returns the result to its pool, so listeners must not keep the result
        /// after the event.
        /// </summary>
        public void NotifyCheckForDynamicMatch(GemElement gem)
        {
            var result = Match3Data.Evaluator.CheckForDynamicMatch(this, gem.Row, gem.Col);
            if(result != null)
            {
                if(DynamicMatchEvent != null)
                {
                    DynamicMatchEvent(result);
                }

                MoveResult.ReturnToPool(result);
            }
        }

        /// <summary>
        /// A color sharing no bit with the widget mask is rejected at once; for example mask 5
        /// rejects color 2. Otherwise the first widget whose collection color equals the color
        /// exactly decides: it is returned if accepting gems, else null is returned without trying
        /// other widgets.
        /// </summary>
        public WidgetElement FindWidgetAcceptingColor(int color)
        {
            if ((WidgetCollectionColors & color) == 0)
            { 
                return null;
            }

            foreach (var pair in WidgetsByRuid)
            {
                if ((int)pair.Value.CollectionGem.Color == color)
                {
                    if (pair.Value.IsAcceptingGems())
                    {
                        return pair.Value;
                    }
                    return null;
                }
            }
            return null;
        }

        public void NotifyDropperEmitted()
        {
            ActiveDropperCount++;
            DroppersRemaining--;
            // The dropper token moves to a newly drawn dropper emitter after each emission.
            EmitterWithDropperToken = DropperEmitters[Random.Range(0, DropperEmitters.Count)];
        }

        /// <summary>
        /// Lists, in row-major order, every reachable gem of a basic color with no blocker on it.
        /// </summary>
        public List<CellCoord> FindAllBasicUnblockedGems()
        {
            List<CellCoord> gems = new List<CellCoord>();
            for (int row = 0; row < Rows; ++row)
            {
                for (int col = 0; col < Columns; ++col)
                {
                    var gem = TryGetGemAt(row, col);
                    if (gem == null)
                    {
                        continue;
                    }

                    if (gem.Data.IsBasicColor && gem.TryGetNextBlocker() == null)
                    {
                        gems.Add(CellCoord.Create(row, col));
                    }
                }
            }

            return gems;
        }

        /// <summary>
        /// Counts unblocked basic-color gems per color and returns the most common; the strict
        /// comparison keeps the first enumerated color on a tie, and Inert is returned when there
        /// are none.
        /// </summary>
        public Match3Constants.Color FindMaxUnblockedColor()
        {
            Dictionary<Match3Constants.Color, int> colorCounts = new Dictionary<Match3Constants.Color, int>();

            for (int row = 0; row < Rows; ++row)
            {
                for (int col = 0; col < Columns; ++col)
                {
                    var gem = TryGetGemAt(row, col);
                    if (gem == null)
                    {
                        continue;
                    }

                    if (gem.Data.IsBasicColor && gem.TryGetNextBlocker() == null)
                    {
                        if (!colorCounts.ContainsKey(gem.Data.Color))
                        {
                            colorCounts.Add(gem.Data.Color, 0);
                        }

                        colorCounts[gem.Data.Color]++;
                    }
                }
            }

            int highest = -1;
            Match3Constants.Color highestColor = Match3Constants.Color.Inert;
            foreach (var pair in colorCounts)
            {
                if (pair.Value > highest)
                {
                    highest = pair.Value;
                    highestColor = pair.Key;
                }
            }
            return highestColor;
        }

        /// <summary>
        /// Raises ImportEvent for the given importer when anyone is subscribed.
        /// </summary>
        public void CallImport(ImportElement import)
        {
            if(ImportEvent != null)
            {
                ImportEvent(import);
            }
        }
    }
}

using System.Collections.Generic;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// One simulated game of a level: an MCBoardState played without views, as Match3State plays
    /// a headless board but in one call per step. A move's actions are applied at once and the
    /// board runs in fixed time steps until it comes to rest, applying dynamic matches,
    /// consumptions, imports and triggered widgets as they happen. The board starts and settles
    /// when the state is made.
    /// </summary>
    public class MCState : DisposableObject
    {
        private const float Step = 1f / 60f;
        // A board still moving after this many steps (a minute of play) is stuck.
        private const int MaxSettleSteps = 3600;
        private const int MaxShuffles = 3;

        private readonly List<WidgetElement> _triggeredWidgets = new List<WidgetElement>();

        public MCState(BoardModel board, Match3Constants.Difficulty difficulty, GemList gemList)
        {
            Board = new MCBoardState(board, difficulty, gemList);
            MoveList = new ValidMoveList();
            Actions = new ActionList();

            Board.DynamicMatchEvent += OnDynamicMatch;
            Board.ConsumptionEvent += OnConsumption;
            Board.ImportEvent += OnImport;
            foreach (WidgetElement widget in Board.Widgets)
            {
                widget.WidgetTriggeredEvent += OnWidgetTriggered;
            }

            Board.BeginSimulation();
            Settle();
        }

        public MCBoardState Board { get; private set; }
        public ValidMoveList MoveList { get; private set; }
        public ActionList Actions { get; private set; }

        protected override void CustomDispose()
        {
            Board.DynamicMatchEvent -= OnDynamicMatch;
            Board.ConsumptionEvent -= OnConsumption;
            Board.ImportEvent -= OnImport;
            foreach (WidgetElement widget in Board.Widgets)
            {
                widget.WidgetTriggeredEvent -= OnWidgetTriggered;
            }
            MoveList.Dispose();
            Actions.Reset();
            Board.Dispose();
        }

        /// <summary>
        /// Takes on the board and HUD of another game of the same level.
        /// </summary>
        public void CopyData(MCState that)
        {
            _triggeredWidgets.Clear();
            Board.CopyData(that.Board);
        }

        /// <summary>
        /// Fills MoveList from the resting board. With no move, shuffles as Match3State does, up
        /// to three times, and then tells the HUD the shuffles ran out. False when no move is left.
        /// </summary>
        public bool FindMoves()
        {
            Match3Data.Evaluator.FindMoves(Board, MoveList);
            for (int i = 0; i < MaxShuffles && !MoveList.HasMoves; ++i)
            {
                BoardShuffler.Shuffle(Board);
                Settle();
                Match3Data.Evaluator.FindMoves(Board, MoveList);
            }

            if (!MoveList.HasMoves)
            {
                Board.Hud.NotifyOutOfShuffles();
            }
            return MoveList.HasMoves;
        }

        /// <summary>
        /// Plays a move found on this board (or on a copy of it) as the player's swap, merge or
        /// double tap completes in Match3State.OnCompleteMove, then runs the board until it rests
        /// and, when the HUD has ended the game, gives it Match3State's last chance: goals met by
        /// the cascade after the last move still win. False when it does not come to rest.
        /// </summary>
        public bool PlayMove(ValidMove move)
        {
            // A merge leaves both bombs in place; a double tap moves nothing.
            if (!move.IsDoubleTap && move.Result.Type != Match3.MatchType.Merge)
            {
                Board.SwapGems(move.First.Row, move.First.Col, move.Second.Row, move.Second.Col);
            }

            Board.Hud.Moves.Value -= 1;
            Actions.Evaluate(Board, move);
            MoveList.Reset();
            Actions.Apply();
            Board.SetPhase(BoardState.StatePhase.Dynamic);
            bool settled = Settle();
            if (Board.Hud.IsEndOfGame)
            {
                Board.Hud.CheckForWin();
            }
            return settled;
        }

        /// <summary>
        /// The finale after a win, as Match3State's FinaleExplodeExisting loop runs it: the
        /// unblocked bombs go off, normal ones before a rainbow, then the moves left turn gems
        /// into bombs, until neither a bomb nor a move is left.
        /// </summary>
        public void PlayFinale()
        {
            Board.Finale = true;
            if (Board.Model.SkipFinale) { return; }

            while (true)
            {
                if (UnblockedBombsExist(false))
                {
                    Actions.EvaluateFinaleExplodeBombs(Board, false, true);
                }
                else if (UnblockedBombsExist(true))
                {
                    Actions.EvaluateFinaleExplodeBombs(Board, true, true);
                }
                else if (Board.Hud.Moves.Value > 0)
                {
                    Actions.EvaluateFinaleGrantBombs(Board);
                }
                else
                {
                    return;
                }

                Actions.Apply();
                Board.SetPhase(BoardState.StatePhase.Dynamic);
                if (!Settle()) { return; }
            }
        }

        /// <summary>
        /// Runs the board until it is static with no gem waiting for its dynamic match check,
        /// processing triggered widgets (the last triggered first) whenever it rests.
        /// </summary>
        public bool Settle()
        {
            for (int step = 0; step < MaxSettleSteps; ++step)
            {
                Board.UpdateSimulation(Step);
                if (Board.Phase != BoardState.StatePhase.Static || Board.DynamicChecker.HasPendingCandidates)
                {
                    continue;
                }
                if (_triggeredWidgets.Count == 0)
                {
                    return true;
                }

                WidgetElement widget = _triggeredWidgets[_triggeredWidgets.Count - 1];
                _triggeredWidgets.RemoveAt(_triggeredWidgets.Count - 1);
                Actions.EvaluateWidgetTrigger(Board, widget);
                Actions.Apply();
                widget.NotifyProcessComplete();
                Board.SetPhase(BoardState.StatePhase.Dynamic);
            }
            return false;
        }

        private bool UnblockedBombsExist(bool rainbows)
        {
            for (int row = 0; row < Board.Rows; ++row)
            {
                for (int col = 0; col < Board.Columns; ++col)
                {
                    GemElement gem = Board.TryGetGemAt(row, col);
                    if (gem != null && gem.Data.IsBomb && gem.TryGetNextBlocker() == null && !gem.IsPendingDestruction && gem.Data.IsRainbowBomb == rainbows)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void OnDynamicMatch(MoveResult match)
        {
            Actions.EvaluateDynamicMatch(Board, match);
            Actions.Apply();
            Board.SetPhase(BoardState.StatePhase.Dynamic);
        }

        private void OnConsumption(CellElement cell)
        {
            Actions.EvaluateConsumption(Board, cell);
            Actions.Apply();
        }

        private void OnImport(ImportElement cell)
        {
            Actions.EvaluateImport(Board, cell);
            Actions.Apply();
        }

        private void OnWidgetTriggered(WidgetElement widget)
        {
            _triggeredWidgets.Add(widget);
        }
    }
}

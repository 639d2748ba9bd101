/*
 * Turns touch input on the match-three board into moves and drives the swap animation for each
 * one. Phase and pending-phase events from Match3State lock or unlock input, and a static-move
 * phase also starts a repeating hint. A drag past the swap thresholds calls ProcessMove, which
 * asks the state to start the move and then runs the private MovePhase machine: the gems animate,
 * OnSwapComplete counts their callbacks, and the state is told the move finished, or an invalid
 * swap is animated back. The constructor subscribes to static touch events that CustomDispose
 * removes, and input starts locked.
 */
using System;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    public class MoveSelector : DisposableObject
    {
        /// <summary>
        /// Local swap state machine, separate from the game's PlayPhase. After construction only
        /// SetMovePhase writes it.
        /// </summary>
        private MovePhase _movePhase;
        /// <summary>
        /// The move to highlight. A non-null _hintAction means the cyclic hint display is running.
        /// </summary>
        private ValidMove _hint;
        private UpdateableAction _hintAction;

        private GemView _touchFocus;
        private Match3.Direction _swapDirection;
        private GemView _swapSource;
        private GemView _swapDest;
        private CellCoord _swapSourceCoord;
        private CellCoord _swapDestCoord;
        /// <summary>
        /// Animation callbacks still outstanding in the current swap leg: 1 when the destination is
        /// an empty container with no gem view, otherwise 2.
        /// </summary>
        private int _swapsLeft;
        private SwapType _swapType;
        /// <summary>
        /// Set when a lock request arrives during an endgame transition and is held back; it is
        /// retried once the swap completes.
        /// </summary>
        private bool _pendingLock;

        public MoveSelector(Match3View parent)
        {
            Parent = parent;
            _movePhase = MovePhase.WaitingForTouch;
            // Input stays locked until OnPhaseChange reports a move-waiting or slingshot phase.
            IsLocked = true;
            State.Phase.ChangedEvent += OnPhaseChange;
            State.PendingPhase.ChangedEvent += OnPendingPhaseChange;
            SimpleTouchManager.TouchBegan += SimpleTouchManager_TouchBegan;
            SimpleTouchManager.TouchMoved += SimpleTouchManager_TouchMoved;
            SimpleTouchManager.TouchEnded += SimpleTouchManager_TouchEnded;
            SimpleTouchManager.TouchDoubleTap += SimpleTouchManager_DoubleTap;
        }

        public Match3View Parent { get; private set; }
        public Match3State State { get { return Parent.State; } }
        public BoardView Board { get { return Parent.Board; } }
        public GemLayerView GemLayer { get { return Parent.Board.GemLayerView; } }
        public bool IsLocked { get; private set; }
        public bool IsSwapInProgress { get; private set; }

        /// <summary>
        /// Hides the hint and removes every handler added in the constructor. Otherwise the static
        /// SimpleTouchManager events would keep calling into this object after Parent is nulled,
        /// and State would then dereference null.
        /// </summary>
        protected override void CustomDispose()
        {
            HideHint();
            _hint = null;
            SimpleTouchManager.AbortTouch();
            _touchFocus = null;
            _swapSource = null;
            _swapDest = null;
            State.Phase.ChangedEvent -= OnPhaseChange;
            State.PendingPhase.ChangedEvent -= OnPendingPhaseChange;
            SimpleTouchManager.TouchBegan -= SimpleTouchManager_TouchBegan;
            SimpleTouchManager.TouchMoved -= SimpleTouchManager_TouchMoved;
            SimpleTouchManager.TouchEnded -= SimpleTouchManager_TouchEnded;
            SimpleTouchManager.TouchDoubleTap -= SimpleTouchManager_DoubleTap;

            Parent = null;
        }

        /// <summary>
        /// Waiting for a static move unlocks one frame later and enables hints. Waiting for a
        /// dynamic move or a slingshot target unlocks at once without a hint, and any other phase
        /// locks input.
        /// </summary>
        protected void OnPhaseChange(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
        {
            if (newValue == Match3State.PlayPhase.WaitingForStaticMove)
            {
                Updater.ExecuteNextFrame(() =>
                {
                    CheckUnlock(true);
                });
            }
            else if (newValue == Match3State.PlayPhase.WaitingForDynamicMove)
            {
                CheckUnlock(false);
            }
            else if (newValue == Match3State.PlayPhase.StartSlingshotBoost)
            {
                CheckUnlock(false);
            }
            else
            {
                CheckLock();
            }
        }

        /// <summary>
        /// Locks as soon as the next phase is known to be something other than a move-waiting
        /// phase, before the current phase actually changes.
        /// </summary>
        protected void OnPendingPhaseChange(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
        {
            switch (newValue)
            {
                case Match3State.PlayPhase.None:
                case Match3State.PlayPhase.WaitingForStaticMove:
                case Match3State.PlayPhase.WaitingForDynamicMove:
                case Match3State.PlayPhase.StartSlingshotBoost:
                    break;

                default:
                    CheckLock();
                    break;
            }
        }

        private void CheckLock()
        {
            if (IsLocked)
            {
                return;
            }

            // Operator precedence groups this as (swap in progress and current phase
            // PrepForEndgame) or pending phase PrepForEndgame. Either case only sets _pendingLock,
            // so a running swap is not cut off, and SwapComplete retries the lock through
            // CheckPendingLock.
            if (IsSwapInProgress && Parent.State.Phase.Value == Match3State.PlayPhase.PrepForEndgame ||
                Parent.State.PendingPhase.Value == Match3State.PlayPhase.PrepForEndgame)
            {
                _pendingLock = true;
                return;
            }

            HideHint();
            _hint = null;
            SimpleTouchManager.AbortTouch();
            _touchFocus = null;
            _swapSource = null;
            _swapDest = null;
            IsLocked = true;
        }

        /// <summary>
        /// Called at the end of SwapComplete. It runs the held-back lock if one was requested, then
        /// clears the request.
        /// </summary>
        private void CheckPendingLock()
        {
            if (_pendingLock)
            {
                CheckLock();
            }
            _pendingLock = false;
        }

        /// <summary>
        /// Hints are enabled even when input is already unlocked, so a repeated static-move phase
        /// restarts a stopped hint cycle. The reset below runs only on a change from locked to
        /// unlocked.
        /// </summary>
        private void CheckUnlock(bool isStatic)
        {
            if (isStatic)
            {
                CheckEnableHint();
            }

            if (!IsLocked)
            {
                return;
            }

            SetMovePhase(MovePhase.WaitingForTouch);
            SimpleTouchManager.AbortTouch();
            _touchFocus = null;
            _swapSource = null;
            _swapDest = null;
            IsLocked = false;
            IsSwapInProgress = false;
        }

        /// <summary>
        /// At most one hint cycle runs, because a call while _hintAction exists does nothing. When
        /// FindHint returns null, hints stay off.
        /// </summary>
        private void CheckEnableHint()
        {
            if (_hintAction != null)
            {
                return;
            }

            _hint = State.MoveList.FindHint();
            if (_hint != null)
            {
                _hintAction = Updater.ExecuteCyclicUntilRemoved(ShowHint, Match3Data.Global.TimeBetweenHints);
            }
        }

        /// <summary>
        /// Runs each TimeBetweenHints while the cycle is active and is skipped during a swap. For a
        /// target cell equal to First, the gem at Second is nudged toward First, since that gem
        /// would move into it; Second is handled the other way round. Other target gems play the
        /// stationary hint, and TriggerReset restarts each animation first.
        /// </summary>
        private void ShowHint()
        {
            if (IsSwapInProgress || _hint == null || _hint.Result == null)
            {
                return;
            }

            for (int i = 0; i < _hint.Result.TargetCount; ++i)
            {
                var coord1 = _hint.Result.Targets[i];
                if (coord1 == _hint.First)
                {
                    var coord2 = _hint.Second;
                    var gem = GemLayer.TryGetGemAt(coord2.Row, coord2.Col);
                    if (gem != null)
                    {
                        gem.TriggerReset();
                        gem.TriggerHint(Match3.FindDirection(coord2, _hint.First));
                    }
                }
                else if (coord1 == _hint.Second)
                {
                    var coord2 = _hint.First;
                    var gem = GemLayer.TryGetGemAt(coord2.Row, coord2.Col);
                    if (gem != null)
                    {
                        gem.TriggerReset();
                        gem.TriggerHint(Match3.FindDirection(coord2, _hint.Second));
                    }
                }
                else
                {
                    var gem = GemLayer.TryGetGemAt(coord1.Row, coord1.Col);
                    if (gem != null)
                    {
                        gem.TriggerReset();
                        gem.TriggerHintStationary();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the cycle and resets every target gem's animation but keeps _hint, so callers that
        /// want the hint gone also null it.
        /// </summary>
        private void HideHint()
        {
            if (_hintAction == null)
            {
                return;
            }

            Updater.RemoveAction(_hintAction);
            if (_hint != null && _hint.Result != null)
            {
                for (int i = 0; i < _hint.Result.TargetCount; ++i)
                {
                    var coord = _hint.Result.Targets[i];
                    var gem = GemLayer.TryGetGemAt(coord.Row, coord.Col);
                    if (gem != null)
                    {
                        gem.TriggerReset();
                    }
                }
            }
            _hintAction = null;
        }

        private void SimpleTouchManager_TouchBegan(GameObject obj)
        {
            var gem = obj.GetComponent<GemView>();
            if (IsLocked || State.Board.Hud.IsEndOfGame || gem == null) return;
            if (IsSwapInProgress || State.Board.Cells[gem.Row, gem.Col].IsLocked) return;
            if (State.AreMovesRestricted) return;

            _touchFocus = gem;
            // In the slingshot boost phase a tap fires the boost at once. A gem with no next
            // blocker that is immune to the slingshot only shakes; anything else is targeted, and
            // input is locked right after.
            if (State.Phase == Match3State.PlayPhase.StartSlingshotBoost)
            {
                if (_touchFocus.Gem.TryGetNextBlocker() == null && _touchFocus.Gem.Data.HasProperty(Match3.GemProperties.ImmuneToSlingShot))
                {
                    _touchFocus.TriggerShake();
                    _touchFocus = null;
                }
                else
                {
                    State.ExecuteSlingshot(_touchFocus.Gem);
                    _touchFocus = null;
                    CheckLock();
                }
            }
            else
            {
                // A swappable gem starts a drag, which hides the hint through TouchInProgress. An
                // unswappable gem shakes, and the hint cycle is restarted.
                if (_touchFocus.Gem.IsSwappable)
                {
                    SetMovePhase(MovePhase.TouchInProgress);
                }
                else
                {
                    gem.TriggerShake();
                    CheckEnableHint();
                }
            }
        }

        private void SimpleTouchManager_TouchMoved(GameObject obj, Vector3 delta)
        {
            if (_touchFocus == null)
            {
                return;
            }

            if (IsSwapInProgress || obj != _touchFocus.gameObject)
            {
                return;
            }

            // Only the gem that received TouchBegan can be dragged. A direction wins when its axis
            // passes SwapThreshold1 while the other axis stays under SwapThreshold2. With
            // thresholds of 20 and 10, a delta of (-25, 4) swaps left into column Col - 1, while
            // (-25, 15) does nothing. Up targets Row - 1, and ProcessMove clears _touchFocus, so
            // one drag makes at most one move.
            if (delta.x < -Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.y) < Match3Data.Global.SwapThreshold2)
            {
                _swapDirection = Match3.Direction.Left;
                ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row, _touchFocus.Col - 1);
            }
            else if (delta.x > Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.y) < Match3Data.Global.SwapThreshold2)
            {
                _swapDirection = Match3.Direction.Right;
                ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row, _touchFocus.Col + 1);
            }
            else if (delta.y > Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.x) < Match3Data.Global.SwapThreshold2)
            {
                _swapDirection = Match3.Direction.Up;
                ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row - 1, _touchFocus.Col);
            }
            else if (delta.y < -Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.x) < Match3Data.Global.SwapThreshold2)
            {
                _swapDirection = Match3.Direction.Down;
                ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row + 1, _touchFocus.Col);
            }
        }

        private void SimpleTouchManager_TouchEnded(GameObject arg1, Vector3 arg2)
        {
            // Releasing without a swap restarts the hint cycle that TouchInProgress stopped.
            _touchFocus = null;
            if (!IsSwapInProgress)
            {
                CheckEnableHint();
            }
        }

        private void SimpleTouchManager_DoubleTap(GameObject obj)
        {
            // Gating here is by phase: finale, startup and pregame phases are refused, and shuffle
            // phases are refused further down. The move is requested from a cell to itself and, if
            // accepted, completes at once with no swap animation.
            if (State.Phase == Match3State.PlayPhase.FinaleGrantBombs ||
                State.Phase == Match3State.PlayPhase.FinaleExplodeExisting ||
                State.Phase == Match3State.PlayPhase.FinaleExplodeExistingNormal ||
                State.Phase == Match3State.PlayPhase.FinaleExplodeExistingRainbow ||
                State.Phase == Match3State.PlayPhase.None ||
                State.Phase == Match3State.PlayPhase.Startup ||
                State.Phase == Match3State.PlayPhase.PregamePowerups)
            {
                return;
            }

            var gem = obj.GetComponent<GemView>();
            if (gem == null) return;
            var cell = State.Board.Cells[gem.Row, gem.Col];

            if (IsSwapInProgress || gem == null || cell.IsLocked) return;
            if (State.AreMovesRestricted) return;

            if (State.Phase == Match3State.PlayPhase.PrepForShuffle ||
                State.Phase == Match3State.PlayPhase.ProcessingShuffle ||
                State.Phase == Match3State.PlayPhase.EndOfShuffle ||
                State.Phase == Match3State.PlayPhase.StartShuffleBoost)
            {
                return;
            }

            bool bdoubletap = State.TryStartMove(gem.Gem.Coord, gem.Gem.Coord, true);
            if (bdoubletap == true)
            {
                State.OnCompleteMove();
                _hint = null;
                SetMovePhase(MovePhase.WaitingForTouch);
            }
        }

        public void ProcessMove(int row1, int col1, int row2, int col2)
        {
            _swapSource = null;
            _swapDest = null;
            _touchFocus = null;

            // The destination may lie off the board, so IsOnBoard guards each destination index.
            // It must hold a swappable gem or be an empty container; in the latter case _swapDest
            // becomes null and only the source animates.
            if (State.Board.Cells[row1, col1].IsLocked || (State.Board.IsOnBoard(row2, col2) && State.Board.Cells[row2, col2].IsLocked))
            {
                SetMovePhase(MovePhase.WaitingForTouch);
                CheckEnableHint();
                return;
            }

            bool bSourceHasGem = State.Board.HasSwappableGem(row1, col1);
            bool bDestHasGem = State.Board.IsOnBoard(row2, col2) &&
                (State.Board.Cells[row2, col2].IsEmptyContainer() || State.Board.HasSwappableGem(row2, col2));

            if (!bSourceHasGem || !bDestHasGem)
            {
                if (_swapSource != null)
                {
                    _swapSource.TriggerShake();
                    CheckEnableHint();
                }
                SetMovePhase(MovePhase.WaitingForTouch);
                return;
            }

            _swapSource = Board.GemLayerView.TryGetGemAt(row1, col1);
            _swapSourceCoord = CellCoord.Create(row1, col1);
            _swapDest = Board.GemLayerView.TryGetGemAt(row2, col2);
            _swapDestCoord = CellCoord.Create(row2, col2);
            // A refused move still animates, as StartBadSwap, which OnSwapComplete then plays in
            // reverse. An accepted move whose result type is Merge animates as a merge and
            // completes through OnCompleteMergeMove.
            bool moveStarted = State.TryStartMove(CellCoord.Create(row1, col1), CellCoord.Create(row2, col2), false);
            if (moveStarted)
            {
                if (State.Move.Result.Type == Match3.MatchType.Merge)
                {
                    _swapType = SwapType.Merge;
                }
                else
                {
                    _swapType = SwapType.Valid;
                }
            }
            else
            {
                _swapType = SwapType.StartBadSwap;
            }
            SetMovePhase(MovePhase.StartSwap);
            _touchFocus = null;
        }

        private void SetMovePhase(MovePhase phase)
        {
            // Changes are ignored while a shuffle is being processed, and setting the current
            // phase again does nothing. The bad-swap reversal still works because it enters
            // StartSwap from SwapInProgress, which is a real change.
            if (State.Phase == Match3State.PlayPhase.ProcessingShuffle)
            {
                return;
            }

            if (_movePhase == phase)
            {
                return;
            }
            _movePhase = phase;

            switch (phase)
            {
                case MovePhase.WaitingForTouch:
                    IsSwapInProgress = false;
                    break;

                // Locks the source and destination cells and counts the animating gems, then moves
                // straight on to SwapInProgress. Each OnSwapComplete call decrements _swapsLeft,
                // and the leg ends at zero.
                case MovePhase.StartSwap:
                    IsSwapInProgress = true;
                    _swapSource.TriggerReset();
                    _swapSource.TriggerSwap(_swapDirection, true, OnSwapComplete, _swapType == SwapType.Merge);
                    State.Board.DynamicChecker.ProcessStartSwap(_swapSource.Gem);
                    State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].LockForSwapping();

                    _swapsLeft = 1;
                    if (_swapDest != null)
                    {
                        _swapDest.TriggerReset();
                        _swapDest.TriggerSwap(Match3.OppositeDirection(_swapDirection), false, OnSwapComplete, _swapType == SwapType.Merge);
                        State.Board.DynamicChecker.ProcessStartSwap(_swapDest.Gem);
                        _swapsLeft++;
                    }
                    State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].LockForSwapping();
                    SetMovePhase(MovePhase.SwapInProgress);
                    break;

                case MovePhase.TouchInProgress:
                    HideHint();
                    break;

                case MovePhase.SwapInProgress:
                    break;

                // Reached one frame after the last animation ends. Merges report the destination
                // cell to the state; other swaps tell the dynamic checker both gems stopped
                // moving. WaitingForTouch runs before CheckPendingLock so IsSwapInProgress is
                // already false when a held-back lock is retried.
                case MovePhase.SwapComplete:
                    State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].UnlockForSwapping();
                    State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].UnlockForSwapping();
                    if (_swapType == SwapType.Merge)
                    {
                        State.OnCompleteMergeMove(_swapDestCoord);
                    }
                    else
                    {
                        State.Board.DynamicChecker.ProcessEndSwap(_swapSource.Gem);
                        if (_swapDest != null)
                        {
                            State.Board.DynamicChecker.ProcessEndSwap(_swapDest.Gem);
                        }
                        State.OnCompleteMove();
                    }
                    _hint = null;
                    SetMovePhase(MovePhase.WaitingForTouch);
                    CheckPendingLock();
                    break;
            }
        }

        /// <summary>
        /// Called once per animating gem. Board data is swapped when the last animation of any
        /// non-merge leg ends, so a bad swap is swapped and then swapped back by its reverse leg,
        /// leaving the board as it was.
        /// </summary>
        private void OnSwapComplete(GemView gem)
        {
            --_swapsLeft;
            if (_swapsLeft == 0)
            {
                if (_swapType != SwapType.Merge)
                {
                    State.Board.SwapGems(_swapSourceCoord.Row, _swapSourceCoord.Col, _swapDestCoord.Row, _swapDestCoord.Col);
                }

                switch (_swapType)
                {
                    case SwapType.Valid:
                    case SwapType.Merge:
                        FunnelAnalyticsManager.FireFunnelEvent("01600_match_success");
                        Updater.ExecuteNextFrame(() =>
                        {
                            SetMovePhase(MovePhase.SwapComplete);
                        });
                        break;

                    case SwapType.StartBadSwap:
                        // The reverse leg reuses the same source and destination views with the
                        // opposite direction. Re-entering StartSwap counts as a change because
                        // _movePhase is still SwapInProgress.
                        _swapDirection = Match3.OppositeDirection(_swapDirection);
                        _swapType = SwapType.FinishBadSwap;
                        Updater.ExecuteNextFrame(() =>
                        {
                            SetMovePhase(MovePhase.StartSwap);
                        });
                        break;

                    case SwapType.FinishBadSwap:
                        // Undo swap completed okay
                        SetMovePhase(MovePhase.WaitingForTouch);
                        // Each cell was locked once per leg, two legs in all, so each is unlocked
                        // twice here.
                        State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].UnlockForSwapping();
                        State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].UnlockForSwapping();
                        State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].UnlockForSwapping();
                        State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].UnlockForSwapping();
                        State.Board.DynamicChecker.ProcessEndSwap(_swapSource.Gem);
                        if (_swapDest != null)
                        {
                            State.Board.DynamicChecker.ProcessEndSwap(_swapDest.Gem);
                        }
                        CheckEnableHint();
                        break;
                }
            }
        }

        /// <summary>
        /// Phases of one touch-and-swap cycle. StartSwap passes straight through to SwapInProgress.
        /// </summary>
        private enum MovePhase
        {
            WaitingForTouch,
            TouchInProgress,
            StartSwap,
            SwapInProgress,
            SwapComplete
        }

        /// <summary>
        /// How the current swap leg ends: Valid and Merge complete the move, StartBadSwap starts a
        /// reverse leg, and FinishBadSwap restores input.
        /// </summary>
        private enum SwapType
        {
            Valid,
            Merge,
            StartBadSwap,
            FinishBadSwap
        }
    }
}

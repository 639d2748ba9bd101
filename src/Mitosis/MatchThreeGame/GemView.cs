/*
 * Animates one gem on the board and relays animation milestones back to callers. After
 * InternalFactoryCreation hides it, AssignToGemLayer parents it to its cell's anchor, subscribes
 * to the gem's move events and picks the first animation; OnMoved then reparents and positions it
 * as the game logic moves the gem, until ExtractFromGemLayer detaches it. Trigger methods set
 * Animator triggers and store at most one completion handler and one sync handler; the
 * underscore-prefixed callbacks pass to NotifyComplete or NotifySync, which call the stored
 * handler once and clear it. CreateInitialBlockers attaches ice, chain and box views.
 */
using static Mitosis.MatchThreeGame.Match3;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class GemView : BaseElementView
    {
        /// <summary>
        /// Chooses the first animation in AssignToGemLayer: Snap and Spawn reset to idle, Emit
        /// plays the emit trigger, and Shuffle plays shuffle-in with the given completion handler.
        /// </summary>
        public enum CreationMethod
        {
            Snap,
            Emit,
            Spawn,
            Shuffle
        }

        /// <summary>
        /// Callback type for both stored handlers; it receives this view.
        /// </summary>
        public delegate void GemActionHandler(GemView gem);

        public GameObject CodeAnchor;
        /// <summary>
        /// Parent under which CreateInitialBlockers places the ice blocker view.
        /// </summary>
        public GameObject BlockerContainer;
        public GameObject ArtContainer;
        
        /// <summary>
        /// Trigger ids are hashed once; TriggerReset clears a subset of them before firing Reset.
        /// </summary>
        private static int TRIGGER_RESET            = Animator.StringToHash("Reset");
        private static int TRIGGER_EMIT             = Animator.StringToHash("Emit");
        private static int TRIGGER_IMPORT           = Animator.StringToHash("Import");
        private static int TRIGGER_SPAWN_VIA_MATCH  = Animator.StringToHash("SpawnViaMatch");
        private static int TRIGGER_SPAWN_PREGAME_BOOST  = Animator.StringToHash("SpawnPregameBoost");
        private static int TRIGGER_SPAWN_VIA_WIDGET = Animator.StringToHash("SpawnViaWidget");
        private static int TRIGGER_DESTROY_VIA_MATCH = Animator.StringToHash("DestroyViaMatch");
        private static int TRIGGER_DESTROY_VIA_BOMB = Animator.StringToHash("DestroyViaBomb");
        private static int TRIGGER_DESTROY_VIA_FLAME = Animator.StringToHash("DestroyViaFlame");
        private static int TRIGGER_DESTROY_VIA_RAINBOW = Animator.StringToHash("DestroyViaRainbow");
        private static int TRIGGER_DESTROY_VIA_RAINBOW_PROCEED = Animator.StringToHash("DestroyViaRainbowProceed");
        private static int TRIGGER_HINT_LEFT        = Animator.StringToHash("HintLeft");
        private static int TRIGGER_HINT_RIGHT       = Animator.StringToHash("HintRight");
        private static int TRIGGER_HINT_UP          = Animator.StringToHash("HintUp");
        private static int TRIGGER_HINT_DOWN        = Animator.StringToHash("HintDown");
        private static int TRIGGER_HINT_STATIONARY  = Animator.StringToHash("HintStationary");
        private static int TRIGGER_SWAP_LEFT        = Animator.StringToHash("SwapLeft");
        private static int TRIGGER_SWAP_RIGHT       = Animator.StringToHash("SwapRight");
        private static int TRIGGER_SWAP_UP          = Animator.StringToHash("SwapUp");
        private static int TRIGGER_SWAP_DOWN        = Animator.StringToHash("SwapDown");
        private static int TRIGGER_SWAP_LEFT_SECONDARY = Animator.StringToHash("SwapLeftSecondary");
        private static int TRIGGER_SWAP_RIGHT_SECONDARY= Animator.StringToHash("SwapRightSecondary");
        private static int TRIGGER_SWAP_UP_SECONDARY   = Animator.StringToHash("SwapUpSecondary");
        private static int TRIGGER_SWAP_DOWN_SECONDARY = Animator.StringToHash("SwapDownSecondary");
        private static int TRIGGER_MERGE_LEFT       = Animator.StringToHash("MergeLeft");
        private static int TRIGGER_MERGE_RIGHT      = Animator.StringToHash("MergeRight");
        private static int TRIGGER_MERGE_UP         = Animator.StringToHash("MergeUp");
        private static int TRIGGER_MERGE_DOWN       = Animator.StringToHash("MergeDown");
        private static int TRIGGER_MERGE_STATIONARY = Animator.StringToHash("MergeStationary");
        private static int TRIGGER_SHAKE            = Animator.StringToHash("Shake");
        private static int TRIGGER_BOUNCE           = Animator.StringToHash("Bounce");
        private static int TRIGGER_BOMB_EXPLODE     = Animator.StringToHash("BombExplode");
        private static int TRIGGER_RAINBOW_BOMB_HOLD= Animator.StringToHash("RainbowSpawnBomb");
        private static int TRIGGER_RAINBOW_EXTRACT  = Animator.StringToHash("RainbowExtract");
        private static int TRIGGER_RAINBOW_EXPLODE  = Animator.StringToHash("RainbowExplode");
        private static int TRIGGER_COLLECT          = Animator.StringToHash("Collect");
        private static int TRIGGER_COLLAPSE         = Animator.StringToHash("Collapse");
        private static int TRIGGER_BOX              = Animator.StringToHash("Box");
        private static int TRIGGER_UNBOX            = Animator.StringToHash("Unbox");
        private static int TRIGGER_SHUFFLE_OUT      = Animator.StringToHash("ShuffleOut");
        private static int TRIGGER_SHUFFLE_IN       = Animator.StringToHash("ShuffleIn");
        private static int TRIGGER_MERGE_EXPLODE    = Animator.StringToHash("MergeExplode");
        
        /// <summary>
        /// Set only by the bomb, merge and rainbow explode triggers, and fired only through
        /// _BombUnblocked.
        /// </summary>
        private GemActionHandler _syncHandler;
        /// <summary>
        /// Each Trigger method that takes a handler overwrites this field, so an earlier handler
        /// not yet fired is dropped and never called.
        /// </summary>
        private GemActionHandler _completionHandler;

        /// <summary>
        /// Cast of Element; it is null if the element is not a GemElement, and Data, Row, Col and
        /// Name all read through it.
        /// </summary>
        public GemElement Gem
        {
            get
            {
                return this.Element as GemElement;
            }
        }

        public GemData Data
        {
            get
            {
                return Gem.Data;
            }
        }

        public int Row
        {
            get
            {
                return Gem.Row;
            }
        }

        public int Col
        {
            get
            {
                return Gem.Col;
            }
        }

        public string Name
        {
            get
            {
                return Gem.Name;
            }
        }

        public Animator Animator { get; private set; }

        /// <summary>
        /// Set only when the gem has ice during CreateInitialBlockers, and cleared when that
        /// blocker reports destruction or this view is disposed.
        /// </summary>
        public BlockerView Ice { get; private set; }

        protected override void CustomDispose()
        {
            // Unhooking before disposing means the ice view no longer calls back into this view.
            if (Ice != null)
            {
                Ice.DestroyedEvent -= OnBlockerDestroyed;
                Ice.Dispose();
                Ice = null;
            }

            Animator = null;

            // Gem is read through Element and may be null here, so each unsubscribe is guarded.
            if (Gem != null)
            {
                Gem.MovedEvent -= OnMoved;
            }

            if (Gem != null)
            {
                Gem.MoveCompleteEvent -= OnMoveComplete;
            }
        }

        protected override void InternalFactoryCreation()
        {
            Animator = this.GetComponent<Animator>();

            // Put us at ground-zero in the world, otherwise the child hierarchy will retain us
            // as it gets moved into the gem layer.
            this.transform.position = Vector3.zero;

            // hide
            this.gameObject.SetActive(false);
        }

        public void AssignToGemLayer(CreationMethod method, GemActionHandler completionHandler = null)
        {
            // Parenting first and then zeroing local position and scale puts the gem exactly on
            // its cell's anchor at the anchor's scale.
            this.transform.SetParent(View.GemLayerView.Anchors[Row, Col].transform);
            this.transform.localPosition = Vector3.zero;
            this.transform.localScale = Vector3.one;

            // Now we can add listeners!
            Gem.MovedEvent += OnMoved;
            Gem.MoveCompleteEvent += OnMoveComplete;

            // Now we can also show the animated representation
            this.gameObject.SetActive(true);

            // Figure out which animation to start playing first.
            switch (method)
            {
                // Snap and Spawn both start from idle; completionHandler is used only by Shuffle
                // and is otherwise ignored.
                case CreationMethod.Snap:
                    TriggerReset();
                    break;

                case CreationMethod.Emit:
                    TriggerEmit();
                    break;

                case CreationMethod.Spawn:
                    TriggerReset();
                    break;

                case CreationMethod.Shuffle:
                    TriggerShuffleIn(completionHandler);
                    break;
            }
        }

        /// <summary>
        /// Moves to the anchor of coord in x and y but keeps this view's own z, so its layer depth
        /// is unchanged.
        /// </summary>
        public void AdjustForVisualMergeSwap(CellCoord coord)
        {
            Vector3 pos = View.GemLayerView.Anchors[coord.Row, coord.Col].transform.position;
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }

        /// <summary>
        /// Needs the Animator cached by InternalFactoryCreation for the box trigger; chains and
        /// boxes go to the ContainerView at the gem's current cell, while ice gets its own
        /// BlockerView under BlockerContainer.
        /// </summary>
        public void CreateInitialBlockers()
        {
            if (Gem.Ice != null)
            {
                Ice = View.Parent.Factory.CreateBlockerView(View, Gem.Ice, BlockerContainer.transform);
                Ice.DestroyedEvent += OnBlockerDestroyed;
            }

            if (Gem.Chain != null)
            {
                var containerView = View.CellObjects[Row, Col] as ContainerView;
                containerView.SetChain(this, Gem.Chain);
            }

            if (Gem.Box != null)
            {
                var containerView = View.CellObjects[Row, Col] as ContainerView;
                containerView.SetBox(this, Gem.Box);

                // Don't let ice display over boxed gems
                // We want to hide ice, but not unbox it.
                // (Boxes and ice share their container)
                if (null != Ice)
                    Ice.gameObject.SetActive(false);

                // The Box trigger fires after the ice is hidden; the ice view stays attached so
                // RevealBoxedContents can still reach it.
                Animator.SetTrigger(TRIGGER_BOX);
            }
        }

        public void RevealBoxedContents()
        {
            if(Ice != null)
                Ice.UnboxBlocker();
            
            Animator.SetTrigger(TRIGGER_UNBOX);
        }

        /// <summary>
        /// Only changes the logic element's mobility; no animation is played here.
        /// </summary>
        public void UnlockChainedContents()
        {
            Gem.MarkAsChainMobilized();
        }

        public void UnlockBoxedContents()
        {
            Gem.MarkAsBoxMobilized();
        }

        /// <summary>
        /// Detaches the gem while keeping its world position, since worldPositionStays is true;
        /// once unsubscribed, MovedEvent no longer reparents it under a gem-layer anchor, so the
        /// new parent keeps it.
        /// </summary>
        public void ExtractFromGemLayer(Transform newParent)
        {
            transform.SetParent(newParent, true);

            // Stop listening for game logic updates
            Gem.MovedEvent -= OnMoved;
            Gem.MoveCompleteEvent -= OnMoveComplete;
        }

        public void SetExtractionLayerZ(bool extracted)
        {
            // Only z changes, between Match3.Z_EXTRACTED and Match3.Z_GEM; x and y are kept.
            if (extracted)
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, Match3.Z_EXTRACTED);
            else
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, Match3.Z_GEM);
        }

        #region Animation Event Handling

        /// <summary>
        /// Reparents before positioning because the gem's Row and Col may have changed since the
        /// last event.
        /// </summary>
        protected void OnMoved(GemElement gem)
        {
            // Move within the hierarchy (since our grid can change at any time)
            this.transform.SetParent(View.GemLayerView.Anchors[Row, Col].transform);
            
            // Move within local space
            switch (Gem.GemState)
            {
                // Static sits exactly on the new anchor; a state other than Static or Moving keeps
                // the current world position, because SetParent keeps world position by default.
                case GemElement.GemStateType.Static:
                    this.transform.localPosition = Vector3.zero;
                    break;

                case GemElement.GemStateType.Moving:
                    // Get the target world position
                    Vector3 endPos = View.GemLayerView.AnchorsWorldCoords[Row, Col];
                    // PrevCell gives the start anchor; both positions are world coordinates.
                    Vector3 startPos = View.GemLayerView.AnchorsWorldCoords[Gem.PrevCell.Row, Gem.PrevCell.Col];

                    // Linear interpolation: with start (0, 2, 0), end (0, 1, 0) and
                    // ParametricMoveDistance 0.25, the gem is placed at (0, 1.75, 0).
                    Vector3 stepPos = startPos + ((endPos - startPos) * Gem.ParametricMoveDistance);

                    this.transform.position = stepPos;
                    break;
            }            
        }

        protected void OnMoveComplete(GemElement gem)
        {
            // Exact match, let's play a bounce animation!
            TriggerBounce();
            // The sound name is looked up in the global AudioItemNames table using the DropSFX
            // index.
            AudioController.Play(Match3Data.Global.AudioItemNames[Match3Data.Global.DropSFX]);
        }

        #endregion

        #region Public Animation Triggers

        /// <summary>
        /// Clears pending Reset, hint, shake and bounce triggers so a queued one cannot fire after
        /// the reset, then sets Reset; when the Animator is inactive or disabled, nothing is set at
        /// all, not even Reset.
        /// </summary>
        public void TriggerReset()
        {
            // Call reset on the animator first. Gets us back into idle within mecanim's understanding.
            if(Animator.isActiveAndEnabled)
            {
                Animator.ResetTrigger(TRIGGER_RESET);
                Animator.ResetTrigger(TRIGGER_HINT_LEFT);
                Animator.ResetTrigger(TRIGGER_HINT_RIGHT);
                Animator.ResetTrigger(TRIGGER_HINT_UP);
                Animator.ResetTrigger(TRIGGER_HINT_DOWN);
                Animator.ResetTrigger(TRIGGER_HINT_STATIONARY);
                Animator.ResetTrigger(TRIGGER_SHAKE);
                Animator.ResetTrigger(TRIGGER_BOUNCE);
           
                // Now set our trigger
                Animator.SetTrigger(TRIGGER_RESET);
            }
        }

        public void TriggerEmit()
        {
            Animator.SetTrigger(TRIGGER_EMIT);
        }

        /// <summary>
        /// Each spawn trigger stores its handler, which _SpawnComplete later calls once.
        /// </summary>
        public void TriggerSpawnViaMatch(GemActionHandler spawnFinishedHandler)
        {
            _completionHandler = spawnFinishedHandler;
            Animator.SetTrigger(TRIGGER_SPAWN_VIA_MATCH);
        }

        public void TriggerSpawnViaPregameBoost(GemActionHandler spawnFinishedHandler)
        {
            _completionHandler = spawnFinishedHandler;
            Animator.SetTrigger(TRIGGER_SPAWN_PREGAME_BOOST);
        }

        public void TriggerSpawnViaWidget(GemActionHandler spawnFinishedHandler)
        {
            _completionHandler = spawnFinishedHandler;
            Animator.SetTrigger(TRIGGER_SPAWN_VIA_WIDGET);
        }

        public void TriggerShake()
        {
            Animator.SetTrigger(TRIGGER_SHAKE);
        }

        public void TriggerBounce()
        {
            Animator.SetTrigger(TRIGGER_BOUNCE);
        }
        
        public void TriggerCollpase()
        {
            Animator.SetTrigger(TRIGGER_COLLAPSE);
        }

        public void TriggerCollect()
        {
            Animator.SetTrigger(TRIGGER_COLLECT);
        }

        /// <summary>
        /// Two stages: unblockHandler runs when _BombUnblocked fires, destructionHandler when
        /// _BombExplosionComplete or another completion callback fires.
        /// </summary>
        public void TriggerBombExplode(GemActionHandler unblockHandler, GemActionHandler destructionHandler)
        {
            _syncHandler = unblockHandler;
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_BOMB_EXPLODE);
        }

        /// <summary>
        /// Uses the same two handlers as a bomb; the sync one runs only if _BombUnblocked is called
        /// during this animation.
        /// </summary>
        public void TriggerMergeNonRainbow(GemActionHandler unblockHandler, GemActionHandler destructionHandler)
        {
            _syncHandler = unblockHandler;
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_MERGE_EXPLODE);
        }

        /// <summary>
        /// startBeamsHandler goes into the completion slot, which _RainbowStartBeams fires.
        /// </summary>
        public void TriggerRainbowExtract(GemActionHandler startBeamsHandler)
        {
            _completionHandler = startBeamsHandler;
            Animator.SetTrigger(TRIGGER_RAINBOW_EXTRACT);
        }

        public void TriggerRainbowExplode(GemActionHandler unblockHandler, GemActionHandler destructionHandler)
        {
            _syncHandler = unblockHandler;
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_RAINBOW_EXPLODE);
        }

        /// <summary>
        /// Stores no handler, so any pending completion handler stays in place.
        /// </summary>
        public void TriggerRainbowBombHold()
        {
            Animator.SetTrigger(TRIGGER_RAINBOW_BOMB_HOLD);
        }

        public void TriggerDestroyViaMatch(GemActionHandler destructionHandler)
        {
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_DESTROY_VIA_MATCH);
        }

        /// <summary>
        /// Import reuses the completion slot, fired by _ImportComplete.
        /// </summary>
        public void TriggerImport(GemActionHandler destructionHandler)
        {
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_IMPORT);
        }

        public void TriggerDestroyViaBomb(GemActionHandler destructionHandler)
        {
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_DESTROY_VIA_BOMB);
        }

        public void TriggerDestroyViaFlame(GemActionHandler destructionHandler)
        {
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_DESTROY_VIA_FLAME);
        }
        
        /// <summary>
        /// First step of a rainbow hit; it stores no handler, and TriggerDestroyViaRainbow later
        /// supplies one along with the Proceed trigger.
        /// </summary>
        public void TriggerHitByRainbow()
        {
            Animator.SetTrigger(TRIGGER_DESTROY_VIA_RAINBOW);
        }

        public void TriggerDestroyViaRainbow(GemActionHandler destructionHandler)
        {
            _completionHandler = destructionHandler;
            Animator.SetTrigger(TRIGGER_DESTROY_VIA_RAINBOW_PROCEED);
        }

        public void TriggerHintStationary()
        {
            Animator.SetTrigger(TRIGGER_HINT_STATIONARY);
        }

        /// <summary>
        /// A direction other than the four listed sets no trigger; hints end in _HintComplete,
        /// which resets instead of notifying.
        /// </summary>
        public void TriggerHint(Direction dir)
        {
            switch (dir)
            {
                case Direction.Left:
                    Animator.SetTrigger(TRIGGER_HINT_LEFT);
                    break;

                case Direction.Right:
                    Animator.SetTrigger(TRIGGER_HINT_RIGHT);
                    break;

                case Direction.Up:
                    Animator.SetTrigger(TRIGGER_HINT_UP);
                    break;

                case Direction.Down:
                    Animator.SetTrigger(TRIGGER_HINT_DOWN);
                    break;
            }
        }

        public void TriggerSwap(Direction dir, bool primaryMover, GemActionHandler swapDoneHandler, bool isMerge)
        {
            // Gems swap as the machine executes a move.
            // The notifier on the completed move will
            // be the primaryMover (otherwise, the game looks busy
            // while we animate the secondary)
            _completionHandler = swapDoneHandler;
            // Reset is set before the direction trigger so each gem starts from idle; both gems of
            // the pair store swapDoneHandler.
            Animator.SetTrigger(TRIGGER_RESET);

            // The cell this gem derived from set isStatic=false, this gem migrated.
            if (primaryMover)
            {
                // Fire the right animation trigger for our direction.
                if (isMerge)
                {
                    // Merging
                    switch (dir)
                    {
                        case Direction.Left:
                            Animator.SetTrigger(TRIGGER_MERGE_LEFT);
                            break;
                        case Direction.Right:
                            Animator.SetTrigger(TRIGGER_MERGE_RIGHT);
                            break;
                        case Direction.Up:
                            Animator.SetTrigger(TRIGGER_MERGE_UP);
                            break;
                        case Direction.Down:
                            Animator.SetTrigger(TRIGGER_MERGE_DOWN);
                            break;
                    }
                }
                else
                {
                    // Just swapping
                    switch (dir)
                    {
                        case Direction.Left:
                            Animator.SetTrigger(TRIGGER_SWAP_LEFT);
                            break;
                        case Direction.Right:
                            Animator.SetTrigger(TRIGGER_SWAP_RIGHT);
                            break;
                        case Direction.Up:
                            Animator.SetTrigger(TRIGGER_SWAP_UP);
                            break;
                        case Direction.Down:
                            Animator.SetTrigger(TRIGGER_SWAP_DOWN);
                            break;
                    }
                }
                // Only the primary mover plays the swap sound, so a pair makes one sound.
                AudioController.Play(Match3Data.Global.AudioItemNames[Match3Data.Global.SwapSFX]);
            }
            else
            {
                if (isMerge)
                {
                    // If this is a merge, the cell we targeted is just going to be destroyed,
                    // so play the destroy anim, which is a no-op (the cell's already empty).
                    Animator.SetTrigger(TRIGGER_MERGE_STATIONARY);
                }
                else
                {
                    // Otherwise our timing matches.
                    // The cell we targeted isSwapDest=true. This is the "secondary gem" view.
                    switch (dir)
                    {
                        case Direction.Left:
                            Animator.SetTrigger(TRIGGER_SWAP_LEFT_SECONDARY);
                            break;
                        case Direction.Right:
                            Animator.SetTrigger(TRIGGER_SWAP_RIGHT_SECONDARY);
                            break;
                        case Direction.Up:
                            Animator.SetTrigger(TRIGGER_SWAP_UP_SECONDARY);
                            break;
                        case Direction.Down:
                            Animator.SetTrigger(TRIGGER_SWAP_DOWN_SECONDARY);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shuffle-out and shuffle-in each store their own completion handler; AssignToGemLayer
        /// uses shuffle-in for Shuffle creation.
        /// </summary>
        public void TriggerShuffleOut(GemActionHandler shuffleCompletion)
        {
            _completionHandler = shuffleCompletion;
            Animator.SetTrigger(TRIGGER_SHUFFLE_OUT);
        }

        public void TriggerShuffleIn(GemActionHandler shuffleCompletion)
        {
            _completionHandler = shuffleCompletion;
            Animator.SetTrigger(TRIGGER_SHUFFLE_IN);
        }

        #endregion

        #region Animation Callbacks

        /// <summary>
        /// Hint and shake end by returning to idle through TriggerReset rather than notifying any
        /// handler.
        /// </summary>
        public void _HintComplete()
        {
            TriggerReset();
        }

        /// <summary>
        /// These callbacks all go through NotifyComplete, so whichever handler the latest trigger
        /// stored is the one that runs.
        /// </summary>
        public void _SwapComplete()
        {
            NotifyComplete();
        }

        public void _SpawnComplete()
        {
            NotifyComplete();
        }

        public void _ShakeComplete()
        {
            TriggerReset();
        }

        public void _DestroyComplete()
        {
            NotifyComplete();
        }

        public void _ImportComplete()
        {
            NotifyComplete();
        }

        /// <summary>
        /// The only caller of NotifySync.
        /// </summary>
        public void _BombUnblocked()
        {
            NotifySync();
        }

        public void _BombExplosionComplete()
        {
            NotifyComplete();
        }

        public void _RainbowStartBeams()
        {
            NotifyComplete();
        }

        public void _ShuffleOutComplete()
        {
            NotifyComplete();
        }

        public void _ShuffleInComplete()
        {
            NotifyComplete();
        }

        #endregion

        #region Meta

        /// <summary>
        /// Clearing the field before invoking lets the handler store a new sync handler without it
        /// being wiped, and makes a second call a no-op.
        /// </summary>
        private void NotifySync()
        {
            if(null != _syncHandler)
            {
                GemActionHandler handler = _syncHandler;
                _syncHandler = null;
                handler(this);
            }
        }

        /// <summary>
        /// Clears before calling, so a handler that starts another animation and stores a new
        /// completion handler keeps it; a repeated callback with nothing stored does nothing.
        /// </summary>
        private void NotifyComplete()
        {
            if(null != _completionHandler)
            {
                GemActionHandler handler = _completionHandler;
                _completionHandler = null;
                handler(this);
            }
        }

        /// <summary>
        /// Only reacts to its own ice view; any other blocker passed in is ignored.
        /// </summary>
        private void OnBlockerDestroyed(BlockerView blocker)
        {
            if(blocker == Ice)
            {
                Ice.Dispose();
                Ice = null;
            }
        }

        #endregion
    }
}

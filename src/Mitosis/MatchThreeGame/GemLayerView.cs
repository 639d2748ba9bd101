/*
 * Builds one anchor object per board cell, creates a view for every gem already in the board state
 * and keeps all gem views in a dictionary keyed by Ruid. Emitter and export events add more views
 * while the game runs, and AddGemView and RemoveGemView keep the dictionary in step with the board
 * state. Initialize must run first, because every board accessor goes through the parent that it
 * stores. The shuffle runs in two delayed phases, out and then in. Two counters sized to the
 * number of shuffled gems decide when the caller's callback fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
    public class GemLayerView : DisposableBehaviour
    {

        public enum StartupEffects
        {
            Snap = 0,
            SpawnIn = 1,
            FlyIn = 2,
        }

        /// <summary>
        /// Starts false in Initialize and is set to true by Startup.
        /// </summary>
        public BoolToggle StartupComplete { get; private set; }

        private BoardView Parent { get; set; }
        /// <summary>
        /// Layout, State and Board all reach through Parent.Parent, so they only work between
        /// Initialize and CustomDispose, which nulls Parent.
        /// </summary>
        private Layout Layout { get { return this.Parent.Parent.Layout; } }
        private BoardState State { get { return this.Parent.Parent.State.Board; } }
        private BoardModel Board { get { return this.Parent.Parent.State.Model; } }

        public GameObject[,] Anchors { get; private set; }
        public Vector3[,] AnchorsWorldCoords { get; private set; }
        /// <summary>
        /// Holds one view per gem Ruid; Dictionary.Add throws if the same Ruid is registered twice.
        /// </summary>
        public Dictionary<int, GemView> GemsByRuid { get; private set; }

        /// <summary>
        /// Shared shuffle state: the caller's callback and the counts of out and in animations
        /// still pending.
        /// </summary>
        private System.Action _shuffleCallback;
        private int _shuffOutCount;
        private int _shuffInCount;

        public void Initialize(BoardView parent)
        {
            this.Parent = parent;
            // Both arrays are indexed [row, col] and sized from the board model.
            this.Anchors = new GameObject[this.Board.Rows, this.Board.Columns];
            this.AnchorsWorldCoords = new Vector3[this.Board.Rows, this.Board.Columns];
            this.GemsByRuid = new Dictionary<int, GemView>();

            // Build our Anchors
            for (int row = 0; row < this.Board.Rows; row++)
            {
                for (int col = 0; col < this.Board.Columns; col++)
                {
                    this.Anchors[row, col] = ObjectUtil.CreateEmptyObject(
                        "GemSpot [" + row + "," + col + "]", this.transform);
                    // Columns run right and rows run down, one unit per cell; for example, row 2,
                    // column 3 sits at (3, -2, 0).
                    this.Anchors[row, col].transform.localPosition = new Vector3(col, -row, 0);
                }
            }

            // Build our Gems
            for (int row = 0; row < this.Board.Rows; row++)
            {
                for (int col = 0; col < this.Board.Columns; col++)
                {
                    // An empty cell returns null and gets no view.
                    GemElement gem = this.State.TryGetGemAt(row, col);
                    if (gem != null)
                    {
                        GemView view = this.Parent.Parent.Factory.RequestGemView(this.Parent, gem);
                        view.AssignToGemLayer(GemView.CreationMethod.Snap, null);
                        view.CreateInitialBlockers();
                        this.GemsByRuid.Add(view.Ruid, view);
                    }
                }
            }

            foreach (EmitterElement emitter in this.State.EmittersByRuid.Values)
            {
                // Emitted gems and gems whose export starts both get a fresh view through
                // OnGemEmitted, using the Emit creation method.
                emitter.GemEmittedEvent += OnGemEmitted;
            }

            foreach (ExportElement export in this.State.ExportersByTag.Values)
            {
                export.StartExportEvent += OnGemEmitted;
            }

            this.StartupComplete = new BoolToggle(false);
            this.StartupComplete.SetValue(false);
        }

        protected override void CustomDispose()
        {
            foreach (GemView view in this.GemsByRuid.Values)
            {
                // Views go back to the factory before Parent is cleared, because the factory is
                // reached through Parent.
                this.Parent.Parent.Factory.ReturnGemView(view);
            }
            this.GemsByRuid.Clear();
            this.Parent = null;
        }

        public void InitializeWorldAnchors()
        {
            for (int row = 0; row < this.Board.Rows; row++)
            {
                for (int col = 0; col < this.Board.Columns; col++)
                {
                    // TransformPoint of the origin gives the anchor's world position. The array is
                    // a snapshot, so it must be rebuilt after the layer moves.
                    this.AnchorsWorldCoords[row, col] = this.Anchors[row, col].transform.TransformPoint(Vector3.zero);
                }
            }
        }

        public void Startup(StartupEffects sfx)
        {
            StartupComplete.SetValue(true);
        }

        public GemView TryGetGemAt(int row, int col)
        {
            GemElement gem = this.State.TryGetGemAt(row, col);
            // The board state and the dictionary must agree: a gem in the state with no registered
            // view makes the indexer throw.
            return (gem == null) ? null : this.GemsByRuid[gem.Ruid];
        }

        public void OnGemEmitted(GemElement gem)
        {
            GemView view = this.Parent.Parent.Factory.RequestGemView(this.Parent, gem);
            view.AssignToGemLayer(GemView.CreationMethod.Emit, null);
            this.GemsByRuid.Add(gem.Ruid, view);
        }

        public void AddGemView(GemView view)
        {
            GemsByRuid.Add(view.Gem.Ruid, view);
        }

        public void RemoveGemView(GemView view)
        {
            // Views without a gem are ignored, so their entries are not looked up.
            if ((view != null) && (view.Gem != null))
            {
                GemsByRuid.Remove(view.Gem.Ruid);
            }
        }

        public void Shuffle(System.Action shuffleCallback)
        {
            _shuffleCallback = shuffleCallback;

            // The callback is kept until the whole shuffle finishes; a second Shuffle before then
            // replaces it.
            Updater.ExecuteDelayed(DelayedShuffleOut, Match3Data.Global.ShuffleOutDelay);
        }

        private void DelayedShuffleOut()
        {
            // Counts only gems flagged as shuffled, and starts each one's out animation after its
            // own random delay.
            _shuffOutCount = 0;
            foreach (GemView gem in GemsByRuid.Values)
            {
                if (gem.Gem.WasShuffled == true)
                {
                    _shuffOutCount++;

                    float randomDelay = RandomService.Inst.Master.NextFloat(Match3Data.Global.ShuffleRandomDelay);
                    Updater.ExecuteDelayed(() =>
                    {
                        gem.TriggerShuffleOut(OnShuffleOutComplete);
                    }, randomDelay);
                }
            }

            // The in phase expects the same number of gems. For example, with 3 shuffled gems the
            // out count goes 3, 2, 1, 0, then the in count does the same.
            _shuffInCount = _shuffOutCount;
            if (_shuffOutCount == 0)
            {
                _shuffleCallback();
            }
        }

        private void OnShuffleOutComplete(GemView ignored)
        {
            _shuffOutCount--;
            // If no gem was shuffled, DelayedShuffleOut runs the shuffle callback directly
            // instead.
            if (_shuffOutCount == 0)
            {
                // The in phase starts only after the last out animation reports back.
                Updater.ExecuteDelayed(DelayedShuffleIn, Match3Data.Global.ShuffleInDelay);
            }
        }

        private void DelayedShuffleIn()
        {
            foreach (GemView gem in GemsByRuid.Values)
            {
                // WasShuffled is checked again here, so the in count only reaches zero if the same
                // gems are still flagged.
                if (gem.Gem.WasShuffled == true)
                {
                    float randomDelay = RandomService.Inst.Master.NextFloat(Match3Data.Global.ShuffleRandomDelay);
                    Updater.ExecuteDelayed(() =>
                    {
                        gem.AssignToGemLayer(GemView.CreationMethod.Shuffle, OnShuffleInComplete);
                    }, randomDelay);
                }
            }
        }

        private void OnShuffleInComplete(GemView ignored)
        {
            _shuffInCount--;
            if (_shuffInCount == 0)
            {
                // Runs once, when the last in animation completes.
                _shuffleCallback();
            }
        }
    }
}

/*
 * Extends BoardState with what the simulator needs. It counts Dropper gems, keeps a tally for each
 * special emitter type, and locks or unlocks the two cells of a swap. It can also dump the grid as
 * text and reads an optional GemList of upcoming gems. The constructor runs after the base
 * constructor, then fills the emitter tallies, counts droppers and hooks relic uncover events, in
 * that order. Each relic handler reports one relic to the HUD and detaches itself. CustomDispose
 * detaches any handlers still attached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis.MatchThreeGame.Monte
{
    public class MCBoardState : BoardState
    {
        /// <summary>
        /// Starts with three keys, special0 to special2, each at zero.
        /// </summary>
        public Dictionary<SpecialEmitterElement.SpecialType, int> SpecialEmitterCounts;

        public MCBoardState(BoardModel board, Match3Constants.Difficulty difficulty, GemList gemList, int relicSet = -1) : base(board, difficulty, relicSet)
        {
            GemList = gemList;
            // The base constructor has already run by this point, so these scans read the board it
            // set up.
            InitializeSpecialEmitterCounts();
            findDroppers();
            subscribeToUncoveredEvents();
        }

        public GemList GemList { get; private set; }
        
        private void InitializeSpecialEmitterCounts()
        {
            SpecialEmitterCounts = new Dictionary<SpecialEmitterElement.SpecialType, int>();
            SpecialEmitterCounts.Add(SpecialEmitterElement.SpecialType.special0, 0);
            SpecialEmitterCounts.Add(SpecialEmitterElement.SpecialType.special1, 0);
            SpecialEmitterCounts.Add(SpecialEmitterElement.SpecialType.special2, 0);
        }

        private void findDroppers()
        {
            // Resets before counting, so a second call recounts rather than adds. Empty cells are
            // skipped; only gems with the Dropper colour count.
            ActiveDropperCount = 0;
            for (int i = 0; i < Rows; ++i)
            {
                for (int j = 0; j < Columns; ++j)
                {
                    if (Cells[i, j].Gem != null && Cells[i, j].Gem.Color == Match3Constants.Color.Dropper)
                    {
                        ActiveDropperCount++;
                    }
                }
            }
        }

        public void subscribeToUncoveredEvents()
        {
            // A null Relics array leaves nothing to subscribe.
            if (Relics == null) { return; }
            foreach(var relic in Relics) {
                relic.UncoveredEvent += notifyHudRelicUncovered;
            }
        }

        public void LockForSwapping(ValidMove move)
        {
            Cells[move.First.Row, move.First.Col].LockForSwapping();
            Cells[move.Second.Row, move.Second.Col].LockForSwapping();
        }

        public void UnlockForSwapping(ValidMove move)
        {
            Cells[move.First.Row, move.First.Col].UnlockForSwapping();
            Cells[move.Second.Row, move.Second.Col].UnlockForSwapping();
        }

        public void notifyHudRelicUncovered(RelicElement relic) {
            // Detaching first makes each relic add one to the CollectRelics goal only once, even
            // if its event fires again.
            relic.UncoveredEvent -= notifyHudRelicUncovered;
            Hud.NotifyCollected(Match3Constants.GoalType.CollectRelics, 1);
        }

        public void CopyData(MCBoardState that)
        {
            base.CopyData(that);
        }

        protected override void CustomDispose()
        {
            base.CustomDispose();
            if (Model.ContainsRelics)
            {
                for (int i = 0; i < Relics.Length; ++i)
                {
                    // Skips relics whose event has no handlers left, for example those already
                    // uncovered, since their handler removed itself.
                    if (!Relics[i].UncoveredEventIsNull())
                    {
                        Relics[i].UncoveredEvent -= notifyHudRelicUncovered;
                    }
                }
            }
        }

        public void logBoard(string title = "", int logFileHandle = -2)
        {
            // An empty title skips the header line.
            if (title != String.Empty) { Logger.Inst.Write(title + "\n", logFileHandle); }
            Logger.Inst.Write("\t", logFileHandle);
            for (int j = 0; j < Columns; ++j)
            {
                Logger.Inst.Write(j + ":\t", logFileHandle);
            }
            Logger.Inst.Write("\n", logFileHandle);
            for (int i = 0; i < Rows; ++i)
            {
                Logger.Inst.Write(i + ":\t", logFileHandle);
                for (int j = 0; j < Columns; ++j)
                {
                    // A non-container cell prints the first letter of its CellType name followed
                    // by X. A container prints the first two characters of its gem's name, or XX
                    // when empty.
                    if (Cells[i, j].CellType != Match3.CellType.Container)
                    {
                        string tempType = Cells[i, j].CellType.ToString() + string.Empty;
                        Logger.Inst.Write(tempType.Substring(0, 1) + "X\t", logFileHandle);
                    }
                    else
                    {
                        GemElement gem = Cells[i, j].Gem;
                        string tempName = gem == null ? "XX" : gem.Name;
                        string iceHealth = String.Empty;
                        if (gem != null)
                        {
                            // Colours above Dropper are uppercased, and ice hit points are
                            // appended. For example, a gem named "ab" with ice at 2 prints "ab2".
                            // Gem names need at least two characters for Substring.
                            if (gem.Color > Match3Constants.Color.Dropper) { tempName = tempName.ToUpper(); }
                            if (gem.Ice != null) { iceHealth = gem.Ice.HitPoints.ToString(); }
                        }
                        Logger.Inst.Write(tempName.Substring(0, 2) + iceHealth + "\t", logFileHandle);
                    }
                }
                Logger.Inst.Write("\n", logFileHandle);
            }
            Logger.Inst.Write("\n\n", logFileHandle);
        }

        public string PeekNextGem()
        {
            // Without a GemList this returns an empty string, and IncrGem does nothing.
            return (GemList == null) ? string.Empty : GemList.peekNextGem();
        }

        public void IncrGem()
        {
            if (GemList != null) { GemList.IncrGem(); }
        }
    }
}

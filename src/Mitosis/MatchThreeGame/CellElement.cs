/*
 * Represents one board cell: its type from the cell data, its neighbours, the gem it holds, and
 * counters that lock it against filling. Initialize links the six neighbours, with Row + 1 as
 * downstream, and must run after every cell in State.Cells exists. Gems enter and leave through
 * the Notify methods, which set Gem and OutgoingGem; an exiting gem is held as OutgoingGem until
 * NotifyExited. The IsAccepting methods decide refill: an empty, unlocked container takes a gem
 * from above first, and diagonal fills are allowed only when nothing can arrive vertically and the
 * matching bit of UpstreamConnection is set.
 */
using System;
using static Mitosis.MatchThreeGame.Match3;

namespace Mitosis.MatchThreeGame
{
    public class CellElement : OnboardElement
    {
        public const int NO_CONNECTIONS = 0;
        /// <summary>
        /// Bits stored in UpstreamConnection, where NO_CONNECTIONS means none are set; only Left
        /// and Right are tested in this class.
        /// </summary>
        [Flags]
        public enum UpstreamConnectionFlag
        {
            Up = 0x1,
            Left = 0x2,
            Right = 0x4,
            UpDirect = 0x8
        }

        /// <summary>
        /// True when the last gem entered from a cell in a column to the left, that is diagonally
        /// from the upper left; read by InterleaveRight.
        /// </summary>
        bool _filledFromLeft;

        public CellElement(BoardState state, int row, int col) : base(state, row, col)
        {
            Content = Model.Cells[row, col];
            Data = Match3Data.Cells[Content.Name];

            // Containers, emitters and exports can hand gems down; containers, consumers and
            // importers can receive them.
            CanSupplyGems = (CellType == Match3.CellType.Container ||
                             CellType == Match3.CellType.Emitter ||
                             CellType == Match3.CellType.Export);

            CanAcceptGems = (CellType == Match3.CellType.Container ||
                             CellType == Match3.CellType.Consumer ||
                             CellType == Match3.CellType.Import);

            LastDiagonalExitedLeft = false;

            MatchLock = SpawnLock = SwapLock = FatigueLock = 0;
        }

        /// <summary>
        /// Copies only the fixed cell data; gems, locks and fill history come across through
        /// CopyData.
        /// </summary>
        public CellElement(BoardState state, CellElement clone) : base(state, clone)
        {
            Data = clone.Data;
            Content = clone.Content;
            CanSupplyGems = clone.CanSupplyGems;
            CanAcceptGems = clone.CanAcceptGems;
        }

        public CellContentModel Content { get; private set; }
        public CellData Data { get; private set; }
        public string Name { get { return Data.Name; } }
        public CellType CellType { get { return Data.CellType; } }

        public int Tag { get { return Content.Tag; } }

        public bool IsContainer { get { return Data.CellType == CellType.Container; } }
        public bool IsImporter { get { return Data.CellType == CellType.Import; } }
        public bool IsExporter { get { return Data.CellType == CellType.Export; } }
        public bool IsSpecialEmitter { get { return Data.CellType == CellType.SpecialEmitter; } }
        public bool IsSolid { get { return Data.CellType == CellType.Solid; } }

        public bool CanSupplyGems { get; private set; }
        public bool CanAcceptGems { get; private set; }

        public CellElement Downstream { get; private set; }
        public CellElement DownstreamLeft { get; private set; }
        public CellElement DownstreamRight { get; private set; }

        public int UpstreamConnection { get; set; }
        public CellElement Upstream { get; private set; }
        public CellElement UpstreamLeft { get; private set; }
        public CellElement UpstreamRight { get; private set; }

        public GemElement Gem { get; private set; }
        public GemElement OutgoingGem { get; private set; }

        /// <summary>
        /// Each lock is a counter, so every Lock call needs a matching Unlock, and the cell stays
        /// locked while any counter is above zero. For example, two match locks followed by one
        /// unlock still leave the cell locked.
        /// </summary>
        public bool IsLocked
        {
            get { return (MatchLock + SpawnLock + SwapLock + FatigueLock) > 0; }
        }
        public int MatchLock { get; private set; }
        public int SpawnLock { get; private set; }
        public int SwapLock { get; private set; }
        public int FatigueLock { get; private set; }
        public bool LastDiagonalExitedLeft { get; set; }

        /// <summary>
        /// Neighbours that fall off the board stay null.
        /// </summary>
        public void Initialize()
        {
            Downstream = State.IsOnBoard(Row + 1, Col) ? State.Cells[Row + 1, Col] : null;
            DownstreamLeft = State.IsOnBoard(Row + 1, Col - 1) ? State.Cells[Row + 1, Col - 1] : null;
            DownstreamRight = State.IsOnBoard(Row + 1, Col + 1) ? State.Cells[Row + 1, Col + 1] : null;

            Upstream = State.IsOnBoard(Row - 1, Col) ? State.Cells[Row - 1, Col] : null;
            UpstreamLeft = State.IsOnBoard(Row - 1, Col - 1) ? State.Cells[Row - 1, Col - 1] : null;
            UpstreamRight = State.IsOnBoard(Row - 1, Col + 1) ? State.Cells[Row - 1, Col + 1] : null;
        }

        protected override void CustomDispose()
        {
            Data = null;
            Content = null;
        }

        public void CopyData(CellElement that)
        {
            base.CopyData(that);

            UpstreamConnection = that.UpstreamConnection;
            // Reuses this cell's existing GemElement when there is one and allocates only when it
            // is absent, then copies the source gem into it.
            if (that.Gem != null)
            {
                if (Gem == null)
                {
                    Gem = new GemElement(State, that.Gem);
                }
                Gem.CopyData(that.Gem);
            }
            else
            {
                Gem = null;
            }
            if (that.OutgoingGem != null)
            {
                if (OutgoingGem == null)
                {
                    OutgoingGem = new GemElement(State, that.OutgoingGem);
                }
                OutgoingGem.CopyData(that.OutgoingGem);
            }
            else
            {
                OutgoingGem = null;
            }
            MatchLock = that.MatchLock;
            SpawnLock = that.SpawnLock;
            SwapLock = that.SwapLock;
            FatigueLock = that.FatigueLock;
            LastDiagonalExitedLeft = that.LastDiagonalExitedLeft;
            _filledFromLeft = that._filledFromLeft;
        }

        public override BoardElement.TypeOfElement ElementType
        {
            get { return BoardElement.TypeOfElement.Cell; }
        }

        public override bool IsFatigableViaAdjacentMatch
        {
            get { return false; }
        }

        public void LockForMatching()
        {
            MatchLock++;
        }

        public void LockForSpawning()
        {
            SpawnLock++;
        }

        public void LockForSwapping()
        {
            SwapLock++;
        }

        public void LockForFatigue()
        {
            FatigueLock++;
        }

        public void UnlockForMatching()
        {
            MatchLock--;
        }

        public void UnlockForSpawning()
        {
            SpawnLock--;
        }

        public void UnlockForSwapping()
        {
            SwapLock--;
        }

        public void UnlockForFatigue()
        {
            FatigueLock--;
        }

        public void NotifyEmptySwapOut()
        {
            Gem = null;
        }

        public void NotifySwapIn(GemElement gem)
        {
            Gem = gem;
        }

        /// <summary>
        /// Clears gems and the match and spawn counters but leaves swap and fatigue locks as they
        /// are.
        /// </summary>
        public void ClearForShuffle()
        {
            Gem = null;
            OutgoingGem = null;
            MatchLock = SpawnLock = 0;
        }

        public void NotifyEmit(GemElement gem)
        {
            Gem = gem;
        }

        public void NotifyEntering(GemElement gem)
        {
            // False for a gem with no previous cell.
            _filledFromLeft = gem.PrevCell != null && gem.PrevCell.Col < Col;
            Gem = gem;
        }

        public void NotifySpawn(GemElement gem)
        {
            Gem = gem;
        }

        public void NotifyExiting(GemElement gem)
        {
            OutgoingGem = gem;
            Gem = null;
        }

        public void NotifyExited(GemElement gem)
        {
            OutgoingGem = null;
        }

        public void NotifyDestroyed(GemElement gem)
        {
            Gem = null;
        }

        /// <summary>
        /// Releases a swap lock that must have been taken earlier for this cell.
        /// </summary>
        public void NotifyWidgetSpawn(GemElement spawnReplacement)
        {
            Gem = spawnReplacement;
            UnlockForSwapping();
        }

        public bool HasGem()
        {
            // Consumers count as holding a gem, but only containers can hold a movable one.
            return ((IsContainer || CellType == CellType.Consumer) && Gem != null);
        }

        public bool HasMovableGem()
        {
            return (IsContainer && Gem != null && Gem.IsMovable());
        }

        public bool IsEmptyContainer()
        {
            return (IsContainer && Gem == null);
        }

        public bool IsAcceptingUpstream()
        {
            return (IsEmptyContainer() && !IsLocked);
        }

        /// <summary>
        /// The left diagonal is also refused when InterleaveRight holds, so the right side gets its
        /// turn.
        /// </summary>
        public bool IsAcceptingDiagonalLeft()
        {
            return IsEmptyContainer()
                && !IsLocked
                && !CanBeFilledVertically()
                && (UpstreamConnection & (int)UpstreamConnectionFlag.Left) != 0
                && !InterleaveRight();
        }

        public bool IsAcceptingDiagonalRight()
        {
            return IsEmptyContainer()
                && !IsLocked
                && !CanBeFilledVertically()
                && (UpstreamConnection & (int)UpstreamConnectionFlag.Right) != 0;
        }

        /// <summary>
        /// A container fails this test only when its gem is immobile and still has a blocker; empty
        /// containers are connectable.
        /// </summary>
        public bool IsConnectable
        {
            get
            {
                return IsContainer && (Gem == null || !Gem.IsImmobile || Gem.TryGetNextBlocker() == null);
            }
        }

        /// <summary>
        /// Walks up the column through connectable cells and sources. Reaching an emitter or
        /// export, or a movable gem not pending destruction, means the cell will be fed from above.
        /// A blocked immobile gem, or a cell that fits neither case, ends the walk with false.
        /// Example: with an empty cell above and a movable gem two cells up, the result is true, so
        /// diagonal fills are refused.
        /// </summary>
        bool CanBeFilledVertically()
        {
            for (var cell = Upstream;
                 cell != null && (cell.IsConnectable || cell.CellType == CellType.Emitter || cell.CellType == CellType.Export);
                 cell = cell.Upstream)
            {
                if (cell.CellType == CellType.Emitter || cell.CellType == CellType.Export)
                {
                    return true;
                }
                if (cell.HasGem() && cell.Gem.IsImmobile && cell.Gem.TryGetNextBlocker() != null)
                {
                    return false;
                }
                if (cell.HasMovableGem() && !cell.Gem.IsPendingDestruction)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True after a fill from the left when the right diagonal is open, the upper-right cell
        /// holds a movable gem, and the cell to the right (UpstreamRight.Downstream) is occupied,
        /// so diagonal fills alternate sides.
        /// </summary>
        bool InterleaveRight()
        {
            return _filledFromLeft
                && IsAcceptingDiagonalRight()
                && UpstreamRight.HasMovableGem()
                && UpstreamRight.Downstream.HasGem();
        }
    }
}

/*
 * Plays small boards through the M3 helper to check what a match does beyond removing gems: hits
 * on ice, boxes, chains and digs, carpet spread, goal counts, the win or out-of-moves end, the
 * shuffle of a board with no moves, widgets and droppers. Each test builds a board from token
 * rows, starts it headless and plays a swap with M3.Swap, then runs M3.Settle where falls must
 * finish. Assertions made straight after Swap see the board before anything falls.
 */
using Mitosis.MatchThreeGame;
using Xunit;

namespace Game.Tests.MatchThree
{
    public class BoardGoalTests
    {
        public BoardGoalTests()
        {
            M3.Fresh();
        }

        [Fact]
        public void MatchesFatigueBlockersAndDig()
        {
            // The reds of row 2 match: the iced one loses its ice and stays, the dug one takes
            // the dig with it, and the boxed gem beside the line takes a hit on its box.
            Match3State state = M3.Start(M3.Board(new[]
            {
                "B O P Y",
                "G Pb R B",
                "Rd Ri Y G",
            }));
            BoardState board = state.Board;
            // The 'b' mark gives a box two hit points, so the one match beside it leaves it at
            // one.
            Assert.Equal(2, board.Cells[1, 1].Gem.Box.HitPoints);

            // Swapping the red of (1, 2) with the yellow of (2, 2) makes row 2 read R R R G.
            Assert.True(M3.Swap(state, 1, 2, 2, 2));

            Assert.Equal(new[] { "B O P Y", "G P Y B", ". R . G" }, M3.Gems(board));
            Assert.Null(board.Cells[2, 1].Gem.Ice);
            Assert.Equal(0, board.Digs[2, 0].CurrentHP);
            Assert.Equal(1, board.Cells[1, 1].Gem.Box.HitPoints);
            // Two reds leave the board at 20 points each, while the iced red only loses its ice.
            Assert.Equal(40, board.Hud.Score.Value);
            M3.Settle(state);
            Assert.False(board.Cells[1, 1].IsLocked);
        }

        [Fact]
        public void AChainUnderABoxTakesItsHitTheFrameAfterTheBoxBreaks()
        {
            // The greens' line hits the boxes of (1, 1) and (1, 3); the freed red of (1, 1) lines up
            // with its neighbours before (1, 3)'s box has broken, and that line's hit goes to the chain.
            Match3State state = M3.Start(ChainedBoxBoard());
            // Kept as a reference because the gem is checked after the board has changed.
            GemElement chained = state.Board.Cells[1, 3].Gem;

            // Bringing the green of (3, 3) up into row 2 makes that row O G G G O.
            Assert.True(M3.Swap(state, 2, 3, 3, 3));

            Assert.Null(chained.Box);
            Assert.Equal(1, chained.Chain.HitPoints);
            // A single frame later, the chain has taken that hit and gone.
            Engine.Frames(1);
            Assert.Null(chained.Chain);
            M3.Settle(state);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, state.Phase.Value);
        }

        // Its one move is the greens' line (tests/Monte plays it in the simulation too).
        public static BoardModel ChainedBoxBoard(string[] goals = null, string lastRow = "B O P G Y")
        {
            // (1, 3) holds a yellow under both a chain and a box; cutting both boxes to one hit
            // point lets the greens' line break them at once.
            BoardModel model = M3.Board(new[] { "B O P G O", "R Rb R Ycb B", "O G G B O", lastRow }, goals: goals);
            model.Cells[1, 1].Box.HP = 1;
            model.Cells[1, 3].Box.HP = 1;
            return model;
        }

        [Fact]
        public void ALineTouchingCarpetSpreadsItAndCountsTheCarpetGoal()
        {
            Match3State state = M3.Start(M3.Board(new[]
            {
                "B O P Y",
                "G P R B",
                "Rd R Y G",
            }, goals: new[] { "Carpet:Carpet:0" }, carpet: true));
            HudState hud = state.Board.Hud;
            // 11 is the twelve cells less the one that the 'd' mark starts covered.
            Assert.Equal(11, hud.GoalAmounts[0].Value);

            Assert.True(M3.Swap(state, 1, 2, 2, 2));

            Assert.True(state.Board.Carpets[2, 1].Covered);
            Assert.True(state.Board.Carpets[2, 2].Covered);
            Assert.False(state.Board.Carpets[1, 2].IsCovered);
            // The line covers (2, 1) and (2, 2), which takes the goal from 11 to 9.
            Assert.Equal(9, hud.GoalAmounts[0].Value);
        }

        [Fact]
        public void MeetingTheGoalsWinsAndRunningOutOfMovesLoses()
        {
            string[] rows = { "Y B O P", "R G P B", "G R B O", "R Y Y G" };

            // Three reds collected with a move to spare: the spare move becomes a finale bomb.
            Match3State state = M3.Start(M3.Board(rows, moves: 2, goals: new[] { "CollectGems:Red:3" }));
            // Moving the red of (2, 1) left lines up the reds of column 0 in rows 1 to 3.
            Assert.True(M3.Swap(state, 2, 0, 2, 1));
            M3.Settle(state);
            Assert.Equal(HudState.PlayState.Winner, state.Board.Hud.State);
            Assert.Equal(0, state.Board.Hud.GoalAmounts[0].Value);
            Assert.Equal(0, state.Board.Hud.Moves.Value);
            Assert.Equal(Match3State.PlayPhase.EndWin, state.Phase.Value);

            // The same line with the last move, when the goal wants more reds, loses.
            M3.Fresh();
            state = M3.Start(M3.Board(rows, moves: 1, goals: new[] { "CollectGems:Red:4" }));
            Assert.True(M3.Swap(state, 2, 0, 2, 1));
            M3.Settle(state);
            Assert.Equal(HudState.PlayState.OutOfMoves, state.Board.Hud.State);
            // Three reds of the four wanted leaves one, and no move remains.
            Assert.Equal(1, state.Board.Hud.GoalAmounts[0].Value);
            Assert.Equal(Match3State.PlayPhase.EndLoseOutOfMoves, state.Phase.Value);
        }

        [Fact]
        public void ABoardWithNoMovesIsShuffledUntilItHasSome()
        {
            Match3State state = M3.Start(M3.Board(new[]
            {
                "R G B R",
                "G B R G",
                "B R G B",
            }));

            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, state.Phase.Value);
            Assert.True(state.MoveList.HasMoves);
            string gems = string.Join(" ", M3.Gems(state.Board));
            Assert.NotEqual("R G B R G B R G B R G B", gems);
            // Splitting on 'R' and counting the pieces shows the shuffle kept all four reds.
            Assert.Equal(4, gems.Split('R').Length - 1);
            Assert.True(state.Board.Cells[0, 0].Gem.WasShuffled);
        }
        [Fact]
        public void AWidgetFilledByMatchedGemsTurnsGemsIntoItsGem()
        {
            Match3State state = M3.Start(M3.Board(new[]
            {
                "Y B O P",
                "R G P B",
                "G R B O",
                "R Y Y G",
            }, extra: @"{ Widgets: [ { Name: 'Cannon', Effect: 'TransformGems', Amount: 2, SpawnGemName: 'RadialBomb',
                Goal: { Type: 'CollectGems', Name: 'Red', Amount: 3 } } ] }"));
            WidgetElement widget = state.Board.Widgets[0];

            Assert.True(M3.Swap(state, 2, 0, 2, 1));
            M3.Settle(state);

            Assert.True(widget.HasBeenTriggered);
            Assert.False(widget.IsInProcess);
            // The widget's Amount of 2 turns two gems into RadialBomb, which reads back as 'X'.
            Assert.Equal(2, string.Join(" ", M3.Gems(state.Board)).Split('X').Length - 1);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, state.Phase.Value);
        }

        [Fact]
        public void ADropperReachingTheConsumerCountsTowardTheDropGoal()
        {
            Match3State state = M3.Start(M3.Board(new[]
            {
                "D R",
                ". G",
                "U B",
            }, goals: new[] { "DropGems:Dropper:1" }));

            // Start's own settling lets the dropper fall through the empty container into the
            // consumer at (2, 0), which takes it, so the goal is met without a move.
            Assert.Null(state.Board.Cells[2, 0].Gem);
            Assert.Equal(0, state.Board.Hud.GoalAmounts[0].Value);
            Assert.Equal(HudState.PlayState.Winner, state.Board.Hud.State);
            Assert.Equal(Match3State.PlayPhase.EndWin, state.Phase.Value);
        }

    }
}

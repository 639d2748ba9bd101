using Game.Tests.Views;
using Mitosis;
using Mitosis.MatchThreeGame;
using Xunit;
using Dlg = Game.Tests.Dialogs.Dlg;

namespace Game.Tests.App
{
    // The tutorials (FTUE) as a new player meets them from the intro's Play: the quick-play board's guided
    // swaps, the zone's step after the first board, the second board's one-off dialog.
    public class TutorialTests
    {
        // A new player's launch, played through the intro conversation to the quick-play board.
        static Match3Player QuickPlay(Launch launch)
        {
            launch.Start();
            Assert.True(launch.Play());
            // The player taps the conversation on once a second until its line has been read.
            for (int i = 0; i < 20 && !launch.Until(() => Launch.Loaded("Match3"), 60); i++) Program.Typed("tap TextBox");
            Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("FTUEStepDialog"), 900));
            Level.Settle(Match3Player.Instance);
            return Match3Player.Instance;
        }

        [Fact]
        public void TheQuickPlayBoardTakesOnlyItsGuidedSwapsAndItsOutroClosesTheStep()
        {
            using (var launch = new Launch())
            {
                Match3Player player = QuickPlay(launch);
                var moves = player.State.Board.Hud.Moves;
                int left = moves.Value;
                // A swap that matches, but not the step's guided swap, makes no move.
                Level.Swap(player, 4, 5, 5, 5);
                Level.Settle(player);
                Assert.Equal(left, moves.Value);

                Level.Swap(player, 2, 1, 1, 1);
                Level.Settle(player);
                Assert.Equal(left - 1, moves.Value);
                Assert.True(UIDialogManager.IsDialogShowing("FTUEStepDialog"));
                Level.Swap(player, 4, 5, 5, 5);
                Level.Settle(player);
                Assert.Equal(left - 1, moves.Value);

                Level.Swap(player, 3, 0, 2, 0);
                Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("FTUEStepDialog"), 60));
                Level.Settle(player);
                Assert.Equal(left - 2, moves.Value);
                Assert.True(Dlg.Player.IsFTUEStepCompleted("Match3Intro"));
                Level.Swap(player, 4, 5, 5, 5);
                Level.Settle(player);
                Assert.Equal(left - 3, moves.Value);
            }
        }

        [Fact]
        public void AfterTheFirstBoardIsWonTheZoneShowsItsStepOnceAndOffersLevelTwo()
        {
            using (var server = Launch.NewServer())
            {
                string saved;
                using (var launch = new Launch(server: server))
                {
                    Match3Player player = QuickPlay(launch);
                    Level.Swap(player, 2, 1, 1, 1);
                    Level.Settle(player);
                    Level.Swap(player, 3, 0, 2, 0);
                    Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("FTUEStepDialog"), 60));
                    Level.Settle(player);
                    // The game's dev-only win: the next move ends the level won.
                    player.State.DevOnlyForceWin();
                    Level.Swap(player, 4, 5, 5, 5);
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("M3WinDialog"), 900));
                    Program.Typed("tap NextButton");
                    Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("FTUEStepDialog"), 1800));
                    Assert.Equal("zone01-level-002", Dlg.Player.CurrentActiveBoardGUID);

                    Program.Typed("tap FTUEStepDialog");
                    Assert.True(launch.Until(() => !UIDialogManager.IsDialogShowing("FTUEStepDialog"), 60));
                    Program.Typed("tap HudPlayButton");
                    // The watch-to-earn offer comes first while an ad is ready.
                    Program.Typed("tap CloseButton");
                    Assert.Equal("2", UIDialogManager.GetLoadedDialog("LevelEntryDialog").transform.Find("LevelNumber").GetComponent<TMPro.TextMeshProUGUI>().text);
                    // The won board is on the server before the next launch reads it there.
                    Assert.True(launch.Until(() => server.PlayerData(1)?.SelectToken("CompletedBoards.zone01-level-001") != null, 300));
                    saved = launch.Persistent;
                }

                // The step is done for good: the next launch has it done.
                using (var next = new Launch(persistent: saved, server: server))
                {
                    next.Start();
                    Assert.True(next.PlayToHud());
                    Assert.Contains("Crystals", Dlg.Player.CompletedFTUESteps);
                }
            }
        }

        [Fact]
        public void TheSecondBoardShowsItsOneOffDialogUntilItIsConfirmed()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Play());
                Program.Typed("board unlock 2");
                Assert.True(launch.Until(() => UIDialogManager.IsDialogShowing("M3GoalsFTUEDialog"), 900));
                Assert.Equal("Level_002", Match3Player.Instance.State.Model.Name);
                Program.Typed("tap ConfirmButton");
                Assert.False(UIDialogManager.IsDialogShowing("M3GoalsFTUEDialog"));
                Assert.True(Dlg.Player.IsFTUEStepCompleted("M3GoalsIntro"));

                Match3Player first = Match3Player.Instance;
                Program.Typed("play board m3bzone01 Level_002");
                Assert.True(launch.Until(() => Match3Player.Instance != null && Match3Player.Instance != first && Match3Player.Instance.State != null
                    && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove, 900));
                Assert.False(UIDialogManager.IsDialogShowing("M3GoalsFTUEDialog"));
            }
        }
    }
}

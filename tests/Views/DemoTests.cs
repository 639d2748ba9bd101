/*
 * Boots each app through Bootstrap on a freshly reset StandInPlayer, advances frames, and checks
 * that it reaches the first shipped board, that one swipe there counts as a move, and, for the
 * demo, that quitting restores the splash.
 */
using System.IO;
using Mitosis;
using Mitosis.MatchThreeGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Views
{
    public class DemoTests
    {
        // A fresh engine and the app built from its scene as host builds it.
        static T Boot<T>() where T : MitosisApp
        {
            StandInPlayer.Reset();
            // Each boot gets its own new temporary directory, so no run reads what an earlier one
            // wrote.
            StandInPlayer.SetPaths(Path.Combine(Engine.RepoRoot, "Assets"), Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N")));
            MitosisApp.Status = MitosisApp.AppStatus.Launched;
            return (T)Bootstrap.CreateApp(typeof(T));
        }

        // The MatchThree demo as host runs it (its scene from Resources/Bootstrap): a slot's button
        // plays that slot's shipped board; when the game is over the splash comes back.
        [Fact]
        public void ASlotPlaysItsBoardAndTheSplashComesBackAtTheEnd()
        {
            var demo = Boot<MatchThreeDemo>();
            StandInPlayer.Frame();
            Assert.Equal("Level_001", demo.Text0.text);

            // Tapping the first slot starts its level; Settle then waits for the board to accept a
            // move.
            Program.Typed("tap Slot0");
            Match3Player player = Match3Player.Instance;
            Level.Settle(player);
            Assert.False(demo.SplashRoot.activeSelf);
            Assert.Equal("zone01-level-001", player.State.Model.GUID);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, player.State.Phase.Value);
            Level.AssertViewsFollowTheBoard(player);
            // Swiping cell (2, 1) up onto (1, 1) must make a match, or the move count would stay
            // 0.
            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(1, player.State.TotalMovesMade);

            // Quitting tears the level down: the player instance is gone and the splash and main
            // camera are active again.
            player.OnPlayerQuit();
            Assert.True(demo.SplashRoot.activeSelf);
            Assert.True(demo.MainCamera.enabled);
            Assert.Null(Match3Player.Instance);
        }

        [Fact]
        public void TheStandAloneAppPlaysItsBoard()
        {
            var app = Boot<MatchThreeStandAlone>();
            // The stand-alone app starts its board by itself, with no tap.
            StandInPlayer.Frame();

            Match3Player player = Match3Player.Instance;
            Level.Settle(player);
            Assert.True(app.PlayerRoot.activeSelf);
            Assert.Equal("zone01-level-001", player.State.Model.GUID);
            Level.Swap(player, 2, 1, 1, 1);
            Level.Settle(player);
            Assert.Equal(1, player.State.TotalMovesMade);
            Level.AssertViewsFollowTheBoard(player);
        }
    }
}

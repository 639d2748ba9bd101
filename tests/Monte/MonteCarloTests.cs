using System;
using System.IO;
using System.Text.RegularExpressions;
using Game.Tests.MatchThree;
using Mitosis.MatchThreeGame;
using Mitosis.MatchThreeGame.Monte;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using FileInfo = Mitosis.MatchThreeGame.Monte.FileInfo;

namespace Game.Tests.Monte
{
    // Simulate on a one-row board with exactly two moves, each making one of the two goals' lines
    // (reds, then yellows, or the other way round); the strat always plays its best-valued move.
    public class MonteCarloTests : IDisposable
    {
        const int Games = 4;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "monte-tests-" + Guid.NewGuid().ToString("N"));

        public MonteCarloTests()
        {
            M3.Fresh();
            Directory.CreateDirectory(Path.Combine(_dir, "Zone", "Level"));
            File.WriteAllText(Path.Combine(_dir, "Zone", "Level", "Expert.json"), "{ \"SkillPercentile\": 1, \"Depth\": 1, \"SkillNoise\": 0 }");
            FileInfo.Inst.Initialize(JObject.Parse("{ \"BoardsPath\": \"Boards\", \"SimPath\": \".\", \"RegressionFolder\": \"Regressions\", \"ResultsLog\": \"results.log\", \"GameLog\": \"game.log\" }"), _dir);
        }

        public void Dispose()
        {
            Logger.Inst.tidyUp();
            Directory.Delete(_dir, true);
        }

        // Plays the games and returns the run's results (the JSON Simulate writes for a
        // regression) and its results log.
        (JObject results, string log) Simulate(int moves, bool playUntilWin, string[] rows = null, string[] goals = null)
        {
            BoardModel board = M3.Board(rows ?? new[] { "R R B R Y Y O Y" }, moves, goals ?? new[] { "CollectGems:Red:3", "CollectGems:Yellow:3" });
            string boardFile = Path.Combine(_dir, "board.json");
            File.WriteAllText(boardFile, JsonConvert.SerializeObject(board));

            Main.Simulate(boardFile, "Zone", "Level", Strat.StratLevel.Expert, Match3Constants.Difficulty.Normal, Games, playUntilWin, 50, true);

            Logger.Inst.tidyUp();
            return (JObject.Parse(File.ReadAllText(Path.Combine(_dir, "Zone", "Level", "ExpertResults.json"))), File.ReadAllText(Path.Combine(_dir, "results.log")));
        }

        static int Count(string log, string record)
        {
            return int.Parse(Regex.Match(log, Regex.Escape(record) + @": \S+ \((\d+)/").Groups[1].Value);
        }

        [Fact]
        public void ABoardThatCannotBeLostWinsEveryGameInItsTwoMoves()
        {
            var (results, log) = Simulate(5, false);

            Assert.Equal(1.0, (double)results["WinProb"]);
            Assert.Equal(2.0, (double)results["ExpectedMoves"]);
            Assert.Equal(Games, (int)results["MovesGivenWinDist"]["2"]);
            Assert.Single((JObject)results["MovesGivenWinDist"]);
            Assert.Empty((JObject)results["GoalsRemainingDist"]);
            // Every won game is scored: two lines of three at 20 a gem, then the finale's bombs.
            int scored = 0;
            foreach (var pair in (JObject)results["ScoreGivenWinDist"])
            {
                Assert.True(int.Parse(pair.Key) > 120);
                scored += (int)pair.Value;
            }
            Assert.Equal(Games, scored);
            Assert.Contains("P(Win): 1 (" + Games + "/" + Games + ")", log);
        }

        [Fact]
        public void WithTooFewMovesEveryGameIsLostWithOneGoalMet()
        {
            var (results, log) = Simulate(1, false);

            Assert.Equal(0.0, (double)results["WinProb"]);
            Assert.Empty((JObject)results["MovesGivenWinDist"]);
            // Color goals are not summed into the remaining-goals histogram.
            Assert.Equal(Games, (int)results["GoalsRemainingDist"]["0"]);
            Assert.Contains("P(Win): 0 (0/" + Games + ")", log);
            Assert.Equal(Games, Count(log, "P(RedGoalCompletion|Loss)") + Count(log, "P(YellowGoalCompletion|Loss)"));
        }

        [Fact]
        public void PlayingUntilTheWinGoesPastTheLevelsMoves()
        {
            var (results, log) = Simulate(1, true);

            Assert.Equal(1.0, (double)results["WinProb"]);
            Assert.Equal(Games, (int)results["MovesGivenWinDist"]["2"]);
            Assert.Contains("Play until win: True", log);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ABoardThatNoShuffleGivesAMoveEndsEveryGameLost(bool playUntilWin)
        {
            // Five colors in a row make no line however they are dealt: the shuffles run out,
            // and the game ends there even when playing until the win.
            var (results, log) = Simulate(5, playUntilWin, new[] { "R O Y G B" });

            Assert.Equal(0.0, (double)results["WinProb"]);
            Assert.Equal(Games, (int)results["GoalsRemainingDist"]["0"]);
            Assert.Contains("P(Win): 0 (0/" + Games + ")", log);
        }

        [Fact]
        public void GoalsMetByTheCascadeOfTheLastMoveWin()
        {
            // The reds' line lets the yellow above fall into line with the bottom row's yellows
            // after the move count has run out; the game gets its last chance, as on a device.
            var (results, log) = Simulate(1, false, new[] { "Y B O P", "R G P B", "G R B O", "R Y Y G" }, new[] { "CollectGems:Yellow:3" });

            Assert.Equal(1.0, (double)results["WinProb"]);
            Assert.Equal(Games, (int)results["MovesGivenWinDist"]["1"]);
        }

        [Fact]
        public void TheDebugModesLogWhatTheBoardDoes()
        {
            string file = Path.Combine(_dir, "debug.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(M3.Board(new[] { "R R B R", "B G O G", "G O G O" })));

            // The moves of the settled board: the reds' swap, and two swaps making greens' lines.
            Main.FindMoveDebug(file, "");
            // The hint, the move taking the most cells, played: a line of greens and one of
            // oranges at once.
            Main.PlayMoveDebug(file, "", "");
            File.WriteAllText(file, JsonConvert.SerializeObject(M3.Board(new[] { "R R R B", ". G O G", "G O Y O" })));
            // The board as built holds a line of reds, found from each of its three gems.
            Main.CheckDynamicMatchesDebug(file, "", "");
            // The red above the empty cell falls into it; nothing fills the top.
            Main.FallDebug(file, "");
            Logger.Inst.tidyUp();
            string log = File.ReadAllText(Path.Combine(_dir, "results.log"));

            Assert.Contains("Moves found: 3\n", log);
            Assert.Contains("(0, 2) <-> (0, 3): Removal, 3 gems\n", log);
            Assert.Contains("Playing (1, 2) <-> (2, 2): Removal, 6 gems\nAfter move:", log);
            Assert.Contains("Score: 120, moves left: 9\n", log);
            Assert.Contains("(0, 0): Removal, 3 gems\n(0, 1): Removal, 3 gems\n(0, 2): Removal, 3 gems\nDynamic matches: 3\n", log);
            Assert.Matches(@"After fall \(\d+ steps\):\n\t0:\t1:\t2:\t3:\t\n0:\tXX\tRe\tRe\tBl\t\n1:\tRe\tGr", log);
        }
    }
}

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
        (JObject results, string log) Simulate(int moves, bool playUntilWin, string row = "R R B R Y Y O Y")
        {
            BoardModel board = M3.Board(new[] { row }, moves, new[] { "CollectGems:Red:3", "CollectGems:Yellow:3" });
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
            var (results, log) = Simulate(5, playUntilWin, "R O Y G B");

            Assert.Equal(0.0, (double)results["WinProb"]);
            Assert.Equal(Games, (int)results["GoalsRemainingDist"]["0"]);
            Assert.Contains("P(Win): 0 (0/" + Games + ")", log);
        }
    }
}

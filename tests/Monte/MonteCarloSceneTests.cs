/*
 * Runs the Monte Carlo entry points of Main in a child process with -executeMethod and no other
 * arguments. The run happens in a temporary copy of the repo's layout. The constructor builds that
 * copy: a marker project file, the built assemblies under bin, the Simulation JSON and
 * M3Global.json. Each test edits fields of the bootstrap prefab through Fields, then calls Run.
 * Run writes the prefab, starts the host and returns its standard output once the exit code is
 * confirmed to be 0. Dispose deletes the whole copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Game.Tests.MatchThree;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Monte
{
    // The Monte Carlo starts without arguments, as a user runs them: the host's -executeMethod in its
    // own process (in the test process the command line always has arguments), on a copy of the
    // repo's layout: the host's build, the shipped scene with the test's field values, the shipped
    // Simulation data and M3Global.
    public class MonteCarloSceneTests : IDisposable
    {
        /// <summary>
        /// This is a temporary root unique to each test instance, and it is deleted in Dispose.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "monte-scene-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The shipped bootstrap prefab is parsed once per test. Tests change this JObject, and Run
        /// writes it out, so edits affect only this test's copy.
        /// </summary>
        readonly JObject _scene = JObject.Parse(File.ReadAllText(Path.Combine(Engine.RepoRoot, "Assets", "Resources", "Bootstrap", "Main.prefab.json")));

        public MonteCarloSceneTests()
        {
            // The host takes the folder holding Game.csproj above its build as the repo.
            string bin = Directory.CreateDirectory(Path.Combine(_root, "bin")).FullName;
            // An empty Game.csproj is enough: the host uses it only to find the repo root above
            // its bin folder.
            File.WriteAllText(Path.Combine(_root, "Game.csproj"), "");
            // The assemblies and the Host.* files are copied from the test's output folder,
            // overwriting any earlier copies, so that the child process loads the same build.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Concat(Directory.GetFiles(AppContext.BaseDirectory, "Host.*")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            string simulation = Path.Combine(Engine.RepoRoot, "Simulation");
            // The relative paths under Simulation are kept, so the boards, strats and regressions
            // sit where they do in the repo.
            foreach (string file in Directory.GetFiles(simulation, "*.json", SearchOption.AllDirectories))
                Write(Path.Combine("Simulation", Path.GetRelativePath(simulation, file)), File.ReadAllText(file));
            Write("Assets/Bundles/m3global/M3Global.json", File.ReadAllText(Path.Combine(Engine.RepoRoot, "Assets", "Bundles", "m3global", "M3Global.json")));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        void Write(string path, string text)
        {
            // Write creates any missing folders first, so a caller can pass a deep relative path
            // such as a board export.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, path)));
            File.WriteAllText(Path.Combine(_root, path), text);
        }

        JObject Fields(string root)
        {
            // Finds the prefab child with the given name and returns the fields of its first
            // component. First throws if no child has that name.
            return (JObject)_scene["children"].First(c => (string)c["name"] == root)["components"][0]["fields"];
        }

        // Runs Main.<method> with no other argument; returns what it printed.
        string Run(string method)
        {
            // The prefab is written on every run, so field edits made after construction reach the
            // child process.
            Write("Assets/Resources/Bootstrap/Main.prefab.json", _scene.ToString());
            // Environment.ProcessPath is the running dotnet executable. "exec" runs the copied
            // Host.dll with the method named on the command line.
            var start = new ProcessStartInfo(Environment.ProcessPath, "exec " + Path.Combine(_root, "bin", "Host.dll") + " -executeMethod Mitosis.MatchThreeGame.Monte.Main." + method)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end.
                // Reading both pipes one after the other could block if the child filled the
                // unread one.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The failure message includes both streams, so a non-zero exit shows what the
                // host printed.
                Assert.True(process.ExitCode == 0, output + error.Result);
                return output;
            }
        }

        [Fact]
        public void SingleLevelMainSimulatesTheScenesLevelWithItsStrat()
        {
            // NumSims is set to 3 on the MonteCarloRoot component. The output below reports it
            // back as "Num Sims: 3".
            Fields("MonteCarloRoot")["NumSims"] = 3;

            string output = Run("SingleLevelMain");

            // The host reports the board path as the data path joined with "..", so the expected
            // string keeps that unnormalized form.
            Assert.Contains("Simulating with board: " + Path.Combine(_root, "Assets", "..", "Simulation", "Boards", "$Zone1", "Export", "Level1.json") + "\nusing strat: Expert\n", output);
            Assert.Contains("Skill Percentile: 0.9\n", output);
            Assert.Contains("Num Sims: 3\n", output);
            Assert.Matches(@"P\(Win\): \S+ \(\d/3\)", output);
        }

        [Fact]
        public void RegressionMainRunsTheScenesRegressionFiles()
        {
            JObject regression = JObject.Parse(File.ReadAllText(Path.Combine(_root, "Simulation", "Regressions", "Zone1.json")));
            // Every strat of every level is cut down to a single simulation, so the regression run
            // stays short.
            foreach (JToken strat in regression.SelectTokens("Zones[*].Levels[*].Strats[*]")) strat["NumSims"] = 1;
            Write("Simulation/Regressions/Zone1.json", regression.ToString());

            string output = Run("RegressionMain");

            Assert.Contains("Simulating with regression file: Zone1\n", output);
            // Splitting on the Level1 marker gives one more piece than there are matches. The
            // result means Level1 was simulated with exactly two strats.
            Assert.Equal(2, output.Split("Export/Level1.json\nusing strat: ").Length - 1);
            Assert.Contains("Export/Level1.json\nusing strat: Novice\n", output);
            Assert.Contains("Export/Level2.json\nusing strat: Expert\n", output);
        }

        [Fact]
        public void ABoardWithAChainedBoxPlaysThroughTheSimulation()
        {
            // Its one move collects the goal's greens and breaks both boxes; the chain's hit, deferred
            // to the next frame, waits in the Updater of a run that has no frames.
            Write("Simulation/Boards/$Zone1/Export/Level1.json", JsonConvert.SerializeObject(BoardGoalTests.ChainedBoxBoard(new[] { "CollectGems:Green:3" })));
            // With 2 simulations, "P(Win): 1 (2/2)" means both games were won. "E[Moves]: 1" means
            // each game was won with its single move.
            Fields("MonteCarloRoot")["NumSims"] = 2;

            string output = Run("SingleLevelMain");

            Assert.Contains("\nP(Win): 1 (2/2)\nE[Moves]: 1 (2/2)\n", output);
        }

        [Theory]
        [InlineData("fall", "After fall (")]
        [InlineData("findMoves", "Moves found: 1\n(2, 3) <-> (3, 3): Removal, 3 gems\n")]
        [InlineData("checkDynamicMatches", "Dynamic matches: 0\n")]
        [InlineData("playMove", "Playing (2, 3) <-> (3, 3): Removal, 3 gems\nAfter move:")]
        public void TheModeFieldPicksWhatSingleLevelMainDoes(string mode, string logged)
        {
            Write("Simulation/Boards/$Zone1/Export/Level1.json", JsonConvert.SerializeObject(BoardGoalTests.ChainedBoxBoard()));
            // The mode field alone switches SingleLevelMain to one of its debug actions. In that
            // case no "Simulating" line is printed.
            Fields("MonteCarloRoot")["mode"] = mode;

            string output = Run("SingleLevelMain");

            Assert.Contains(logged, output);
            Assert.DoesNotContain("Simulating", output);
        }
    }
}

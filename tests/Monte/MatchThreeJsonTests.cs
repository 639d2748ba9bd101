/*
 * Runs the MatchThree JSON check app through Bootstrap and reads its verdict from the Unity log.
 * The constructor subscribes to Application.logMessageReceived. RunApp resets StandInPlayer,
 * points it at a data folder and waits for the "MatchThree JSON: " summary line. Tests either use
 * the repo's shipped Assets, or build a folder of their own with Assets() and add only the files a
 * case needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mitosis;
using Mitosis.UnitTests.MatchThree;
using UnityEngine;
using Xunit;

namespace Game.Tests.Monte
{
    // The MatchThree utility app as host/ starts it: it runs TestM3Json over the JSON under
    // Application.dataPath and logs what fails.
    public class MatchThreeJsonTests : IDisposable
    {
        /// <summary>
        /// Holds every message logged during the test. Error messages get an "ERROR " prefix so
        /// that the assertions can tell them apart from other messages.
        /// </summary>
        readonly List<string> _log = new List<string>();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder with a
        /// random name.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "m3json-tests-" + Guid.NewGuid().ToString("N"));

        public MatchThreeJsonTests()
        {
            // Subscribing to the static event here has to be matched by the removal in Dispose.
            // Otherwise later tests would keep adding to this instance's list.
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            // The folder only exists if Assets() or the app created it, which is why its existence
            // is checked before deleting.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            _log.Add((type == LogType.Error ? "ERROR " : "") + condition);
        }

        // A data folder of the test's own, holding what the bootstrap object reads.
        string Assets()
        {
            string assets = Path.Combine(_dir, "Assets");
            Directory.CreateDirectory(assets);
            // BundleConfig.json is the one file that every data folder gets. A folder with nothing
            // else is the case where the global data is missing.
            File.Copy(Path.Combine(Engine.RepoRoot, "Assets", "BundleConfig.json"), Path.Combine(assets, "BundleConfig.json"));
            return assets;
        }

        string RunApp(string dataPath)
        {
            StandInPlayer.Reset();
            // The data path is the folder under test. Persistent data goes under this test's
            // folder, so runs do not share saved state.
            StandInPlayer.SetPaths(dataPath, Path.Combine(_dir, "Persistent"));
            // The status is set before the app is created, just as the launched app has it.
            MitosisApp.Status = MitosisApp.AppStatus.Launched;
            Bootstrap.CreateApp(typeof(TestMatchThreeApp));
            // The app has 30 frames to log its summary, or the test fails here.
            Assert.True(StandInPlayer.RunUntil(() => _log.Exists(line => line.StartsWith("MatchThree JSON: ")), 30));
            return _log.Find(line => line.StartsWith("MatchThree JSON: "));
        }

        [Fact]
        public void TheShippedMatchThreeDataPassesItsChecks()
        {
            Assert.Equal("MatchThree JSON: all checks passed", RunApp(Path.Combine(Engine.RepoRoot, "Assets")));
            Assert.Contains("Running MatchThree Test", _log);
            Assert.DoesNotContain(_log, line => line.StartsWith("ERROR"));
        }

        [Fact]
        public void ABoardNamingWhatTheGlobalDataLacksFailsItsChecks()
        {
            string assets = Assets();
            Directory.CreateDirectory(Path.Combine(assets, "Bundles", "m3global"));
            Directory.CreateDirectory(Path.Combine(assets, "Bundles", "zone1"));
            File.Copy(Path.Combine(Engine.RepoRoot, "Assets", "Bundles", "m3global", "M3Global.json"), Path.Combine(assets, "Bundles", "m3global", "M3Global.json"));
            // The board asks for a Pink gem and a Lava cell. The asserts below expect the global
            // data to know neither of them, so each one counts as a separate failed check.
            File.WriteAllText(Path.Combine(assets, "Bundles", "zone1", "Board1.json"),
                "{ \"Rows\": 1, \"Columns\": 2, \"Cells\": [[ { \"Name\": \"Container\", \"Gem\": [\"\", \"Pink\", \"\"] }, { \"Name\": \"Lava\" } ]]," +
                " \"Goals\": [ { \"Type\": \"CollectGems\", \"Name\": \"Red\", \"Amount\": 3 } ]," +
                " \"GemWeights\": [ { \"Name\": \"Red\" }, { \"Name\": \"Orange\" }, { \"Name\": \"Yellow\" } ] }");

            Assert.Equal("MatchThree JSON: 2 checks failed", RunApp(assets));
            Assert.Contains("ERROR MatchThree JSON: FAILED Board1.json: gem Pink", _log);
            Assert.Contains("ERROR MatchThree JSON: FAILED Board1.json: cell Lava", _log);
        }

        [Fact]
        public void MissingGlobalDataFailsAtOnce()
        {
            // Only BundleConfig.json is present. The missing M3Global.json fails at once, as one
            // check, before any board is read.
            Assert.Equal("MatchThree JSON: 1 checks failed", RunApp(Assets()));
            Assert.Contains("ERROR MatchThree JSON: FAILED M3Global data at Bundles/m3global/M3Global.json", _log);
        }
    }
}

/*
 * Validates the match-three JSON data in the asset bundles. Run resets a shared failure counter
 * and loads the global data file into Match3Data. It then checks that the default cells, gem, dig,
 * basic-color gems and line-of-three rules exist. Next it scans the .json files under Bundles and
 * checks each one shaped like a board against those tables. All checks go through Check, which
 * counts and logs failures, so the closing summary line covers them.
 */
using System;
using System.IO;
using Mitosis.MatchThreeGame;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mitosis.UnitTests.MatchThree
{
    public static class TestM3Json
    {
        const int Alpha = 0;
        const string GlobalAssetPath = "Bundles/m3global/M3Global.json";

        /// <summary>
        /// Number of failed checks in the current Run. Run resets it at the start, and only Check
        /// raises it.
        /// </summary>
        static int Failures;

        /// <summary>
        /// Paths are relative to Application.dataPath, so GlobalAssetPath resolves to the data
        /// folder plus Bundles/m3global/M3Global.json.
        /// </summary>
        static string ToAbsolutePath(string relativeAssetPath)
        {
            return Path.Combine(Application.dataPath, relativeAssetPath);
        }

        static bool FileExists(string relativeAssetPath)
        {
            return File.Exists(ToAbsolutePath(relativeAssetPath));
        }

        /// <summary>
        /// Loads the M3Global data into Match3Data and checks that its tables hold what the board
        /// code looks up by default, then checks every board (a JSON object with Cells and Goals)
        /// in the bundles against those tables. Each failed check is logged as an error; the last
        /// line gives the count.
        /// </summary>
        public static void Run()
        {
            Failures = 0;
            // Nothing else can be checked without the global file. A missing file counts as one
            // failure, and the rest of the run is skipped.
            if (Check(FileExists(GlobalAssetPath), "M3Global data at " + GlobalAssetPath))
            {
                // An exception while reading or parsing the global file or any board ends the
                // whole scan and counts as one failure. Files after the failing one are not
                // checked.
                try
                {
                    Match3Data.Initialize(JsonConvert.DeserializeObject<Match3GlobalModel>(File.ReadAllText(ToAbsolutePath(GlobalAssetPath))));
                    CheckGlobal();
                    foreach (string file in Directory.GetFiles(ToAbsolutePath("Bundles"), "*.json", SearchOption.AllDirectories))
                    {
                        // Invalid JSON throws and lands in the catch below. A file that is a JSON
                        // array or a plain value becomes null through the as cast. Such files, and
                        // objects lacking Cells or Goals, are passed over as not boards.
                        JObject o = JToken.Parse(File.ReadAllText(file)) as JObject;
                        if (o != null && o["Cells"] != null && o["Goals"] != null)
                        {
                            CheckBoard(Path.GetFileName(file), o.ToObject<BoardModel>());
                        }
                    }
                }
                catch (Exception e)
                {
                    Check(false, "match-three JSON loads: " + e.Message);
                }
            }
            Debug.Log("MatchThree JSON: " + (Failures == 0 ? "all checks passed" : Failures + " checks failed"));
        }

        static void CheckGlobal()
        {
            // Each default name must be a key in the cell table, and each missing name counts as
            // its own failure.
            foreach (string cell in new[] { Match3Data.DefaultContainerCellName, Match3Data.DefaultSolidCellName, Match3Data.DefaultEmitterCellName, Match3Data.DefaultSpecialEmitterCellName, Match3Data.DefaultConsumerCellName, Match3Data.DefaultImportCellName, Match3Data.DefaultExportCellName })
            {
                Check(Match3Data.Cells.ContainsKey(cell), "cell " + cell);
            }
            Check(Match3Data.Gems.ContainsKey(Match3Data.DefaultGemName), "gem " + Match3Data.DefaultGemName);
            Check(Match3Data.Digs.ContainsKey(Match3Data.DefaultDigName), "dig " + Match3Data.DefaultDigName);

            foreach (Match3Constants.Color color in Enum.GetValues(typeof(Match3Constants.Color)))
            {
                // Colors are tested as bit flags: only values that share a bit with BasicColors
                // are checked, and every other value is skipped.
                if (((int)color & Match3.BasicColors) == 0) { continue; }
                Check(Match3Data.GemByColor.ContainsKey(color), "a gem of color " + color);
                // A rule's Color may carry several bits, so any overlap with this color's bit
                // satisfies the check.
                Check(Match3Data.Rules[Match3.RulePattern.Linear3].Exists(rule => ((int)rule.Color & (int)color) != 0), "a line-of-three rule for " + color);
            }
        }

        static void CheckBoard(string file, BoardModel board)
        {
            // Cells is a two-dimensional array with Rows as its first dimension and Columns as its
            // second. For example, Rows 9 and Columns 8 need GetLength(0) == 9 and GetLength(1) ==
            // 8.
            Check(board.Cells != null && board.Cells.GetLength(0) == board.Rows && board.Cells.GetLength(1) == board.Columns, file + ": cells are Rows x Columns");
            // A null grid has already been counted as a failure by the line above. Returning here
            // avoids iterating null.
            if (board.Cells == null) { return; }
            // foreach over a two-dimensional array visits every cell, row by row.
            foreach (CellContentModel cell in board.Cells)
            {
                Check(Match3Data.Cells.ContainsKey(cell.Name), file + ": cell " + cell.Name);
                // Only the second entry of Gem is looked up, and an empty string passes without a
                // lookup.
                Check(cell.Gem[1] == string.Empty || Match3Data.Gems.ContainsKey(cell.Gem[1]), file + ": gem " + cell.Gem[1]);
                // The ice, chain and box layers are checked alike. A null layer passes, and a
                // present one must name an entry in the blocker table.
                foreach (BlockerInstanceModel blocker in new[] { cell.Ice, cell.Chain, cell.Box })
                {
                    Check(blocker == null || Match3Data.Blockers.ContainsKey(blocker.Name), file + ": blocker " + (blocker == null ? "" : blocker.Name));
                }
            }
            foreach (GoalModel goal in board.Goals)
            {
                // Only collect, drop and destroy goals are looked up as gem names; other goal
                // types pass without a lookup.
                bool gemGoal = goal.Type == Match3Constants.GoalType.CollectGems || goal.Type == Match3Constants.GoalType.DropGems || goal.Type == Match3Constants.GoalType.DestroyGems;
                Check(!gemGoal || Match3Data.Gems.ContainsKey(goal.Name), file + ": goal gem " + goal.Name);
            }
            // A missing list or a list of fewer than three entries is one failure.
            Check(board.GemWeights != null && board.GemWeights.Count >= 3, file + ": at least three weighted gems");
            // A null list becomes an empty one, so after the failure above the loop simply does
            // nothing.
            foreach (WeightedGemModel weight in board.GemWeights ?? new System.Collections.Generic.List<WeightedGemModel>())
            {
                Check(Match3Data.Gems.ContainsKey(weight.Name), file + ": weighted gem " + weight.Name);
            }
        }

        /// <summary>
        /// Returns the result so a caller can gate further work on it, as Run does for the global
        /// file.
        /// </summary>
        static bool Check(bool passed, string what)
        {
            if (!passed)
            {
                Failures++;
                Debug.LogError("MatchThree JSON: FAILED " + what);
            }
            return passed;
        }
    }
}

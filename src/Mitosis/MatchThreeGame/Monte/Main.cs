/*
 * Entry points for running match-three boards headless. SingleLevelMain simulates one board or
 * runs a debug mode, and RegressionMain simulates every enabled zone, level and strat from
 * regression files. Both read settings from the command line when there are more than three
 * arguments, otherwise from a scene component. They then load FileInfo.json, initialize the match
 * data and random service, and hand off. Simulate plays one board numSims times with a single
 * reused Player, tallying results in the shared Record singleton. It prints them through
 * PrintStats, and optionally PrintJson, then clears Record so the next run starts empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mitosis.MatchThreeGame.Monte
{
    public static class Main
    {
        /// <summary>
        /// The defaults below are all the command-line branch gets for mode, difficulty, move cap
        /// and FileInfo file. Only the scene branch can choose another mode, difficulty, cap or
        /// info file.
        /// </summary>
        public static void SingleLevelMain()
        {
            string[] args = Environment.GetCommandLineArgs();
            string boardFileName = string.Empty;
            string stratFileName = string.Empty;
            string simFilePath = string.Empty;
            string zoneFolder = string.Empty;
            string levelFolder = string.Empty;
            Strat.StratLevel stratLevel = Strat.StratLevel.Expert;
            string defaultStratFilePath = string.Empty;
            string outputFileName = "FileInfo.json";
            string infoFileDir = "Simulation";
            int numSims = 0;
            bool playUntilWin = false;
            int playUntilWinMaxMoves = 50;
            MonteCarloRoot.Mode mode = MonteCarloRoot.Mode.simulate;
            Match3Constants.Difficulty difficulty = Match3Constants.Difficulty.Normal;
            // More than three arguments is taken as a command-line launch. Anything less reads a
            // MonteCarloRoot from the open scene, which must be present.
            if (args.Length > 3)
            {
                try
                {
                    // Any missing or malformed parameter is caught below and rethrown with the
                    // usage text. This branch reads the default FileInfo.json.
                    boardFileName = ArgsParser.GetArgParam(args, "-boardFileName");
                    simFilePath = ArgsParser.GetArgParam(args, "-simFilePath");
                    zoneFolder = ArgsParser.GetArgParam(args, "-zoneFolder");
                    levelFolder = ArgsParser.GetArgParam(args, "-levelFolder");
                    // Enum.Parse here is case-sensitive, so -stratLevel must spell a StratLevel
                    // member exactly, such as Expert. Enum.Parse and int.Parse both throw on bad
                    // text, which the catch turns into the usage message.
                    stratLevel = (Strat.StratLevel)Enum.Parse(typeof(Strat.StratLevel), ArgsParser.GetArgParam(args, "-stratLevel"));
                    stratFileName = ArgsParser.GetArgParam(args, "-stratFileName");
                    numSims = int.Parse(ArgsParser.GetArgParam(args, "-numSims"));
                    // A flag with no value: its presence alone turns play-until-win on.
                    playUntilWin = ArgsParser.ArgExists(args, "-playUntilWin");
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + "\nIncorrect arguments. Usage: -boardFileName <boardFileName> " +
                                       "-simFilePath <simFilePath> " +
                                       "-zoneFolder <zoneFolder> " +
                                       "-levelFolder <levelFolder> " +
                                       "-stratLevel <stratLevel> " +
                                       "-defaultStratFolder <defaultStratFolder> " +
                                       "-stratFileName <stratFileName> " +
                                       "-logDetailsFileName <logDetailsFileName> " +
                                       "-numSims <numSims> " +
                                       "[-playUntilWin] " +
                                       "[-UseEasyDistribution]");
                }
            }
            else
            {
                MonteCarloRoot monte = GameObject.FindObjectOfType<MonteCarloRoot>();
                mode = monte.mode;
                // With BoardFolder "Zone1" and Level "L5" this gives $Zone1/Export/L5.json. That
                // path is still relative; Simulate's caller and LoadBoard prefix it with dataPath
                // and BoardsPath.
                boardFileName = Path.Combine(Path.Combine("$" + monte.BoardFolder, "Export"), monte.Level + ".json");
                zoneFolder = monte.StratFolder;
                levelFolder = monte.Level;
                stratLevel = monte.StratLevel;
                numSims = monte.NumSims;
                playUntilWin = monte.PlayUntilWin;
                playUntilWinMaxMoves = monte.PlayUntilWinMaxMoves;
                outputFileName = monte.fileInfoFile;
                Logger.Inst.setMode(monte.DebugMode);
                difficulty = monte.Difficulty;
            }

            // The info file lives in a Simulation folder beside Application.dataPath. FileInfo
            // must be initialized before InitializeGame, which reads FileInfo's M3GlobalPath.
            JObject fileInfoObject = JObject.Parse(File.ReadAllText(UnityEngine.Application.dataPath + "/../" + infoFileDir + "/" + outputFileName));
            FileInfo.Inst.Initialize(fileInfoObject, infoFileDir);
            InitializeGame();

            switch (mode)
            {
                case MonteCarloRoot.Mode.simulate:
                    // The last argument fills gemListFile. Because defaultStratFilePath stays
                    // empty, no GemList is used.
                    Simulate(Path.Combine(Path.Combine(Application.dataPath, FileInfo.Inst.BoardsPath), boardFileName), zoneFolder, levelFolder, stratLevel, difficulty, numSims, playUntilWin, playUntilWinMaxMoves, false, defaultStratFilePath);
                    break;
                // Debug modes get the board name unresolved, since LoadBoard resolves it. A mode
                // value not listed here does nothing.
                case MonteCarloRoot.Mode.fall:
                    FallDebug(boardFileName, stratFileName);
                    break;
                case MonteCarloRoot.Mode.findMoves:
                    FindMoveDebug(boardFileName, stratFileName);
                    break;
                case MonteCarloRoot.Mode.checkDynamicMatches:
                    CheckDynamicMatchesDebug(boardFileName, simFilePath, stratFileName);
                    break;
                case MonteCarloRoot.Mode.playMove:
                    PlayMoveDebug(boardFileName, simFilePath, stratFileName);
                    break;
            }
            Logger.Inst.tidyUp();
        }

        public static void Simulate(string boardFileName, string zoneFolder, string levelFolder, Strat.StratLevel stratLevel, Match3Constants.Difficulty difficulty, int numSims, bool playUntilWin = false, int playUntilWinMaxMoves = 50, bool writeRegressionResults = false, string gemListFile = "")
        {
            // The same SimPath/zone/level folder is both the strat path handed to MCPlayerModel
            // and the folder PrintJson writes into.
            string moveJsonPath = Path.Combine(FileInfo.Inst.SimPath, Path.Combine(zoneFolder, levelFolder));

            // Plain records hold counts or running sums. Map records are keyed by the int passed
            // to IncrMapRecord, such as a move count or score.
            string moveResultRecord = "Moves|WinDistribution";
            string scoreResultRecord = "Score|WinDistribution";
            // Names join as prefix + goal name + suffix, so a goal named X gives
            // P(XGoalCompletion|Loss). The closing parenthesis sits in the suffix.
            string goalsLostSuffix = "GoalCompletion|Loss)";
            string goalsLostPrefix = "P(";
            string winRecord = "Wins";
            string moveWinRecord = "Moves|Win";
            string lossRecord = "Losses";
            string goalsRemainingRecord = "GoalsRemainingLossHist";

            Record.Inst.InitMapRecord(moveResultRecord);
            Record.Inst.InitMapRecord(scoreResultRecord);
            Record.Inst.InitMapRecord(goalsRemainingRecord);

            Record.Inst.InitRecord(winRecord);
            Record.Inst.InitRecord(lossRecord);
            Record.Inst.InitRecord(moveWinRecord);

            // An empty name leaves gemList null, so MCBoardState.PeekNextGem returns an empty
            // string.
            GemList gemList = gemListFile == string.Empty ? null : new GemList(gemListFile);

            //create base player model
            MCPlayerModel basePlayerModel = new MCPlayerModel(boardFileName, Path.Combine(FileInfo.Inst.SimPath, Path.Combine(zoneFolder, levelFolder)), stratLevel, playUntilWin, gemList, difficulty);
            //create base player
            Player basePlayer = new Player(basePlayerModel);

            //initialize restult records for goals lost
            foreach (KeyValuePair<int,int> pair in basePlayer.CurrState.Board.Hud.ColorToGoalIndex)
            {
                // One record per colour goal and per goal type is created before any game, so
                // every loss can increment them. ColorToGoalIndex keys are cast back to
                // Match3Constants.Color to build the name.
                Record.Inst.InitRecord(goalsLostPrefix + ((Match3Constants.Color)pair.Key).ToString() + goalsLostSuffix);
            }
            foreach (KeyValuePair<Match3Constants.GoalType, int> pair in basePlayer.CurrState.Board.Hud.TypeToGoalIndex)
            {
                Record.Inst.InitRecord(goalsLostPrefix + pair.Key.ToString() + goalsLostSuffix);
            }

            Logger.Inst.Write("Simulating with board: " + boardFileName + "\nusing strat: " + stratLevel.ToString() + "\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("Play until win: " + playUntilWin + "\n", FileInfo.Inst.ResultsLogHandle);
            if (playUntilWin)
                Logger.Inst.Write("Play until win max moves: " + playUntilWinMaxMoves + "\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("Strat Params:\nSkill Percentile: " + basePlayer.SkillPercentile + "\nDepth: " + basePlayer.MaxDepth + "\nSkill Noise: " + basePlayer.SkillNoise + "\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("Num Sims: " + numSims + "\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("Start Moves: " + basePlayer.PlayerModel.ModelBoard.Moves + "\n", FileInfo.Inst.ResultsLogHandle);
            if (difficulty == Match3Constants.Difficulty.Easy) {Logger.Inst.Write(">> Using Easy (Monetizer) Distribution <<\n", FileInfo.Inst.ResultsLogHandle);}
            Logger.Inst.Write("\n", -2);

            for (int i = 0; i < numSims; ++i)
            {
                Logger.Inst.DebugWrite("Game " + i + ":\n\n", FileInfo.Inst.GameLogHandle);
                // Prints progress about ten times per run. For example, with numSims 250 it prints
                // at games 0, 25, 50 and so on. Below 10 sims every game prints, and the
                // short-circuit avoids a modulo by numSims/10 = 0.
                if (numSims < 10 || i % (numSims / 10) == 0)
                {
                    Logger.Inst.Write("Sim: " + i + "\t", FileInfo.Inst.ResultsLogHandle);
                    Record.Inst.PrintRecord(winRecord, FileInfo.Inst.ResultsLogHandle, i, "P(Win)");
                }

                // One Player serves every game and is reset before each.
                basePlayer.Reset();

                int gameSteps = 0;
                bool errorEncountered = false;
                // Model.Moves minus Hud.Moves.Value is the number of moves used so far. The game
                // continues while it is not won and no more than playUntilWinMaxMoves have been
                // used. End of game also stops it unless playUntilWin is set.
                while ((playUntilWin || !basePlayer.IsEndOfGame) && (!basePlayer.CurrState.Board.Hud.CheckForWin()) && ((basePlayer.CurrState.Board.Model.Moves - basePlayer.CurrState.Board.Hud.Moves.Value) <= playUntilWinMaxMoves))
                {
                    // The check runs before each move, so at most 101 moves are played before the
                    // run aborts. It prints stats for the games finished so far first.
                    if (gameSteps > 100)
                    {
                        Logger.Inst.Write("Infinite Loop Exception!", FileInfo.Inst.ResultsLogHandle);
                        PrintStats(i, basePlayer, winRecord, lossRecord, moveWinRecord, moveResultRecord, scoreResultRecord, goalsLostPrefix, goalsLostSuffix, goalsRemainingRecord);
                        throw new Exception("infinite loop in main simulate function.");
                    }

                    // A false return ends this game, and the game is classed as a loss below.
                    if (!basePlayer.PlayMove()) { errorEncountered = true; break; }
                    
                    gameSteps++;
                }

                // Loss rules are checked before Won, so a game that used more than the move cap
                // counts as lost even in play-until-win mode. With playUntilWin, Lost alone does
                // not make a loss.
                if ((!playUntilWin && basePlayer.Lost) || errorEncountered || ((basePlayer.CurrState.Board.Model.Moves - basePlayer.CurrState.Board.Hud.Moves.Value) > playUntilWinMaxMoves))
                {
                    Record.Inst.IncrRecord(lossRecord);
                    Logger.Inst.DebugWrite("Lost Game " + i + "\n\n", FileInfo.Inst.GameLogHandle);
                    foreach (KeyValuePair<int, int> pair in basePlayer.CurrState.Board.Hud.ColorToGoalIndex)
                    {
                        // A goal is counted for this loss when its amount in GoalAmounts is at or
                        // below zero.
                        if (basePlayer.CurrState.Board.Hud.GoalAmounts[pair.Value] <= 0) { Record.Inst.IncrRecord(goalsLostPrefix + ((Match3Constants.Color)pair.Key).ToString() + goalsLostSuffix); }
                    }
                    foreach (KeyValuePair<Match3Constants.GoalType, int> pair in basePlayer.CurrState.Board.Hud.TypeToGoalIndex)
                    {
                        if (basePlayer.CurrState.Board.Hud.GoalAmounts[pair.Value] <= 0) { Record.Inst.IncrRecord(goalsLostPrefix + pair.Key.ToString() + goalsLostSuffix); }
                    }

                    // Only goal types are summed into the remaining histogram; colour goals are
                    // left out.
                    int sum = 0;
                    foreach (KeyValuePair<Match3Constants.GoalType, int> pair in basePlayer.CurrState.Board.Hud.TypeToGoalIndex)
                    {
                        sum += (int)basePlayer.CurrState.Board.Hud.GoalAmounts[pair.Value];
                    }

                    Record.Inst.IncrMapRecord(goalsRemainingRecord, sum);
                }
                else if (basePlayer.Won)
                {
                    // Read before doFinale, so finale activity does not change the move count.
                    int initialMoves = basePlayer.CurrState.Board.Hud.Moves.Value;

                    basePlayer.doFinale();

                    Logger.Inst.DebugWrite("Won Game " + i + "\n\n", FileInfo.Inst.GameLogHandle);

                    // move count defined as number of moves used in simulation before finale
                    int moveCount = basePlayer.CurrState.Board.Model.Moves - initialMoves;

                    // This record accumulates each win's moves. Dividing by wins gives the mean:
                    // for example, wins of 18 and 22 moves sum to 40, a mean of 20.
                    Record.Inst.IncrRecord(moveWinRecord, moveCount);
                    Record.Inst.IncrRecord(winRecord);
                    Record.Inst.IncrMapRecord(moveResultRecord, moveCount);
                    Record.Inst.IncrMapRecord(scoreResultRecord, (int)basePlayer.CurrState.Board.Hud.Score);
                }
                else
                {
                    // Any game that is neither a loss under the rules above nor Won stops the
                    // whole run.
                    throw new Exception("unidentified game result");
                }
            }

            // Printed once after all games, with numSims as the game count.
            PrintStats(numSims, basePlayer, winRecord, lossRecord, moveWinRecord, moveResultRecord, scoreResultRecord, goalsLostPrefix, goalsLostSuffix, goalsRemainingRecord);
            if (writeRegressionResults)
                PrintJson(moveJsonPath, zoneFolder, levelFolder, stratLevel, numSims, basePlayer, winRecord, lossRecord, moveWinRecord, moveResultRecord, scoreResultRecord, goalsRemainingRecord);

            //clean up
            basePlayer.Dispose();
            // The Player, Strat and State are disposed in turn. Record.DeleteAll then empties the
            // singleton, so a later Simulate call starts with no tallies.
            basePlayerModel.Strat.Dispose();
            basePlayerModel.State.Dispose();
            Record.Inst.DeleteAll();
        }

        /// <summary>
        /// Also called mid-run when the step guard trips. In that case numSims is the number of
        /// finished games, so the figures cover only those games.
        /// </summary>
        public static void PrintStats(int numSims, Player player, string winRecord, string lossRecord, string moveWinRecord, string moveWinDistRecord, string scoreWinRecord, string goalsLostPrefix, string goalsLostSuffix, string goalsRemainingRecord)
        {
            Logger.Inst.Write("\n", FileInfo.Inst.ResultsLogHandle);
            Record.Inst.PrintRecord(winRecord, FileInfo.Inst.ResultsLogHandle, numSims, "P(Win)");
            Record.Inst.PrintRecord(moveWinRecord, FileInfo.Inst.ResultsLogHandle, Record.Inst.getRecord(winRecord), "E[Moves]");
            // This is the normal approximation for a proportion. For example, 700 wins of 1000
            // gives p = 0.7, variance 0.21 and SD sqrt(0.21/1000) ≈ 0.0145. The margin is 1.96 ×
            // 0.0145 ≈ 0.0284, giving an interval of (0.6716, 0.7284).
            double propWins = (double)Record.Inst.getRecord(winRecord) / (double)(numSims);
            double sampleVar = propWins * (1 - propWins);
            double marginOfError = 1.96 * Math.Sqrt(sampleVar / numSims);
            Logger.Inst.Write("SD: " + Math.Sqrt(sampleVar/numSims) + "\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("95% Confidence Interval: (" + (propWins-marginOfError) + ", " + (propWins+marginOfError) + ")\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("\n", FileInfo.Inst.ResultsLogHandle);
            Record.Inst.PrintMapRecord(moveWinDistRecord, FileInfo.Inst.ResultsLogHandle, 1);
            // Each goal's count is printed against the loss total: colour goals first, then goal
            // types.
            foreach (KeyValuePair<int, int> pair in player.CurrState.Board.Hud.ColorToGoalIndex)
            {
                Record.Inst.PrintRecord(goalsLostPrefix + ((Match3Constants.Color)pair.Key).ToString() + goalsLostSuffix, FileInfo.Inst.ResultsLogHandle, Record.Inst.getRecord(lossRecord));
            }
            foreach (KeyValuePair<Match3Constants.GoalType, int> pair in player.CurrState.Board.Hud.TypeToGoalIndex)
            {
                Record.Inst.PrintRecord(goalsLostPrefix + pair.Key.ToString() + goalsLostSuffix, FileInfo.Inst.ResultsLogHandle, Record.Inst.getRecord(lossRecord));
            }
            Record.Inst.PrintMapRecord(goalsRemainingRecord, FileInfo.Inst.ResultsLogHandle, 1);
            Logger.Inst.Write("\n\n", FileInfo.Inst.ResultsLogHandle);
        }

        /// <summary>
        /// Writes the run's figures as one JSON object to
        /// outputPath/&lt;StratLevel&gt;Results.json, for example ExpertResults.json.
        /// </summary>
        public static void PrintJson(string outputPath, string zone, string level, Strat.StratLevel stratLevel, int numSims, Player player, string winRecord, string lossRecord, string moveWinRecord, string moveWinDistRecord, string scoreWinRecord, string goalsRemainingRecord)
        {
            JObject o = new JObject();
            o.Add("Zone", zone);
            o.Add("Level", level);
            o.Add("StratLevel", stratLevel.ToString());
            o.Add("SkillPercentile", player.SkillPercentile);
            o.Add("Depth", player.MaxDepth);
            o.Add("SkillNoise", player.SkillNoise);
            o.Add("NumSims", numSims);
            o.Add("StartMoves", player.PlayerModel.ModelBoard.Moves);

            // calculate winProb
            o.Add("WinProb", ((double)Record.Inst.getRecord(winRecord)) / numSims);

            // calculate expected value of moves given you won
            o.Add("ExpectedMoves", ((double)Record.Inst.getRecord(moveWinRecord)) / Record.Inst.getRecord(winRecord));

            o.Add("MovesGivenWinDist", Record.Inst.getMapRecordAsJObject(moveWinDistRecord, 1));
            
            o.Add("ScoreGivenWinDist", Record.Inst.getMapRecordAsJObject(scoreWinRecord, 1));

            o.Add("GoalsRemainingDist", Record.Inst.getMapRecordAsJObject(goalsRemainingRecord, 1));

            File.WriteAllText(Path.Combine(outputPath, stratLevel.ToString() + "Results.json"), o.ToString());
        }

        /// <summary>
        /// Runs every enabled zone/level/strat from the listed regression files. In the
        /// command-line branch each value of -regressionFile is a regression file name.
        /// </summary>
        public static void RegressionMain()
        {
            string[] args = Environment.GetCommandLineArgs();
            List<string> regressionFiles = new List<string>();
            string infoFileDir = "Simulation";
            string outputFileName = "FileInfo.json";
            // Difficulty and the play-until-win settings come only from the scene branch. A
            // command-line run uses Normal difficulty, no play-until-win and a 50-move cap.
            bool playUntilWin = false;
            int playUntilWinMaxMoves = 50;
            Match3Constants.Difficulty difficulty = Match3Constants.Difficulty.Normal;
            if (args.Length > 3)
            {
                try
                {
                    // An upper bound: at most every argument after the executable path could be a
                    // file name.
                    regressionFiles.Capacity = args.Length - 1;
                    // The ++i inside the loop consumes the value after each -regressionFile. A
                    // trailing -regressionFile with no value indexes past the array and reaches
                    // the catch with the usage text.
                    for (int i = 1; i < args.Length; ++i)
                    {
                        // The engine's own arguments (-executeMethod and the like) are not files.
                        if (args[i] == "-regressionFile") { regressionFiles.Add(args[++i]); }
                    }
                    // Throwing here routes an argument list without any -regressionFile to the
                    // usage message.
                    if (regressionFiles.Count == 0) { throw new ArgumentException("No -regressionFile given"); }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + "\nIncorrect arguments. Usage: -regressionFile <regressionFile>");
                }
            }
            else
            {
                // A TestingRoot must be present in the open scene.
                TestingRoot monte = GameObject.FindObjectOfType<TestingRoot>();
                regressionFiles = monte.RegressionFiles;
                outputFileName = monte.fileInfoFile;
                playUntilWin = monte.PlayUntilWin;
                playUntilWinMaxMoves = monte.PlayUntilWinMaxMoves;
                difficulty = monte.Difficulty;
                Logger.Inst.setMode(false);
            }

            JObject fileInfoObject = JObject.Parse(File.ReadAllText(Application.dataPath + "/../" + infoFileDir + "/" + outputFileName));
            FileInfo.Inst.Initialize(fileInfoObject, infoFileDir);
            InitializeGame();

            List<RegressionInfo> regressions = new List<RegressionInfo>(regressionFiles.Count);
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            for (int i = 0; i < regressionFiles.Count; ++i) {
                // Files are read from SimPath/RegressionFolder. All files are parsed before any
                // simulation starts, and nothing here catches errors, so a bad file stops the run
                // before any results are written.
                JObject o = JObject.Parse(File.ReadAllText(Path.Combine(Path.Combine(FileInfo.Inst.SimPath, FileInfo.Inst.RegressionFolder), regressionFiles[i])));
                regressions.Add(JsonConvert.DeserializeObject<RegressionInfo>(o.ToString(), settings));
            }

            for (int i = 0; i < regressions.Count; ++i)
            {
                Logger.Inst.Write("Simulating with regression file: " + regressions[i].Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                for (int j = 0; j < regressions[i].Zones.Count; ++j)
                {
                    ZoneInfo currZone = regressions[i].Zones[j];
                    // Simulate flags are checked at zone, level and strat level. Each skip is
                    // logged with as much of its path as applies.
                    if (!currZone.Simulate)
                    {
                        Logger.Inst.Write("Skipping zone: " + currZone.Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                        continue;
                    }
                    for (int k = 0; k < regressions[i].Zones[j].Levels.Count; ++k)
                    {
                        LevelInfo currLevel = currZone.Levels[k];
                        if (!currLevel.Simulate)
                        {
                            Logger.Inst.Write("Skipping zone: " + currZone.Name + ", level: " + currLevel.Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                            continue;
                        }
                        for (int l = 0; l < regressions[i].Zones[j].Levels[k].Strats.Count; ++l)
                        {
                            StratInfo currStrat = currLevel.Strats[l];
                            if (!currStrat.Simulate)
                            {
                                Logger.Inst.Write("Skipping zone: " + currZone.Name + ", level: " + currLevel.Name + ", strat: " + currStrat.Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                                continue;
                            }
                            try
                            {
                                // For zone "Zone1" and level "L5" the board is
                                // dataPath/BoardsPath/$Zone1/Export/L5.json, the same layout as
                                // SingleLevelMain's scene branch. The strat's Name serves directly
                                // as the StratLevel.
                                Simulate(
                                        Path.Combine(Path.Combine(Path.Combine(Application.dataPath, FileInfo.Inst.BoardsPath), "$" + currZone.Name), Path.Combine("Export", currLevel.Name + ".json")),
                                        currZone.Name,
                                        currLevel.Name,
                                        currStrat.Name,
                                        difficulty,
                                        currStrat.NumSims,
                                        playUntilWin,
                                        playUntilWinMaxMoves,
                                        false,
                                        string.Empty
                                    );
                            }
                            catch (Exception e)
                            {
                                // A failure stops only this strat. It is logged to the Unity
                                // console and the results log. Record is cleared because Simulate
                                // did not reach its own DeleteAll, so the next Simulate starts
                                // with empty tallies.
                                string exceptionString = "In zone " + currZone.Name + ", level: " + currLevel.Name + ", strat: " + currStrat.Name + ": " + e.ToString() + " \n\n";
                                UnityEngine.Debug.Log(exceptionString);
                                Logger.Inst.Write("Error: " + exceptionString, FileInfo.Inst.ResultsLogHandle);
                                Record.Inst.DeleteAll();
                            }
                        }
                    }
                }
            }
            Logger.Inst.tidyUp();
        }

        /// <summary>
        /// Sets up what the game's launch would for a board: the match-three tables from the
        /// M3Global data that FileInfo names, and the random service the gem factories draw from.
        /// </summary>
        public static void InitializeGame()
        {
            Match3Data.Initialize(JsonConvert.DeserializeObject<Match3GlobalModel>(File.ReadAllText(Path.Combine(Application.dataPath, FileInfo.Inst.M3GlobalPath))));
            RandomService.Inst.Initialize();
        }

        //DEBUG STUFF*****************************************************************
        // Each loads the board (boardFileName is relative to the boards path, or absolute) at
        // Normal difficulty and logs what it did to the results log.

        /// <summary>
        /// The board as built, then after its gems have fallen and the emitters filled it (no
        /// matches are made).
        /// </summary>
        public static void FallDebug(string boardFileName, string stratFileName)
        {
            MCBoardState board = new MCBoardState(LoadBoard(boardFileName), Match3Constants.Difficulty.Normal, null);
            board.logBoard("Before fall:", FileInfo.Inst.ResultsLogHandle);
            // BeginSimulation starts the fall, and each UpdateSimulation advances it by a fixed
            // 1/60 delta until the phase turns Static. 3600 updates is a hard cap, so a logged
            // count of 3600 means the cap ended the loop.
            board.BeginSimulation();
            int steps = 0;
            for (; board.Phase != BoardState.StatePhase.Static && steps < 3600; ++steps)
            {
                board.UpdateSimulation(1f / 60f);
            }
            board.logBoard("After fall (" + steps + " steps):", FileInfo.Inst.ResultsLogHandle);
            board.Dispose();
        }

        /// <summary>
        /// The moves the evaluator finds on the settled board.
        /// </summary>
        public static void FindMoveDebug(string boardFileName, string stratFileName)
        {
            MCState state = new MCState(LoadBoard(boardFileName), Match3Constants.Difficulty.Normal, null);
            state.Board.logBoard("Board:", FileInfo.Inst.ResultsLogHandle);
            // MCState exposes the board as state.Board. FindMoves fills state.MoveList, which the
            // loop then prints through MoveText.
            Match3Data.Evaluator.FindMoves(state.Board, state.MoveList);
            Logger.Inst.Write("Moves found: " + state.MoveList.Count + "\n", FileInfo.Inst.ResultsLogHandle);
            for (int i = 0; i < state.MoveList.Count; ++i)
            {
                Logger.Inst.Write(MoveText(state.MoveList[i]) + "\n", FileInfo.Inst.ResultsLogHandle);
            }
            state.Dispose();
        }

        /// <summary>
        /// The matches each gem of the board as built would make if checked now.
        /// </summary>
        public static void CheckDynamicMatchesDebug(string boardFileName, string stratFilePath, string stratFileName)
        {
            MCBoardState board = new MCBoardState(LoadBoard(boardFileName), Match3Constants.Difficulty.Normal, null);
            board.logBoard("Board:", FileInfo.Inst.ResultsLogHandle);
            int matches = 0;
            for (int row = 0; row < board.Rows; ++row)
            {
                for (int col = 0; col < board.Columns; ++col)
                {
                    // Empty cells are skipped. A null result means that gem makes no match.
                    if (board.TryGetGemAt(row, col) == null) { continue; }
                    MoveResult result = Match3Data.Evaluator.CheckForDynamicMatch(board, row, col);
                    if (result == null) { continue; }
                    Logger.Inst.Write("(" + row + ", " + col + "): " + result.Type + ", " + result.TargetCount + " gems\n", FileInfo.Inst.ResultsLogHandle);
                    // The result goes back to MoveResult's pool right after its fields are logged,
                    // and nothing reads it afterwards.
                    MoveResult.ReturnToPool(result);
                    matches++;
                }
            }
            Logger.Inst.Write("Dynamic matches: " + matches + "\n", FileInfo.Inst.ResultsLogHandle);
            board.Dispose();
        }

        /// <summary>
        /// Plays the evaluator's hint (the move taking the most cells) on the settled board and
        /// shows the board before and after.
        /// </summary>
        public static void PlayMoveDebug(string boardFileName, string stratFilePath, string stratFileName)
        {
            MCState state = new MCState(LoadBoard(boardFileName), Match3Constants.Difficulty.Normal, null);
            state.Board.logBoard("Before move:", FileInfo.Inst.ResultsLogHandle);
            // A false return means no move exists, so only a note is logged. Otherwise FindHint
            // chooses the move, and PlayMove applies it before the board, score and moves left are
            // logged.
            if (state.FindMoves())
            {
                ValidMove move = state.MoveList.FindHint();
                Logger.Inst.Write("Playing " + MoveText(move) + "\n", FileInfo.Inst.ResultsLogHandle);
                state.PlayMove(move);
                state.Board.logBoard("After move:", FileInfo.Inst.ResultsLogHandle);
                Logger.Inst.Write("Score: " + state.Board.Hud.Score.Value + ", moves left: " + state.Board.Hud.Moves.Value + "\n", FileInfo.Inst.ResultsLogHandle);
            }
            else
            {
                Logger.Inst.Write("No move to play\n", FileInfo.Inst.ResultsLogHandle);
            }
            state.Dispose();
        }

        private static BoardModel LoadBoard(string boardFileName)
        {
            // Path.Combine returns the second path unchanged when it is absolute, which is how
            // absolute board names bypass the boards folder. TypeNameHandling.Auto lets $type
            // entries in the JSON choose derived element types.
            string path = Path.Combine(Path.Combine(Application.dataPath, FileInfo.Inst.BoardsPath), boardFileName);
            return JsonConvert.DeserializeObject<BoardModel>(File.ReadAllText(path), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        }

        private static string MoveText(ValidMove move)
        {
            // A swap prints as "(2, 3) <-> (2, 4): <type>, 3 gems". A double tap shows only its
            // first cell followed by "tap".
            return "(" + move.First.Row + ", " + move.First.Col + ")" + (move.IsDoubleTap ? " tap" : " <-> (" + move.Second.Row + ", " + move.Second.Col + ")") + ": " + move.Result.Type + ", " + move.Result.TargetCount + " gems";
        }
    }
}

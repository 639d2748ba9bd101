/*
 * Console commands for a debug console that rewrite the saved player model, jump to a task or a
 * match-3 board, and print data. The task commands share one flattened order: every subtask of
 * every task in the "DecorateMetaTasksData" JSON, numbered from 0 in file order, so TaskPrint,
 * GetLinearIndexOfLevel and UnlockTasksOnPlayerModel agree on positions. The board commands
 * destroy the running players and unload the game scenes through UnloadScenes. A callback then
 * loads a board when the last unload finishes. sceneUnloadCount and the static bundleID and
 * boardKey carry state from a command to its callback, and commands that rewrite tasks, boards or
 * the whole model save with SaveToLocal.
 */
using CUDLR;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Console = CUDLR.Console;

public static class MiderelCUDLRCommands
{
    /// <summary>
    /// Number of scene unloads still pending. UnloadScenes sets it, each completion callback counts
    /// it down, and a callback acts only when it reaches 0.
    /// </summary>
    private static int sceneUnloadCount = 0;

    /// <summary>
    /// Takes two subtask names in "TaskKey.SubTaskKey" form. Because 1 is subtracted from the
    /// second position, subtasks from the first name up to just before the second are completed and
    /// the second becomes the current task. For example, names at positions 2 and 5 complete 2, 3
    /// and 4 and make 5 current. A name that is not found gives -1, so an unknown first name starts
    /// at 0, and an unknown second name completes nothing and sets no current task. With fewer than
    /// two arguments nothing changes.
    /// </summary>
    [Command("task unlock", "unlock levels (1) start index(inclusive) (2) ending index (inclusive)", true)]
    public static void TaskUnlock(string[] args)
    {
        MiderelPlayerModel playerData = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        if (args.Length > 1)
        {
            int startIndex = GetLinearIndexOfLevel(args[0]);
            int endIndex = GetLinearIndexOfLevel(args[1]) - 1;

            string retString = UnlockTasksOnPlayerModel(startIndex, endIndex, playerData);

            // Replaces the current-task list built while unlocking with one computed from the new
            // completed set.
            playerData.CurrentTasks = playerData.GetCurrentTasksProcedurally();
            Console.Log(retString);

            Mitosis.PlayerDataManager.Instance.SaveToLocal();
        }
    }

    /// <summary>
    /// Logs every subtask as "[position]TaskKey.SubTaskKey," in the shared flattened order, for
    /// example "[0]A.x,[1]A.y,[2]B.x,", which shows the names that "task unlock" accepts.
    /// </summary>
    [Command("task print", "prints all tasks", true)]
    public static void TaskPrint()
    {
        string returnString = string.Empty;

        int index = 0;
        DecoratorMetaSceneTasksModel globalTaskModel = AssetManager.LoadJson<DecoratorMetaSceneTasksModel>("metaglobal", "DecorateMetaTasksData");
        foreach (var task in globalTaskModel.ZoneTasks)
        {
            foreach (var subtask in task.SubTasks)
            {
                string taskName = task.TaskID.Key + "." + subtask.SubTask.Key;

                returnString = returnString + "[" + index + "]" + taskName + ",";

                index++;
            }
        }

        Console.Log(returnString);
    }

    /// <summary>
    /// Rebuilds progress from scratch: completed tasks, current tasks and FTUE steps are cleared
    /// first, so earlier progress is replaced, not merged. Positions startIndex to endIndex
    /// inclusive are recorded as completed, and the task that owns position endIndex + 1 becomes
    /// current. That task's zone sets LastLoadedZone, which stays "Zone_1" when there is no
    /// position endIndex + 1. Returns a log string of the completed names followed by the current
    /// one.
    /// </summary>
    public static string UnlockTasksOnPlayerModel(int startIndex, int endIndex, MiderelPlayerModel playerModel)
    {
        playerModel.CompletedTasks.Clear();
        playerModel.CurrentTasks.Clear();

        string returnString = string.Empty;
        int targetZone = 1;
        int index = 0;
        DecoratorMetaSceneTasksModel globalTaskModel = AssetManager.LoadJson<DecoratorMetaSceneTasksModel>("metaglobal", "DecorateMetaTasksData");
        foreach (var task in globalTaskModel.ZoneTasks)
        {
            foreach (var subtask in task.SubTasks)
            {
                string taskName = task.TaskID.Key + "." + subtask.SubTask.Key;

                if (index >= startIndex && index <= endIndex)
                {
                    // Completion is recorded per task with the subtask number, one call for each
                    // subtask in range.
                    playerModel.AddToCompletedTasks(task.TaskID.Key, subtask.SubTask.SubTask);

                    returnString = returnString + "[" + index + "]" + taskName + ",";
                }

                if (index == endIndex + 1)
                {
                    targetZone = task.TaskID.Zone;
                    playerModel.AddToCurrentTasks(task.TaskID.Key);

                    returnString = returnString + "CURRENT TASK: [" + index + "]" + taskName;

                    // Every quest that lists the current task is checked without breaking, so when
                    // several match, the last one in the list becomes the active quest.
                    foreach (QuestModel quest in GlobalGameDataManager.MetaQuestsModel.Quests)
                    {
                        if (quest.TaskKeys.Contains(task.TaskID.Key))
                        {
                            playerModel.CurrentActiveQuestGUID = quest.GUID;
                        }
                    }
                }

                index++;
            }
        }

        playerModel.LastLoadedZone = "Zone_" + targetZone;

        // Marks the same fixed FTUE steps as done as BoardUnlock does.
        playerModel.CompletedFTUESteps.Clear();
        playerModel.CompletedFTUESteps.Add("SkipStory"); // Will need to seperate out story bits
        playerModel.CompletedFTUESteps.Add("Tasks"); // Will need to seperate out story bits
        playerModel.CompletedFTUESteps.Add("Match3Intro");
        playerModel.CompletedFTUESteps.Add("Crystals");
        playerModel.CompletedFTUESteps.Add("DailyBonus");

        // Only an empty board GUID is replaced, with the first playable board; a board already
        // chosen is kept.
        if (playerModel.CurrentActiveBoardGUID == string.Empty)
        {
            playerModel.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[0];
        }

        return returnString;
    }

    /// <summary>
    /// Board picked by "play board". It is kept in static fields because OnPlayBoard runs later
    /// from scene-unload callbacks and takes no arguments.
    /// </summary>
    private static string bundleID = string.Empty;
    private static string boardKey = string.Empty;
    [Command("play board", "bundleid (1) board name (2)", true)]
    public static void PlayBoard(string[] args)
    {
        if (args.Length > 1)
        {
            bundleID = args[0];
            boardKey = args[1];

            // The bundle and board are checked before any teardown, so a bad name leaves the
            // current game running. The board's bundle is loaded for the check only.
            AssetManager.LoadBundle(bundleID);
            bool bundleExists = AssetManager.Instance.IsBundleLoaded(bundleID);
            bool boardExists = bundleExists && AssetManager.DoesBundleContainAsset(bundleID, boardKey);
            if (bundleExists)
            {
                AssetManager.UnloadBundle(bundleID);
            }

            if (boardExists)
            {
                // Any running match-3 player and meta player are destroyed before the scenes
                // unload; the board itself loads only afterwards, in OnPlayBoard.
                if (MitosisApp.Instance.gameFactory.GamePlayerInstance != null)
                {
                    MitosisApp.Instance.gameFactory.GamePlayerInstance.DestroyPlayer();
                }

                if (Mitosis.DecoratorMetaGame.DecoratorMetaPlayer.Instance)
                {
                    Mitosis.DecoratorMetaGame.DecoratorMetaPlayer.DestroyPlayer();
                }

                // If no loaded scene matches the names UnloadScenes looks for, the callback never
                // runs and no board loads.
                UnloadScenes(OnPlayBoard);
            }
            else
            {
                Console.Log("Bundle or board does not exist.");
            }
        }
    }

    /// <summary>
    /// Runs once for each finished scene unload; only the call that brings the counter to 0 loads
    /// the board. The bundle is loaded for the board load and unloaded right after it.
    /// </summary>
    private static void OnPlayBoard()
    {
        sceneUnloadCount--;

        if (sceneUnloadCount == 0)
        {
            AssetManager.LoadBundle(bundleID);

            // Load the board from the file.
            // This will also call the BoardChanged event and load the UI.
            IBoardModel boardModel = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel(bundleID, boardKey);
            // Loads with an empty color list, false and 0, the same arguments
            // LoadCurrentActiveBoard uses.
            GlobalGameDataManager.LoadBoard(boardModel, new List<Match3Constants.Color>(), false, 0);

            AssetManager.UnloadBundle(bundleID);
        }
    }

    /// <summary>
    /// The argument is a 1-based board number in the playable-board list. For "3", the boards at
    /// positions 0 and 1 are completed with the values 3 and 999, and position 2 becomes the active
    /// board. A number past the end still clears completed boards, current tasks and FTUE steps,
    /// but leaves the active board unchanged.
    /// </summary>
    [Command("board unlock", "unlock levels (1) level index", true)]
    public static void BoardUnlock(string[] args)
    {
        MiderelPlayerModel playerData = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        if (args.Length > 0)
        {
            playerData.CurrentTasks.Clear();

            string returnString = string.Empty;

            int currentIndex = Convert.ToInt32(args[0]) - 1;
            AssetManager.LoadBundle("m3global");

            playerData.CompletedBoards.Clear();

            IGameGlobalModel game = GlobalGameDataManager.M3GlobalData;
            if (currentIndex < game.GetPlayableBoards().Count)
            {
                for (int i = 0; i < currentIndex; i++)
                {
                    playerData.CompleteBoard(game.GetPlayableBoards()[i], 3, 999);
                }

                playerData.CurrentActiveBoardGUID = game.GetPlayableBoards()[currentIndex];
            }

            playerData.CompletedFTUESteps.Clear();
            playerData.CompletedFTUESteps.Add("SkipStory"); // Will need to seperate out story bits
            playerData.CompletedFTUESteps.Add("Tasks"); // Will need to seperate out story bits
            playerData.CompletedFTUESteps.Add("Match3Intro");
            playerData.CompletedFTUESteps.Add("Crystals");
            playerData.CompletedFTUESteps.Add("DailyBonus");

            Console.Log(returnString);

            Mitosis.PlayerDataManager.Instance.SaveToLocal();

            // Reloads the game scenes so that the new active board is played;
            // LoadCurrentActiveBoard does the load once all unloads finish.
            UnloadScenes(LoadCurrentActiveBoard);
        }
    }

    /// <summary>
    /// Resets the counter, then starts an async unload for each loaded scene whose name contains
    /// one of the four fragments. The same callback is passed to each unload, and each completion
    /// counts sceneUnloadCount down.
    /// </summary>
    private static void UnloadScenes(Action completeCallback)
    {
        sceneUnloadCount = 0;

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);

            if (scene.name.Contains("AppLoadScene") || scene.name.Contains("Match3") || scene.name.Contains("Zone_") || scene.name.Contains("IntroLoadScene"))
            {
                sceneUnloadCount++;

                AssetManager.UnloadSceneAsync(scene.name, completeCallback);
            }
        }
    }

    /// <summary>
    /// Uses the same countdown as OnPlayBoard. The board comes from the player's
    /// CurrentActiveBoardGUID, looked up in the global match-3 data, rather than from command
    /// arguments.
    /// </summary>
    private static void LoadCurrentActiveBoard()
    {
        sceneUnloadCount--;

        if (sceneUnloadCount == 0)
        {
            MiderelPlayerModel playerData = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            IGameGlobalModel game = GlobalGameDataManager.M3GlobalData;

            BoardInfo boardDef = game.FindBoardInfo(playerData.CurrentActiveBoardGUID);
            List<Match3Constants.Color> colors = new List<Match3Constants.Color>();

            // Load the object model from bundle.
            AssetManager.LoadBundle(boardDef.Bundle);

            // Load the board from the file.
            // This will also call the BoardChanged event and load the UI.
            IBoardModel boardModel = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel(boardDef.Bundle, boardDef.Name);
            GlobalGameDataManager.LoadBoard(boardModel, colors, false, 0);

            AssetManager.UnloadBundle(boardDef.Bundle);
        }
    }

    /// <summary>
    /// Starts at -1, so the first advance fires the trigger "Step0".
    /// </summary>
    private static int currentDebugFTUEStep = -1;
    [Command("ftue advance", "advances the ftue animation counter", true)]
    public static void FTUEAdvance()
    {
        // The counter rises even when no dialog is found, so a later call skips the steps that
        // never fired.
        currentDebugFTUEStep++;

        FTUEStepDialog targetDialog = GameObject.FindObjectOfType<FTUEStepDialog>();
        if (targetDialog != null)
        {
            // The Animator is read from the dialog's first child.
            Animator animator = targetDialog.transform.GetChild(0).GetComponent<Animator>(); // Get the mask child
            animator.SetTrigger("Step" + currentDebugFTUEStep);
        }
    }

    /// <summary>
    /// args[0] must hold the whole player model as JSON. It replaces the in-memory model and is
    /// saved to disk, and the log message asks for a restart.
    /// </summary>
    [Command("player data load", "loads the input JSON string in as a player model, saves to disk", true)]
    public static void PlayerDataLoad(string[] args)
    {
        if (args.Length > 0)
        {
            string playerDataString = args[0];

            MiderelPlayerModel loadedModel = JsonConvert.DeserializeObject<MiderelPlayerModel>(playerDataString);

            PlayerDataManager.Instance.OverwritePlayerModel(loadedModel);
            PlayerDataManager.Instance.SaveToLocal();

            Console.Log("Player data updated and saved to disk! Retart app!");
        }
    }

    [Command("player data print", "prints out the current player data as json", true)]
    public static void PlayerDataPrint()
    {
        MiderelPlayerModel model = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        if (model != null)
        {
            string jsonString = JsonConvert.SerializeObject(model, Formatting.Indented);
            Console.Log(jsonString);
        }
        else
        {
            Console.Log("No player data found, yikes!");
        }
    }

    /// <summary>
    /// Clears the stored access tokens and session flags, replaces the player model with a new
    /// empty one and saves it. It then starts a new session task, whose outcome
    /// OnNewSessionStartedOnClearedData reports.
    /// </summary>
    [Command("player data clear", "clears this player's data.", true)]
    public static void PlayerDataClear()
    {
        PlayerPrefs.SetString("facebook_access_token", string.Empty);
        PlayerPrefs.SetString("mitosis_access_token", string.Empty);
        PlayerPrefs.Save();
        NetworkManager.SessionValid.SetValue(false);
        NetworkManager.ValidUser.SetValue(false);
        NetworkManager.Instance.SetSessionToken(string.Empty);

        PlayerDataManager.Instance.OverwritePlayerModel(new MiderelPlayerModel());
        PlayerDataManager.Instance.SaveToLocal();

        StartSessionTask sessionTask = new StartSessionTask("SessionTask");
        sessionTask.FinishedEvent += OnNewSessionStartedOnClearedData;
        sessionTask.Start();
        Console.Log("Starting a new session with new player, please wait...");
    }

    /// <summary>
    /// A null task, or any finishing state other than Successful, is reported as a failure.
    /// </summary>
    public static void OnNewSessionStartedOnClearedData(ITask task)
    {
        if(task != null && task.FinishingState == TaskUtil.FinishingState.Successful)
        {
            Console.Log("Session created successfully!");
        }
        else
        {
            Console.Log("Session Failed to create, please restart the game!!!");
        }
    }

    /// <summary>
    /// With two arguments, the named item changes by the signed delta: a positive delta increases
    /// it, a negative one decreases it by its absolute value, and 0 does nothing. With fewer
    /// arguments the inventory is printed as JSON instead. These changes are not saved here.
    /// </summary>
    [Command("player inventory", "modify entries in the player inventory, (1) key, (2) delta amount", true)]
    public static void PlayerInventoryModify(string[] args)
    {
        MiderelPlayerModel model = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        if (args.Length > 1)
        {
            string key = args[0];
            int deltaVal = Convert.ToInt32(args[1]);

            if (model != null)
            {
                MiderelInventoryConstants.InventoryItemType itemType = MiderelInventoryConstants.KeyFromString(key);
                if(deltaVal > 0)
                {
                    model.IncreaseAmount(itemType, (ulong)deltaVal);

                    Console.Log(itemType.ToString() + " modified by +" + deltaVal.ToString());
                }
                else if (deltaVal < 0)
                {
                    model.DecreaseAmount(itemType, (ulong)Mathf.Abs(deltaVal));

                    Console.Log(itemType.ToString() + " modified by " + deltaVal.ToString());
                }
            }
            else
            {
                Console.Log("No player data found, yikes!");
            }
        }
        else
        {
            if (model != null)
            {
                string jsonString = JsonConvert.SerializeObject(model.InventoryData, Formatting.Indented);
                Console.Log(jsonString);
            }
        }
    }

    /// <summary>
    /// Returns the flattened position of a "TaskKey.SubTaskKey" name, or -1 if none matches; the
    /// break ends only the inner loop.
    /// </summary>
    public static int GetLinearIndexOfLevel(string argLevelName)
    {
        // iterate through global tasks object, retrieving a task specific to that name

        int index = -1;
        int currIndex = 0;
        DecoratorMetaSceneTasksModel globalTaskModel = AssetManager.LoadJson<DecoratorMetaSceneTasksModel>("metaglobal", "DecorateMetaTasksData");
        foreach (var task in globalTaskModel.ZoneTasks)
        {
            foreach (var subtask in task.SubTasks)
            {
                string taskName = task.TaskID.Key + "." + subtask.SubTask.Key;
                if (taskName.Equals(argLevelName))
                {
                    index = currIndex;
                    break;
                }

                currIndex++;
            }
        }

        return index;
    }
}

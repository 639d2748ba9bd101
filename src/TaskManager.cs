/*
 * Runs the meta-game story flow. On game start it plays the intro sequence on first play, shows a
 * pending quest completion, plays queued task sequences, or simply shows the meta UI. Queued
 * sequences chain through callbacks: PlayNextTask takes the head of the pending-completed queue,
 * then of the pending-unlock queue, and plays its sequence through the ActionHandler.
 * OnSequenceComplete then removes that entry, saves and calls PlayNextTask again until both queues
 * are empty, ending in a camera move and OnFinalSequenceComplete. IsPlayingSequence is shared
 * across these steps and decides when the letterbox and meta UI are swapped. Initialize must run
 * first, since it supplies the handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using Quavinix;

public class TaskManager : BaseManager<TaskManager>
{
    /// <summary>
    /// These FTUE step keys are checked in GetFTUEKeyThatCanBeShown, and their order there decides
    /// which dialog wins when several apply.
    /// </summary>
    static string _tasksFTUEStep = "Tasks";
    static string _crystalFTUEStep = "Crystals";
    static string _dailyBonusFTUEStep = "DailyBonus";
    static string _replayFTUEStep = "Replay";
    static string _completeAllLevelsStep = "CompletedAllLevels_Dialog";

    public DecoratorMetaSceneTasksModel Tasks
    {
        get;
        private set;
    }
    
    ActionHandler _sequenceHandler;
    /// <summary>
    /// Set in OnStartGame when the player has a nonzero update coin reward and the saved client
    /// version differs from Application.version. It is cleared after the reward dialog shows once
    /// in OnFinalSequenceComplete.
    /// </summary>
    bool _showAwardCoinDialog;

    /// <summary>
    /// True once the intro sequence has started in this OnStartGame. It stops
    /// OnFinalSequenceComplete from firing the campaign touchpoint dialogs.
    /// </summary>
    bool hasPlayedFTUEInSequence;
    
    /// <summary>
    /// True from the first sequence in a chain until OnFinalSequenceComplete. PlayNextTask and
    /// HandleFTUE read it so the letterbox is shown and the meta UI hidden only once per chain.
    /// </summary>
    public bool IsPlayingSequence
    {
        get;
        private set;
    }

    /// <summary>
    /// Parents this manager under the given object and stores the tasks model and the handler that
    /// every sequence is played through.
    /// </summary>
    public void Initialize(GameObject parent, DecoratorMetaSceneTasksModel allTasks, ActionHandler handler)
    {
		transform.parent = parent.transform;
		Tasks = allTasks;
        _sequenceHandler = handler;
    }
    
    protected override void CustomDispose()
    {
    }

    #region Core Logic

    /// <summary>
    /// Treats the player as new when no tasks are current and the active board GUID is not found
    /// among the boards (index -1). It then plays the initial task's start sequence with
    /// FTUEComplete as the callback and returns true, so OnStartGame takes no other branch.
    /// </summary>
    bool HandleFTUE()
    {
        // Should only happen on first play.
        ITaskDataProvider taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
        IBoardDataProvider boardDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        int currentBoardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardDataProvider.CurrentActiveBoardGUID);
        if (taskDataProvider.CurrentTasks.Count == 0 && currentBoardIndex == -1)
        {
            DecoratorMetaTaskModel initialTask = GlobalGameDataManager.MetaTasksModel.FindTask(taskDataProvider.InitialTask);
            // The letterbox is shown only if no sequence is already running.
            if (!IsPlayingSequence)
            {
                ShowLetterbox();
            }

            FunnelAnalyticsManager.FireFunnelEvent("00800_intro_sequence_start");
            SequenceTimelineDebugger.FlagNewSequenceStartTimestamp();
            _sequenceHandler.PlaySequence(initialTask.TaskStartSequenceKey, FTUEComplete);
            IsPlayingSequence = true;
            return true;
        }

        return false;
    }

    public void OnStartGame()
    {
        BasePlayerModel basePlayerModel = PlayerDataManager.BasePlayerModel;
        if (basePlayerModel.OnUpdateCoinReward != 0 && basePlayerModel.ClientSaveDataVersion != Application.version)
        {
            _showAwardCoinDialog = true;
        }

        hasPlayedFTUEInSequence = false;
        // Check for FTUE
        if (!HandleFTUE())
        {
            var taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            // A pending quest completion takes priority over queued sequences, and
            // ShowQuestComplete gets no zone id here. Both sequence branches below call
            // PlayNextTask, which itself prefers completed sequences over unlock sequences.
            if(taskDataProvider.PendingCompletedQuestGUID != string.Empty)
            {
                ShowQuestComplete(string.Empty);
            }
            else if (taskDataProvider.PendingCompletedTaskSequences.Count > 0)
            {
                // We have a pending completed sequence we should start
                PlayNextTask();
            }
            else if (taskDataProvider.PendingUnlockTaskSequences.Count > 0)
            {
                // No completed sequences; check for pending unlock sequences
                PlayNextTask();
            }
            else
            {
                // No sequences queued; just ensure meta is visible.
                OnFinalSequenceComplete();
            }
        }
        else
        {
            hasPlayedFTUEInSequence = true;
        }
    }

    /// <summary>
    /// Records a finished subtask. The final subtask marks the whole task completed and unlocks
    /// every dependent task whose dependencies are all complete; any other subtask only updates
    /// progress. It then caches the keys of the last task and subtask, saves, and disables touch
    /// input.
    /// </summary>
    public void AddSequences(DecoratorMetaTaskModel task, DecoratorMetaSubTaskModel subtask)
    {
        var taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();

        bool onlyCompleteSubtask = false;

        if (task.IsFinalSubTask(subtask.SubTask.SubTask))
        {
            taskDataProvider.MarkTaskCompleted(task.Key, subtask.SubTask.SubTask);
        }
        else
        {
            taskDataProvider.UpdateTaskProgress(task.Key, subtask.SubTask.SubTask);
            onlyCompleteSubtask = true;
        }

        if (!onlyCompleteSubtask)
        {
            foreach (var unlockTaskKey in task.UnlockTasks)
            {
                var unlockTask = GlobalGameDataManager.MetaTasksModel.FindTask(unlockTaskKey.Key);
                // Tasks with incomplete dependencies stay locked here.
                if (unlockTask.AllDependenciesComplete())
                {
                    taskDataProvider.MarkTaskUnlocked(unlockTask.Key);
                }
            }
        }

        taskDataProvider.LastCompletedTaskCached = task.Key;
        taskDataProvider.LastCompletedSubtaskCached = subtask.Key;
        BaseManager<PlayerDataManager>.Instance.SaveData(true);

        SimpleTouchManager.Disable();
    }

    public void PlayNextTask()
    {
        var taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();

        // If this function is called externally (i.e. through the DecoratorMetaView class script), IsPlayingSequence will be default value);
        // else it should have value decided from inside the InitializeGameDataManager scene (at a place in this manager)
        bool tempWasPlayingSequence = IsPlayingSequence;
        // The previous value is read before this line. When the call comes back from
        // OnSequenceComplete the saved value is already true, so PlaySequence keeps the letterbox
        // up and does not hide the meta UI again.
        IsPlayingSequence = true;

        if (taskDataProvider.PendingCompletedTaskSequences.Count > 0)
        {
            var nextTaskKey = taskDataProvider.PendingCompletedTaskSequences[0];
            var nextTask = GlobalGameDataManager.MetaTasksModel.FindTask(nextTaskKey);
            // The sequence for a completed task comes from its last completed subtask. With no
            // subtask or an empty key, OnSequenceComplete runs at once, which removes the entry
            // and moves on to the next one.
            var subtask = nextTask.GetLastCompletedSubTask();
            string sequenceKey = string.Empty;
            if (subtask != null)
            {
                sequenceKey = subtask.TaskCompleteSequenceKey;
            }

            if (string.IsNullOrEmpty(sequenceKey))
            {
                OnSequenceComplete();
            }
            else
            {
                PlaySequence(tempWasPlayingSequence, sequenceKey);
            }
            // Return since we already found an sequence to play
            return;
        }

        if (taskDataProvider.PendingUnlockTaskSequences.Count > 0)
        {
            var nextTaskKey = taskDataProvider.PendingUnlockTaskSequences[0];

            var nextTask = GlobalGameDataManager.MetaTasksModel.FindTask(nextTaskKey);

            // An unlock entry with an empty start sequence key is completed immediately in the
            // same way.
            if (nextTask.TaskStartSequenceKey != string.Empty)
            {
                PlaySequence(tempWasPlayingSequence, nextTask.TaskStartSequenceKey);
            }
            else
            {
                OnSequenceComplete();
            }
            return;
        }

        // Handle the edge case where the application switches to and from the meta game scene
        // For this case the OnStartGame function never gets called because IsInitialised is persisted
        if (DecoratorMetaPlayer.Instance != null)
        {
            // When sequences played in this chain, the camera first glides back to its default
            // checkpoint and OnFinalSequenceComplete follows; otherwise it runs directly. Trace:
            // with tasks A and B pending completion, A's sequence plays behind the letterbox. Its
            // completion removes A and plays B, B's completion removes B and logs the task end,
            // and this call then finds both queues empty and starts the camera move.
            if (tempWasPlayingSequence)
            {
                StartCameraTransition();
            }
            else
            {
                OnFinalSequenceComplete();
            }
        }
    }

    /// <summary>
    /// The caller passes whether a sequence was already running. When none was, the letterbox comes
    /// in and the meta UI is closed before the handler starts. OnSequenceComplete is the callback
    /// in every case.
    /// </summary>
    public void PlaySequence(bool wasPlayingSequence, string sequenceKey)
    {
        if (!wasPlayingSequence)
        {
            // We need to hide the Existing MetauUI first so that the transitions are nice
            ShowLetterbox();
            HideMetaUI();
        }

        SequenceTimelineDebugger.FlagNewSequenceStartTimestamp();
        _sequenceHandler.PlaySequence(sequenceKey, OnSequenceComplete);
    }

    /// <summary>
    /// Returns false when Initialize has not supplied a handler.
    /// </summary>
    public bool HasSequenceAndActionPlaying()
    {
        var returnVal = false;
        if (_sequenceHandler != null)
        {
            returnVal = _sequenceHandler.HasCurrentAction();
        }

        return returnVal;
    }

    /// <summary>
    /// Acts only on a running action, then retracts the letterbox and restores the meta UI.
    /// IsPlayingSequence is left unchanged.
    /// </summary>
    public void StopCurrentSequence()
    {
        if (_sequenceHandler != null && _sequenceHandler.HasCurrentAction())
        {
            _sequenceHandler.StopCurrentAction();
            HideLetterbox();
            ShowMetaUI();
        }
    }

    /// <summary>
    /// Moves the scene camera prefab to the current preset's default checkpoint over 2 seconds with
    /// an in-out quad ease, changing only position and rotation, and calls OnFinalSequenceComplete
    /// when the move ends. With no preset it completes at once. When no CameraController is found,
    /// neither happens.
    /// </summary>
    public void StartCameraTransition()
    {
        Camera gameCamera = DecoratorMetaPlayer.Instance.View.GameCamera;
        CameraController cameraController = gameCamera != null ? gameCamera.GetComponent<CameraController>() : null;
        if (cameraController != null)
        {
            CameraController.CameraPreset preset = cameraController.CurrentPreset;
            if (preset != null)
            {
                string assetKey = DecoratorMetaPlayer.Instance.Scene.CameraPrefabKey;
                // Setup the Camera movement data
                DecoratorMetaSceneSequenceMoveScaleRotateActionModel scaleMoveRotateData = new DecoratorMetaSceneSequenceMoveScaleRotateActionModel();
                scaleMoveRotateData.AssetKey = assetKey;
                scaleMoveRotateData.Duration = 2.0f;
                scaleMoveRotateData.ShouldMove = true;
                scaleMoveRotateData.ShouldRotate = true;
                // The camera prefab key names both the asset and the object that moves.
                scaleMoveRotateData.TargetObjectKey = assetKey;
                scaleMoveRotateData.EaseType = EasingUtil.Type.InOutQuad;

                // Now add the sequence
                MoveScaleRotateAction action = new MoveScaleRotateAction(scaleMoveRotateData);
                action.SetEndTargetObject(preset.DefaultCameraCheckpoint);
                _sequenceHandler.PlayAction(action, OnFinalSequenceComplete);
            }
            else
            {
                OnFinalSequenceComplete();
            }
        }
    }

    /// <summary>
    /// Ends a chain: it shows the meta UI, retracts the letterbox if a sequence was playing and
    /// clears IsPlayingSequence. It may then show campaign dialogs and the one-time update reward
    /// dialog.
    /// </summary>
    public void OnFinalSequenceComplete()
    {
        ShowMetaUI();

        BasePlayerModel basePlayerModel = PlayerDataManager.BasePlayerModel;
        bool wasPlayingSequence = IsPlayingSequence;
        if (IsPlayingSequence)
        {
            HideLetterbox();
        }

        // Once we are complete, we are no longer playing a sequence
        IsPlayingSequence = false;

        // This is called after IsPlayingSequence is cleared, because GetFTUEKeyThatCanBeShown
        // returns nothing while that flag is true. The call can also mark the all-levels FTUE
        // complete as a side effect.
        string dialogKey = GetFTUEKeyThatCanBeShown();
        // Campaign touchpoints fire only when the intro did not play this session and no FTUE
        // dialog is due. Which of the two sequence touchpoints fires depends on whether a sequence
        // had been playing, and "meta_entry_any" fires in both cases.
        if (!hasPlayedFTUEInSequence && string.IsNullOrEmpty(dialogKey))
        {
            if (!wasPlayingSequence)
            {
                GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint("meta_entry_with_no_sequence", basePlayerModel);
            }
            else
            {
                GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint("meta_entry_with_sequence", basePlayerModel);
            }
            GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint("meta_entry_any", basePlayerModel);
        }

        // The coin dialog shows once, after the first final completion.
        if (_showAwardCoinDialog)
        {
            _showAwardCoinDialog = false;
            UIDialogManager.ShowDialog("UpdateRewardDialog", basePlayerModel.OnUpdateCoinReward);
        }
    }

    void ShowLetterbox()
    {
        var convoDialog = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
        if (convoDialog == null || !convoDialog.IsDialogShowing())
        {
            UIDialogManager.ShowDialog("ConversationDialog");
        }

        // The dialog is fetched before ShowDialog runs. If it was not yet loaded, it is shown but
        // SlideInLetterBox is not called in this pass.
        if (convoDialog != null)
        {
            convoDialog.SlideInLetterBox();
        }
    }

    /// <summary>
    /// Retracts the conversation UI only when that dialog is loaded and showing.
    /// </summary>
    void HideLetterbox()
    {
        var convoDialog = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
        if (convoDialog != null && convoDialog.IsDialogShowing())
        {
            convoDialog.RetractAllUI();
        }
    }

    /// <summary>
    /// Shows the meta UI only when it is already loaded and hidden. A meta UI that is not loaded is
    /// not opened here.
    /// </summary>
    private void ShowMetaUI()
    {
        var metaUI = UIDialogManager.GetLoadedDialog<MetaUIDialog>("MetaUI");
        if (metaUI && !metaUI.IsDialogShowing())
        {
            UIDialogManager.ShowDialog("MetaUI");
        }
    }

    /// <summary>
    /// Closes the meta UI only when it is loaded and showing.
    /// </summary>
    private void HideMetaUI()
    {
        var metaUI = UIDialogManager.GetLoadedDialog<MetaUIDialog>("MetaUI");
        if (metaUI && metaUI.IsDialogShowing())
        {
            UIDialogManager.CloseDialog("MetaUI");
        }
    }

    /// <summary>
    /// Callback for the intro sequence. It queues the initial task for the unlock UI, makes the
    /// first quest active and adds the initial task to the current tasks, which keeps HandleFTUE
    /// from firing again. It then saves and loads either the task's meta zone or the first match-3
    /// board.
    /// </summary>
    public void FTUEComplete()
    {
        FunnelAnalyticsManager.FireFunnelEvent("01000_intro_sequence_finish");
        IBoardDataProvider boardDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        ITaskDataProvider taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
        DecoratorMetaTaskModel initialTask = GlobalGameDataManager.MetaTasksModel.FindTask(taskDataProvider.InitialTask);

        taskDataProvider.AddTaskToPendingUnlockTaskUI(initialTask.Key);


        taskDataProvider.CurrentActiveQuestGUID = GlobalGameDataManager.MetaQuestsModel.Quests[0].GUID;
        taskDataProvider.CurrentTasks.Add(initialTask.Key);

        BaseManager<PlayerDataManager>.Instance.SaveData(true);

        // The save above runs before any load, so the new task state is already stored when the
        // scene changes.
        if(initialTask.ZoneLoadId != string.Empty)
        {
            GlobalGameDataManager.LoadMeta(initialTask.ZoneLoadId, initialTask.ZoneLoadId, null);
        }
        else
        {
            // A missing active board is set to the first playable board before the board loads.
            if (string.IsNullOrEmpty(boardDataProvider.CurrentActiveBoardGUID))
            {
                //Set initial levels
                boardDataProvider.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[0];
            }

            // The bundle stays loaded only while the board model is created and loaded, and is
            // then unloaded.
            AssetManager.LoadBundle("m3bzone01");

            IBoardModel board = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel("m3bzone01", "QuickPlay"); //ZONE1 == QuickPlay

            GlobalGameDataManager.LoadBoard(board, new List<Match3Constants.Color>(), false, 0);
            AssetManager.UnloadBundle("m3bzone01");
        }
    }


    /// <summary>
    /// Picks at most one FTUE dialog key, or returns empty. The checks run only outside sequences
    /// and when the active board index is above 0, so neither the first board nor an unknown board
    /// (-1) qualifies. Priority order: crystals when resources cover all active tasks, then tasks,
    /// then daily bonus when a reward is waiting, then replay after a board was finished with fewer
    /// than three stars, then the all-levels dialog.
    /// </summary>
    public string GetFTUEKeyThatCanBeShown()
    {
        string dialogKey = string.Empty;

        ITaskDataProvider taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
        IBoardDataProvider boardDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        int currentBoardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardDataProvider.CurrentActiveBoardGUID);

        bool hasEnoughCurrency = false;
        bool isRewardAvailable = false;
        bool isBoardComplete = false;
        bool isFinalBoardActive = false;
        bool hasBoardBeenCompleted = false;

        if (taskDataProvider != null && boardDataProvider != null)
        {
            hasEnoughCurrency = taskDataProvider.HasEnoughResourcesForAllActiveTasks();
            isBoardComplete = boardDataProvider.HasCompletedBoardWithFewerThanThreeStars();
            // With 10 playable boards, the final board is index 9.
            isFinalBoardActive = currentBoardIndex == GlobalGameDataManager.M3GlobalData.GetPlayableBoards().Count - 1;
            hasBoardBeenCompleted = boardDataProvider.CompletedBoards.ContainsKey(boardDataProvider.CurrentActiveBoardGUID);
        }

        if (MiderelApp.dailyBonusRewardCache != null)
        {
            isRewardAvailable = MiderelApp.dailyBonusRewardCache.HasRewardToDisply();
        }

        if (!IsPlayingSequence && currentBoardIndex > 0) // Boiler plate FTUE checking is done in meta main
        {
            if (hasEnoughCurrency && GlobalGameDataManager.CanShowFTUEDialog(_crystalFTUEStep))
            {
                dialogKey = _crystalFTUEStep;
            }
            else if (GlobalGameDataManager.CanShowFTUEDialog(_tasksFTUEStep))
            {
                dialogKey = _tasksFTUEStep;
            }
            else if (isRewardAvailable && GlobalGameDataManager.CanShowFTUEDialog(_dailyBonusFTUEStep))
            {
                dialogKey = _dailyBonusFTUEStep;
            }
            else if (isBoardComplete && GlobalGameDataManager.CanShowFTUEDialog(_replayFTUEStep))
            {
                dialogKey = _replayFTUEStep;
            }
            else if (isFinalBoardActive && hasBoardBeenCompleted && GlobalGameDataManager.CanShowFTUEDialog(_completeAllLevelsStep))
            {
                dialogKey = _completeAllLevelsStep;
                // Unlike the other steps, this one is marked complete here as soon as it is
                // chosen.
                GlobalGameDataManager.MarkFTUEComplete(_completeAllLevelsStep);
            }
        }

        return dialogKey;
    }

    /// <summary>
    /// Callback after each queued sequence. It removes the finished entry, saves and calls
    /// PlayNextTask for the next one.
    /// </summary>
    public void OnSequenceComplete()
    {
        var taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
        BasePlayerModel basePlayerModel = PlayerDataManager.BasePlayerModel;
        string sequenceKeyComplete = string.Empty;
        int sequenceSubTaskInt = 0;

        if (taskDataProvider.PendingCompletedTaskSequences.Count > 0)
        {
            var completedTaskKey = taskDataProvider.PendingCompletedTaskSequences[0];
            var completedTask = GlobalGameDataManager.MetaTasksModel.FindTask(completedTaskKey);
            // Removes the head of the queue. Only when it was the last completed entry are its key
            // and last subtask number kept for the task-end analytics below.
            taskDataProvider.PendingCompletedTaskSequences.Remove(completedTaskKey);
            if (taskDataProvider.PendingCompletedTaskSequences.Count == 0)
            {
                // How many complete sequences do we have
                var subtask = completedTask.GetLastCompletedSubTask();
                sequenceKeyComplete = completedTaskKey;
                if (subtask != null)
                {
                    sequenceSubTaskInt = subtask.SubTask.SubTask;
                }
            }

            // A pending quest completion ends the chain here. The task's zone is saved as the last
            // loaded one and the quest dialog is shown, and this method neither saves nor calls
            // PlayNextTask.
            if (taskDataProvider.PendingCompletedQuestGUID != string.Empty)
            {
                if (completedTask.ZoneLoadId != string.Empty)
                {
                    basePlayerModel.SaveLastLoadedZone(completedTask.ZoneLoadId);
                }

                ShowQuestComplete(completedTask.ZoneLoadId);
                return;
            }
            else if (completedTask.ZoneLoadId != string.Empty)
            {
                // A completed task with a zone load id switches meta zone instead of continuing
                // the chain, passing on the last loaded zone.
                GlobalGameDataManager.LoadMeta(completedTask.ZoneLoadId, basePlayerModel.LastLoadedZone, null);
                return;
            }
        }
        else if (taskDataProvider.PendingUnlockTaskSequences.Count > 0)
        {
            var unlockTaskKey = taskDataProvider.PendingUnlockTaskSequences[0];

            // The unlock entry is handed to the data provider as complete. Its key is kept for
            // analytics only while no completed sequences are pending.
            taskDataProvider.MarkUnlockedSequenceComplete(unlockTaskKey);

            if (taskDataProvider.PendingCompletedTaskSequences.Count == 0)
            {
                sequenceKeyComplete = unlockTaskKey;
            }
        }
        // Task-end analytics fire only when both queues are empty, after the last sequence of a
        // chain. The key and subtask number default to empty and 0.
        if (taskDataProvider.PendingCompletedTaskSequences.Count == 0 && taskDataProvider.PendingUnlockTaskSequences.Count == 0)
        {
            MiderelAnalyticsHelper.LogTaskEnd(sequenceKeyComplete, sequenceSubTaskInt);
        }

        BaseManager<PlayerDataManager>.Instance.SaveData(true);

        // We are more than likely where to play the next thing we have pending. 
        // We should call this before we show the dialog
        PlayNextTask();
    }
    /// <summary>
    /// Shows the quest or chapter completion dialog for the pending quest GUID, chosen by quest
    /// type, and passes the zone id on. An unknown GUID shows nothing.
    /// </summary>
    private void ShowQuestComplete(string zoneLoadId)
    {
        var taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
        var completedQuestKey = taskDataProvider.PendingCompletedQuestGUID;
        var completedQuest = GlobalGameDataManager.MetaQuestsModel.FindQuest(completedQuestKey);

        if (completedQuest != null)
        {
            if (completedQuest.Type == QuestModel.QuestType.Quest)
            {
                UIDialogManager.ShowDialog("QuestCompleteDialog", completedQuest, zoneLoadId);
            }
            else
            {
                UIDialogManager.ShowDialog("ChapterCompleteDialog", completedQuest, zoneLoadId);
            }
        }
    }

    #endregion

}

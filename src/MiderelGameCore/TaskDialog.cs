/*
 * Task dialog for the current quest: it shows the zone and quest names, the quest progress bar and
 * decorative prefabs, and a list of TaskChunk rows sorted by task key, plus an optional
 * watch-to-earn ad row. Pending UI lists in the task data provider decide each chunk's state, and
 * also the callback that clears that pending entry and saves once the chunk's animation ends. A
 * press on any row disables every row, and the ad row's result enables them again. Starting a task
 * records a finished quest and plays the "SeqOutro" fade; when the fade reports completion, the
 * next task plays and the dialog closes.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiderelGameCore
{
    public class TaskDialog : OverlayUIDialog
    {
        public TextMeshProUGUI ZoneName;
        public TextMeshProUGUI QuestName;
        public Transform QuestLeftContainer;
        public Transform QuestRightContainer;
        public Image QuestProgressBar;
        private GameObject _questLeftObject;
        private GameObject _questRightObject;

        public GameObject TaskPrefab;
        public GameObject WatchToEarnPrefab;
        public GameObject TaskContainer;

        public float ProgressFillDuration;
        public float ProgressFillDelay;
        public Animator ProgressBarAnimator;
        public string ProgressAnimTrigger;

        private Animator _animator;
        /// <summary>
        /// Holds every created row, task chunks and the ad view alike. The enable/disable loops and
        /// the cleanup on close walk this list.
        /// </summary>
        private List<GameObject> _taskChunks = new List<GameObject>();

        private const string CRYSTAL_FTUE = "Crystals";

        public override void Construct()
        {
            _animator = GetComponent<Animator>();
        }

        protected override void InternalShowDialog()
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            QuestModel currentQuest = GlobalGameDataManager.MetaQuestsModel.FindQuest(taskData.CurrentActiveQuestGUID);
            if (currentQuest != null && taskData != null)
            {
                // Update Quest base UI
                ZoneName.text = DecoratorMetaPlayer.Instance.Scene.DisplayName;
                QuestName.text = currentQuest.DisplayName;
                // While completed tasks are still waiting to animate out, the bar fills after
                // ProgressFillDelay, starting from the previous progress value. Otherwise it is
                // set straight to the current value.
                if (taskData.PendingCompletedTaskUI.Count > 0)
                {
                    Updater.ExecuteDelayed(FillQuestProgress, ProgressFillDelay);
                }
                else
                {
                    QuestProgressBar.fillAmount = currentQuest.GetQuestProgress(0);
                }

                // Instantiate the quest dressing
                if (currentQuest.UIPrefabAssetLeft != string.Empty)
                {
                    GameObject prefab = AssetManager.LoadAsset<GameObject>("meta", currentQuest.UIPrefabAssetLeft);
                    _questLeftObject = Instantiate(prefab, QuestLeftContainer);
                }
                if (currentQuest.UIPrefabAssetRight != string.Empty)
                {
                    GameObject prefab = AssetManager.LoadAsset<GameObject>("meta", currentQuest.UIPrefabAssetRight);
                    _questRightObject = Instantiate(prefab, QuestRightContainer);
                }

                // Clear the pending unlock option if no notification is pending
                if (taskData.PendingCompletedTaskUI.Count == 0)
                {
                    // This runs before the chunks are built, so in that case GetChunkState returns
                    // Add for no task.
                    taskData.PendingUnlockTaskUI.Clear();
                }

                // Combine the active tasks with the completed tasks pending removal to allow for clean animation
                List<string> taskControlList = new List<string>();
                taskControlList.AddRange(taskData.PendingCompletedTaskUI);
                taskControlList.AddRange(taskData.CurrentTasks);
                // After sorting, completed rows sit in their place among the active ones rather
                // than being grouped together.
                taskControlList.Sort(SortTasks);

                // Main flow of generating task chunks
                foreach (string taskKey in taskControlList)
                {
                    DecoratorMetaTaskModel currentTask = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);
                    if (currentTask != null)
                    {
                        GameObject chunk = Instantiate(TaskPrefab, TaskContainer.transform);
                        chunk.name = string.Format("TaskChunk: {0}", taskKey);
                        _taskChunks.Add(chunk);

                        TaskChunk chunkComponent = chunk.GetComponent<TaskChunk>();
                        // State and callback are looked up separately but check the pending lists
                        // in the same order. So a Complete chunk gets OnTaskRemoveAnimComplete,
                        // Add gets OnTaskAddAnimComplete, SubtaskProgress gets
                        // OnSubtaskProgressAnimComplete, and Active gets null.
                        chunkComponent.Initialize(currentTask, GetChunkState(taskKey), GetChunkCallback(taskKey), OnSequenceStarted, OnChunkButtonPressed);
                    }
                }

                GlobalGameDataManager.PlayNextStepFTUEDialog(CRYSTAL_FTUE, null);

                // Instantiate the rewared ad unit only for valid users
                if (BaseManager<AdsManager>.Instance.CanShowInlineAd("task_dialog_open"))
                {
                    // The ad row is added after the task chunks, so it shows last and is included
                    // in the button enable/disable loops.
                    WatchToEarnView view = Instantiate(WatchToEarnPrefab, TaskContainer.transform).GetComponent<WatchToEarnView>();
                    view.Initialize(OnChunkButtonPressed, OnAdWatchComplete);
                    _taskChunks.Add(view.gameObject);
                }
            }
        }

        /// <summary>
        /// Destroys every row and both dressing objects; the rows are rebuilt from the task data on
        /// the next show.
        /// </summary>
        protected override void InternalCloseDialog()
        {
            foreach (GameObject child in _taskChunks)
            {
                Destroy(child);
            }

            _taskChunks.Clear();

            DestroyObject(_questLeftObject);
            DestroyObject(_questRightObject);
        }

        public void OnClosePressed()
        {
            GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
            UIDialogManager.CloseDialog(DialogKey);
        }

        /// <summary>
        /// Called when any row accepts a press. Objects without a TaskChunk are checked for a
        /// WatchToEarnView instead.
        /// </summary>
        private void OnChunkButtonPressed()
        {
            // disable all buttons in the chunk group
            foreach (GameObject chunk in _taskChunks)
            {
                TaskChunk taskChunk = chunk.GetComponent<TaskChunk>();
                if (taskChunk != null)
                {
                    taskChunk.DisableButton();
                }
                else
                {
                    WatchToEarnView watch2earn = chunk.GetComponent<WatchToEarnView>();
                    if (watch2earn != null)
                    {
                        watch2earn.DisablePlayButton();
                    }
                }
            }
        }

        /// <summary>
        /// Runs after every ad result, whether watched, skipped or failed, and turns all rows back
        /// on.
        /// </summary>
        private void OnAdWatchComplete()
        {
            // stick the buttons to witch back on
            foreach (GameObject chunk in _taskChunks)
            {
                TaskChunk taskChunk = chunk.GetComponent<TaskChunk>();
                if (taskChunk != null)
                {
                    taskChunk.EnableButton();
                }
                else
                {
                    WatchToEarnView watch2earn = chunk.GetComponent<WatchToEarnView>();
                    if (watch2earn != null)
                    {
                        watch2earn.EnablePlayButton();
                    }
                }
            }
        }

        /// <summary>
        /// Records a finished quest before the outro so it can be handled after the fade. The
        /// dialog closes when the outro's AnimationCallback fires, or at once with no Animator.
        /// </summary>
        private void OnSequenceStarted()
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            QuestModel currentQuest = GlobalGameDataManager.MetaQuestsModel.FindQuest(taskData.CurrentActiveQuestGUID);
            if (currentQuest.GetQuestComplete())
            {
                taskData.PendingCompletedQuestGUID = taskData.CurrentActiveQuestGUID;
            }
            // With no Animator there is no fade to wait for.
            if (_animator == null)
            {
                OnFadedToBlack();
                return;
            }
            ConnectAnimCallback();
            _animator.SetTrigger("SeqOutro");
        }

        /// <summary>
        /// Reached either from the outro's AnimationCallback or directly when there is no Animator.
        /// Unsubscribing here keeps the handler from firing again, and DisconnectAnimCallback
        /// tolerates a missing Animator for the direct path.
        /// </summary>
        private void OnFadedToBlack()
        {
            DecoratorMetaPlayer.Instance.View.ResetDynamicObjects(PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>());
            BaseManager<TaskManager>.Instance.PlayNextTask();
            DisconnectAnimCallback();
            UIDialogManager.CloseDialog(DialogKey);
        }

        private void ConnectAnimCallback()
        {
            AnimationCallback callback = _animator.GetBehaviour<AnimationCallback>();
            if (callback != null)
            {
                callback.OnAnimationComplete += OnFadedToBlack;
            }
        }

        private void DisconnectAnimCallback()
        {
            AnimationCallback callback = _animator != null ? _animator.GetBehaviour<AnimationCallback>() : null;
            if (callback != null)
            {
                callback.OnAnimationComplete -= OnFadedToBlack;
            }
        }

        /// <summary>
        /// Tweens the bar fill from GetQuestProgress(-1) to GetQuestProgress(0) over
        /// ProgressFillDuration with a cubic ease-out, alongside the progress bar animation
        /// trigger.
        /// </summary>
        private void FillQuestProgress()
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            QuestModel currentQuest = GlobalGameDataManager.MetaQuestsModel.FindQuest(taskData.CurrentActiveQuestGUID);

            ProgressBarAnimator.SetTrigger(ProgressAnimTrigger);
            LeanTween.value(currentQuest.GetQuestProgress(-1), currentQuest.GetQuestProgress(0), ProgressFillDuration).setOnUpdate(value =>
            {
                QuestProgressBar.fillAmount = value;
            }).setEase(LeanTweenType.easeOutCubic);
        }

        /// <summary>
        /// Removes the key from the pending completed list and saves. It then drops the chunk from
        /// the row list before destroying it, so the cleanup on close and the button loops skip it.
        /// On the next show no chunk is built for this task unless it is still among the current
        /// tasks.
        /// </summary>
        private void OnTaskRemoveAnimComplete(TaskChunk taskChunk)
        {
            // remove the pending event
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            taskData.PendingCompletedTaskUI.Remove(taskChunk.TaskModel.Key);
            PlayerDataManager.Instance.SaveData(true);

            // remove the chunk
            _taskChunks.Remove(taskChunk.gameObject);
            DestroyObject(taskChunk.gameObject);
        }

        /// <summary>
        /// Clearing the key and saving means the task shows as Active, not Add, the next time the
        /// dialog opens.
        /// </summary>
        private void OnTaskAddAnimComplete(TaskChunk taskChunk)
        {
            // remove the pending event
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            taskData.PendingUnlockTaskUI.Remove(taskChunk.TaskModel.Key);
            PlayerDataManager.Instance.SaveData(true);
        }

        /// <summary>
        /// After this key is cleared and saved, the checkmark no longer animates on later opens.
        /// </summary>
        private void OnSubtaskProgressAnimComplete(TaskChunk taskChunk)
        {
            // remove the pending event
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            taskData.PendingSubTaskProgressUI.Remove(taskChunk.TaskModel.Key);
            PlayerDataManager.Instance.SaveData(true);
        }

        /// <summary>
        /// The lists are checked in the order completed, unlock, subtask progress. A key in several
        /// lists takes the first match, and a key in none is Active.
        /// </summary>
        private TaskChunk.ChunkState GetChunkState(string taskKey)
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            if(taskData.PendingCompletedTaskUI.Contains(taskKey))
            {
                return TaskChunk.ChunkState.Complete;
            }else if (taskData.PendingUnlockTaskUI.Contains(taskKey))
            {
                return TaskChunk.ChunkState.Add;
            } else if(taskData.PendingSubTaskProgressUI.Contains(taskKey))
            {
                return TaskChunk.ChunkState.SubtaskProgress;
            }

            return TaskChunk.ChunkState.Active;
        }

        private System.Action<TaskChunk> GetChunkCallback(string taskKey)
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            if (taskData.PendingCompletedTaskUI.Contains(taskKey))
            {
                return OnTaskRemoveAnimComplete;
            }
            else if (taskData.PendingUnlockTaskUI.Contains(taskKey))
            {
                return OnTaskAddAnimComplete;
            }
            else if (taskData.PendingSubTaskProgressUI.Contains(taskKey))
            {
                return OnSubtaskProgressAnimComplete;
            }

            return null;
        }

        /// <summary>
        /// Keys have the form "quest.task" with two integer parts, compared as numbers by quest and
        /// then by task. For example, "2.10" against "2.9" finds quest 2 equal and task 10 greater,
        /// so it returns 1 and "2.9" sorts first, unlike plain string order. A part that is not an
        /// integer makes Convert.ToInt32 throw.
        /// </summary>
        private int SortTasks(string v1, string v2)
        {
            string[] v1String = v1.Split('.');
            int v1Quest = System.Convert.ToInt32(v1String[0]);
            int v1Task = System.Convert.ToInt32(v1String[1]);

            string[] v2String = v2.Split('.');
            int v2Quest = System.Convert.ToInt32(v2String[0]);
            int v2Task = System.Convert.ToInt32(v2String[1]);

            if (v1Quest < v2Quest)
            {
                return -1;
            }
            else if (v1Quest == v2Quest)
            {
                if (v1Task < v2Task)
                {
                    return -1;
                }
                else if (v1Task == v2Task)
                {
                    return 0;
                }
            }

            return 1;
        }
    }
}

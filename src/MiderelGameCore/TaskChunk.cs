/*
 * One task row in the task dialog: it shows the task's name, the active subtask's cost and
 * per-subtask checkmarks, plays an add, remove or idle animation chosen by its ChunkState, and
 * runs the purchase when its button is pressed. The owning dialog passes three callbacks into
 * Initialize: one fired when the add/remove or subtask animation ends, one fired after the
 * crystals are spent and the sequence is queued, and one fired as the press is accepted so the
 * dialog can lock every button. Crystals are deducted only when the click animation reports
 * completion, or at once with no animator controller.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiderelGameCore
{
    public class TaskChunk : MonoBehaviour
    {
        /// <summary>
        /// Complete and Add play the remove and add animations and report their end. Active and
        /// SubtaskProgress play idle, and SubtaskProgress also animates the latest checkmark.
        /// </summary>
        public enum ChunkState
        {
            Complete,
            Active,
            SubtaskProgress,
            Add,
        }

        [Header("Task")]
        public Image TaskImage;
        public TextMeshProUGUI TaskName;
        public TextMeshProUGUI TaskCost;
        public TextMeshProUGUI AnimatedTaskCost;

        [Header("SubTask")]
        public GameObject SubtaskTogglePrefab;
        public GameObject SubtaskContainer;

        [Header("Animation Triggers")]
        public Animator TaskChunkAnimator;
        public string AddTrigger;
        public string IdleTrigger;
        public string RemoveTrigger;
        public string ButtonClickTrigger;

        [Header("Animation Callbacks")]
        public string ButtonClickCallback;
        public string AnimInCallback;
        public string AnimOutCallback;

        [HideInInspector]
        public DecoratorMetaTaskModel TaskModel;

        //  Chunk Callbacks
        private Action<TaskChunk> _removeAnimCallback;
        private Action _startSequenceCallback;
        private Action _buttonPressCallback;

        private const string CRYSTAL_FTUE = "Crystals";
        /// <summary>
        /// Set by DisableButton, which the dialog calls on every chunk once any press is accepted.
        /// It blocks further presses until EnableButton or Initialize clears it.
        /// </summary>
        private bool hasHandledActionPress = false;

        //  STATE INITIALIZATION
        public void Initialize(DecoratorMetaTaskModel taskModel, ChunkState state, Action<TaskChunk> removeAnimComplete, Action startCallback, Action buttonPressCallback)
        {
            hasHandledActionPress = false;
            TaskModel = taskModel;
            _removeAnimCallback = removeAnimComplete;
            _startSequenceCallback = startCallback;
            _buttonPressCallback = buttonPressCallback;

            TaskName.text = TaskModel.TaskName;
            TaskCost.text = TaskModel.GetActiveSubTask().Cost.ToString();
            AnimatedTaskCost.text = string.Format("-{0}",TaskModel.GetActiveSubTask().Cost.ToString());

            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            // A missing key leaves 0, meaning no subtask has been completed.
            int subTaskComplete = 0;
            taskData.CompletedTasks.TryGetValue(TaskModel.Key, out subTaskComplete);

            // Checkmarks appear only for tasks with two or more subtasks. For example, with
            // subTaskComplete 2 and subtasks 0, 1 and 2: subtasks 0 and 1 are checked and 2 is
            // not. In SubtaskProgress only subtask 1 animates, and the end of its animation calls
            // the remove callback.
            if (TaskModel.SubTasks.Count > 1)
            {
                foreach (DecoratorMetaSubTaskModel subtask in TaskModel.SubTasks)
                {
                    SubtaskToggle toggle = Instantiate(SubtaskTogglePrefab, SubtaskContainer.transform).GetComponentInChildren<SubtaskToggle>();
                    toggle.Initialize((subtask.SubTask.SubTask < subTaskComplete), state == ChunkState.SubtaskProgress && subtask.SubTask.SubTask == subTaskComplete - 1, TriggerRemoveCallback);
                }
            }

            string animTrigger = string.Empty;
            // The animation-end handler is hooked up in the switch, before the trigger is set
            // below, so it is in place when the clip finishes.
            switch (state)
            {
                case ChunkState.Complete:
                    ConnectAnimCallback(AnimOutCallback, OnAddRemoveAnimComplete);
                    animTrigger = RemoveTrigger;
                    break;
                case ChunkState.SubtaskProgress:
                    animTrigger = IdleTrigger;
                    break;
                case ChunkState.Active:
                    animTrigger = IdleTrigger;
                    break;
                case ChunkState.Add:
                    animTrigger = AddTrigger;
                    ConnectAnimCallback(AnimInCallback, OnAddRemoveAnimComplete);
                    break;
            }
            TaskChunkAnimator.SetTrigger(animTrigger);
            // With no controller the add or remove clip is over at once.
            if (TaskChunkAnimator.runtimeAnimatorController == null && (state == ChunkState.Complete || state == ChunkState.Add))
            {
                OnAddRemoveAnimComplete();
            }
        }

        //  ACTIONS
        public void OnActionButtonPressed()
        {
            // The cost is only checked here; the crystals are taken in OnButtonAnimComplete after
            // the click animation. The press callback runs first so the dialog can disable every
            // chunk's button.
            if (!hasHandledActionPress)
            {
                ConnectAnimCallback(ButtonClickCallback, OnButtonAnimComplete);
                FunnelAnalyticsManager.FireFunnelEvent("02000_task_click");
                GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
                PlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance;
                MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                ulong taskCost = (ulong)TaskModel.GetActiveSubTask().Cost;
                // With too few crystals, the insufficient-crystals dialog opens instead and the
                // button stays usable.
                if (player.Amount(MiderelInventoryConstants.InventoryItemType.Crystals) >= taskCost)
                {
                    if (_buttonPressCallback != null)
                    {
                        _buttonPressCallback();
                    }
                    GlobalGameDataManager.PlayNextStepFTUEDialog(CRYSTAL_FTUE);
                    TaskChunkAnimator.SetTrigger(ButtonClickTrigger);
                    // With no controller there is no click clip to wait for.
                    if (TaskChunkAnimator.runtimeAnimatorController == null)
                    {
                        OnButtonAnimComplete();
                    }
                }
                else
                {
                    UIDialogManager.ShowDialog("InsufficientCrystalsDialog");
                }
            }
        }

        /// <summary>
        /// EnableButton and DisableButton change the press guard and the first child Button
        /// together, so the two stay in step.
        /// </summary>
        public void EnableButton()
        {
            hasHandledActionPress = false;
            Button buttonRef = GetComponentInChildren<Button>();
            if(buttonRef != null)
            {
                buttonRef.enabled = true;
            }
        }
        public void DisableButton()
        {
            hasHandledActionPress = true;
            Button buttonRef = GetComponentInChildren<Button>();
            if(buttonRef != null)
            {
                buttonRef.enabled = false;
            }
        }

        //  ANIM CALLBACKS
        void ConnectAnimCallback(string callbackKey, Action callback)
        {
            // Every state behaviour on the Animator whose key matches gets this callback,
            // replacing any earlier one, so the last connect for a key wins.
            OnStateChangeCallback[] cachedAnimationCallbackHandlers = TaskChunkAnimator.GetBehaviours<OnStateChangeCallback>();
            foreach (OnStateChangeCallback handler in cachedAnimationCallbackHandlers)
            {
                if (handler.IsKey(callbackKey))
                {
                    handler.CallbackFunc = callback;
                }
            }
        }

        /// <summary>
        /// Runs after the click animation. It deducts the active subtask's cost in crystals, queues
        /// that subtask's sequences with TaskManager, logs the task start, saves, and then calls
        /// the start callback that lets the dialog play its outro.
        /// </summary>
        void OnButtonAnimComplete()
        {
            PlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance;
            MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            ulong taskCost = (ulong)TaskModel.GetActiveSubTask().Cost;

            player.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, taskCost);
            DecoratorMetaSubTaskModel sequenceTask = TaskModel.GetActiveSubTask();
            // grab the seq and stick it in
            BaseManager<TaskManager>.Instance.AddSequences(TaskModel, sequenceTask);

            // track the start of the task
            MiderelAnalyticsHelper.LogTaskStart(TaskModel.Key, sequenceTask.SubTask.SubTask, player);

            // save data
            playerDataManager.SaveData(true);

            // Connect to the dialog to start the task
            if (_startSequenceCallback != null)
            {
                _startSequenceCallback();
            }
        }

        void OnAddRemoveAnimComplete()
        {
            TriggerRemoveCallback();
        }

        /// <summary>
        /// Used both at the end of the add/remove clip and by the animated subtask checkmark. The
        /// callback receives this chunk so the dialog can read its task key.
        /// </summary>
        void TriggerRemoveCallback()
        {
            if (_removeAnimCallback != null)
            {
                _removeAnimCallback(this);
            }
        }
    }
}

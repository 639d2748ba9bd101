using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Placeable scene object whose idle animation and anchor are picked from the player's task
    /// progress through ObjectTaskStates.
    /// </summary>
    public class ZoneObjectModel
    {
        public enum ObjectType
        {
            Character,
            Camera,
            Light,
            Zone,
            Dynamic,
            Audio,
            Misc
        }

        /// <summary>
        /// Nav agent and capsule settings for Character objects. CapsuleCenter needs
        /// Vector3Converter because Json.NET cannot map Vector3 directly.
        /// </summary>
        public struct _CharacterData
        {
            public float AgentSpeed;
            public float AgentHeight;
            public float AgentRadius;
            public int AgentTypeIndex;
            public string AudioController;
            [JsonConverter(typeof(Vector3Converter))]
            public Vector3 CapsuleCenter;
        }

        public _CharacterData CharacterData;

        /// <summary>
        /// Object key
        /// </summary>
        public string Key = string.Empty;

        /// <summary>
        /// Folder in resources to load the object from
        /// </summary>
        public string AssetFolder = string.Empty;

        /// <summary>
        /// Animation Controller to attach to prefab
        /// </summary>
        public string AnimatorController = string.Empty;

        /// <summary>
        /// Prefab name to load from asset folder
        /// </summary>
        public string PrefabName = string.Empty;

        /// <summary>
        /// Anchor Key
        /// </summary>
        public string AnchorKey = string.Empty;

        /// <summary>
        /// Type of object this is
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ObjectType Type = ObjectType.Misc;

        /// <summary>
        /// Should this object inherit position from an anchor
        /// </summary>
        public bool InheritParentTransform = true;

        /// <summary>
        /// Should this object inherit rotation from an anchor
        /// </summary>
        public bool InheritParentRotation = true;

        /// <summary>
        /// Should this object inherit scale from an anchor
        /// </summary>
        public bool InheritParentScale = true;

        /// <summary>
        /// One entry per task/subtask step. The state queries below sort this list in place, so its
        /// order changes whenever they run.
        /// </summary>
        public List<DecoratorMetaObjectTaskInfoModel> ObjectTaskStates = new List<DecoratorMetaObjectTaskInfoModel>();

        public void SortAnimInfoAscending()
        {
            ObjectTaskStates.Sort(SortTaskAscending);
        }

        public void SortAnimInfoDescending()
        {
            ObjectTaskStates.Sort(SortTaskDescending);
        }

        /// <summary>
        /// Comparers for List.Sort that share SortTask with its sign flipped.
        /// </summary>
        private int SortTaskAscending(DecoratorMetaObjectTaskInfoModel v1, DecoratorMetaObjectTaskInfoModel v2)
        {
            return SortTask(v1, v2, 1);
        }

        private int SortTaskDescending(DecoratorMetaObjectTaskInfoModel v1, DecoratorMetaObjectTaskInfoModel v2)
        {
            return SortTask(v1, v2, -1);
        }

        /// <summary>
        /// Compares by Zone, then Task, then SubTask. Equal keys return 0, and sortVal sets the
        /// sign of every other result.
        /// </summary>
        private int SortTask(DecoratorMetaObjectTaskInfoModel v1, DecoratorMetaObjectTaskInfoModel v2, int sortVal = 1)
        {
            if (v1.TaskValue.Zone < v2.TaskValue.Zone)
            {
                return sortVal;
            }
            else if (v1.TaskValue.Zone == v2.TaskValue.Zone)
            {
                if (v1.TaskValue.Task < v2.TaskValue.Task)
                {
                    return sortVal;
                }
                else if (v1.TaskValue.Task == v2.TaskValue.Task)
                {
                    if (v1.SubTaskValue.SubTask < v2.SubTaskValue.SubTask)
                    {
                        return sortVal;
                    }
                    else if (v1.SubTaskValue.SubTask == v2.SubTaskValue.SubTask)
                    {
                        return 0;
                    }
                }
            }
            // Reached when v1 is greater at the first differing level.
            return -sortVal;
        }

        /// <summary>
        /// Returns a Dictionary of idle state names.
        /// "Idle_2" == state of a subtask whose completion sequence is still pending
        /// "Idle" == state to go to as the current idle
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetCurrentStateTransitionAnimations()
        {
            //reorder the SceneTask list to make sure we are always checking against the largest lvl completed before lower lvls
            //sorts to T1S1, T1S2, T2S1, T2S2, T3S1, T3S2
            SortAnimInfoAscending();

            // Only the keys "Idle" and "Idle_2" are ever added. An empty result means no entry
            // matched.
            Dictionary<string, string> animStates = new Dictionary<string, string>();

            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            bool animAdded = false;
            // Entries whose task key is not in CompletedTasks are skipped.
            foreach (DecoratorMetaObjectTaskInfoModel taskInfo in ObjectTaskStates)
            {
                // After an Idle_2 match, the next entry in list order supplies "Idle" and the scan
                // stops.
                if (animAdded)
                {
                    animStates["Idle"] = taskInfo.IdleStateName;
                    break;
                }

                int subTaskIdx = 0;
                // The completed-task value is used as a subtask count. Example: a value of 3 means
                // subtasks below 3 are done and subtask 2 is the latest.
                if (taskData.CompletedTasks.TryGetValue(taskInfo.TaskValue.Key, out subTaskIdx))
                {
                    bool isPendingComplete = taskData.PendingCompletedTaskSequences.Contains(taskInfo.TaskValue.Key);
                    // True only for the most recently completed subtask, whose completion sequence
                    // may still be waiting to play.
                    bool isPendingSubTask = taskInfo.SubTaskValue.SubTask == (subTaskIdx - 1);
                    if (isPendingComplete && isPendingSubTask)
                    {
                        animStates["Idle_2"] = taskInfo.IdleStateName;

                        animAdded = true;
                    }
                    else if (subTaskIdx > taskInfo.SubTaskValue.SubTask)
                    {
                        animStates["Idle"] = taskInfo.IdleStateName;

                        break;
                    }
                }
            }

            return animStates;
        }

        /// <summary>
        /// If an object has been unlocked or completed subtasks returns current idle anim transition
        /// </summary>
        /// <returns></returns>
        public string GetCurrentStateIdleAnimation()
        {
            //reorder the SceneTask list to make sure we are always checking against the largest lvl completed before lower lvls
            //sorts to T1S1, T1S2, T2S1, T2S2, T3S1, T3S2
            SortAnimInfoAscending();

            // Returns the first entry in list order that is active or completed, so the sort order
            // decides priority.
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            foreach (DecoratorMetaObjectTaskInfoModel taskInfo in ObjectTaskStates)
            {
                // An entry whose task is current counts only if its unlock sequence is no longer
                // pending.
                if (taskData.CurrentTasks.Exists(taskKey => taskKey.Equals(taskInfo.TaskValue.Key))
                    && !taskData.PendingUnlockTaskSequences.Exists(taskKey => taskKey.Equals(taskInfo.TaskValue.Key)))
                {
                    return taskInfo.IdleStateName;
                }

                int subTaskIdx = 0;
                if (taskData.CompletedTasks.TryGetValue(taskInfo.TaskValue.Key, out subTaskIdx))
                {                 
                    // Example: with a completed value of 3, subtasks 0 to 2 qualify, but subtask 2
                    // is skipped while its task's completion sequence is still pending.
                    if (taskInfo.SubTaskValue.SubTask < subTaskIdx)
                    {
                        bool isPendingComplete = taskData.PendingCompletedTaskSequences.Contains(taskInfo.TaskValue.Key);
                        bool isPendingSubTask = taskInfo.SubTaskValue.SubTask == (subTaskIdx - 1);
                        if (!(isPendingComplete && isPendingSubTask))
                        {
                            return taskInfo.IdleStateName;
                        }
                    }
                }
            }

            // No matching entry gives an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Gets the target anchor key based on current state
        /// </summary>
        /// <returns></returns>
        public string GetCurrentStateAnchorName()
        {
            //reorder the SceneTask list to make sure we are always checking against the largest lvl completed before lower lvls
            //sorts to T1S1, T1S2, T2S1, T2S2, T3S1, T3S2
            SortAnimInfoAscending();

            // Same scan as the idle lookup, but pending unlock or complete sequences are ignored,
            // so the anchor can change before the idle does.
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
            foreach (DecoratorMetaObjectTaskInfoModel taskInfo in ObjectTaskStates)
            {
                if (taskData.CurrentTasks.Exists(taskKey => taskKey.Equals(taskInfo.TaskValue.Key)))
                {
                    return taskInfo.AnchorName;
                }

                int subTaskIdx = 0;
                if (taskData.CompletedTasks.TryGetValue(taskInfo.TaskValue.Key, out subTaskIdx))
                {
                    if (taskInfo.SubTaskValue.SubTask < subTaskIdx)
                    {
                        return taskInfo.AnchorName;
                    }

                }
            }

            return string.Empty;
        }
    }
}

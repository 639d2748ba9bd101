/*
 * Serializable data for meta-game tasks and quests. A task's progress lives in
 * ITaskDataProvider.CompletedTasks under its Key, as a count of completed subtasks. That count
 * doubles as the index of the next subtask in SubTasks. The query methods read the count from the
 * player data provider or a supplied one, and dependency and quest checks look other tasks up in
 * GlobalGameDataManager.MetaTasksModel. Quests measure progress by how many of their tasks have
 * every subtask complete.
 */
using System;
using System.Collections.Generic;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class DecoratorMetaTaskModel
    {
        public DecoratorMetaTaskKeyModel TaskID = new DecoratorMetaTaskKeyModel();
        public string TaskName = string.Empty;
        public string TaskColorOverride = string.Empty;

        public string TaskImageDirectory = string.Empty;
        public string TaskImageAssetName = string.Empty;

        public List<DecoratorMetaTaskKeyModel> DependencyTasks = new List<DecoratorMetaTaskKeyModel>();
        public List<DecoratorMetaTaskKeyModel> UnlockTasks = new List<DecoratorMetaTaskKeyModel>();

        public List<DecoratorMetaSubTaskModel> SubTasks = new List<DecoratorMetaSubTaskModel>();

        public string ZoneLoadId = string.Empty;
        public string TaskStartSequenceKey = string.Empty;

        public DecoratorMetaTaskModel() { }

        public bool HasDependencies()
        {
            return DependencyTasks.Count > 0;
        }

        /// <summary>
        /// Zone and task joined by a dot, e.g. zone "Garden" and task "2" give "Garden.2"; this is
        /// the lookup key for stored progress.
        /// </summary>
        public string Key
        {
            get { return TaskID.Zone + "." + TaskID.Task; }
        }

        public DecoratorMetaTaskKeyModel FindDependency(DecoratorMetaTaskKeyModel task)
        {
            // Compares with ==, so matching follows that key type's equality operator; returns
            // null when nothing matches.
            foreach (DecoratorMetaTaskKeyModel dependency in DependencyTasks)
            {
                if (task == dependency)
                {
                    return dependency;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first subtask whose number matches, or null.
        /// </summary>
        public DecoratorMetaSubTaskModel FindSubTask(int subTask)
        {
            foreach (DecoratorMetaSubTaskModel model in SubTasks)
            {
                if (subTask == model.SubTask.SubTask)
                {
                    return model;
                }
            }

            return null;
        }

        public DecoratorMetaSubTaskModel FindSubTask(string subTask)
        {
            foreach (DecoratorMetaSubTaskModel model in SubTasks)
            {
                if (subTask == model.SubTask.Key)
                {
                    return model;
                }
            }

            return null;
        }

        /// <summary>
        /// The stored count is the next subtask's index, e.g. 1 of 3 gives SubTasks[1]; a count of
        /// 3 or no stored entry falls back to SubTasks[0], so SubTasks must not be empty.
        /// </summary>
        public DecoratorMetaSubTaskModel GetActiveSubTask()
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();

            int subTaskIndex = 0;
            if (taskData.CompletedTasks.TryGetValue(Key,
                out subTaskIndex))
            {
                if (subTaskIndex < SubTasks.Count)
                {
                    return SubTasks[subTaskIndex];
                }
            }
            else
            {
                return SubTasks[0];
            }

            return SubTasks[0];
        }

        /// <summary>
        /// A stored count of 2 returns SubTasks[1]; no entry or a count of 0 returns null. The
        /// count must not exceed SubTasks.Count.
        /// </summary>
        public DecoratorMetaSubTaskModel GetLastCompletedSubTask()
        {
            ITaskDataProvider taskData = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();

            int subTaskIndex = 0;
            if (taskData.CompletedTasks.TryGetValue(Key,
                out subTaskIndex))
            {
                if (subTaskIndex > 0)
                {
                    return SubTasks[subTaskIndex - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// An unknown id gives index -1, which equals Count - 1 only when SubTasks is empty.
        /// </summary>
        public bool IsFinalSubTask(int subTaskID)
        {
            int index = SubTasks.FindIndex(model => (
                model.SubTask.SubTask == subTaskID));

            return index == SubTasks.Count - 1;
        }

        public bool AllSubTasksComplete()
        {
            return AllSubTasksComplete(PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>());
        }

        public bool AllSubTasksComplete(ITaskDataProvider taskData)
        {
            int subTaskIndex = 0;
            // A missing entry leaves the count at 0, so a task with no stored progress counts as
            // complete only when it has no subtasks; a count of 3 with 3 subtasks is complete.
            taskData.CompletedTasks.TryGetValue(Key, out subTaskIndex);

            return (subTaskIndex >= SubTasks.Count);
        }

        public bool AllDependenciesComplete(ITaskDataProvider taskData)
        {
            // Dependencies not found in MetaTasksModel are skipped, and an empty dependency list
            // counts as complete.
            foreach (DecoratorMetaTaskKeyModel dependency in DependencyTasks)
            {
                DecoratorMetaTaskModel dependentTask = GlobalGameDataManager.MetaTasksModel.FindTask(dependency.Key);
                if (dependentTask != null &&
                    !dependentTask.AllSubTasksComplete(taskData))
                {
                    return false;
                }
            }

            return true;
        }

        public bool AllDependenciesComplete()
        {
            return AllDependenciesComplete(PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>());
        }
    }

    [Serializable]
    public class DecoratorMetaTaskObjectInfoModel
    {
    }

    [Serializable]
    public class QuestModel
    {
        public enum QuestType
        {
            Quest,
            ChapterEnd
        }

        public string GUID = string.Empty;

        public string DisplayName = string.Empty;
        public string Description = string.Empty;

        public string UIPrefabAssetLeft = string.Empty;
        public string UIPrefabAssetRight = string.Empty;

        /// <summary>
        /// Serialized by Newtonsoft as the enum name rather than its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public QuestType Type;
        public List<string> TaskKeys = new List<string>();

        public Dictionary<string, int> Rewards = new Dictionary<string, int>();

        public QuestModel() { }

        /// <summary>
        /// Completed tasks plus offset, divided by all tasks and not clamped; e.g. 2 of 4 done with
        /// offset 1 gives 0.75. A quest with no tasks gives 0.
        /// </summary>
        public float GetQuestProgress(int offset = 0)
        {
            if (TaskKeys.Count == 0)
            {
                return 0.0f;
            }

            int count = GetCompletedQuestCount() + offset;
            return (float)count / (float)TaskKeys.Count;
        }
        public bool GetQuestComplete()
        {
            // A quest with no tasks is never complete.
            return TaskKeys.Count > 0 && TaskKeys.Count == GetCompletedQuestCount();
        }

        private int GetCompletedQuestCount()
        {
            int count = 0;
            foreach (string task in TaskKeys)
            {
                DecoratorMetaTaskModel model = GlobalGameDataManager.MetaTasksModel.FindTask(task);
                // A task key missing from MetaTasksModel counts as completed.
                if (model == null ||
                    model.AllSubTasksComplete())
                {
                    ++count;
                }
            }
            return count;
        }
    }
}

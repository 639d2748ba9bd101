/*
 * Serializable task list for a set of zones, with a lookup and progress counts. FindTask returns
 * the first task whose key matches, or null. The two count methods filter tasks by zone and
 * compare them with the player's completed-task map, which maps a task key to a subtask number.
 * GetZoneTaskCount counts whole tasks and GetZoneSubTaskCount counts subtasks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class DecoratorMetaSceneTasksModel
    {
        public string TaskCompleteSequenceKey;

        public string Key = string.Empty;
        public string ZoneKey = string.Empty;
        public string ZoneTitle = string.Empty;

        public List<DecoratorMetaTaskModel> ZoneTasks = new List<DecoratorMetaTaskModel>();

        public DecoratorMetaTaskModel FindTask(string taskID)
        {
            foreach (DecoratorMetaTaskModel model in ZoneTasks)
            {
                if (model.TaskID.Key == taskID)
                {
                    return model;
                }
            }

            return null;
        }

        // this is an odd function to have.  a task model probably shouldn't care about these things...
        public void GetZoneTaskCount(int zone, out int completed, out int current)
        {
            // A task counts as completed only when its key is in the player's completed tasks and
            // AllSubTasksComplete also holds.
            completed = 0;
            current = 0;

            foreach (DecoratorMetaTaskModel model in ZoneTasks)
            {
                if (model.TaskID.Zone == zone)
                {
                    current++;

                    ITaskDataProvider taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
                    if (taskDataProvider.CompletedTasks.ContainsKey(model.TaskID.Key) && model.AllSubTasksComplete())
                    {
                        completed++;
                    }
                }
            }
        }

        /// <summary>
        /// A subtask counts as completed when its number is below the value stored for its task; a
        /// stored 2 completes subtasks 0 and 1. A task with no stored value adds only to current.
        /// </summary>
        public void GetZoneSubTaskCount(int zone, out int completed, out int current)
        {
            completed = 0;
            current = 0;

            foreach (DecoratorMetaTaskModel model in ZoneTasks)
            {
                if (model.TaskID.Zone == zone)
                {
                    foreach (DecoratorMetaSubTaskModel subModel in model.SubTasks)
                    {
                        current++;

                        ITaskDataProvider taskDataProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
                        int completedSubTask = 0;
                        if (taskDataProvider.CompletedTasks.TryGetValue(model.TaskID.Key, out completedSubTask))
                        {
                            if(subModel.SubTask.SubTask < completedSubTask)
                            {
                                completed++;
                            }
                        }
                    }
                }
            }
        }
    }
}

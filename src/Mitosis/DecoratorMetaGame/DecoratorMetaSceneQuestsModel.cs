/*
 * Serializable list of quests with lookups by GUID. FindQuest returns the first quest with the
 * given GUID, or null. GetNextQuestGUID returns the GUID that follows the match in list order.
 * GetTaskCounts counts a quest's tasks against the global task model.
 */
using System;
using System.Collections.Generic;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class DecoratorMetaSceneQuestsModel
    {
        public List<QuestModel> Quests = new List<QuestModel>();

        public QuestModel FindQuest(string questGUID)
        {
            foreach (QuestModel model in Quests)
            {
                if (model.GUID == questGUID)
                {
                    return model;
                }
            }

            return null;
        }

        /// <summary>
        /// For quests [A, B, C], B gives C, while C or an unknown GUID gives back the input
        /// unchanged.
        /// </summary>
        public string GetNextQuestGUID(string questGUID)
        {
            string questKey = questGUID;
            bool returnNext = false;
            foreach (QuestModel model in Quests)
            {
                if (returnNext)
                {
                    questKey = model.GUID;
                    break;
                }
                else if (model.GUID == questGUID)
                {
                    returnNext = true;
                }
            }

            return questKey;
        }

        // this is an odd function to have.  a quest model probably shouldn't care about these things...
        public void GetTaskCounts(string questGUID, out int completed, out int current)
        {
            // current counts only the task keys found in MetaTasksModel, and completed counts
            // those whose subtasks are all complete. An unknown quest leaves both at 0.
            completed = 0;
            current = 0;

            QuestModel questModel = FindQuest(questGUID);
            if (questModel != null)
            {
                foreach (string taskKey in questModel.TaskKeys)
                {
                    DecoratorMetaTaskModel taskModel = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);

                    if (taskModel != null)
                    {
                        current++;
                        if (taskModel.AllSubTasksComplete())
                        {
                            completed++;
                        }
                    }
                }
            }
        }
    }
}

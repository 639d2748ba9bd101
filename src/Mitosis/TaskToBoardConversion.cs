/*
 * Collects star and score results keyed by "task.subtask". StoreTaskComplete keeps the first
 * result for a key and ignores any later duplicate.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mitosis
{
public class TaskToBoardConversion
{
    public Dictionary<string, BoardCompleteModel> CompletedTasks = new Dictionary<string, BoardCompleteModel>();

    public TaskToBoardConversion()
    {
    }

    public void StoreTaskComplete(string taskKey, int stars, int score)
    {
        if(!CompletedTasks.ContainsKey(taskKey))
        {
            CompletedTasks.Add(taskKey, new BoardCompleteModel(stars, score));
        }
    }
}
}

/*
 * Contract for task progress state: current tasks, completed tasks mapped to an int, pending lists
 * for completed and unlocked sequences and for completion, subtask and unlock UI, plus cached
 * last-completed values. Its methods update progress, completion and unlock state, queue pending
 * work, and report whether resources cover all active tasks and whether UI work is still pending.
 */
using System.Collections.Generic;

public interface ITaskDataProvider
{
    List<string> CurrentTasks { get; set; }
    Dictionary<string, int> CompletedTasks { get ; set; }
    List<string> PendingCompletedTaskSequences { get; set; }
    List<string> PendingUnlockTaskSequences { get; set; }
    List<string> PendingCompletedTaskUI { get; set; }
    List<string> PendingSubTaskProgressUI { get; set; }
    List<string> PendingUnlockTaskUI { get; set; }
    string InitialTask { get; set; }
    string CurrentActiveQuestGUID { get; set; }
    string PendingCompletedQuestGUID { get; set; }
    string LastCompletedTaskCached { get; set; }
    string LastCompletedSubtaskCached { get; set; }

    List<string> GetCurrentTasksProcedurally();
    void UpdateTaskProgress(string taskKey, int subTaskIndex);
    void MarkTaskCompleted(string taskKey, int subTaskIndex);
    void MarkTaskUnlocked(string taskKey);
    void AddToCurrentTasks(string taskKey);
    void AddToCompletedTasks(string taskKey, int subtaskIndex);
    void MarkUnlockedSequenceComplete(string taskKey);
    void AddTaskToPendingUnlockTaskUI(string taskKey);
    void AddTaskToPendingCompletedSequences(string taskKey);
    bool HasEnoughResourcesForAllActiveTasks();
    bool HasPendingUITasks();
}

using UnityEngine.UI;
using UnityEngine;

/*
 * @class DebugMenuTask
 * Custom UI Script for a task entry in the task debug menu.  Is a "display"-only item; it can
 * interact with an input display entry but DebugMenuTask doesn't touch that object.
 * Upon interacting with the DebugMenu, the parent of this object should gather the information
 * relevant to the new task configuration via GetNumTogglesOn() and IsTaskActive() (in any
 * appropriate order you like).
 * If the UI options are changed (through the DebugMenu say), the parent's information can be replaced
 * through SetSubtaskProgress() and SetTaskActive().
 * If not, then it is not necessary to set a default task---all tasks are off by default.  (While this
 * state not strictly allowed in-game, the DebugMenu will have no issue with a config that has no on
 * subtasks.)  
 * */
public class DebugMenuTask : MonoBehaviour
{
    /// <summary>
    /// Only the first MAX_SUBTASKS toggles are used; tasks with more subtasks cannot show the extra
    /// ones.
    /// </summary>
    private const int MAX_SUBTASKS = 4;

    // The toggle that indicates whether a task is the current active task.
    public Toggle TaskActive;
    // A text toggle that displays the zone, task, and enumerates the number of subtasks.
    public Text Label;
    /// <summary>
    /// Every slot must be assigned in the inspector, because Init, SetSubtaskProgress and
    /// GetNumTogglesOn touch all of them.
    /// </summary>
    public Toggle[] SubtaskToggles = new Toggle[MAX_SUBTASKS];

    /*
     * @function Init
     * Initializes the display entry for an individual task (toggles description).  Each DebugMenuTask must be
     * initialized in order to function properly (to container the appropriate number of subtasks).
     * 
     * @param label
     * The name of the task
     * @param numSubtasks
     * The number of subtasks in the task, which is used to activate/deactivate the appropriate subtask toggles.
     * */
    public void Init(string label, int numSubtasks)
    {
        Label.text = label;
        for (int i = 0; i < MAX_SUBTASKS; i++)
        {
            // Toggles past numSubtasks are hidden but still cleared, so they never add to
            // GetNumTogglesOn.
            SubtaskToggles[i].gameObject.SetActive(i < numSubtasks);
            SubtaskToggles[i].isOn = false;
        }
        TaskActive.isOn = false;
    }

    /*
     * @function SetTaskActive
     * Sets the task as active, raising the input.
     */
    public void SetTaskActive(bool active)
    {
        TaskActive.isOn = active;
    }

    /*
     * @function IsTaskActive
     * @return true if the task is the current active task; false otherwise
     * */
    public bool IsTaskActive()
    {
        return TaskActive.isOn;
    }

    /*
     * @function SetSubtaskProgress
     * Sets how many subtasks of each task has been achieved, raising the inputs of the appropriate inputs in the debug menu.
     * 
     * @param progress
     * The number of subtasks progressed through.  Between 0 and number of subtasks inclusive (unless a task is set to active without any progress)
     * */
    public void SetSubtaskProgress(int progress)
    {
        // Toggles are filled from the left, e.g. progress 2 turns on toggles 0 and 1 and clears
        // the rest. A progress above the visible count can turn on hidden toggles, which then
        // count in GetNumTogglesOn.
        for (int i = 0; i < MAX_SUBTASKS; i++)
            SubtaskToggles[i].isOn = i < progress;
    }

    /*
     * @function GetNumTogglesOn
     * @return the number of subtasks (resp. toggles) that are raised at the time.
     * */
    public int GetNumTogglesOn()
    {
        int numTogglesOn = 0;
        // This counts every toggle that is on, whatever its position or whether it is visible.
        foreach (Toggle toggle in SubtaskToggles)
            if (toggle.isOn)
                ++numTogglesOn;
        return numTogglesOn;
    }
}

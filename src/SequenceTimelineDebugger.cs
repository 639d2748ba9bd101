/*
 * Shows an on-screen debug log of sequence actions. Ctrl+Shift+T toggles the panel and clears its
 * text. While the panel is shown, each logged action is prepended with its time since the last
 * flagged sequence start, so the newest entry sits on top. The static Instance is set in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceTimelineDebugger : MonoBehaviour
{
    public GameObject sequenceDebuggerRootGO;
    public Text sequnceListTextArea;

    float LastTaskSequenceStartTimestamp;

    public static SequenceTimelineDebugger Instance;


    void Start ()
    {
        Instance = this;
    }

    void Update()
    {
        if (ShouldToggleDisplay())
        {
            sequnceListTextArea.text = string.Empty;
            sequenceDebuggerRootGO.SetActive(!sequenceDebuggerRootGO.activeSelf);
        }
    }

    bool ShouldToggleDisplay()
    {
        return Input.GetKeyDown(KeyCode.T) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
    }

    public static void LogAction(BaseAction argAction)
    {
    }

    public void FlagNewTaskSequenceStartInstance()
    {
        LastTaskSequenceStartTimestamp = Time.time;
    }

    public void LogActionInstance(BaseAction argAction)
    {
        if (sequenceDebuggerRootGO.activeSelf)
        {
            string colorCode = "#ffffffff";

            // Highlight any SequenceAction entries in red
            SequenceAction seqAction = argAction as SequenceAction;
            if(seqAction != null)
            {
                colorCode = "#ff0000ff";
            }

            // This is the number of seconds since FlagNewTaskSequenceStartInstance, shown with two
            // decimals, e.g. 3.456 becomes "3.46".
            float timeSinceSequenceStart = Time.time - LastTaskSequenceStartTimestamp;
            string seqInfoString = string.Format("<color={0}>[{1}] {2}</color>   <  ", colorCode, timeSinceSequenceStart.ToString("N2"), argAction._data.Key);

            // Prepending keeps the newest action first in the text area.
            sequnceListTextArea.text = seqInfoString + sequnceListTextArea.text;
        }
    }

    public static void FlagNewSequenceStartTimestamp()
    {
    }
}

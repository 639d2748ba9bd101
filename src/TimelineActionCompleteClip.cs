/*
 * Provides a timeline clip whose behaviour calls OnExitCallback when the clip pauses after
 * contributing to at least one processed frame. The clip asset passes its Behaviour field to
 * ScriptPlayable.Create as the template and reports no clip capabilities.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
public class TimelineActionCompleteBehaviour : PlayableBehaviour
{
    public System.Action OnExitCallback;
    private bool _clipPlayed;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (info.weight > 0)
        {
            // A positive weight shows that the clip actually took part in a frame, so a pause
            // without one does not fire the callback.
            _clipPlayed = true;
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (_clipPlayed && OnExitCallback != null)
        {
            OnExitCallback();
        }

        // The flag is cleared so that the next pause fires only if new frames are processed.
        _clipPlayed = false;
    }
}


// Clip used to complete timeline for our action 
[System.Serializable]
public class TimelineActionCompleteClip : PlayableAsset, ITimelineClipAsset
{
    [HideInInspector]
    public TimelineActionCompleteBehaviour Behaviour = new TimelineActionCompleteBehaviour();
    
    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TimelineActionCompleteBehaviour>.Create(graph, Behaviour);
        return playable;
    }
}

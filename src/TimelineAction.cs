/*
 * Plays the timeline held by a CustomPlayableDirector under a factory-supplied object and
 * completes when the timeline finishes. Before playing, each timeline output whose stream name has
 * an entry in the model's TrackBindings is bound to the object that key names. Every
 * TimelineActionCompleteClip on the output tracks gets OnTimelineComplete as its exit callback.
 * The director's OnGraphComplete is also routed to OnTimelineComplete. A missing object, director
 * or timeline asset completes the action at once.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

using Mitosis.DecoratorMetaGame;


// Action wraps a timeline playable wait for it to complete
// requires TimelineActionCompleteClip for it to work
public class TimelineAction : BaseAction
{
    private GameObject _targetObject;
    private CustomPlayableDirector _customDirector;

    public TimelineAction(DecoratorMetaSceneSequenceTimelineActionModel data)
    {
        _data = data;

        _targetObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
    }

    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);

        if (!_targetObject)
        {
            OnActionComplete();
            return;
        }

        _customDirector = _targetObject.GetComponentInChildren<CustomPlayableDirector>();
        if (_customDirector == null)
        {
            OnActionComplete();
            return;
        }

        DecoratorMetaSceneSequenceTimelineActionModel timelineActionModel = _data as DecoratorMetaSceneSequenceTimelineActionModel;

        // GetDirector also clears the director's finished flag, so OnGraphComplete can fire again
        // for this play.
        PlayableDirector director = _customDirector.GetDirector();
        TimelineAsset timelineAsset = director.playableAsset as TimelineAsset;
        if (timelineAsset == null)
        {
            OnActionComplete();
            return;
        }

        // Bind tracks according to datablock
        foreach (PlayableBinding playbleItem in timelineAsset.outputs)
        {
            string bindingObjectKey = string.Empty;
            // Outputs with no entry, or whose key yields no object, keep their existing binding.
            if (timelineActionModel.TrackBindings.TryGetValue(playbleItem.streamName, out bindingObjectKey))
            {
                GameObject bindingObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(bindingObjectKey);
                if (bindingObject != null)
                {
                    director.SetGenericBinding(playbleItem.sourceObject, bindingObject);
                }
            }
        }

        // Hook up onComplete events in clips wait for all to complete
        var tracks = timelineAsset.GetOutputTracks();
        foreach (TrackAsset track in tracks)
        {
            var clips = track.GetClips();
            foreach (TimelineClip clip in clips) 
            {
                TimelineActionCompleteClip completeClip = clip.asset as TimelineActionCompleteClip;
                if (completeClip != null)
                {
                    // Assignment rather than += leaves a single callback on each clip's behaviour
                    // across replays.
                    completeClip.Behaviour.OnExitCallback = OnTimelineComplete;
                }
            }
        }

        // Both this event and the clip callbacks call OnTimelineComplete, which unsubscribes from
        // the graph event before completing.
        _customDirector.OnGraphComplete += OnTimelineComplete;
        director.Play();
    }

    public void OnTimelineComplete()
    {
        _customDirector.OnGraphComplete -= OnTimelineComplete;

        base.OnActionComplete();
    }
}

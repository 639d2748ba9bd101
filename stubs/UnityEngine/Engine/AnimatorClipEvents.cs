// Stands in for the animation events of the clips an Animator plays. Controllers are not described,
// so an Animator's description may list, by the parameter that starts a clip, the events that clip
// raises: "clipEvents": [{"parameter": "SwapLeft", "function": "_SwapComplete", "time": 0.2}].
// Setting that trigger (or that bool to true) sends the function to the object's scripts once the
// Animator has run `time` seconds of frames, as the clip's event would; an Animator that is not
// active and enabled does not run, so its events wait.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class ClipEvent
    {
        public string parameter;
        public string function;
        public float time;
    }

    public partial class Animator
    {
        public List<ClipEvent> clipEvents = new List<ClipEvent>();

        readonly List<KeyValuePair<string, float>> _pendingEvents = new List<KeyValuePair<string, float>>();

        partial void OnParameterSet(int id, bool value);
        partial void StepClipEvents(float deltaTime);

        partial void OnParameterSet(int id, bool value)
        {
            if (!value) return;
            foreach (ClipEvent e in clipEvents)
                if (StringToHash(e.parameter) == id) _pendingEvents.Add(new KeyValuePair<string, float>(e.function, e.time));
        }

        partial void StepClipEvents(float deltaTime)
        {
            if (_pendingEvents.Count == 0) return;
            var due = new List<string>();
            for (int i = 0; i < _pendingEvents.Count; i++)
            {
                float left = _pendingEvents[i].Value - deltaTime;
                if (left <= 0f) { due.Add(_pendingEvents[i].Key); _pendingEvents.RemoveAt(i--); }
                else _pendingEvents[i] = new KeyValuePair<string, float>(_pendingEvents[i].Key, left);
            }
            foreach (string function in due)
                foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                    if (isActiveAndEnabled && mb.isActiveAndEnabled) Messages.Send(mb, function);
        }
    }
}

// Part of the Unity stand-in: the engine components that do work every frame (Animator, NavMeshAgent,
// PlayableDirector) register here and are stepped once a frame, after Update, by StandInPlayer.Frame:
// agents first, so that animators' OnAnimatorMove sees where they went this frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal interface IFrameStep { void Step(float deltaTime); }

    internal static class EngineComponents
    {
        static readonly List<Behaviour> _live = new List<Behaviour>();

        internal static void Register(Behaviour b) { if (!_live.Contains(b)) _live.Add(b); }

        internal static void Step()
        {
            _live.RemoveAll(b => b._destroyed);
            foreach (Behaviour b in _live.OrderBy(b => b is AI.NavMeshAgent ? 0 : 1).ToArray())
                if (!b._destroyed && b.isActiveAndEnabled) ((IFrameStep)b).Step(Time.deltaTime);
        }
    }
}

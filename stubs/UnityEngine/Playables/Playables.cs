// Stand-in for Unity's Playables API as the game's timeline clips use it: assets that make playables,
// and behaviours that a playing graph would call. The stand-in evaluates no graphs.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public partial struct PlayableGraph { }

    public partial struct Playable { }

    public partial struct FrameData
    {
        public float weight { get; }
    }

    public partial struct PlayableBinding
    {
        public string streamName { get; internal set; }
        public Object sourceObject { get; internal set; }
    }

    public abstract partial class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return 0; } }
    }

    public abstract partial class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
    }

    public partial struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template) { return new ScriptPlayable<T>(); }
        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(); }
    }
}

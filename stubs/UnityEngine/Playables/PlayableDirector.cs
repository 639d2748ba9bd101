// Stand-in for Unity's PlayableDirector: Play runs its asset over time as frames run (time advances
// by Time.deltaTime); at the asset's duration it stops, paused at time 0. No asset lasts 0 seconds.

namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour, IFrameStep
    {
        [field: SerializeField] public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        public double time { get; private set; }

        public void Play() { state = PlayState.Playing; time = 0; }

        public void SetGenericBinding(Object key, Object value) { }

        internal override void AttachTo(GameObject go) { base.AttachTo(go); EngineComponents.Register(this); }

        void IFrameStep.Step(float deltaTime)
        {
            if (state != PlayState.Playing) return;
            time += deltaTime;
            if (playableAsset == null || time >= playableAsset.duration) { state = PlayState.Paused; time = 0; }
        }
    }
}

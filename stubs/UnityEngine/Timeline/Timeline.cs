// Stand-in for Unity's Timeline assets: a timeline holds tracks, a track holds clips, and the
// timeline lasts until its last clip ends.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [System.Flags]
    public enum ClipCaps { None = 0 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public partial class TimelineClip
    {
        public Object asset;
        public double start;
        public double duration;
    }

    public partial class TrackAsset : PlayableAsset
    {
        public List<TimelineClip> clips = new List<TimelineClip>();
        public IEnumerable<TimelineClip> GetClips() { return clips; }
        /// <summary>
        /// Returns an empty Playable, while Unity's track builds its playables into the graph.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return new Playable(); }
        public override double duration { get { return clips.Count == 0 ? 0 : clips.Max(c => c.start + c.duration); } }
    }

    public partial class TimelineAsset : PlayableAsset
    {
        public List<TrackAsset> tracks = new List<TrackAsset>();
        public IEnumerable<TrackAsset> GetOutputTracks() { return tracks; }
        public IEnumerable<PlayableBinding> outputs { get { return tracks.Select(t => new PlayableBinding { streamName = t.name, sourceObject = t }); } }
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return new Playable(); }
        public override double duration { get { return tracks.Count == 0 ? 0 : tracks.Max(t => t.duration); } }
    }
}

/*
 * Holds a timeline action: the scene object it targets and a string-to-string map of track
 * bindings. Every constructor gives TrackBindings a fresh dictionary, so instances built by these
 * constructors never share one map.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceTimelineActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Target Object - Key must be on current scene
        /// </summary>
        public string TargetObjectKey = string.Empty;

        public Dictionary<string, string> TrackBindings;

        public DecoratorMetaSceneSequenceTimelineActionModel()
        {
            ActionType = ActionTypes.Timeline;
            TargetObjectKey = string.Empty;
            TrackBindings = new Dictionary<string, string>();
        }
        
        public DecoratorMetaSceneSequenceTimelineActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.Timeline;
            TargetObjectKey = string.Empty;
            TrackBindings = new Dictionary<string, string>();
        }

        public DecoratorMetaSceneSequenceTimelineActionModel(DecoratorMetaSceneSequenceTimelineActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            TargetObjectKey = root.TargetObjectKey;
            // Copies the entries into a new dictionary, so later edits to either map leave the
            // other alone.
            TrackBindings = new Dictionary<string, string>(root.TrackBindings);
        }
    }
}

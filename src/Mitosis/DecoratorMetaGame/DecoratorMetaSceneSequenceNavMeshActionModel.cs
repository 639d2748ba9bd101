using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Sends a character along the nav mesh to a destination object.
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSceneSequenceNavMeshActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Target Object - Key must be on current scene
        /// </summary>
        public string TargetObjectKey;

        /// <summary>
        /// Target object key - Where we should move to
        /// </summary>
        public string DestinationObjectKey;

        /// <summary>
        /// Should the target object Run to move. True == run false == walk
        /// </summary>
        public bool ShouldRun;

        /// <summary>
        /// Speed of target object during transition
        /// </summary>
        public float Speed;

        /// <summary>
        /// Walking is the default with a speed of 0.
        /// </summary>
        public DecoratorMetaSceneSequenceNavMeshActionModel()
        {
            ActionType = ActionTypes.NavMesh;
            TargetObjectKey = string.Empty;
            DestinationObjectKey = string.Empty;
            ShouldRun = false;
            Speed = 0.0f;
        }

        /// <summary>
        /// Converts a base model. Base fields are kept and the movement fields reset.
        /// </summary>
        public DecoratorMetaSceneSequenceNavMeshActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.NavMesh;
            DestinationObjectKey = string.Empty;
            TargetObjectKey = string.Empty;
            ShouldRun = false;
            Speed = 0.0f;
        }

        /// <summary>
        /// Copies the target, destination, run flag and speed.
        /// </summary>
        public DecoratorMetaSceneSequenceNavMeshActionModel(DecoratorMetaSceneSequenceNavMeshActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            DestinationObjectKey = root.DestinationObjectKey;
            TargetObjectKey = root.TargetObjectKey;
            ShouldRun = root.ShouldRun;
            Speed = root.Speed;

        }
    }
}

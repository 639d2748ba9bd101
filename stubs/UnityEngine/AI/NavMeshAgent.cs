// Stand-in for Unity's NavMeshAgent: no nav mesh is baked, so every enabled agent counts as on the
// mesh and its path is the straight line to the destination, found at once. Each frame it moves
// toward the destination at its speed (unless stopped), and moves its transform when updatePosition.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete }

    public partial struct OffMeshLinkData
    {
        public Vector3 endPos { get; }
    }

    public partial class NavMeshAgent : Behaviour, IFrameStep
    {
        bool _hasPath, _positionSet;
        Vector3 _nextPosition;

        [field: SerializeField] public float speed { get; set; } = 3.5f;
        [field: SerializeField] public float acceleration { get; set; } = 8f;
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public float baseOffset { get; set; }
        [field: SerializeField] public float stoppingDistance { get; set; }
        [field: SerializeField] public int agentTypeID { get; set; }
        public bool updatePosition { get; set; } = true;
        [field: SerializeField] public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool isStopped { get; set; }
        public Vector3 destination { get; private set; }
        public Vector3 velocity { get; private set; }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool isOnOffMeshLink { get { return false; } }
        public OffMeshLinkData currentOffMeshLinkData { get { return new OffMeshLinkData(); } }
        public float remainingDistance { get { return _hasPath ? Vector3.Distance(nextPosition, destination) : 0f; } }

        public Vector3 nextPosition
        {
            get { return _positionSet ? _nextPosition : transform.position; }
            set { _nextPosition = value; _positionSet = true; }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            _hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            _hasPath = false;
            nextPosition = newPosition;
            transform.position = newPosition;
            return true;
        }

        public void CompleteOffMeshLink() { }

        internal override void AttachTo(GameObject go) { base.AttachTo(go); EngineComponents.Register(this); }

        void IFrameStep.Step(float deltaTime)
        {
            // The agent moves at full speed at once and goes right onto the destination, because
            // acceleration and stoppingDistance are ignored; Unity's agent speeds up by
            // acceleration and halts within stoppingDistance.
            if (!_hasPath || isStopped) { velocity = Vector3.zero; return; }
            Vector3 from = nextPosition;
            nextPosition = Vector3.MoveTowards(from, destination, speed * deltaTime);
            velocity = deltaTime > 0f ? (nextPosition - from) / deltaTime : Vector3.zero;
            if (updatePosition) transform.position = nextPosition;
        }
    }
}

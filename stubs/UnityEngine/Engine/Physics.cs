// Stand-in for Unity's 3D physics as the game uses it: colliders and bodies keep their settings and
// report their bounds; no physics is simulated, so a raycast hits nothing.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        [field: SerializeField] public bool isTrigger { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public partial class SphereCollider : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        public override Bounds bounds { get { return new Bounds(transform.position, Vector3.one * (radius * 2f)); } }
    }

    public partial class CapsuleCollider : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public Vector3 center { get; set; }
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, height, radius * 2f)); } }
    }

    public partial class Rigidbody : Component
    {
        [field: SerializeField] public bool isKinematic { get; set; }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; }
        public Transform transform { get; }
    }

    public partial struct LayerMask
    {
        int _mask;
        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int value) { return new LayerMask { _mask = value }; }
        public static int NameToLayer(string layerName) { return System.Array.IndexOf(BuiltinLayers, layerName); }
        static readonly string[] BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
    }

    public static partial class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
    }
}

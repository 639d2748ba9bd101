// Stand-in for Unity's 3D physics as the game uses it: colliders and bodies keep their settings and
// report their bounds (axis-aligned, unrotated); no physics is simulated. A raycast tests the ray
// against the bounds of the colliders on active objects of the masked layers and hits the nearest.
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
        /// <summary>
        /// Unity also offsets the sphere by its center and scales its radius by the object's scale;
        /// this stub uses only the position and radius.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.position, Vector3.one * (radius * 2f)); } }
    }

    public partial class CapsuleCollider : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public Vector3 center { get; set; }
        /// <summary>
        /// Unity's bounds also follow the capsule's direction and the object's rotation and scale;
        /// this stub ignores them.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, height, radius * 2f)); } }
    }

    public partial class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size)); } }
    }

    public partial class Rigidbody : Component
    {
        [field: SerializeField] public bool isKinematic { get; set; }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; }
        public Transform transform { get; }
        internal RaycastHit(Vector3 point, Transform transform) { this.point = point; this.transform = transform; }
    }

    public partial struct LayerMask
    {
        int _mask;
        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int value) { return new LayerMask { _mask = value }; }
        /// <summary>
        /// Only built-in layer names are found in this stub; Unity also finds layers named in the
        /// project's settings.
        /// </summary>
        public static int NameToLayer(string layerName) { return System.Array.IndexOf(BuiltinLayers, layerName); }
        static readonly string[] BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
    }

    public static partial class Physics
    {
        // Unity's default: every layer but Ignore Raycast.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, ~(1 << 2)); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            bool hit = false;
            foreach (GameObject go in StandInPlayer.AllSceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                // Unity skips disabled colliders; this stub tests every collider of an active
                // object.
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (Enters(ray, c.bounds, out float distance) && distance <= nearest)
                    {
                        nearest = distance;
                        hitInfo = new RaycastHit(ray.GetPoint(distance), go.transform);
                        hit = true;
                    }
                }
            }
            return hit;
        }

        // Slab test: the distance at which the ray enters the box; a ray starting inside it hits nothing, as in Unity.
        static bool Enters(Ray ray, Bounds b, out float distance)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z }, dir = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis];
                if (d == 0f)
                {
                    if (o < los[axis] || o > his[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (los[axis] - o) / d, t2 = (his[axis] - o) / d;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }
    }
}

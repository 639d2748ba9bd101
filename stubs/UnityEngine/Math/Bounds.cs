// Stand-in for Unity's Bounds: plain .NET math, written from the game's calls.
using Newtonsoft.Json;

namespace UnityEngine
{
	public partial struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.extents = size * 0.5f; }

		[JsonIgnore]
		public Vector3 min { get { return center - extents; } }
		[JsonIgnore]
		public Vector3 max { get { return center + extents; } }

		// Points on the faces count as inside.
		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		// For Collider.ClosestPointOnBounds: the point itself when inside, else the nearest point of the box.
		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
		}
	}
}

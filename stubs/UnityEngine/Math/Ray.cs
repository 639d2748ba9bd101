// Stand-in for Unity's Ray: plain .NET math, written from the game's calls.
namespace UnityEngine
{
	public partial struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		// The direction is stored normalized, so GetPoint(d) is d units from the origin.
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}
}

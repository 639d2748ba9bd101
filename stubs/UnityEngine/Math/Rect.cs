// Stand-in for Unity's Rect: plain .NET math, written from the game's calls.
namespace UnityEngine
{
	public partial struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
}

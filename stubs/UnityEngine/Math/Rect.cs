// Stand-in for Unity's Rect: plain .NET math, written from the game's calls.
using Newtonsoft.Json;

namespace UnityEngine
{
	public partial struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		[JsonIgnore] public float xMin { get { return x; } }
		[JsonIgnore] public float yMin { get { return y; } }
		[JsonIgnore] public float xMax { get { return x + width; } }
		[JsonIgnore] public float yMax { get { return y + height; } }
	}
}

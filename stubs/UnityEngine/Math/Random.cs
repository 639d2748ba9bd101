// Stand-in for Unity's Random: plain .NET math, written from the game's calls.
namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random _random = new System.Random();

		// In [0, 1], both ends included.
		public static float value { get { return _random.Next(0, 16777217) / 16777216f; } }

		// Both ends included.
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		// max excluded; equal bounds give min; with max below min the result is in (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive) return _random.Next(minInclusive, maxExclusive);
			if (minInclusive == maxExclusive) return minInclusive;
			return minInclusive - _random.Next(0, minInclusive - maxExclusive);
		}
	}
}

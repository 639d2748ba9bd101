// Stand-in for Unity's AnimationCurve: plain .NET math, written from the game's calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public partial class AnimationCurve
	{
		// Sorted by time; a field so that serialized settings and prefab descriptions fill it.
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		// Cubic Hermite between the keys around time; clamped to the first and last key outside them.
		// 0 with no keys. An infinite tangent holds the left key's value (a step).
		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			int last = keys.Length - 1;
			if (time >= keys[last].time) return keys[last].value;
			int i = 0;
			while (time >= keys[i + 1].time) i++;
			Keyframe k0 = keys[i], k1 = keys[i + 1];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * dt * k1.inTangent;
		}
	}
}

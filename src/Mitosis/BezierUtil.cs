/*
 * Moves a point along a cubic Bézier curve from P0 to P3, with P1 and P2 pulling the path. An
 * easing envelope over the given duration maps elapsed time to the curve parameter.
 */
using System;
using UnityEngine;

using EaseType = Mitosis.EasingUtil.Type;

namespace Mitosis {
public static partial class EasingUtil {
    [Serializable]
    public class BezierEnvelope {
        public Vector3 P0;
        public Vector3 P1;
        public Vector3 P2;
        public Vector3 P3;

        EasingUtil.Envelope Easing;

        public BezierEnvelope(EaseType type, double duration, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
            Easing = new EasingUtil.Envelope(type, 0, 1, duration);

            P0 = p0;
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }

        public Vector3 Process(double time) {
            float t = (float)Easing.Process(time);
            float u = 1f - t;

            float tSquared = t * t, uSquared = u * u;
            float uCubed = uSquared * u;
            float tCubed = tSquared * t;

            // Bernstein weights: t of 0 gives P0 and t of 1 gives P3, while t of 0.5 weights the
            // four points 1/8, 3/8, 3/8 and 1/8.
            var point = uCubed * P0;
            point += 3f * uSquared * t * P1;
            point += 3f * u * tSquared * P2;
            point += tCubed * P3;

            return point;
        }
    }
}
}

using System;
using UnityEngine;

namespace Mitosis {
    // EasingUtil
    //
    // Penner easing functions (the ones the game and its data name), and envelopes that ease a value from a start to an end over a duration.
    // (BezierEnvelope, in BezierUtil.cs, eases along a cubic Bezier curve.)
    public static partial class EasingUtil {
        public enum Type {
            Linear,
            InOutQuad
        }

        // t: current time, b: start value, c: change in value, d: duration.
        public delegate double EasingFunction(double t, double b, double c, double d);

        public static EasingFunction Get(Type type) {
            switch (type) {
                case Type.InOutQuad: return (t, b, c, d) => (t /= d / 2) < 1 ? c / 2 * t * t + b : -c / 2 * ((--t) * (t - 2) - 1) + b;
                default: return (t, b, c, d) => c * t / d + b;
            }
        }

        // Eases each component from start by displacement over duration.
        public static Vector3 VectorEaser(EasingFunction func, float time, Vector3 start, Vector3 displacement, float duration) {
            return new Vector3(
                (float)func(time, start.x, displacement.x, duration),
                (float)func(time, start.y, displacement.y, duration),
                (float)func(time, start.z, displacement.z, duration));
        }

        // Envelope
        // Eases from StartValue to EndValue over Duration; Process(time) clamps time to [0, Duration].
        public class Envelope {
            private EasingFunction _function;
            private Type _type;

            public double StartValue { get; set; }
            public double EndValue { get; set; }
            public double Duration { get; set; }
            public Type Type {
                get { return _type; }
                set { _type = value; _function = Get(value); }
            }

            public Envelope(Type type, double startValue, double endValue, double duration) {
                Type = type;
                StartValue = startValue;
                EndValue = endValue;
                Duration = duration;
            }

            public double Process(double time) {
                if (Duration <= 0 || time >= Duration) {
                    return EndValue;
                }
                return _function(Math.Max(0, time), StartValue, EndValue - StartValue, Duration);
            }
        }
    }
}

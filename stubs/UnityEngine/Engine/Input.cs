// Stand-in for Unity's Input: no key is down; the touch screen is the device's part, played by host/
// (or a test) through StandInDrag: a press at the first point, a move to the second and a release,
// over the next three frames, given to the mouse API (button 0) and as the first touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space = 32, C = 99, P = 112, T = 116, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306 }

    public enum TouchPhase { Began = 0, Moved = 1, Ended = 3 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static partial class Input
    {
        // Each queued frame's finger: its phase and where it is; the finger rests where it was last.
        static readonly Dictionary<int, KeyValuePair<TouchPhase, Vector2>> _frames = new Dictionary<int, KeyValuePair<TouchPhase, Vector2>>();
        static int _lastQueued;
        static Vector2 _rest;

        /// <summary>A swipe from one screen point (pixels) to another, starting next frame after any swipe still queued.</summary>
        public static void StandInDrag(Vector2 from, Vector2 to)
        {
            int start = Mathf.Max(Time.frameCount, _lastQueued) + 1;
            _frames[start] = new KeyValuePair<TouchPhase, Vector2>(TouchPhase.Began, from);
            _frames[start + 1] = new KeyValuePair<TouchPhase, Vector2>(TouchPhase.Moved, to);
            _frames[start + 2] = new KeyValuePair<TouchPhase, Vector2>(TouchPhase.Ended, to);
            _lastQueued = start + 2;
        }

        internal static void Clear() { _frames.Clear(); _lastQueued = 0; _rest = Vector2.zero; }

        static bool Is(TouchPhase phase, int button = 0)
        {
            return button == 0 && _frames.TryGetValue(Time.frameCount, out var f) && f.Key == phase;
        }

        public static Vector3 mousePosition
        {
            get
            {
                if (_frames.TryGetValue(Time.frameCount, out var f)) _rest = f.Value;
                return new Vector3(_rest.x, _rest.y, 0f);
            }
        }

        public static Touch[] touches
        {
            get { return Is(TouchPhase.Began) || Is(TouchPhase.Moved) ? new[] { new Touch { fingerId = 0, position = mousePosition } } : new Touch[0]; }
        }

        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return Is(TouchPhase.Began, button) || Is(TouchPhase.Moved, button); }
        public static bool GetMouseButtonDown(int button) { return Is(TouchPhase.Began, button); }
        public static bool GetMouseButtonUp(int button) { return Is(TouchPhase.Ended, button); }
    }
}

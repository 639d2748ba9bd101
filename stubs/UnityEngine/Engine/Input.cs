// Stand-in for Unity's Input: there is no input device, so no key or button is down, the mouse sits
// at the screen origin and there are no touches.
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
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }
}

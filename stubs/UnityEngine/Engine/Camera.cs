// Stand-in for Unity's Camera and Canvas: nothing is drawn; the camera keeps its settings and maps
// between world and screen points with plain perspective or orthographic math on a fixed 1080x1920 screen.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float farClipPlane { get; set; } = 1000f;
        public int pixelWidth { get { return 1080; } }
        public int pixelHeight { get { return 1920; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }

        // Half the view's height at a depth in front of the camera (the same at every depth when orthographic).
        float HalfHeight(float depth) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * depth; }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeight(local.z), halfW = halfH * aspect;
            return new Vector3((local.x / halfW + 1f) * 0.5f * pixelWidth, (local.y / halfH + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeight(position.z), halfW = halfH * aspect;
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * halfW, (position.y / pixelHeight * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public partial class Canvas : Behaviour
    {
        [field: SerializeField] public Camera worldCamera { get; set; }
        public static void ForceUpdateCanvases() { }
    }
}

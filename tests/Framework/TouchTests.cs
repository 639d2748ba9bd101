/*
 * Sets up a single-touch manager with an orthographic camera and collider boxes at several depths
 * and layers, then sends typed drags and records which object each touch begins on.
 */
using System.Collections.Generic;
using Mitosis;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    public class TouchTests
    {
        static GameObject Box(string name, int layer, float z)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.position = new Vector3(0f, 0f, z);
            go.AddComponent<BoxCollider>();
            return go;
        }

        // A typed drag's press goes to the nearest active object on the touch manager's mask under the finger.
        [Fact]
        public void APressFocusesTheNearestActiveObjectOnTheMask()
        {
            Engine.Fresh();
            MitosisApp.Instance.gameObject.AddComponent<SimpleTouchManager>();
            var cam = new GameObject("Camera").AddComponent<Camera>();
            cam.orthographic = true;
            cam.transform.position = new Vector3(0f, 0f, -10f);
            // The mask 1 << 8 admits only layer 8, so OtherLayer, the nearest box, is not hit;
            // Inactive is skipped because it is deactivated.
            SimpleTouchManager.EnableSingleTouchMode(cam, 1 << 8, 0.2f);
            Box("Far", 8, 5f);
            Box("Near", 8, 2f);
            Box("OtherLayer", 0, 1f);
            Box("Inactive", 8, 1.5f).SetActive(false);
            var began = new List<string>();
            System.Action<GameObject> onBegan = go => began.Add(go.name);
            SimpleTouchManager.TouchBegan += onBegan;
            try
            {
                Program.Typed("drag 540 960 540 960");
                Engine.Frames(3);
                // Of the active layer-8 boxes, Near at z 2 is closer to the camera at z -10 than
                // Far at z 5.
                Assert.Equal(new[] { "Near" }, began);

                // Beside the boxes nothing is touched.
                Program.Typed("drag 1000 960 1000 960");
                Engine.Frames(3);
                Assert.Single(began);
            }
            finally
            {
                // TouchBegan is static, so the handler is removed even on failure and does not
                // reach later tests.
                SimpleTouchManager.TouchBegan -= onBegan;
            }
        }
    }
}

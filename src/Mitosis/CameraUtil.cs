/*
 * Places a perspective camera so that a design height in pixels, at a fixed pixels-per-unit, fills
 * the view at the z=0 plane. Helpers measure the visible area from the camera's z distance and
 * project points onto a chosen z plane.
 */
using UnityEngine;
using System;

namespace Mitosis {
public static class CameraUtil {
    [Serializable]
    public class DesignParameters {
        public int PPU = 128;
        public int DesignHeight = 1536;
        public float FovDegrees = 60;

        public float NearPlane = 0.3f;
        public float FarPlane = 1000;

        public float OrthoNearPlane = 0.3f;
        public float OrthoFarPlane = 1000;
    }

    public static void ApplyPerspective (Camera camera, DesignParameters design) {
        float halfHeightInUnits = design.DesignHeight / (float)design.PPU * 0.5f;
        float HALF_FOV_RADIANS = Mathf.Deg2Rad * design.FovDegrees / 2;
        // With the defaults, the half height is 1536/128/2 = 6 units and the half FOV is 30°, so
        // the distance is 6/tan30° ≈ 10.39 and the camera sits at z ≈ -10.39.
        float cameraDistance = (float)(halfHeightInUnits / Math.Tan((double)HALF_FOV_RADIANS));

        camera.transform.position = new Vector3(0, 0, -cameraDistance);
        camera.transform.eulerAngles = Vector3.zero;
        camera.orthographic = false;
        camera.fieldOfView = design.FovDegrees;
        camera.nearClipPlane = design.NearPlane;
        camera.farClipPlane = design.FarPlane;
    }

    public static float CameraHeightInUnits(Camera camera) {
        float halfFOV = Mathf.Deg2Rad * camera.fieldOfView / 2;

        // This is the inverse of the placement: for the defaults, tan30° × 10.39 × 2 ≈ 12 units of
        // visible height at z=0.
        return Math.Abs((float)Math.Tan(halfFOV) * camera.transform.position.z) * 2;
    }

    public static float CameraWidthInUnits(Camera camera) {
        return CameraHeightInUnits(camera) * (float)camera.pixelWidth / camera.pixelHeight;
    }

    public static float PixelPerUnit(Camera camera) {
        return camera.pixelHeight / CameraHeightInUnits(camera);
    }

    public static Vector3 CameraRayCastOntoZPlane(Camera camera, Vector3 worldPoint, float planeZ) {
        Vector3 cPoint = worldPoint - camera.transform.position;
        float cPointToEye = planeZ - camera.transform.position.z;

        // Scales the camera-to-point offset by the ratio of the plane depth to the point depth,
        // which slides the point along its ray from the camera onto planeZ.
        float x = cPointToEye * (cPoint.x / cPoint.z);
        float y = cPointToEye * (cPoint.y / cPoint.z);

        return new Vector3(x, y, planeZ);
    }
}
}

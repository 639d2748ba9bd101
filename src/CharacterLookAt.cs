/*
 * Turns two eye transforms toward a target in each LateUpdate, easing from the previous frame's
 * rotation at LookSpeed degrees per second and then adding fixed per-axis offset angles. LookAt
 * records the target, using a LookAtTransform point on it when one is present, and captures the
 * eyes' current local rotations. StopLookAt switches to a reset stage, in which the eyes ease
 * toward whatever local rotation they hold when LateUpdate runs. The reset ends, and the target is
 * cleared, once the remaining angle takes less than one frame to cover.
 */
using UnityEngine;

public class CharacterLookAt : MonoBehaviour
{    
    public GameObject LeftEye;    
    public GameObject RightEye;
    public Vector3 LeftEyeOffset;
    public Vector3 RightEyeOffset;
    [Tooltip("Degrees per second")]
    public float LookSpeed;

    private Quaternion LeftQuat = Quaternion.identity;
    private Quaternion RightQuat = Quaternion.identity;

    private float _totalLookTime = 0;

    private GameObject _target;
    private LookAtTransform _targetLookAtPoint;
    private LookStage _lookAtStage;

    private enum LookStage
    {
        None = 0,
        Looking,
        Resetting
    } 

    public void LateUpdate()
    {
        if (LookStage.None == _lookAtStage)
            return;
        
        LeftQuat = ApplyEyeRotation(LeftEye.transform, LeftQuat, LeftEyeOffset);
        RightQuat = ApplyEyeRotation(RightEye.transform, RightQuat, RightEyeOffset);

        // _totalLookTime holds the time the right eye, the last one processed, needs for its
        // remaining angle; for example 3 degrees at 90 degrees per second is about 0.033 s, which
        // is under a 0.05 s frame, so the reset finishes.
        if (_lookAtStage == LookStage.Resetting && _totalLookTime < Time.deltaTime)
        {
            _lookAtStage = LookStage.None;
            _target = null;
            _targetLookAtPoint = null;
        }
    }

    public void LookAt(GameObject targetObject)
    {
        _target = targetObject;
        _targetLookAtPoint = _target.GetComponent<LookAtTransform>();
        _lookAtStage = LookStage.Looking;
        // Capturing the current rotations makes the first frame ease from where the eyes are now
        // rather than from rotations stored by an earlier look.
        LeftQuat = LeftEye.transform.localRotation;
        RightQuat = RightEye.transform.localRotation;
    }

    public void StopLookAt()
    {
        _lookAtStage = LookStage.Resetting;
    }

    private Quaternion ApplyEyeRotation(Transform eye, Quaternion prevRot, Vector3 offset)
    {
        Quaternion smoothRot = Quaternion.identity;

        if (eye != null)
        {
            if (_lookAtStage == LookStage.Looking)
            {
                if (_targetLookAtPoint != null)
                {
                    eye.LookAt(_targetLookAtPoint.GetLookAtTransform());
                }
                else
                {
                    eye.LookAt(_target.transform);
                }
            }

            float angle = Quaternion.Angle(prevRot, eye.localRotation);
            // Worked example: with 30 degrees between the rotations and LookSpeed 60 this gives
            // 0.5 s; a 0.02 s frame then gives a lerp fraction of 0.04, about 1.2 degrees of turn
            // this frame.
            _totalLookTime = angle / LookSpeed;
            // Clamp01 holds the fraction at 1 when less than a frame of turning remains, so the
            // eye lands on the aim rotation instead of passing it.
            smoothRot = Quaternion.Lerp(prevRot, eye.localRotation, Mathf.Clamp01(Time.deltaTime / _totalLookTime));
            eye.localRotation = smoothRot;
            // The offsets are applied after smoothRot is taken, so the returned rotation, which
            // the next frame eases from, never includes them.
            eye.localRotation *= Quaternion.AngleAxis(offset.x, Vector3.right);
            eye.localRotation *= Quaternion.AngleAxis(offset.y, Vector3.up);
            eye.localRotation *= Quaternion.AngleAxis(offset.z, Vector3.forward);
        }

        return smoothRot;
    }
}

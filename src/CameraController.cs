/*
 * Pans a camera over the ground by touch drag, lets it coast after release, zooms it by pinching,
 * and keeps it inside a per-preset bounding collider. The camera position is composed as a ground
 * point (_dragPos, smoothed toward _destinationPos) plus a zoom offset turned by the preset yaw,
 * and its rotation as the base rotation times a zoom tilt. Start subscribes the three touch
 * handlers and OnDestroy removes them. While a task sequence plays or a fullscreen dialog shows,
 * input is ignored and the ground point is resynced to where the camera is. UpdatePreset picks the
 * preset from task progress and applies its default pose.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Mitosis;
using Mitosis.DecoratorMetaGame;

public class CameraController : MonoBehaviour {
    #region Public Variables

    /// <summary>
    /// Used as the smoothing time for both drag and zoom position, and it also scales the zoom
    /// rotation blend.
    /// </summary>
    public float SmoothTime;
    /// <summary>
    /// Time for the coasting speed of a flick to decay to zero.
    /// </summary>
    public float FlickSmoothTime;
    public float ZoomSmoothTime;
    /// <summary>
    /// Change in touch spread, in screen pixels, that equals a full zoom from 0 to 1; e.g. with
    /// 200, spreading fingers 100 pixels further adds 0.5.
    /// </summary>
    public float PinchZoomDistance;

    [System.Serializable]
    public class CameraPreset {
        public DecoratorMetaTaskKeyModel TaskValue     = new DecoratorMetaTaskKeyModel();
        public DecoratorMetaSubTaskKeyModel SubTaskValue  = new DecoratorMetaSubTaskKeyModel();
        public GameObject DefaultCameraCheckpoint           = null;

        [HideInInspector]
        public Collider WorldLimitPrefab                    = null;
        [HideInInspector]
        public Collider WorldLimitObject                    = null;

        public AnimationCurve ZoomY                         = new AnimationCurve();
        public AnimationCurve ZoomZ                         = new AnimationCurve();
        public AnimationCurve ZoomRotation                  = new AnimationCurve();

        /// <summary>
        /// Joins the task and sub-task keys with a dot.
        /// </summary>
        public string Key { get { return TaskValue.Key + "." + SubTaskValue.Key; } }

        public void Initialize() {
            CreateLimitCollider();
        }

        public void Destroy () {
            if (WorldLimitObject != null) {
                Object.Destroy(WorldLimitObject.transform.gameObject);
                WorldLimitObject = null;
            }
        }

        /// <summary>
        /// Leaves the point unchanged when there is no limit object or the point lies inside its
        /// axis-aligned bounds; otherwise returns the nearest point on those bounds.
        /// </summary>
        public Vector3 FindClosestPointOnBounds (Vector3 point) {
            if (WorldLimitObject != null) {
                if (!WorldLimitObject.bounds.Contains(point)) {
                    return WorldLimitObject.ClosestPointOnBounds(point);
                }
            }
            return point;
        }

        #region Private Methods

        void CreateLimitCollider() {
            // Instantiates at most once, under the player's camera anchors root; with no prefab
            // the preset has no limit.
            if (WorldLimitObject == null && WorldLimitPrefab != null) {
                WorldLimitObject = Object.Instantiate (WorldLimitPrefab, DecoratorMetaPlayer.Instance.View.CameraAnchorsRoot.transform);
            }
        }
        
        #endregion
    }

    #endregion

    #region Private Variables

    /// <summary>
    /// -1 means no preset chosen, which makes CurrentPreset null so zoom and bounds clamping are
    /// skipped.
    /// </summary>
    int _currentPresetIndex = -1;

    #region DragVars

    /// <summary>
    /// Horizontal plane through the first touched point; dragged touches are raycast onto it so
    /// finger movement maps to world movement at that height.
    /// </summary>
    Plane _dragPlane;
    /// <summary>
    /// World point hit when the touch began; each move is measured against it.
    /// </summary>
    Vector3 _lastDragPos = Vector3.zero;
    Vector3 _dragPos = Vector3.zero;
    Vector3 _destinationPos = Vector3.zero;
    /// <summary>
    /// Velocity carried by SmoothDamp while dragging, and reused as the coasting velocity of a
    /// flick.
    /// </summary>
    Vector3 _velocity = Vector3.zero;

    #endregion
    #region Flick

    /// <summary>
    /// Rate-of-change buffer for the flick speed decay.
    /// </summary>
    float _flickVelocity = 0.0f;
    #endregion
    #region Zoom
    Quaternion _zoomRot = Quaternion.identity;
    /// <summary>
    /// Base rotation from the preset checkpoint or current transform; the zoom tilt is applied on
    /// top of it.
    /// </summary>
    Quaternion _defaultRot = Quaternion.identity;
    /// <summary>
    /// Yaw-only part of the base rotation, used to turn the zoom offset so zooming moves along the
    /// camera heading.
    /// </summary>
    Quaternion _defaultZoomRot = Quaternion.identity;
    Vector3 _zoomPos = Vector3.zero;
    Vector3 _zoomVelocity = Vector3.zero;
    /// <summary>
    /// Zoom amount kept in 0..1 by pinching, used to evaluate the preset curves.
    /// </summary>
    float _zoomPercentage = 0.0f;
    #endregion

    #region PinchVars

    /// <summary>
    /// Zoom percentage and touch spread at the start of a pinch; moves are measured relative to
    /// them.
    /// </summary>
    float _pinchStartPercent;
    float _pinchStartDistance;
    
    #endregion

    #endregion

    #region Public Properties

    [HideInInspector]
    public List<CameraPreset> Presets = new List<CameraPreset>();
    
    public CameraPreset CurrentPreset { get { if (_currentPresetIndex > -1 && _currentPresetIndex < Presets.Count) { return Presets[_currentPresetIndex]; } return null; } }

    public bool isMovementEnabled = true;
    #endregion

    #region Touch

    /// <summary>
    /// True while the camera coasts after a release instead of following the drag target.
    /// </summary>
    bool _flick;
    bool _inSequence;
    /// <summary>
    /// Reset to 0.25 s on every blocked frame or touch and counted down only while unblocked; while
    /// above zero, releases do not flick and Update does not write the transform.
    /// </summary>
    float _blockNextFlickTimer;
    const float BLOCK_TIMER_DURATION = 0.25f;
    
    #endregion

    #region Private Methods

    /// <summary>
    /// Destroys each preset's instantiated limit collider and detaches from the static touch
    /// events, which would otherwise keep calling this object.
    /// </summary>
    public void OnDestroy () {
        foreach (CameraPreset preset in Presets) {
            preset.Destroy ();
        }

        SimpleTouchManager.MultiTouchBegan  -= SimpleTouch_Began;
        SimpleTouchManager.MultiTouchMoved  -= SimpleTouch_Moved;
        SimpleTouchManager.MultiTouchEnded  -= SimpleTouch_Ended;
    }

    #endregion

    #region Monobehaviour

    void Start () {
        _dragPlane = new Plane(Vector3.up, Vector3.zero);

        foreach (CameraPreset preset in Presets) {
            preset.Initialize ();
        }

        SimpleTouchManager.MultiTouchBegan  += SimpleTouch_Began;
        SimpleTouchManager.MultiTouchMoved  += SimpleTouch_Moved;
        SimpleTouchManager.MultiTouchEnded  += SimpleTouch_Ended;
    }

    public void Update() {
        if (isMovementEnabled) {
            // While blocked, the ground point is recomputed as camera position minus the zoom
            // offset, so resuming input starts from where the camera is instead of jumping.
            if (_inSequence || UIDialogManager.AnyFullscreenShowing()) {
                _flick = false;
                _blockNextFlickTimer = BLOCK_TIMER_DURATION;
                _velocity = Vector3.zero;

                Vector3 dOffset = transform.position - _defaultZoomRot * _zoomPos;
                _dragPos = _destinationPos = dOffset;
            } else {
                _blockNextFlickTimer = Mathf.Max (0.0f, _blockNextFlickTimer - Time.deltaTime);
            }

            // The previous value lets the frame on which a sequence ends be detected, and
            // OnLeaveSequence runs then.
            bool startInSeqeunce = _inSequence;
            if (TaskManager.Instance != null) {
                _inSequence = TaskManager.Instance.IsPlayingSequence;
            }

            if (_inSequence) {
                return;
            }

            if (startInSeqeunce) {
                OnLeaveSequence ();
            }

            if (_flick) {
                UpdateFlick();
            } else {
                UpdateDrag();
            }

            UpdateZoom();

            // Skipped during the short period after blocking ends, leaving the transform where the
            // sequence or dialog put it.
            if (_blockNextFlickTimer <= 0.0f) {
                SetTransformValues();
            }
        }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Sorts presets so the highest zone, task and sub-task come first, then takes the first whose
    /// task is current or completed past its sub-task; if none match, the previous index stays.
    /// </summary>
    public void UpdatePreset() {
        if (isMovementEnabled) {
            Presets.Sort(SortTaskDescending);

            var tasks   = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
                                   
            for (int i = 0; i < Presets.Count; i++) {
                CameraPreset preset     = Presets[i];

                if (tasks.CurrentTasks.Exists(taskKey => taskKey.Equals(preset.TaskValue.Key))) {
                    _currentPresetIndex = i;
                    break;
                } else {
                    // Completed tasks map to a sub-task number; the preset qualifies only when its
                    // own sub-task is strictly lower.
                    if (tasks.CompletedTasks.TryGetValue (preset.TaskValue.Key, out var subTaskId) &&
                        preset.SubTaskValue.SubTask < subTaskId) {
                        _currentPresetIndex = i;
                        break;
                    }
                }
            }

            UpdateCameraDefaults      ();
            SetTransformValues      ();
        }        
    }
    #endregion

    #region Private Methods

    int SortTaskDescending(CameraPreset v1, CameraPreset v2) {
        return SortTask (v1, v2);
    }

    /// <summary>
    /// Returns sortVal when v1 is lower, placing it after v2; e.g. zones 1 and 2 give 1, so zone 2
    /// sorts first.
    /// </summary>
    int SortTask(CameraPreset v1, CameraPreset v2, int sortVal = 1) {

        if (v1.TaskValue.Zone < v2.TaskValue.Zone) {
            return sortVal;
        } else if (v1.TaskValue.Zone == v2.TaskValue.Zone) {
            if (v1.TaskValue.Task < v2.TaskValue.Task) {
                return sortVal;
            } else if (v1.TaskValue.Task == v2.TaskValue.Task) {
                if (v1.SubTaskValue.SubTask < v2.SubTaskValue.SubTask) {
                    return sortVal;
                } else if (v1.SubTaskValue.SubTask == v2.SubTaskValue.SubTask) {
                    return 0;
                }
            }
        }

        return -sortVal;
    }

    void UpdateCameraDefaults() {
        if (isMovementEnabled) {
            CameraPreset preset = CurrentPreset;
            if (preset != null) {
                // With no checkpoint, the current transform becomes the default pose.
                if (preset.DefaultCameraCheckpoint != null) {
                    _defaultRot      = preset.DefaultCameraCheckpoint.transform.rotation;
                    _destinationPos  = preset.DefaultCameraCheckpoint.transform.position;
                } else {
                    _defaultRot     = transform.rotation;
                    _destinationPos = transform.position;
                }
            }

            // Only the yaw is kept, so the zoom offset is not pitched by the base rotation.
            _defaultZoomRot = Quaternion.AngleAxis (_defaultRot.eulerAngles.y, Vector3.up);
            _dragPos         = _destinationPos;
        }
    }

    /// <summary>
    /// Starts a drag or pinch: records the touched world point, moves the drag plane to its height,
    /// rebases the target on the camera's current ground point and saves the pinch baseline.
    /// </summary>
    void SimpleTouch_Began (Touch[] touches) {
        if (isMovementEnabled) {
            if (_inSequence || UIDialogManager.AnyFullscreenShowing()) {
                _flick = false;
                _blockNextFlickTimer = BLOCK_TIMER_DURATION;
                _velocity = Vector3.zero;

                Vector3 dOffset = transform.position - _defaultZoomRot * _zoomPos;
                _dragPos = _destinationPos = dOffset;

                return;
            }

            _flick = false;

            _lastDragPos   = SimpleTouchManager.Instance.HitPosition;
            _dragPlane.SetNormalAndPosition(Vector3.up, _lastDragPos);

            
            Vector3 offset = transform.position - _defaultZoomRot * _zoomPos;
            _destinationPos = offset;
            _dragPos        = offset;

            _velocity = Vector3.zero;

            _pinchStartPercent = _zoomPercentage;
            _pinchStartDistance = FindMultiTouchDistance (touches);
        }
    }

    void SimpleTouch_Moved (Touch[] touches) {
        if (isMovementEnabled) {
            if (_inSequence || UIDialogManager.AnyFullscreenShowing()) {
                _flick = false;
                _blockNextFlickTimer = BLOCK_TIMER_DURATION;
                _velocity = Vector3.zero;

                Vector3 dOffset = transform.position - _defaultZoomRot * _zoomPos;
                _dragPos = _destinationPos = dOffset;

                return;
            }

            if (touches.Length > 1) {
                float distance = FindMultiTouchDistance (touches);
                // E.g. baseline 0.2 at spread 300, PinchZoomDistance 200, spread now 400: 0.2 +
                // 100/200 = 0.7.
                float amount = _pinchStartPercent + (distance - _pinchStartDistance) / PinchZoomDistance;

                _zoomPercentage = Mathf.Clamp01 (amount);

                // At either limit the baseline moves to the current spread and the unclamped
                // amount.
                if (_zoomPercentage <= 0.0f || _zoomPercentage >= 1.0f) {
                    _pinchStartDistance = distance;
                    _pinchStartPercent  = amount;
                }

                return;
            } else {
                // The camera is put at the target first so the ray is cast from there; a hit 2
                // units along +x from the touched point moves the target 2 units along -x, keeping
                // the grabbed point under the finger.
                transform.position = _destinationPos + _defaultZoomRot * _zoomPos;

                Ray ray = SimpleTouchManager.Instance.TouchCam.ScreenPointToRay(SimpleTouchManager.Instance.TouchScreenPosition);
                float distance = 0.0f;

                if(_dragPlane.Raycast(ray, out distance)) {
                    Vector3 hitPoint    = ray.GetPoint(distance);
                    Vector3 dir         = hitPoint - _lastDragPos;
                          
                    _destinationPos -= dir;
                }
            }
        }
    }

    /// <summary>
    /// Starts a flick only when drag velocity is non-zero; during the block period it instead stops
    /// at the current position.
    /// </summary>
    void SimpleTouch_Ended (Touch[] touches) {
        if (isMovementEnabled) {
            if (_inSequence || UIDialogManager.AnyFullscreenShowing()) {
                return;
            }

            if (_velocity.magnitude > 0.0f) {
                if (_blockNextFlickTimer > 0.0f) {
                    _flick = false;
                    _velocity = Vector3.zero;
                    _dragPos = _destinationPos = transform.position;
                    return;
                }

                _flick = true;
            }
        }
    }

    void UpdateDrag () {
        _dragPos = Vector3.SmoothDamp(_dragPos, _destinationPos, ref _velocity, SmoothTime);
    }

    /// <summary>
    /// The speed decays toward zero over FlickSmoothTime while the direction is kept; once it is no
    /// longer positive, the target is set to the current point so dragging does not pull the camera
    /// back.
    /// </summary>
    void UpdateFlick () {
        if (_blockNextFlickTimer <= 0.0f) {
            float velMag = Mathf.SmoothDamp(_velocity.magnitude, 0.0f, ref _flickVelocity, FlickSmoothTime);

            if (velMag > 0.0f) {
                _velocity = _velocity.normalized * velMag;
                _dragPos += _velocity * Time.deltaTime;
            } else {
                _flick = false;
                _destinationPos = _dragPos;
            }
        }
    }

    void UpdateZoom() {
        CameraPreset preset = CurrentPreset;

        if (preset != null) {
            Vector3 position = new Vector3(0.0f, preset.ZoomY.Evaluate(_zoomPercentage), preset.ZoomZ.Evaluate(_zoomPercentage));
            // The tilt angle is the curve value times the percentage; e.g. a curve value of 40 at
            // 0.5 gives 20 degrees about the x axis.
            Quaternion rotation = Quaternion.AngleAxis(preset.ZoomRotation.Evaluate(_zoomPercentage) * _zoomPercentage, Vector3.right);

            _zoomPos = Vector3.SmoothDamp(_zoomPos, position, ref _zoomVelocity, SmoothTime);
            // The blend factor grows with elapsed game time and is clamped to 1 by
            // Quaternion.Lerp.
            _zoomRot = Quaternion.Lerp(_zoomRot, rotation, Time.time * SmoothTime);
        }
    }

    void SetTransformValues () {
        CameraPreset preset = CurrentPreset;

        if (preset != null) {
            _dragPos = preset.FindClosestPointOnBounds (_dragPos);
        }

        // Height is taken from the target, so clamping and smoothing only affect horizontal
        // movement.
        _dragPos.y = _destinationPos.y;

        transform.position  = _dragPos + _defaultZoomRot * _zoomPos;
        transform.rotation  = _defaultRot * _zoomRot;
    }

    /// <summary>
    /// Adopts the pose the sequence left the camera in as the new default and clears the zoom.
    /// </summary>
    void OnLeaveSequence() {
        //Reset everything and redo cameras
        _zoomPercentage = 0.0f;
        _zoomPos        = Vector3.zero;
        _zoomRot        = Quaternion.identity;
        _dragPos        = transform.position;
        _destinationPos = transform.position;
        _defaultRot     = transform.rotation;
        _defaultZoomRot = Quaternion.AngleAxis (_defaultRot.eulerAngles.y, Vector3.up);
    }

    /// <summary>
    /// Diagonal of the box around all touch positions; for two touches it equals the distance
    /// between them, and an empty array gives an infinite result.
    /// </summary>
    float FindMultiTouchDistance(Touch[] touches) {
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        foreach (Touch touch in touches) {
            min.x = System.Math.Min (touch.position.x, min.x);
            min.y = System.Math.Min (touch.position.y, min.y);
            max.x = System.Math.Max (touch.position.x, max.x);
            max.y = System.Math.Max (touch.position.y, max.y);
        }

        return (max - min).magnitude;
    }
    
    #endregion
}

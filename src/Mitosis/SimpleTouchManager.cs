/*
 * Turns mouse or touch input into focus-based events. Callers choose single or multi-touch mode
 * with a static Enable method, which also sets the camera, layer mask and double-tap window;
 * Disable stops processing. Each press raycasts through TouchCam against Mask, and the object it
 * hits becomes Focus. Listeners subscribe to static events that carry the focused object with a
 * world-space drag delta, or the raw touch array. A quick repeat tap on the same object raises
 * TouchDoubleTap, and any exception during Update clears focus.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis {
public class SimpleTouchManager : BaseManager<SimpleTouchManager> {
    /// <summary>
    /// Overwritten by each Began raycast, so it holds the latest hit.
    /// </summary>
    public RaycastHit _raycastHit;
    public enum InputModeType {
        Disabled,
        SingleTouch,
        MultiTouch
    }

    public InputModeType Mode {
        get;
        private set;
    }

    public Camera TouchCam {
        get;
        private set;
    }

    public LayerMask Mask {
        get;
        private set;
    }

    public GameObject Focus {
        get;
        private set;
    }

    public Vector3 HitPosition {
        get;
        private set;
    }

    public Vector3 TouchScreenPosition {
        get;
        private set;
    }

    /// <summary>
    /// The world point under the press at Began; Moved reports the current world point minus this
    /// one.
    /// </summary>
    private Vector3 _origin;
    private Vector3 _delta;

    /// <summary>
    /// Object of the last completed tap; together with _lastTime it detects a double tap.
    /// </summary>
    private GameObject _lastFocus;
    private float _lastTime = -1;
    /// <summary>
    /// Set when a press completed a double tap, so that its release does not open a new tap window.
    /// </summary>
    private bool _doubleTapped = false;

    /// <summary>
    /// The touch count from the previous frame; a change in count starts a new multi-touch Began.
    /// </summary>
    private int _touchCount = 0;
    /// <summary>
    /// fingerId of the finger tracked during multi-touch Moved.
    /// </summary>
    private int _firstTouchID = 0;

    /// <summary>
    /// The most seconds allowed between a release and the next press on the same object for a
    /// double tap.
    /// </summary>
    private float _doubleTapThreshold = 1;

    public SimpleTouchManager() {
        Mode = InputModeType.Disabled;
        Focus = null;
    }
    
    protected override void CustomDispose() {
        Disable();
    }

    public static event System.Action<UnityEngine.GameObject> TouchBegan;

    public static event System.Action<UnityEngine.GameObject, UnityEngine.Vector3> TouchMoved;

    public static event System.Action<UnityEngine.GameObject, UnityEngine.Vector3> TouchEnded;

    public static event System.Action<UnityEngine.GameObject> TouchCancelled;

    public static event System.Action<UnityEngine.GameObject> TouchDoubleTap;

    public static event System.Action<UnityEngine.Touch[]> MultiTouchBegan;

    public static event System.Action<UnityEngine.Touch[]> MultiTouchMoved;

    public static event System.Action<UnityEngine.Touch[]> MultiTouchEnded;

    /// <summary>
    /// Only the mode changes; Focus and the tap history are kept.
    /// </summary>
    public static void Disable() {
        BaseManager<SimpleTouchManager>.Instance.Mode = InputModeType.Disabled;
    }

    /// <summary>
    /// Replaces any active mode, then sets camera, mask and threshold; the int mask converts
    /// implicitly to LayerMask.
    /// </summary>
    public static void EnableSingleTouchMode(Camera camera, int layerMask, float doubleTapThreshold) {
        if (BaseManager<SimpleTouchManager>.Instance.Mode != SimpleTouchManager.InputModeType.Disabled) Disable();

        BaseManager<SimpleTouchManager>.Instance.Mode = InputModeType.SingleTouch;
        BaseManager<SimpleTouchManager>.Instance.TouchCam = camera;
        BaseManager<SimpleTouchManager>.Instance.Mask = layerMask;
        BaseManager<SimpleTouchManager>.Instance._doubleTapThreshold = doubleTapThreshold;
    }

    public static void EnableMultiTouchMode(Camera camera, int layerMask, float doubleTapThreshold) {
        if (BaseManager<SimpleTouchManager>.Instance.Mode != InputModeType.Disabled) Disable();

        BaseManager<SimpleTouchManager>.Instance.Mode = InputModeType.MultiTouch;
        BaseManager<SimpleTouchManager>.Instance.TouchCam = camera;
        BaseManager<SimpleTouchManager>.Instance.Mask = layerMask;
        BaseManager<SimpleTouchManager>.Instance._doubleTapThreshold = doubleTapThreshold;
    }

    /// <summary>
    /// Drops the focus and the double-tap history, so later Moved and Ended phases raise nothing
    /// until the next Began raycast hits.
    /// </summary>
    public static void AbortTouch() {
        if (BaseManager<SimpleTouchManager>.Instance != null) {
            BaseManager<SimpleTouchManager>.Instance.Focus = null;
            BaseManager<SimpleTouchManager>.Instance._lastFocus = null;
        }
    }

    private void Update() {
        // Exceptions from the handlers or from event listeners are swallowed, and they end the
        // current interaction through AbortTouch.
        try {
            switch (Mode) {
            case InputModeType.Disabled:
                break;
            case InputModeType.SingleTouch:
                UpdateSingleTouch();
                break;
            case InputModeType.MultiTouch:
                UpdateMultiTouch();
                break;
            }
        }
        catch {
            AbortTouch();
        }
    }

    private void UpdateSingleTouch() {
        Vector3 screenpoint = Input.mousePosition;
        // Depth is the negated local z of the camera, so ScreenToWorldPoint lands on z=0 for a
        // camera at negative z with no parent offset.
        screenpoint.z = -TouchCam.transform.localPosition.z;
        
        // The press frame raises Began and then Moved, because GetMouseButton is also true on that
        // frame; the release frame raises only Ended.
        if (Input.GetMouseButtonDown(0)) {
            HandleSingleTouch(screenpoint, TouchPhase.Began);
        }
        
        if (Input.GetMouseButton(0)) {
            HandleSingleTouch(screenpoint, TouchPhase.Moved);
        }
        
        if (Input.GetMouseButtonUp(0)) {
            HandleSingleTouch(screenpoint, TouchPhase.Ended);
        }
    }

    private void UpdateMultiTouch() {
        // Skip processing if no input
        if (Input.touches.Length <= 0) {
            if (_touchCount > 0) {
                // Touch Ended
                HandleMultiTouch(null, TouchPhase.Ended);
            }
            _touchCount = 0;
            
            return;
        }
        
        int oldTouchCount = _touchCount;
        _touchCount = Input.touches.Length;

        // The same count as last frame counts as movement; any change in count while some touches
        // remain restarts the interaction as Began.
        if (_touchCount == oldTouchCount) {
            HandleMultiTouch(Input.touches, TouchPhase.Moved);
            return;
        }

        HandleMultiTouch(Input.touches, TouchPhase.Began);
    }

    private void HandleSingleTouch(Vector3 screenpoint, TouchPhase touchPhase) {
        var buttons = FindObjectsOfType<Button>();

        TouchScreenPosition = screenpoint;

        switch (touchPhase) {
        case TouchPhase.Began:
            
            // A new press while focus is still held means no Ended arrived, so listeners get
            // TouchCancelled for the old object first.
            if (Focus != null) { // Switching focus, clean up old interaction
                if (TouchCancelled != null) {
                    TouchCancelled(Focus);
                }
                
                Focus = null;
            }

            // Limited to the camera's far clip distance and Mask; on a miss Focus stays null, and
            // later phases raise nothing.
            if (Physics.Raycast(TouchCam.ScreenPointToRay(TouchScreenPosition), out _raycastHit, TouchCam.farClipPlane, Mask)) {

                HitPosition = _raycastHit.point;

                Focus = _raycastHit.transform.gameObject;

                _origin = TouchCam.ScreenToWorldPoint(TouchScreenPosition);

                // With a threshold of 1: a release on A at 5.0 and a press on A at 5.6 differ by
                // 0.6, so TouchDoubleTap fires instead of TouchBegan.
                if (_lastFocus == Focus && Time.time - _lastTime < _doubleTapThreshold) {
                    if (TouchDoubleTap != null) {
                        TouchDoubleTap(Focus);
                    }
                    
                    // Clearing the history keeps a third press from pairing with this one.
                    _lastFocus = null;
                    _lastTime = 0;
                    _doubleTapped = true;

                    Debug.Log("# " + Focus.name);
                }
                else {
                    _doubleTapped = false;
                    Debug.Log("^ " + Focus.name);

                    if (TouchBegan != null) {
                        TouchBegan(Focus);
                    }
                }

            }
            break;
        case TouchPhase.Moved:
            if (Focus != null) {
                // An offset from the press point, recomputed each frame, so it is not a per-frame
                // step.
                _delta = TouchCam.ScreenToWorldPoint(TouchScreenPosition);
                _delta -= _origin;

                if (TouchMoved != null) {
                    TouchMoved(Focus, _delta);
                }
            }
            break;
        case TouchPhase.Ended:
            if (Focus != null) {
                if (TouchEnded != null) {
                    // Passes the delta stored by the last Moved instead of computing a fresh one.
                    TouchEnded(Focus, _delta);
                }
                
                // A release that follows a double tap leaves the history cleared; any other
                // release records this object and time as a possible first tap.
                if (!_doubleTapped) {
                    _lastFocus = Focus;
                    _lastTime = Time.time;
                }
                
                Focus = null;
            }
            break;
        }
    }



    private void HandleMultiTouch(Touch[] touches, TouchPhase touchPhase) {
        switch (touchPhase) {
        case TouchPhase.Began:
            // Save the original touch for any subsequent touches
            _firstTouchID = touches[0].fingerId;
            TouchScreenPosition = new Vector3(touches[0].position.x, touches[0].position.y, -TouchCam.transform.localPosition.z);
                
            // Unlike single mode, the old focus is not cancelled first, so a missed raycast keeps
            // the previous Focus and raises no MultiTouchBegan.
            if (Physics.Raycast(TouchCam.ScreenPointToRay(TouchScreenPosition), out _raycastHit, TouchCam.farClipPlane, Mask)) {
                HitPosition = _raycastHit.point;
                Focus = _raycastHit.transform.gameObject;

                _origin = TouchCam.ScreenToWorldPoint(TouchScreenPosition);
                    
                if (MultiTouchBegan != null) {
                    MultiTouchBegan(touches);
                }
            }
            break;
                
        case TouchPhase.Moved:
            if (Focus != null) {
                // Grab the specific finger with the matching fingerID that was responsible for the original touch.
                bool didFindFirstTouch = false;

                foreach (Touch thisTouch in touches) {
                    if (thisTouch.fingerId == _firstTouchID) {
                        didFindFirstTouch = true;
                        TouchScreenPosition = new Vector3(thisTouch.position.x, thisTouch.position.y, -TouchCam.transform.localPosition.z);
                        break;
                    }
                }
                    
                // Failed to find the first touch, which is a valid way in which to continue this interaction...
                // Fingers are low-atomicity, so the dispatch can lag by a frame and cause this scenario
                if (!didFindFirstTouch) {
                    // just grab the first touch instead...
                    _firstTouchID = touches[0].fingerId;
                    TouchScreenPosition = new Vector3(touches[0].position.x, touches[0].position.y, -TouchCam.transform.localPosition.z);
                }
                    
                // TouchScreenPosition follows the tracked finger, but no world delta is computed
                // here; listeners get only the raw touches.
                if (MultiTouchMoved != null) {
                    MultiTouchMoved(touches);
                }
            }
            break;
                
        case TouchPhase.Ended:
            if (Focus != null) {
                // UpdateMultiTouch passes null for Ended, so these listeners receive a null array.
                if (MultiTouchEnded != null) {
                    MultiTouchEnded(touches);
                }
                
                // Simple way to handle double tap for multitouch without needing to wait for touch count to drop back to 0
                if (_lastFocus == Focus && Time.time - _lastTime < _doubleTapThreshold) {
                    if (TouchDoubleTap != null) {
                        TouchDoubleTap(Focus);
                    }
                    
                    _lastFocus = null;
                    _lastTime = 0;
                }
                else {
                    _lastFocus = Focus;
                    _lastTime = Time.time;
                }
                    
                Focus = null;
            }
            break;
        }
    }
}
}

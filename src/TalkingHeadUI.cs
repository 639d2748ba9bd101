using System;
using System.Linq;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine;

/// <summary>
/// Holds the state for fading and scaling a speaking character between talking and silent; starts
/// in the talking state, so the first call with true does nothing.
/// </summary>
public class TalkingHeadUI
{
  public string CurrentPose = string.Empty;
  public TalkingHeadUIModel Model;
  public GameObject CharacterObject;
  public Animator CharacterAnimator;
  public Transform AnchorTransform;
  public GameObject UIObject;
  public Animator UIAnimator;
  public bool TransitionTo = true;
  public bool UIExtended;
  private bool _isTalking = true;
  private EasingUtil.Envelope _transitionEnvelope;
  private float _currentTime;
  private UpdateableAction _updateAction;

  // Pose transition material color lerp
  private Renderer[] _characterRenderers;
  private Color _startingColor;
  private Color _endingColor;
  private Vector3 _startingScale;
  private Vector3 _endingScale;

  /// <summary>
  /// Stops any running ease, leaving color and scale wherever the last frame put them.
  /// </summary>
  public void Reset()
  {
    if (_updateAction != null)
    {
      Updater.RemoveAction(_updateAction);
    }
    _updateAction = null;
  }

  // This happens when the head state changes. There is a material color easing time from
  // full lit to faded over the transition time.
  public void SetTalkingState(bool isTalking, float fadedScaleValue, Color fadedColor, float transitionTime)
  {
    // This is only called to transition to the different states. If the state is the same as it was before,
    // then there is no reason to do anything.
    if (_isTalking != isTalking)
    {
      // Reverse the state flag for the head.
      _isTalking = !_isTalking;

      // Initialize the values needed for color and scale.
      if (_isTalking)
      {
        // Talking eases from the faded look back to full white at unit scale.
        _startingColor = fadedColor;
        _endingColor = Color.white;

        _startingScale = new Vector3(fadedScaleValue, fadedScaleValue, fadedScaleValue);
        _endingScale = new Vector3(1.0f, 1.0f, 1.0f);
      }
      else
      {
        _startingColor = Color.white;
        _endingColor = fadedColor;

        _startingScale = Vector3.one;
        _endingScale = new Vector3(fadedScaleValue, fadedScaleValue, fadedScaleValue);
      }

      // Create the envelope for the transition.
      _transitionEnvelope = new EasingUtil.Envelope(EasingUtil.Type.InOutQuad, 0d, 1d,
        transitionTime);
      // Restarting the clock means a state flip mid-ease begins again from the new start values
      // rather than the current ones.
      _currentTime = 0.0f;

      // Add the update function to the updater if it isn't already there.
      if (_updateAction == null)
      {
        // Only one update action is kept, so repeated flips reuse the running OnEase instead of
        // stacking callbacks.
        _updateAction = Updater.ExecuteUntilRemoved(OnEase);
      }

      // Share the renderers so we can set the material colors.
      _characterRenderers = CharacterObject.GetComponentsInChildren<Renderer>();
    }
  }

  private void OnEase()
  {
    // Defaults to 1 so the final frame snaps exactly to the end color and scale.
    float pointInTime = 1.0f;

    _currentTime += Time.deltaTime;
    // With a zero transition time the first frame removes the action and applies the end values at
    // once.
    if (_currentTime >= _transitionEnvelope.Duration)
    {
      // Once we have reached the end of the transition we are done.
      Updater.RemoveAction(_updateAction);
      _updateAction = null;
    }
    else
    {
      // We are still easing so update the transition amount.
      pointInTime = Math.Min(1.0f, (float)_transitionEnvelope.Process(_currentTime));
    }

    // Linear blend by the eased amount; at 0.5 from white to a faded color of 0.5 gray this gives
    // 0.75 gray.
    Color currentColor = _startingColor + ((_endingColor - _startingColor) * pointInTime);
    Vector3 currentScale = _startingScale + ((_endingScale - _startingScale) * pointInTime);

    // Set the current color for each material that the renderer is using.
    foreach (Renderer renderer in _characterRenderers)
    {
      // Renderer.materials returns per-renderer instances, so tinting here does not change the
      // shared material assets.
      foreach (Material material in renderer.materials)
      {
        material.SetColor("_Color", currentColor);
      }
    }

    // Set the current scale for the character.
    CharacterObject.transform.localScale = currentScale;
  }
}

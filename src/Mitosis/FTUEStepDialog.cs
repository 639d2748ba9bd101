/*
 * Plays a step-by-step animated overlay. Construct instantiates the prefab named by an FTUEModel,
 * and each PlayNextStep call with the same model key fires the animator trigger for the next step,
 * or Outro after the last one. An AnimationCallback behaviour on that animator reports when a step
 * or the outro finishes. Clicks advance only while nothing animates, and only when the current
 * step has no blockers or moves, or the steps have run out. DynamicFTUEObject lets the current
 * step move or scale objects in the prefab, and FakeFTUEDialog drives the same flow from a scene
 * animator.
 */
using Mitosis;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mitosis
{
  /// <summary>
  /// Every entry whose StepIndex equals the given index is changed, so several objects can share
  /// one step; an index with no entries changes nothing.
  /// </summary>
  public class DynamicFTUEObject : MonoBehaviour
  {
    [System.Serializable]
    public struct DynamicObjectModel
    {
      public int StepIndex;
      public GameObject DynamicObject;
    }

    public DynamicObjectModel[] ObjectsToPosition;
    public DynamicObjectModel[] ObjectsToScale;

    public void PositionObjects(int maskIndex, Vector3 objPos)
    {
      // loop through all objects to position
      foreach (var objToPos in ObjectsToPosition)
      {
        // if the objToPos has the same maskIndex as the passed in mask index
        if (objToPos.StepIndex == maskIndex)
        {
          // set the objectPosition
          objToPos.DynamicObject.transform.position = objPos;
        }
      }
    }

    public void ScaleObjects(int maskIndex, Vector3 objScale)
    {
      // loop through all objects to scale
      foreach (var objToScale in ObjectsToScale)
      {
        // if the objToScale has the same maskIndex as the passed in mask index
        if (objToScale.StepIndex == maskIndex)
        {
          // Set the scale for the object model.
          objToScale.DynamicObject.transform.localScale = objScale;
        }
      }
    }
  }
}

namespace Mitosis
{
  public class FTUEStepDialog : OverlayUIDialog
  {
    protected FTUEModel _model;
    protected Animator _objAnimator;
    /// <summary>
    /// Index of the step currently shown: 0 after show, and incremented by each PlayNextStep.
    /// </summary>
    int _stepNumber;
    /// <summary>
    /// True from a step or outro trigger onwards; only Construct and OnAnimationDone set it back to
    /// false.
    /// </summary>
    bool isAnimating = false;
    System.Action _onStepComplete;
    GameObject _instance;

    /// <summary>
    /// Set once the outro ends or is skipped, so a later click does not run OnOutroDone again.
    /// </summary>
    bool hasCompletedOutro = false;

    /// <summary>
    /// Override this so we can set the naming convention for the mask dialogs.
    /// </summary>
    /// <param name="data"></param>
    public override void Construct(object[] data)
    {
      isAnimating = false;
      // data[0] must be an FTUEModel. The Animator is taken from the root of the instantiated
      // prefab, and without one, steps never advance.
      _model         = data[0] as FTUEModel;
      GameObject obj = AssetManager.LoadAsset(_model.DialogData.BundleID, _model.DialogData.AssetName);
      _instance      = Instantiate(obj, transform, false);
      _objAnimator   = _instance.GetComponent<Animator>();
      hasCompletedOutro = false;
    }

    protected override void InternalShowDialog()
    {
      if (_objAnimator)
      {
        _stepNumber = 0;
        hasCompletedOutro = false;
      }
    }

    protected override void InternalCloseDialog()
    {
      // Both handlers are removed because either may still be subscribed if the dialog closes
      // mid-animation; removing a handler that is absent does nothing.
      if (_objAnimator)
      {
        AnimationCallback callback = _objAnimator.GetBehaviour<AnimationCallback>();
        if (callback != null)
        {
          callback.OnAnimationComplete -= OnAnimationDone;
          callback.OnAnimationComplete -= OnOutroDone;
        }
      }

      DestroyObject(_instance);

      _objAnimator = null;
      _model       = null;
      _stepNumber  = 0;
    }

    public bool PlayNextStep(FTUEModel model, System.Action completeCallback = null)
    {
      // A model with another key is ignored and false is returned, so callers can tell whether
      // this dialog owns that model.
      if (model.Key == _model.Key)
      {
        Transform parentTransform = this.gameObject.transform.parent;
        // Detaching and re-attaching to the same parent puts this dialog last among its siblings,
        // so it draws above them.
        this.gameObject.transform.SetParent(null);
        this.gameObject.transform.SetParent(parentTransform);

        if (_objAnimator)
        {
          _stepNumber++;
          // Example: with three steps, the first two calls move _stepNumber to 1 and 2 and fire
          // Step1 and Step2; the third reaches 3 and plays the outro.
          if (_stepNumber < _model.StepsData.Count)
          {
            isAnimating = true;

            // The exit sound belongs to the step being left, hence the index _stepNumber - 1.
            if (_model.StepsData[_stepNumber - 1].OnExitSFXKey != string.Empty)
            {
              GenericAudioPlayer.PlaySFX(_model.StepsData[_stepNumber - 1].OnExitSFXKey);
            }

            // Only one completion callback is held, and a newer step replaces it.
            _onStepComplete = completeCallback;
            // Subscribed for each step and removed in OnAnimationDone, so each step's completion
            // calls back once.
            _objAnimator.GetBehaviour<AnimationCallback>().OnAnimationComplete += OnAnimationDone;
            _objAnimator.SetTrigger(string.Format("Step{0}", _stepNumber));
          }
          else
          {
            isAnimating = true;
            if (_stepNumber < _model.StepsData.Count && _model.StepsData[_stepNumber - 1].OnExitSFXKey != string.Empty)
            {
              GenericAudioPlayer.PlaySFX(_model.StepsData[_stepNumber - 1].OnExitSFXKey);
            }

            // update the global data to mark this ftue as complete.
            GlobalGameDataManager.MarkFTUEComplete(_model.Key);

            // This subscription is removed by OnOutroDone or InternalCloseDialog.
            _objAnimator.GetBehaviour<AnimationCallback>().OnAnimationComplete += OnOutroDone;
            _objAnimator.SetTrigger("Outro");
          }
        }
        return true;
      }
      return false;
    }

    public FTUEModel.FTUEDialogStepModel GetStepMatches()
    {
      // Past the last step, a blank step model is returned instead of indexing out of range.
      return _model.StepsData.Count > _stepNumber ? _model.StepsData[_stepNumber] : new FTUEModel.FTUEDialogStepModel();
    }

    public void OnAnimationDone()
    {
      isAnimating = false;
      _objAnimator.GetBehaviour<AnimationCallback>().OnAnimationComplete -= OnAnimationDone;
      if (_onStepComplete != null)
      {
        _onStepComplete();
      }
      _onStepComplete = null;
    }

    public void OnOutroDone()
    {
      // Set first, so a click during closing does not reach this method again.
      hasCompletedOutro = true;

      if (_objAnimator)
      {
        AnimationCallback callback = _objAnimator.GetBehaviour<AnimationCallback>();

        if (callback != null)
        {
          callback.OnAnimationComplete -= OnOutroDone;
          callback.OnAnimationComplete -= OnAnimationDone;
        }
      }

      UIDialogManager.CloseDialog(DialogKey);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
      // Clicks cannot advance while a step is animating.
      if (!isAnimating)
      {
        // If we have no steps data, or the value is null, we automatically advance to the next step.
        if (  _model.StepsData == null ||
              (_model.StepsData != null && _model.StepsData.Count == 0) ||
              (_model.StepsData != null && _model.StepsData.Count <= _stepNumber))
        {
          PlayNextStep(_model);
          return;
        }

        // If there are no blockers on the page, automatically advance to the next step.
        FTUEModel.FTUEDialogStepModel currentStep = _model.StepsData[_stepNumber];

        // Steps with blockers or required moves are never advanced by a click.
        if (!currentStep.HasBlockers && currentStep.Moves.Count == 0)
        {
          PlayNextStep(_model);
        }
      }

      // If we are on the outro, and we click again, we want the screen to come off.
      if (!hasCompletedOutro && IsOnOutro())
      {
        // A click while the Outro state plays ends it early and closes the dialog.
        OnOutroDone();
      }
     }

    public bool IsOnOutro()
    {
      bool answer = false;

      if (_objAnimator)
      {
        // Checks only animator layer 0 for a state named Outro.
        answer = _objAnimator.GetCurrentAnimatorStateInfo(0).IsName("Outro");
      }

      return answer;
    }

    public void SetDynamicObjectPosition(Vector3 objPos)
    {
      DynamicFTUEObject dynamicFTUEObject = _instance.GetComponent<DynamicFTUEObject>();
      if (dynamicFTUEObject != null)
      {
        // Uses the current step as the StepIndex filter; if the prefab root has no
        // DynamicFTUEObject, nothing happens.
        dynamicFTUEObject.PositionObjects(_stepNumber, objPos);
      }
    }

    public void SetDynamicObjectScale(Vector3 objScale)
    {
      DynamicFTUEObject dynamicFTUEObject = _instance.GetComponent<DynamicFTUEObject>();
      if (dynamicFTUEObject != null)
      {
        dynamicFTUEObject.ScaleObjects(_stepNumber, objScale);
      }
    }
  }

  /// <summary>
  /// Builds an in-memory model with FTUESteps blank steps, each with the same exit sound, and uses
  /// an animator set in the scene instead of loading a prefab. Its show and close do nothing, so
  /// the step count is not reset and no instance is destroyed. Its empty Key is what
  /// MarkFTUEComplete receives after the last step.
  /// </summary>
  public class FakeFTUEDialog : FTUEStepDialog
  {
    public int FTUESteps;
    public Animator StepAnimator;

    public override void Construct()
    {
      FTUEModel model = new FTUEModel();
      model.Key = string.Empty;
      model.FTUEPrerequisites = new System.Collections.Generic.List<string>();
      model.LevelRequirement = 0;
      model.StepsData = new System.Collections.Generic.List<FTUEModel.FTUEDialogStepModel>();
      model.DialogData = new FTUEItemModel();
      model.DialogData.BundleID = string.Empty;
      model.DialogData.AssetName = string.Empty;

      for (int i = 0; i < FTUESteps; i++)
      {
        FTUEModel.FTUEDialogStepModel stepModel = new FTUEModel.FTUEDialogStepModel();
        stepModel.OnExitSFXKey = "SFX_FTUE_Advance";
        model.StepsData.Add(stepModel);
      }

      _model = model;
      _objAnimator = StepAnimator;
    }

    protected override void InternalShowDialog()
    {

    }

    protected override void InternalCloseDialog()
    {

    }
  }
}

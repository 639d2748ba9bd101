/*
 * Plays an animation on a scene object's Animator and reports completion through BaseAction.
 * Internal_PlayAction fetches the target asset and wraps the animator's controller in an
 * AnimatorOverrideController. It then asks the object's ZoneObjectView to load the requested clip
 * into that controller, raises the layer weight and fires the trigger. A blocking animation
 * registers OnAnimationComplete with the animator's AnimationCallback behaviour and waits for it;
 * every other path completes at once. _pendingAnimCount tracks whether such a wait is outstanding.
 */
using Mitosis.DecoratorMetaGame;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationAction : BaseAction
{
    /// <summary>
    /// Raised once per play when a blocking callback is registered and lowered in
    /// OnAnimationComplete, so it is zero or one.
    /// </summary>
    private int _pendingAnimCount = 0;
    /// <summary>
    /// Result of Animator.GetLayerIndex; -1 means the named layer was not found, and then layer
    /// weights are left untouched.
    /// </summary>
    private int _layerIndex = -1;

    public AnimationAction(DecoratorMetaSceneSequenceAnimationActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        base.Internal_PlayAction();

        var animData = (_data as DecoratorMetaSceneSequenceAnimationActionModel);

        // Reset so a replayed instance can complete again; BaseAction only fires ActionComplete
        // while the toggle reads false.
        GetToggle().SetValue(false);
        _pendingAnimCount = 0;

        GameObject asset = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(
            animData.TargetObjectKey);

        // Unity's bool conversion also treats a destroyed object as missing; with no asset the
        // action completes immediately.
        if (!asset) {
            OnActionComplete();
            return;
        }

        var zoneobj = asset.GetComponent<ZoneObjectView>();
        Animator animator = zoneobj.Animator;
        if (animator != null)
        {
            var overrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);
            _layerIndex = animator.GetLayerIndex(animData.AnimationLayer);

            // "Save" the default clips from the base runtime controller
            var clipNames = new List<string>();
            foreach (var clip in overrideController.animationClips)
            {
                clipNames.Add(clip.name);
            }
            var clipNamesArr = clipNames.ToArray();

            // Override the clips from the base with the default animation clips from the animator
            for (int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; ++i)
            {
                // Pairs clip i of the animator's controller with name i of the override
                // controller, which presumes both arrays list the same clips in the same order and
                // length.
                var clip = animator.runtimeAnimatorController.animationClips[i];
                overrideController[clipNamesArr[i]] = clip;
            }

            bool animSelectionSuccess = false;

            // Next, hunt for an animation chosen from a table and override that as well
            var animationSelector = zoneobj.GetComponent<ZoneObjectView>();
            if (animationSelector != null)
            {
                // The override controller is assigned back to the animator even when LoadAnimation
                // reports failure.
                animSelectionSuccess = animationSelector.LoadAnimation(animData.AssetKey, animData.AnimationKey, overrideController);

                // assign the new controller back to the animator
                animator.runtimeAnimatorController = overrideController;
            }

            // On failure nothing is set up and _pendingAnimCount stays 0, so the check at the end
            // of this method completes the action.
            if (animSelectionSuccess)
            {
                AnimationCallback animCallback = animator.GetBehaviour<AnimationCallback>();
                // Blocking needs both the flag and an AnimationCallback behaviour; without the
                // behaviour the action completes without waiting.
                if (animCallback != null && animData.isBlocking)
                {
                    ++_pendingAnimCount;
                    animCallback.CallbackRequested = true;
                    animCallback.CallbackFunc = OnAnimationComplete;
                    animCallback.StateName = animData.AnimationStateName;
                }

                if (_layerIndex != -1)
                {
                    animator.SetLayerWeight(_layerIndex, 1.0f);
                }

                if (animData.TriggerKey != string.Empty)
                {
                    animator.SetTrigger(animData.TriggerKey);
                }
            }
        }
        else
        {
            OnActionComplete();
        }

        // Also reached after the no-animator branch, which already called OnActionComplete;
        // BaseAction's toggle check lets ActionComplete fire only once.
        if (_pendingAnimCount == 0)
        {
            OnActionComplete();
        }
    }

    /// <summary>
    /// Completion path for an object driven by a legacy Animation component: it unsubscribes,
    /// removes both components, then completes.
    /// </summary>
    public void OnAnimationClipComplete(GameObject go)
    {
        go.GetComponent<AnimationCompleteEvent>().OnComplete -= OnAnimationClipComplete;
        UnityEngine.Object.Destroy(go.GetComponent<UnityEngine.Animation>());
        UnityEngine.Object.Destroy(go.GetComponent<AnimationCompleteEvent>());

        OnActionComplete();
    }

    /// <summary>
    /// Invoked through the CallbackFunc set during play. Clearing the behaviour's fields stops the
    /// same AnimationCallback from reporting to this action again; the layer weight drops back to 0
    /// only when ResetLayerWeight is set.
    /// </summary>
    public void OnAnimationComplete(Animator animator)
    {
        var animData = (_data as DecoratorMetaSceneSequenceAnimationActionModel);
        if (_layerIndex != -1 && animData.ResetLayerWeight)
        {
            animator.SetLayerWeight(_layerIndex, 0.0f);
        }

        var animCallback = animator.GetBehaviour<AnimationCallback>();
        if (animCallback != null)
        {
            --_pendingAnimCount;
            animCallback.CallbackRequested = false;
            animCallback.CallbackFunc = null;
            animCallback.StateName = string.Empty;
        }

        OnActionComplete();
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }

}

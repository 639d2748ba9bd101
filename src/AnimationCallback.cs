/*
 * Tracks Animator state transitions across all AnimationCallback behaviours on one controller, so
 * code can run once when a named state finishes or when an exit cycle completes. Each instance
 * reads and writes the other instances' fields through GetBehaviours, so StateName,
 * stateExitComplete and stateHash act as shared state. An entry into a state whose hash matches a
 * StateName marks the receiving behaviour as started, and its next OnStateExit runs one pending
 * CallbackFunc. Other exits alternate: the first sets stateExitComplete everywhere, the next entry
 * stamps stateHash, and the following exit clears both and raises OnAnimationComplete on every
 * behaviour.
 */
using UnityEngine;
using System;

public class AnimationCallback : StateMachineBehaviour
{
    /// <summary>
    /// One-shot: OnStateExit invokes the first non-null CallbackFunc it finds among all behaviours
    /// and then sets it back to null.
    /// </summary>
    public Action<Animator> CallbackFunc;
    public bool CallbackRequested = false;

    /// <summary>
    /// Compared through Animator.StringToHash with the entered state's short name hash, and cleared
    /// once it matches, so each assignment triggers at most once.
    /// </summary>
    public string StateName = string.Empty;

    public event Action OnAnimationComplete;

    private bool stateExitComplete = false;
    /// <summary>
    /// Set to the animator's GetHashCode on a state entry that follows a first exit; 0 means not
    /// stamped.
    /// </summary>
    private int stateHash = 0;
    private bool hasStarted = false;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationCallback[] callbacks = animator.GetBehaviours<AnimationCallback>();
        foreach (AnimationCallback behavior in callbacks)
        {
            if (behavior.StateName != string.Empty)
            {
                int hashName = Animator.StringToHash(behavior.StateName);
                if (hashName == stateInfo.shortNameHash)
                {
                    hasStarted = true; // If the state that caused this call back started, make a note of this
                    // Clearing the name stops a later entry into the same state from marking
                    // another start.
                    behavior.StateName = string.Empty;
                }
            }
        }

        if (stateExitComplete == true)
        {
            foreach (AnimationCallback behavior in callbacks)
            {
                behavior.stateHash = animator.GetHashCode();
            }
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (hasStarted == true)
        {
            hasStarted = false;
            AnimationCallback[] callbacks = animator.GetBehaviours<AnimationCallback>();

            foreach (AnimationCallback behavior in callbacks)
            {
                if (behavior.CallbackFunc != null)
                {
                    behavior.CallbackFunc.Invoke(animator);
                    behavior.CallbackFunc = null;
                    // The break limits each started exit to one callback, even when several
                    // behaviours hold one.
                    break;
                }
            }
        }
        else
        {
            AnimationCallback[] callbacks = animator.GetBehaviours<AnimationCallback>();
            if (stateExitComplete == false)
            {
                foreach (AnimationCallback behavior in callbacks)
                {
                    behavior.stateExitComplete = true;
                }
            }
            else
            {
                // Check to see if the controller has changed
                foreach (AnimationCallback behavior in callbacks)
                {
                    // If the state has changed to a new state machine (as in out CPR state machines), we are interested
                    if (behavior.stateHash == animator.GetHashCode())
                    {
                        // Reset this do not run again.
                        foreach (AnimationCallback behaviorReset in callbacks)
                        {
                            // Zeroing every stateHash here stops later passes of the outer loop
                            // from matching again, unless the animator's hash code is itself 0.
                            behaviorReset.stateExitComplete = false;
                            behaviorReset.stateHash = 0; // Point to the empty state

                            if (behaviorReset.OnAnimationComplete != null)
                            {
                                behaviorReset.OnAnimationComplete();
                            }
                            
                        }
                    }
                }
            }
        }
    }

    override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateMachineEnter(animator, stateMachinePathHash, controller);
    }
    override public void OnStateMachineExit(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateMachineEnter(animator, stateMachinePathHash, controller);
    }
}

/*
 * Lets code react to an Animator state being entered or exited. Each behaviour acts only on the
 * event chosen in CallbackEvent: it runs its registered CallbackFunc and then clears it, making
 * the callback one-shot, and reports its key and event to the static OnAnyAnimationStateChange
 * listener. TryRegisterCallback gives a callback to every behaviour on the animator whose key
 * matches and reports whether any matched.
 */
using System;
using UnityEngine;

public class OnStateChangeCallback : StateMachineBehaviour
{
	public enum StateChangeEvent
	{
		OnEnter,
		OnExit
	}

	public static Action<string, StateChangeEvent> OnAnyAnimationStateChange;
	public StateChangeEvent CallbackEvent;
	public Action CallbackFunc;
	public string CallbackKey = string.Empty;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (CallbackEvent == StateChangeEvent.OnEnter)
		{
			// A behaviour with an empty key never runs its CallbackFunc, but it still reports to
			// the static listener.
			if (!String.IsNullOrEmpty(CallbackKey) && CallbackFunc != null)
			{
				CallbackFunc();
				CallbackFunc = null;
			}
			
			if (OnAnyAnimationStateChange != null)
			{
				OnAnyAnimationStateChange(CallbackKey, CallbackEvent);
			}
		}
	}
		
	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (CallbackEvent == StateChangeEvent.OnExit)
		{
			if (!String.IsNullOrEmpty(CallbackKey) && CallbackFunc != null)
			{
				CallbackFunc();
				CallbackFunc = null;
			}
			
			if (OnAnyAnimationStateChange != null)
			{
				OnAnyAnimationStateChange(CallbackKey, CallbackEvent);
			}
		}
	}

	public bool IsKey(string key)
	{
		return CallbackKey.Equals(key);
	}
		
	public static bool TryRegisterCallback(Animator animator, string key, Action callback)
	{
		bool success = false;
		OnStateChangeCallback[] callbackList = animator.GetBehaviours<OnStateChangeCallback>();
		if (callbackList.Length > 0)
		{
			foreach (OnStateChangeCallback callbackBehaviour in callbackList)
			{
				if (callbackBehaviour.IsKey(key))
				{
					callbackBehaviour.CallbackFunc = callback;
					success = true;
				}
			}
		}

		return success;
	}
}

using UnityEngine;
using System;

/// <summary>
/// Relays an animation event so code can learn when a clip ends; the GameObject argument comes from
/// the event setup.
/// </summary>
public class AnimationCompleteEvent : MonoBehaviour
{
    public event Action<GameObject> OnComplete;

    // cannot find a way for event to come from animator so added here and called in editor, data is not used in example
    public void OnAnimationComplete(GameObject go)
    {
        if (OnComplete != null)
        {
            OnComplete(go);
        }
    }
}

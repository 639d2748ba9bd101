/*
 * Shows one subtask checkmark and, when asked, plays its check animation and reports when that
 * ends. Initialize sets a trigger on the attached Animator. Only the animated path subscribes
 * OnAnimComplete to the Animator's AnimationCallback behaviour, and OnAnimComplete unsubscribes
 * before it runs the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace MiderelGameCore
{
    public class SubtaskToggle : MonoBehaviour
    {
        public Image Checkmark;
        public string CheckAnimOnTrigger;
        public string CheckIdleOnTrigger;
        private Animator _animator;
        private Action _animCallback;

        /// <summary>
        /// With no Animator, or with enable false, no trigger is set, so the callback is stored but
        /// never runs.
        /// </summary>
        public void Initialize(bool enable, bool animate, Action animCallback)
        {
            _animator = GetComponent<Animator>();
            if (_animator && enable)
            {
                if (animate)
                {
                    _animator.SetTrigger(CheckAnimOnTrigger);
                    ConnectAnimCallback();
                }
                else
                {
                    _animator.SetTrigger(CheckIdleOnTrigger);
                }
            }

            _animCallback = animCallback;
        }

        void ConnectAnimCallback()
        {
            AnimationCallback callback = _animator.GetBehaviour<AnimationCallback>();
            if (callback != null)
            {
                callback.OnAnimationComplete += OnAnimComplete;
            }
        }

        void DisconnectAnimCallback()
        {
            AnimationCallback callback = _animator.GetBehaviour<AnimationCallback>();
            if (callback != null)
            {
                callback.OnAnimationComplete -= OnAnimComplete;
            }
        }

        void OnAnimComplete()
        {
            DisconnectAnimCallback();
            if (_animCallback != null)
            {
                _animCallback();
            }
        }
    }
}

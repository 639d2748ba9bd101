/*
 * Fires the "playAnimation" trigger on this object's Animator again and again, waiting a random
 * time between minSeconds and maxSeconds before each one. Each PlayAnim schedules the next through
 * Updater.ExecuteDelayed, and OnDestroy removes the pending action to end the chain.
 */
using UnityEngine;

namespace Mitosis{
    public class RandomAnimationTriggerScript : MonoBehaviour
    {
        [Tooltip("Animator trigger = playAnimation")]
        public float minSeconds;
        public float maxSeconds;

        Animator randomAnimator = null;

        UpdateableAction _updateRandomAnimatorAction;
        string animatorTrigger = "playAnimation";

        // Use this for initialization
        void Start ()
        {
            randomAnimator = GetComponent<Animator> ();	
            // The float Random.Range includes both ends, so with 2 and 5 each wait falls between 2
            // and 5 seconds.
            _updateRandomAnimatorAction = Updater.ExecuteDelayed (PlayAnim, Random.Range (minSeconds, maxSeconds));
        }

        public void PlayAnim ()
        {
            if (randomAnimator != null ) {
                randomAnimator.SetTrigger (animatorTrigger);
            }
            // The next delay is scheduled even when no Animator was found, so the chain keeps
            // running.
            _updateRandomAnimatorAction = Updater.ExecuteDelayed (PlayAnim, Random.Range (minSeconds, maxSeconds));
        }

        public void OnDestroy ()
        {
            if (_updateRandomAnimatorAction != null) {
                Updater.RemoveAction (_updateRandomAnimatorAction);
                _updateRandomAnimatorAction = null;
            }
        }

    }
}

/*
 * Sets the named trigger on the Animator assigned in NestedAnimator, so callers can reach an
 * animator held elsewhere.
 */
using UnityEngine;
namespace Mitosis{

    public class NestedAnimatorScript : MonoBehaviour
    {
        public Animator NestedAnimator;

        public void TriggerAnimation (string animationTrigger) {
            NestedAnimator.SetTrigger (animationTrigger);
        }
    }
}

using System;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// A rainbow beam, BeamLength units long at scale 1: Trigger fires it, and its animation events
    /// report the hit on the target and the end of the beam.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class BeamView : MonoBehaviour
    {
        private static int TRIGGER_FIRE = Animator.StringToHash("Fire");

        public float BeamLength = 1f;

        private Action _onHit;
        private Action _onComplete;

        public void Trigger(Action onHit, Action onComplete)
        {
            _onHit = onHit;
            _onComplete = onComplete;
            GetComponent<Animator>().SetTrigger(TRIGGER_FIRE);
        }

        public void _BeamHit()
        {
            Action handler = _onHit;
            _onHit = null;
            if (handler != null) handler();
        }

        public void _BeamComplete()
        {
            Action handler = _onComplete;
            _onComplete = null;
            if (handler != null) handler();
        }
    }
}

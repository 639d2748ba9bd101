/*
 * Animates a relic element by firing its extract and collect Animator triggers, using the Animator
 * cached in InternalFactoryCreation and dropped in CustomDispose.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class RelicElementView : BaseElementView
    {
        /// <summary>
        /// Hashed once so triggers are set by int id.
        /// </summary>
        private static int TRIGGER_EXTRACT          = Animator.StringToHash("Extract");
        private static int TRIGGER_COLLECT          = Animator.StringToHash("Collect");

        public GameObject CodeAnchor;

        public RelicElement Relic
        {
            get
            {
                return this.Element as RelicElement;
            }
        }

        public Animator Animator { get; private set; }

        protected override void CustomDispose()
        {
            Animator = null;
        }

        protected override void InternalFactoryCreation()
        {
            Animator = this.GetComponent<Animator>();
        }

        /// <summary>
        /// Uses the cached Animator, so InternalFactoryCreation must have run first.
        /// </summary>
        public void TriggerExtract()
        {
            Animator.SetTrigger(TRIGGER_EXTRACT);
        }

        public void TriggerCollect()
        {
            Animator.SetTrigger(TRIGGER_COLLECT);
        }
    }
}

using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// The carpet of one cell: shown covered from the start where the model is covered, and
    /// rolled out when an effect covers it, from a bomb swap's side or in place.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class CarpetView : BaseElementView
    {
        private static int BOOL_COVERED = Animator.StringToHash("Covered");
        private static int TRIGGER_COVER = Animator.StringToHash("Cover");

        public CarpetElement Carpet { get { return Element as CarpetElement; } }
        public Animator Animator { get; private set; }

        protected override void InternalFactoryCreation()
        {
            Animator = GetComponent<Animator>();
            Animator.SetBool(BOOL_COVERED, Carpet.Covered);
        }

        protected override void CustomDispose()
        {
            Animator = null;
        }

        public void VisuallyCover()
        {
            Animator.SetBool(BOOL_COVERED, true);
            Animator.SetTrigger(TRIGGER_COVER);
        }

        public void VisuallyCoverViaBombSwap(Match3.Direction direction)
        {
            Animator.SetBool(BOOL_COVERED, true);
            Animator.SetTrigger("CoverFrom" + direction);
        }
    }
}

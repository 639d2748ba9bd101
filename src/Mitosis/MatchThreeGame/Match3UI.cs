using UnityEngine;
using UnityEngine.UI;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// The level's screen controls beside the HUD: the options button, enabled only while the
    /// player may leave the level, and the notice shown while the board shuffles.
    /// </summary>
    public class Match3UI : MonoBehaviour
    {
        private static int TRIGGER_SHUFFLE = Animator.StringToHash("Shuffle");

        public Button OptionButton;
        public Animator ShuffleAnimator;

        public Match3View Parent { get; private set; }

        public void Populate(Match3View parent)
        {
            Parent = parent;
            EnableOptionButton(false);
        }

        public void ShowShuffle()
        {
            ShuffleAnimator.SetTrigger(TRIGGER_SHUFFLE);
        }

        public void EnableOptionButton(bool enable)
        {
            OptionButton.interactable = enable;
        }
    }
}

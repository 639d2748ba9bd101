/*
 * Animates one star's fill over a second image holding the previous best. Init clears the fill,
 * score and improvement flag, while the setters store this star's score share, the previous fill
 * and whether the result is an improvement. StartFill registers UpdateFill with Updater to run
 * each frame, growing the fill linearly until it reaches the score share. Then it removes itself
 * and, for a full star, fires NewEarned on an improvement and Earned otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// One star of the win dialog: its fill shows the score's share of the star, drawn over the
    /// previous best; StartFill runs the fill over FillTime and, for a full star, plays the earned
    /// (or newly earned) animation.
    /// </summary>
    public class M3WinStar : MonoBehaviour
    {
        private static int TRIGGER_EARNED = Animator.StringToHash("Earned");
        private static int TRIGGER_NEW = Animator.StringToHash("NewEarned");

        public Image Fill;
        public Image PrevFill;
        public Animator Animator;
        public float FillTime = 0.5f;
        public float NextStarDelay = 0.5f;

        private float _scorePercent;
        private bool _isImprovement;
        private float _elapsed;
        private UpdateableAction _updater;

        public void Init()
        {
            StopUpdater();
            _scorePercent = 0f;
            _isImprovement = false;
            Fill.fillAmount = 0f;
        }

        public void SetScorePercent(float percent)
        {
            _scorePercent = percent;
        }

        public void SetPrevScorePercent(float percent)
        {
            PrevFill.fillAmount = percent;
        }

        public void SetIsImprovement(bool isImprovement)
        {
            _isImprovement = isImprovement;
        }

        public void StartFill()
        {
            // Removing any running updater first keeps two fills from advancing together.
            StopUpdater();
            _elapsed = 0f;
            _updater = Updater.ExecuteUntilRemoved(UpdateFill);
        }

        public void StopUpdater()
        {
            if (_updater != null)
            {
                Updater.RemoveAction(_updater);
                _updater = null;
            }
        }

        private void UpdateFill()
        {
            _elapsed += Time.deltaTime;
            // With FillTime 0.5, elapsed 0.25 and a score share of 0.8, t is 0.5 and the fill is
            // 0.4. A FillTime of zero or less jumps straight to the end.
            float t = FillTime > 0f ? Mathf.Clamp01(_elapsed / FillTime) : 1f;
            Fill.fillAmount = _scorePercent * t;
            if (t >= 1f)
            {
                StopUpdater();
                // A partial star just stops at its share without animating.
                if (_scorePercent >= 1f)
                {
                    Animator.SetTrigger(_isImprovement ? TRIGGER_NEW : TRIGGER_EARNED);
                }
            }
        }
    }
}

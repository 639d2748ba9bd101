/*
 * Drives the M3FinaleMiderel animator and reaction text shown after a match-three board ends,
 * using trigger names set on the component. Construct records the win flag, star count and whether
 * anything improved, and showing the dialog picks the opening animation from them. Other dialogs
 * then look it up by name and call its public methods for the life-lost, powerup-suggestion, idle,
 * play-on and outro animations, the last two also closing it.
 */
using UnityEngine;
using TMPro;
using Mitosis;

namespace Mitosis.MatchThreeGame
{
    public class M3FinaleMiderel : OverlayUIDialog
    {
        public string StarIntTrigger              = string.Empty;
        public string LevelWinTrigger             = string.Empty;
        public string LevelLoseTrigger            = string.Empty;
        public string PlayOnTrigger               = string.Empty;
        public string LoseLifeTrigger             = string.Empty;
        public string OutroTrigger                = string.Empty;
        public string NoImprovementTrigger        = string.Empty;
        public string BombSuggestionTrigger       = string.Empty;
        public string IdleTrigger                 = string.Empty;
        public SpriteRenderer infiniteLivesIcon;
        public TextMeshPro livesLostCounter;
        public SpriteRenderer scrim;
        public Animator MiderelAnimator;
        public Animator TextBubbleAnimator;
        public TextMeshPro ReactionText;

        private bool _win;
        private int  _stars;
        private bool _anyImprovement;
        private System.Action _callback;

        public M3FinaleMiderel() { }

        /// <summary>
        /// Resets to a loss with no stars and no improvement.
        /// </summary>
        public override void Construct()
        {
            _win = false;
            _stars = 0;
            _anyImprovement = false;
        }

        /// <summary>
        /// Expects data as [bool win, int stars, bool improvement]; each element is unboxed, so a
        /// missing or differently typed value throws.
        /// </summary>
        public override void Construct(object[] data)
        {
            _win            = (bool)data[0];
            _stars          = (int)data[1];
            _anyImprovement = (bool)data[2];
        }

        protected override void InternalShowDialog()
        {
            MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            // With the infinite lives boost on, the icon replaces the lives-lost counter;
            // otherwise both keep their scene state.
            if(playerModel != null && playerModel.IsInfiniteLivesBoostEnabled())
            {
                infiniteLivesIcon.gameObject.SetActive(true);
                livesLostCounter.gameObject.SetActive(false);
            }

            if (MiderelAnimator != null)
            {
                if (_win)
                {
                    MiderelAnimator.SetTrigger(LevelWinTrigger);

                    if (_anyImprovement)
                    {
                        // StarIntTrigger names an integer parameter, not a trigger, and receives
                        // the star count.
                        MiderelAnimator.SetInteger(StarIntTrigger, _stars);
                        switch (_stars)
                        {
                            case 1:
                                ReactionText.text = "Nice!";
                                break;

                            case 2:
                                ReactionText.text = "Great Job!";
                                break;

                            case 3:
                                ReactionText.text = "Outstanding!";
                                break;

                            // Zero or out-of-range star counts leave ReactionText as it was.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A win without improvement plays its own reaction and sets no star count.
                        MiderelAnimator.SetTrigger(NoImprovementTrigger);
                    }
                }
                else
                {
                    MiderelAnimator.SetTrigger(LevelLoseTrigger);
                }
            }
        }

        protected override void InternalCloseDialog()
        {
        }

        public void PlayOutro()
        {
            MiderelAnimator.SetTrigger(OutroTrigger);
            // Sets the outro trigger, then requests the close; ExtraMovesPurchased does the same
            // with the play-on trigger.
            UIDialogManager.CloseDialog(DialogKey);
        }

        public void ExtraMovesPurchased()
        {
            MiderelAnimator.SetTrigger(PlayOnTrigger);
            UIDialogManager.CloseDialog(DialogKey);
        }

        public void LifeLost()
        {
            MiderelAnimator.SetTrigger(LoseLifeTrigger);
        }

        public void BombSuggestion()
        {
            MiderelAnimator.SetTrigger(BombSuggestionTrigger);
        }

        public void Idle()
        {
            MiderelAnimator.SetTrigger(IdleTrigger);
        }

        public void TextBubbleOff()
        {
            // The bubble animator's trigger name is fixed in code rather than set on the
            // component.
            TextBubbleAnimator.SetTrigger("bubbleOff");
        }
    }
}

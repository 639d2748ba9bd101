/*
 * Shows a widget's info speech bubble, filled with collect and effect text and icons, that hides
 * itself after a delay. Initialize sets position, text and sprites and cancels any pending hide;
 * Show fires the intro trigger and schedules Hide through Updater after VisibleTime seconds; Hide
 * cancels that scheduled call and fires the outro. _isShowing and _updateAction are shared so
 * Toggle, Show and Hide agree on the bubble's state.
 */
using static Mitosis.MatchThreeGame.Match3;
using TMPro;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    public class WidgetInfoView : MonoBehaviour 
    {
        public TextMeshPro InfoCollectText;
        public SpriteRenderer InfoCollectIcon;
        public TextMeshPro InfoEffectText;
        public SpriteRenderer InfoEffectIcon;
        public GameObject SpeechBubble;
        public GameObject TopBubbleTail;
        public GameObject BotBubbleTail;
        public float VisibleTime;
        public string IntroTrigger;
        public string OutroTrigger;

        private Animator _animator;
        private bool _isShowing = false;
        
        /// <summary>
        /// Pending delayed Hide, kept so that a manual Hide or a new Initialize can cancel it.
        /// </summary>
        private UpdateableAction _updateAction;

        public void Initialize(WidgetEffect effect, Sprite collectSprite, Sprite spawnGemSprite, Sprite spawnBlockerSprite, bool flipHor, bool flipVert, Vector3 offset)
        {
            _animator = GetComponent<Animator>();

            // Set up the position
            UpdatePositions(flipHor, flipVert, offset);
            
            // Set up the text
            string effectStr = string.Empty;
                    
            // Effects not listed leave the effect text empty.
            switch (effect)
            {
                case WidgetEffect.SpawnGems:
                case WidgetEffect.SpawnWeightedBombs:
                case WidgetEffect.TransformGems:
                case WidgetEffect.SpawnBlockers:
                    effectStr = "I will create";
                    break;
                case WidgetEffect.DestroyGems:
                    effectStr = "I will destroy";
                    break;
                case WidgetEffect.RemoveUndesirables:
                    effectStr = "I will remove";
                    break;
            }
            InfoCollectText.text = "If you collect";
            InfoEffectText.text = effectStr;

            // Set up the sprites
            if(collectSprite != null)
                InfoCollectIcon.sprite = collectSprite;

            if(spawnGemSprite != null)
                InfoEffectIcon.sprite = spawnGemSprite;

            // Checked after the gem sprite, so when both are given the blocker sprite is the one
            // shown.
            if(spawnBlockerSprite != null)
                InfoEffectIcon.sprite = spawnBlockerSprite;

            // Hide
            _isShowing = false;

            // Cancels a hide scheduled by an earlier Show.
            if(_updateAction != null)
            {
                Updater.RemoveAction(_updateAction);
                _updateAction = null;
            }
        }

        public void Toggle()
        {
            if(_isShowing)
            {
                Hide();
            } 
            else 
            {
                Show();
            }
        }

        public void Show()
        {
            // Repeated Show calls while visible neither restart the intro nor reschedule the hide.
            if(!_isShowing)
            {
                // Trigger the show
                if (null != _animator)
                {
                    _animator.SetTrigger(IntroTrigger);
                }

                _isShowing = true;
                _updateAction = Updater.ExecuteDelayed(Hide, VisibleTime);
            }
        }

        public void Hide()
        {
            // Removing the scheduled action stops a later timed Hide from firing the outro again.
            if(_updateAction != null)
            {
                Updater.RemoveAction(_updateAction);
                _updateAction = null;
            }

            // Trigger the hide
            if (null != _animator)
            {
                // The outro is fired even when the bubble was not showing.
                _animator.SetTrigger(OutroTrigger);
            }
            
            _isShowing = false;   
        }

        public void UpdatePositions(bool flipHor, bool flipVert, Vector3 offset)
        {
            SpeechBubble.transform.localPosition = offset;

            // Only x is replaced: -1 mirrors both tails when flipHor is set, while y and z come
            // from the top tail's current scale.
            Vector3 scale = TopBubbleTail.transform.localScale;
            scale.x = flipHor ? -1 : 1;
            TopBubbleTail.transform.localScale = scale;
            BotBubbleTail.transform.localScale = scale;
            
            // Exactly one tail is visible: the top tail when flipVert is set, the bottom one
            // otherwise.
            TopBubbleTail.SetActive(flipVert);
            BotBubbleTail.SetActive(!flipVert);
        }
    }
}

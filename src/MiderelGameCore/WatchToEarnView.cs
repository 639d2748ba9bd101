/*
 * Ad row in the task dialog that shows the ad reward from AdsManager and plays an ad when its
 * button is pressed. The owner's press callback runs before the ad so other rows can be locked,
 * and its ad callback runs after any result. A watched ad opens the reward dialog and hands it
 * this view's Hide action; a skipped or failed ad brings the button back.
 */
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiderelGameCore
{
    public class WatchToEarnView : MonoBehaviour
    {
        public Button PlayButton;
        public TextMeshProUGUI CoinRewardText;
        public Image RewardIcon;
        private WatchToEarnModel.RewardPackage _rewardPackage;
        private Animator _animator;
        private System.Action _buttonPressCallback;
        private System.Action _adWatchedCallback;

        public void Initialize(System.Action buttonPressCallback, System.Action adWatchedCallback)
        {
            _buttonPressCallback = buttonPressCallback;
            _adWatchedCallback = adWatchedCallback;

            EnablePlayButton();
            _rewardPackage = BaseManager<AdsManager>.Instance.GetAdWatchReward();
            RewardIcon.sprite = CommonDialogUtils.GetInventoryItemSprite(_rewardPackage.RewardKey);
            CoinRewardText.text = "+" + _rewardPackage.RewardAmount.ToString();

            _animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Removing before adding keeps repeated calls from stacking OnPlayButtonPressed listeners.
        /// </summary>
        public void EnablePlayButton()
        {
            PlayButton.onClick.RemoveListener(OnPlayButtonPressed);
            PlayButton.onClick.AddListener(OnPlayButtonPressed);
            PlayButton.gameObject.SetActive(true);
        }

        public void DisablePlayButton()
        {
            PlayButton.onClick.RemoveListener(OnPlayButtonPressed);
            PlayButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// In the task dialog, the press callback already calls DisablePlayButton on this view, so
        /// the later call here repeats it.
        /// </summary>
        public void OnPlayButtonPressed()
        {
            if(_buttonPressCallback != null)
            {
                _buttonPressCallback();
            }

            BaseManager<AdsManager>.Instance.ShowAd(OnAdComplete);
            DisablePlayButton();
        }

        private void OnAdComplete(AdsManager.WatchResult result)
        {
            switch(result)
            {
                case AdsManager.WatchResult.Watched:
                    System.Action hideAction = Hide;
                    UIDialogManager.ShowDialog<WatchToEarnRewardDialog>("Watch2EarnRewardDialog", hideAction);
                    break;
                case AdsManager.WatchResult.Skipped:
                    EnablePlayButton();
                    break;
                case AdsManager.WatchResult.Failed:
                    EnablePlayButton();
                    break;
            }

            // Runs for every result, so in the task dialog all rows, this play button included,
            // are enabled again even after a watched ad.
            if(_adWatchedCallback != null)
            {
                _adWatchedCallback();
            }
        }

        private void Refresh()
        {
            if (_animator)
            {
                _animator.SetTrigger("Outro");
                _animator.SetTrigger("Intro");
            }
        }

        /// <summary>
        /// Sets the "Outro" trigger when an Animator is attached; without one it does nothing.
        /// </summary>
        private void Hide()
        {
            if (_animator)
            {
                _animator.SetTrigger("Outro");
            }
        }
    }
}

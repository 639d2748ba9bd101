/*
 * Runs rewarded video ads through the Heyzap SDK and decides when they may be offered. Initialize
 * starts the SDK outside the editor and registers the static AdStateListener. LoadData builds a
 * WatchToEarnModel from commondata defaults, applies any server overrides and requests an ad
 * fetch; SetServerData triggers LoadData when the payload changes. ShowAd parks its callback in a
 * static field, and the SDK listener later turns state strings into a WatchResult and resolves it.
 * The reward-collection methods start the watch cooldown, log analytics and raise
 * OnAdRewardCollectedEvent; the model draws rewards by weight.
 */
using System;
using System.Collections.Generic;
using Heyzap;
using Quavinix;
using UnityEngine;

namespace Mitosis
{
    public class AdsManager : BaseManager<AdsManager>
    {
        /// <summary>
        /// Raised after both single and multiple reward collection, once the cooldown has started
        /// and analytics have been logged. It is static, so subscribers stay attached regardless of
        /// which instance is current.
        /// </summary>
        public static event Action OnAdRewardCollectedEvent = null;

        /// <summary>
        /// Outcome passed to ShowAd callbacks. Waiting marks SDK states that are not final and is
        /// never delivered to a callback.
        /// </summary>
        public enum WatchResult
        {
            Watched,
            Skipped,
            Failed,
            Waiting,
        }

        const string PUBLISHER_ID = "YOUR_HEYZAP_PUBLISHER_ID";

        private Action<WatchResult> _onComplete = null;

        public AdsData _serverData = null;
        private WatchToEarnModel _adModel = null;

        /// <summary>
        /// Pending callback of the current ShowAd. It is static because the SDK listener is static,
        /// and it holds one callback at a time, so a second ShowAd before a result replaces the
        /// first.
        /// </summary>
        private static Action<WatchResult> _onAdComplete;
        private static HZIncentivizedAd.AdDisplayListener _displayListener;

        protected override void CustomDispose()
        {
        }

        public static void Initialize()
        {
            // The SDK is started only in player builds; in the editor no display listener is
            // registered.
            if (!Application.isEditor)
            {
                HeyzapAds.SetGdprConsent(true);

                HeyzapAds.Start(PUBLISHER_ID, HeyzapAds.FLAG_NO_OPTIONS);
                // Without this listener AdStateListener never runs, and callbacks passed to ShowAd
                // would never be resolved.
                HZIncentivizedAd.AdDisplayListener listener = new HZIncentivizedAd.AdDisplayListener(AdStateListener);
                HZIncentivizedAd.SetDisplayListener(listener);
                Debug.Log("Hzap Initialized");
            }
        }


        /// <summary>
        /// Rebuilds the model from scratch each time: bundle defaults first, then server overrides.
        /// A new server payload is therefore applied to defaults rather than on top of an earlier
        /// override. DoesBundleContainAsset indexes the loaded-stack table directly, so commondata
        /// must already be loaded.
        /// </summary>
        public void LoadData()
        {
            //Get the base model
            if (AssetManager.DoesBundleContainAsset("commondata", "WatchToEarnData"))
            {
                _adModel = AssetManager.LoadJson<WatchToEarnModel>("commondata", "WatchToEarnData");
            }
            else
            {
                _adModel = new WatchToEarnModel();
            }

            //Override the model's data with server data if present
            if (_serverData != null)
            {
                OverrideData(_serverData);
            }

            //Load Heyzap ad data
            if (!Application.isEditor)
            {
                // A fetch is requested only when ads are on and none is ready. The test suite is
                // shown under that same condition, so it does not appear once an ad is cached.
                if (_adModel.CanWatchAds && !HZIncentivizedAd.IsAvailable())
                {
                    Debug.Log("Fetching Ads");
                    HZIncentivizedAd.Fetch();

                    if(_adModel.ShowTestSuite)
                        HeyzapAds.ShowMediationTestSuite();
                }
            }
        }

        public void SetServerData(AdsData data)
        {
            // Reloads only when the payload differs by Equals, so receiving the same server data
            // again does not refetch.
            if (_serverData == null || !_serverData.Equals(data))
            {
                _serverData = data;
                LoadData();
            }
        }

        /// <summary>
        /// The enabled and debug flags are always taken from the server. A negative interval keeps
        /// the bundle value: watchResetInterval -1 keeps it, while 0 sets a zero cooldown. A null
        /// or empty reward list keeps the bundle rewards; otherwise the list is replaced as a
        /// whole.
        /// </summary>
        private void OverrideData(AdsData data)
        {
            _adModel.CanWatchAds = data.enabled;

            if (data.watchResetInterval >= 0)
            {
                _adModel.AdWatchResetInterval = data.watchResetInterval;
            }

            if (data.dismissResetInterval >= 0)
            {
                _adModel.AdDismissResetInterval = data.dismissResetInterval;
            }

            if (data.rewards != null && data.rewards.Count > 0)
            {
                _adModel.Rewards.Clear();
                foreach (AdsData.Reward r in data.rewards)
                {
                    _adModel.Rewards.Add(new WatchToEarnModel.RewardPackage
                    {
                        RewardKey = r.key,
                        RewardAmount = r.amount,
                        Weight = r.weight
                    });
                }
            }

            _adModel.ShowTestSuite = data.debug;
        }

        /// <summary>
        /// A popup needs the touchpoint enabled, ads on, an ad ready, and both the watch and
        /// dismiss cooldowns elapsed (zero or fewer seconds remaining).
        /// </summary>
        public bool CanShowPopupAd(string touchPointName)
        {
            // Touchpoint being enabled is a prerequisite for the other conditions
            if (!_adModel.Touchpoints.Contains(touchPointName))
                return false;

            DateTime currentTime = DateTime.UtcNow;
            var secondsToWatch = TimeUtil.GetTotalSecondsRemaining(currentTime, PlayerDataManager.BasePlayerModel.AdWatchTimestamp);
            var secondsToDismiss = TimeUtil.GetTotalSecondsRemaining(currentTime, PlayerDataManager.BasePlayerModel.AdDismissTimestamp);

            return _adModel.CanWatchAds && HZIncentivizedAd.IsAvailable() && secondsToDismiss <= 0 && secondsToWatch <= 0;
        }

        /// <summary>
        /// Differs from CanShowPopupAd only in ignoring the dismiss cooldown.
        /// </summary>
        public bool CanShowInlineAd(string touchPointName)
        {
            // Touchpoint being enabled is a prerequisite for the other conditions
            if (!_adModel.Touchpoints.Contains(touchPointName))
                return false;

            DateTime currentTime = DateTime.UtcNow;
            var secondsToWatch = TimeUtil.GetTotalSecondsRemaining(currentTime, PlayerDataManager.BasePlayerModel.AdWatchTimestamp);

            // We should always monetize inline ads unless there's an active ad watch cooldown
            return _adModel.CanWatchAds && HZIncentivizedAd.IsAvailable() && secondsToWatch <= 0;
        }

        public WatchToEarnModel.RewardPackage GetAdWatchReward()
        {
            return _adModel.GetRewardPackage();
        }

        public List<WatchToEarnModel.RewardPackage> GetAllAdWatchRewards()
        {
            return _adModel.GetAllRewardsPackages();
        }

        /// <summary>
        /// Rerolls the reward before logging. The analytics event therefore reports the newly drawn
        /// package, which is also what the next GetAdWatchReward returns.
        /// </summary>
        public void OnRewardCollected()
        {
            StartCooldown();
            _adModel.UpdateRandomReward();

            FireAnalyticsEventForCollectedAward(GetAdWatchReward());

            OnAdRewardCollectedEvent?.Invoke();
        }

        /// <summary>
        /// Starts a single cooldown and logs one analytics event per package in the model's full
        /// reward list. No reroll happens here.
        /// </summary>
        public void OnMultipleRewardsCollected()
        {
            StartCooldown();

            List<WatchToEarnModel.RewardPackage> adRewards = GetAllAdWatchRewards();

            for (int i = 0; i < adRewards.Count; i++)
            {
                FireAnalyticsEventForCollectedAward(adRewards[i]);
            }

            OnAdRewardCollectedEvent?.Invoke();
        }

        void FireAnalyticsEventForCollectedAward(WatchToEarnModel.RewardPackage adReward)
        {
            string rewardKey = adReward.RewardKey;
            string rewardAmount = adReward.RewardAmount.ToString();
            AnalyticsHelper.LogGenericEvent("ads", "rewarded", rewardKey, rewardAmount);
        }

        /// <summary>
        /// This reset and the one in StartCooldown are skipped when no PlayerDataManager exists.
        /// Both read their interval from the model, so LoadData must have run first.
        /// </summary>
        public void OnAdDismissed()
        {
            if(PlayerDataManager.Exists)
                PlayerDataManager.Instance.ResetAdDismissCooldown(_adModel.AdDismissResetInterval);
        }

        public void StartCooldown()
        {
            if (PlayerDataManager.Exists)
                PlayerDataManager.Instance.ResetAdWatchCooldown(_adModel.AdWatchResetInterval);
        }

        /// <summary>
        /// If no ad is ready, the callback fires at once with Failed. Otherwise it fires later from
        /// AdStateListener, at most once.
        /// </summary>
        public void ShowAd(Action<WatchResult> callback)
        {
            if (HZIncentivizedAd.IsAvailable())
            {
                _onAdComplete = callback;
                Debug.Log("Showing Incentivized Ad");
                HZIncentivizedAd.Show();
            }
            else
            {
                Debug.LogError("Incentivized Ad not available");
                callback.Invoke(WatchResult.Failed);
            }
        }

        /// <summary>
        /// Maps SDK state strings to results. For example, "dismiss" gives Skipped and resolves the
        /// pending callback, while an unlisted state stays Waiting, is only logged, and leaves the
        /// callback in place.
        /// </summary>
        private static void AdStateListener(string adState, string adTag)
        {
            Debug.Log("Incentivized Ad State: " + adState);

            WatchResult watchResult = WatchResult.Waiting;
            switch (adState)
            {
                case "incentivized_result_complete":
                    watchResult = WatchResult.Watched;
                    break;

                case "incentivized_result_incomplete":
                case "dismiss":
                    watchResult = WatchResult.Skipped;
                    break;

                case "failed":
                    watchResult = WatchResult.Failed;
                    break;
            }

            if (watchResult != WatchResult.Waiting && _onAdComplete != null)
            {
                _onAdComplete(watchResult);
                // Cleared after invoking so that later states for the same ad cannot fire the
                // callback a second time.
                _onAdComplete = null;
            }
        }
    }

    /// <summary>
    /// Ad settings plus a weighted reward pool. The chosen reward index persists until
    /// UpdateRandomReward draws again.
    /// </summary>
    public class WatchToEarnModel
    {
        [Serializable]
        public struct RewardPackage
        {
            public string RewardKey;
            public ulong RewardAmount;
            public int Weight;
        }

        public bool CanWatchAds;
        public bool ShowTestSuite;
        public int AdWatchResetInterval;
        public int AdDismissResetInterval;
        public List<RewardPackage> Rewards = new List<RewardPackage>();
        public List<String> Touchpoints = new List<string>();

        /// <summary>
        /// -1 means no reward has been drawn yet; GetRewardPackage draws one lazily on first use.
        /// </summary>
        int _currentRewardIndex = -1;

        public RewardPackage GetRewardPackage()
        {
            if(_currentRewardIndex == -1)
                UpdateRandomReward();

            return Rewards[_currentRewardIndex];
        }

        public List<RewardPackage> GetAllRewardsPackages()
        {
            return Rewards;
        }

        /// <summary>
        /// Weighted draw: a number below the total weight is walked through the list, subtracting
        /// each weight until it falls inside one. With weights 3, 1, 6 (total 10) and a draw of 5:
        /// 5 is not below 3, leaving 2; 2 is not below 1, leaving 1; 1 is below 6, so index 2 is
        /// chosen.
        /// </summary>
        public void UpdateRandomReward()
        {
            int totalWeight = 0;
            foreach (RewardPackage r in Rewards)
            {
                totalWeight += r.Weight;
            }

            if (totalWeight > 0)
            {
                int rndReward = RandomService.Inst.Master.Next(totalWeight);

                for (int i = 0; i < Rewards.Count; i++)
                {
                    if (rndReward < Rewards[i].Weight)
                    {
                        _currentRewardIndex = i;
                        break; //Exit once we've found the index
                    }

                    rndReward -= Rewards[i].Weight;
                }
            }
            else
            {
                // When the total weight is zero, the choice falls back to a uniform pick by index.
                _currentRewardIndex = RandomService.Inst.Master.Next(Rewards.Count);
            }
        }
    }
}

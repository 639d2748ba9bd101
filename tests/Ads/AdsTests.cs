/*
 * Exercises the ads manager on player data started without a server: a watched rewarded ad grants
 * the rolled reward and holds ads back, rewards are drawn by weight, and popup and inline offers
 * follow separate cooldowns set from server data. The constructor brings the services up through
 * Social.Start, makes the incentivized ad report a completed watch, and loads the ads data.
 * Dispose stops the services so each test begins afresh. Tests run frames with Services.RunUntil
 * and read results off the player model and inventory totals.
 */
using System;
using System.Collections.Generic;
using MiderelGameCore;
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Game.Tests.Data;

namespace Game.Tests.Ads
{
    public class AdsTests : IDisposable
    {
        public AdsTests()
        {
            Social.Start(null);
            // Makes a rewarded ad end as fully watched, so pressing play in the first test reaches
            // the reward dialog.
            Heyzap.HZIncentivizedAd.StandInResult = "incentivized_result_complete";
            AdsManager.Instance.LoadData();
        }

        public void Dispose() { Services.Stop(); }

        /// <summary>
        /// Builds a watch-to-earn view from bare objects, with the play button, reward text and
        /// icon wired in before Initialize, which the test then expects to have filled in the
        /// reward text.
        /// </summary>
        static WatchToEarnView View()
        {
            var view = new GameObject("WatchToEarnView").AddComponent<WatchToEarnView>();
            view.PlayButton = new GameObject("Play").AddComponent<Button>();
            view.CoinRewardText = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            view.RewardIcon = new GameObject("Icon").AddComponent<Image>();
            view.Initialize(null, null);
            return view;
        }

        /// <summary>
        /// Reads the inventory total for a reward key given as a string, converted to its inventory
        /// item type.
        /// </summary>
        static ulong Amount(string key)
        {
            return Social.Player.TotalAmount(MiderelInventoryConstants.KeyFromString(key));
        }

        [Fact]
        public void AWatchedAdGrantsItsRewardAndStartsTheWatchCooldown()
        {
            Social.Player.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Lives, 2);
            Assert.True(AdsManager.Instance.CanShowInlineAd("meta_entry_any"));
            WatchToEarnModel.RewardPackage reward = AdsManager.Instance.GetAdWatchReward();
            ulong before = Amount(reward.RewardKey);
            WatchToEarnView view = View();
            // The view shows the rolled amount after a plus sign, so a reward of 25 reads "+25".
            Assert.Equal("+" + reward.RewardAmount, view.CoinRewardText.text);

            view.PlayButton.onClick.Invoke();
            // Pressing play watches the ad. The reward dialog must appear within 10 frames and
            // then close by itself within 200, and the grant is checked only after it has closed.
            Assert.True(Services.RunUntil(() => UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 10));
            Assert.True(Services.RunUntil(() => !UIDialogManager.IsDialogShowing("Watch2EarnRewardDialog"), 200));

            Assert.Equal(before + reward.RewardAmount, Amount(reward.RewardKey));
            // The watch cooldown (300 s in WatchToEarnData) holds every ad back; a new reward is rolled.
            Assert.InRange((PlayerDataManager.BasePlayerModel.AdWatchTimestamp - DateTime.UtcNow).TotalSeconds, 298, 300);
            Assert.False(AdsManager.Instance.CanShowInlineAd("meta_entry_any"));
            Assert.False(AdsManager.Instance.CanShowPopupAd("meta_entry_any"));
        }
    
        /// <summary>
        /// Builds enabled server ads data from a watch and a dismiss interval and any number of
        /// weighted rewards.
        /// </summary>
        static AdsData Server(int watch, int dismiss, params (string key, ulong amount, int weight)[] rewards)
        {
            var list = new List<AdsData.Reward>();
            foreach (var r in rewards) list.Add(new AdsData.Reward { key = r.key, amount = r.amount, weight = r.weight });
            return new AdsData { enabled = true, watchResetInterval = watch, dismissResetInterval = dismiss, rewards = list };
        }

        [Fact]
        public void RewardsArePickedByWeightAndAZeroWeightNever()
        {
            // Both intervals are 0, so draws can follow each other at once. Weights 0, 1 and 3
            // give Crystals an expected 3 of every 4 draws.
            AdsManager.Instance.SetServerData(Server(0, 0, ("Coins", 10, 0), ("Hearts", 1, 1), ("Crystals", 5, 3)));

            var picks = new Dictionary<string, int> { { "Coins", 0 }, { "Hearts", 0 }, { "Crystals", 0 } };
            // Each pass collects the current reward before reading one, so the 400 reads are 400
            // draws. Crystals expect 300 of them, and the range 240 to 360 allows 60 either way.
            for (int i = 0; i < 400; i++)
            {
                AdsManager.Instance.OnRewardCollected();
                picks[AdsManager.Instance.GetAdWatchReward().RewardKey]++;
            }

            Assert.Equal(0, picks["Coins"]);
            Assert.InRange(picks["Crystals"], 240, 360);
        }

        [Fact]
        public void PopupAdsWaitForBothCooldownsInlineAdsOnlyForTheWatchCooldown()
        {
            // Watch interval 0 and dismiss interval 600. Before any dismissal a popup may show,
            // while the test expects the coin store's inline offer to be refused.
            AdsManager.Instance.SetServerData(Server(0, 600, ("Coins", 10, 1)));
            Assert.True(AdsManager.Instance.CanShowPopupAd("meta_entry_any"));
            Assert.False(AdsManager.Instance.CanShowInlineAd("coin_store_dialog"));

            // Closing the offer without watching starts the dismiss cooldown.
            AdsManager.Instance.OnAdDismissed();
            Assert.False(AdsManager.Instance.CanShowPopupAd("meta_entry_any"));
            Assert.True(AdsManager.Instance.CanShowInlineAd("meta_entry_any"));

            // A negative interval keeps the bundle's (300 s watch cooldown).
            AdsManager.Instance.SetServerData(Server(-1, -1, ("Coins", 10, 1)));
            // StartCooldown starts the watch cooldown, which with the bundle's interval still runs
            // when inline ads are checked.
            AdsManager.Instance.StartCooldown();
            Assert.False(AdsManager.Instance.CanShowInlineAd("meta_entry_any"));

            // With both intervals 0, a watch cooldown and a dismissal started at once leave popups
            // allowed again straight away.
            AdsManager.Instance.SetServerData(Server(0, 0, ("Coins", 10, 1)));
            AdsManager.Instance.StartCooldown();
            AdsManager.Instance.OnAdDismissed();
            Assert.True(AdsManager.Instance.CanShowPopupAd("meta_entry_any"));
            // Data with ads disabled refuses inline ads even with no cooldown running.
            AdsData off = Server(0, 0);
            off.enabled = false;
            AdsManager.Instance.SetServerData(off);
            Assert.False(AdsManager.Instance.CanShowInlineAd("meta_entry_any"));
        }
    }
}

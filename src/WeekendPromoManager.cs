/*
 * Manages the weekend promo: the promo configuration is loaded from the commondata bundle, server
 * data then updates it, and the promo campaign is kept in step between the player model and the
 * global campaign data. Wins move the player up through the layers and mark milestones. A loss is
 * first recorded as pending and then either confirmed or declined. Rewarding the final milestone
 * resets progress and starts a cooldown. Every state change is saved through PlayerDataManager at
 * once.
 */
using System;
using System.Collections.Generic;
using Mitosis;
using Quavinix;
using UnityEngine;

public class WeekendPromoManager : BaseManager<WeekendPromoManager>
{
    private static string PROMO_DATA_FILE_NAME = "WeekendPromoData";
    public WeekendPromoModel PromoData;

    /// <summary>
    /// When there is data, the campaign comes from the player model, else from global campaign
    /// data, else it is newly created. A null argument instead clears all of the player's promo
    /// state.
    /// </summary>
    public void SetServerData(WeekendPromoServerData argServerData)
    {
        if (argServerData != null)
        {
            PromoData.Override(argServerData);

            MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

            if (playerModel != null)
            {
                bool isCampaignNeedsUpdate = false;
                CampaignModel weekendPromoCampaign = playerModel.WeekendPromoCampaign;

                if (weekendPromoCampaign == null)
                {
                    if (GlobalGameDataManager.CampaignData.Campaigns.ContainsKey("Weekend_Promo_Campaign"))
                    {
                        weekendPromoCampaign = GlobalGameDataManager.CampaignData.Campaigns["Weekend_Promo_Campaign"];
                    }
                    else
                    {
                        weekendPromoCampaign = new CampaignModel();
                        weekendPromoCampaign.CampaignId = "Weekend_Promo_Campaign";
                        weekendPromoCampaign.metaUIButtonPrefab = "PromoCakeMetaHUDTimerButton";
                        GlobalGameDataManager.CampaignData.Campaigns.Add("Weekend_Promo_Campaign", weekendPromoCampaign);
                    }

                    isCampaignNeedsUpdate = true;
                }
                else if (argServerData.endDate != weekendPromoCampaign.endDate)
                {
                    isCampaignNeedsUpdate = true;
                }

                if (isCampaignNeedsUpdate)
                {
                    weekendPromoCampaign.startDate = argServerData.startDate;
                    weekendPromoCampaign.endDate = argServerData.endDate;
                    // The campaign starts disabled unless the server forces it on.
                    weekendPromoCampaign.isDisabled = !argServerData.forceEnabled;
                }

                // Both references are written back, so the player model and the global map hold
                // the same campaign object.
                playerModel.WeekendPromoCampaign = weekendPromoCampaign;
                GlobalGameDataManager.CampaignData.Campaigns["Weekend_Promo_Campaign"] = weekendPromoCampaign;
            }
        }
        else
        {
            MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

            if (playerModel == null)
            {
                return;
            }

            playerModel.WeekendPromoCampaign = null;
            playerModel.PromoProgress = 0;
            playerModel.PromoMilestoneProgress = 0;
            playerModel.PromoActiveTimestamp = DateTime.MinValue;
            playerModel.PendingPromoLoss = 0;
            playerModel.PendingPromoWin = false;
            playerModel.PendingPromoMilestone = false;
        }
    }

    public static void Initialize()
    {
        Instance.CustomInitialize();
    }

    /// <summary>
    /// The promo data loads only once. Without the bundled asset the defaults apply, and with a
    /// LayerCount of 0 RegisterWin never moves progress forward.
    /// </summary>
    private void CustomInitialize()
    {
        if (PromoData == null)
        {
            if (AssetManager.DoesBundleContainAsset("commondata", PROMO_DATA_FILE_NAME))
            {
                PromoData = AssetManager.LoadJson<WeekendPromoModel>("commondata", PROMO_DATA_FILE_NAME);
            }
            else
            {
                PromoData = new WeekendPromoModel();
            }
        }
    }

    protected override void CustomDispose()
    {
    }

    /// <summary>
    /// The promo is active only when the campaign exists, is not expired, is not disabled and has
    /// no cooldown time left before PromoActiveTimestamp.
    /// </summary>
    public bool IsWeekendPromoActive()
    {
        bool result = false;

        MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        CampaignModel campaignModel;
        if (CampaignManager.CampaignData.Campaigns.TryGetValue("Weekend_Promo_Campaign", out campaignModel))
        {
            int promoTimerCountdown = TimeUtil.GetTotalSecondsRemaining(DateTime.UtcNow, playerModel.PromoActiveTimestamp);
            result = !campaignModel.IsExpired() && !campaignModel.isDisabled && !(promoTimerCountdown > 0);
        }

        return result;
    }


    public void RegisterWin()
    {
        MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        // Progress stops at LayerCount, and a win at the top layer changes and saves nothing.
        if (playerModel.PromoProgress < PromoData.LayerCount)
        {
            ++playerModel.PromoProgress;
            playerModel.PendingPromoWin = true;

            int milestoneIndex = PromoData.MilestoneLayers.IndexOf(playerModel.PromoProgress);

            // A milestone counts only when the new progress equals a milestone layer whose index
            // has not yet been reached. For example, with layers [3, 6], going from 2 to 3 gives
            // index 0 and moves a milestone progress of 0 up to 1.
            if (milestoneIndex != -1 && milestoneIndex >= playerModel.PromoMilestoneProgress)
            {
                ++playerModel.PromoMilestoneProgress;
                playerModel.PendingPromoMilestone = true;

                MiderelAnalyticsHelper.LogWeekendPromoMilestoneEvents(playerModel);
            }
            else
            {
                MiderelAnalyticsHelper.LogWeekendPromoWinEvent(playerModel);
            }

            BaseManager<PlayerDataManager>.Instance.SaveData(true);
        }
    }

    /// <summary>
    /// The pending loss sends progress back to the last milestone layer reached, or to 0 under
    /// HarshFailure or when no milestone has been reached. For example, with layers [3, 6],
    /// milestone progress 1 and progress 5, the loss is 5 - 3 = 2.
    /// </summary>
    public void RegisterPendingLoss()
    {
        MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        int lossToMilestoneIndex = 0;

        if (BaseManager<WeekendPromoManager>.Instance.PromoData.HarshFailure || playerModel.PromoMilestoneProgress == 0)
        {
            lossToMilestoneIndex = 0;
        }
        else
        {
            lossToMilestoneIndex = PromoData.MilestoneLayers[playerModel.PromoMilestoneProgress - 1];
        }

        playerModel.PendingPromoLoss = playerModel.PromoProgress - lossToMilestoneIndex;

        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }

    public void ConfirmLoss()
    {
        MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        // The loss recorded by RegisterPendingLoss is applied only now, so a decline leaves
        // progress unchanged.
        playerModel.PromoProgress -= playerModel.PendingPromoLoss;
        playerModel.PendingPromoLoss = 0;

        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }

    public void DeclineLoss()
    {
        MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        playerModel.PendingPromoLoss = 0;

        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }

    public void ProcessMilestoneRewards()
    {
        MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        // These are the rewards for the milestone just reached, since PromoMilestoneProgress was
        // increased by RegisterWin.
        List<WeekendPromoModel.Reward> rewards = PromoData.GetMilestoneRewards(playerModel.PromoMilestoneProgress);

        if (rewards != null)
        {
            foreach (WeekendPromoModel.Reward reward in rewards)
            {
                playerModel.IncreaseAmount(MiderelInventoryConstants.KeyFromString(reward.Key), reward.Amount);
            }
        }

        // Once the last layer and the last milestone are both reached, progress resets and
        // PromoActiveTimestamp is set CooldownSeconds ahead. IsWeekendPromoActive then stays false
        // until that time passes.
        if (playerModel.PromoProgress == PromoData.LayerCount && playerModel.PromoMilestoneProgress == PromoData.MilestoneLayers.Count)
        {
            playerModel.PromoProgress = 0;
            playerModel.PromoMilestoneProgress = 0;
            playerModel.PromoActiveTimestamp = DateTime.UtcNow.AddSeconds(BaseManager<WeekendPromoManager>.Instance.PromoData.CooldownSeconds);
        }

        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }
}

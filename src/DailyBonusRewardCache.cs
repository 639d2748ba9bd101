using System;
using System.Collections.Generic;
using Mitosis;

/// <summary>
/// Holds the day's daily bonus: when the time checker rewards a check-in, the day's rewards are
/// rolled (one weighted pick from a weighted set per chest anchor) and kept, with the player's
/// pending flag set, until they are claimed.
/// </summary>
public class DailyBonusRewardCache
{
    public static event Action<DailyBonusRewardCache> OnCacheUpdated;

    private DailyBonusTimeChecker _timeChecker;
    private DailyBonusRewardModel _rewardModel;

    public List<RewardModel> Rewards = new List<RewardModel>();

    public DailyBonusRewardCache(DailyBonusTimeChecker argTimeChecker, DailyBonusRewardModel argRewardModel)
    {
        _timeChecker = argTimeChecker;
        _rewardModel = argRewardModel;
        _timeChecker.OnDailyBonusRewarded += HandleOnDailyBonusRewarded;

        // A bonus left unclaimed in an earlier run is rolled again for the saved day.
        var player = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;
        if (player != null && player.HasPendingDailyBonusToConsume)
        {
            RollRewards(player);
        }
    }

    public bool HasRewardToDisply()
    {
        var player = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;
        return player != null && player.HasPendingDailyBonusToConsume && Rewards.Count > 0;
    }

    public int GetCurrentRewardIndex()
    {
        return _timeChecker.GetCurrentRewardIndex(PlayerDataManager.BasePlayerModel as MiderelPlayerModel);
    }

    /// <summary>
    /// Gives every held reward to the player, clears the pending bonus and saves.
    /// </summary>
    public void ClaimRewards()
    {
        var player = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;
        if (player == null || !HasRewardToDisply())
        {
            return;
        }

        foreach (RewardModel reward in Rewards)
        {
            player.IncreaseAmount(MiderelInventoryConstants.KeyFromString(reward.itemInventoryId).ToString(), (ulong)reward.quantity);
            MiderelAnalyticsHelper.LogDailyBonus(reward);
        }

        Rewards = new List<RewardModel>();
        player.HasPendingDailyBonusToConsume = false;
        PlayerDataManager.Instance.SaveData(true);
        FireOnCacheUpdated();
    }

    private void HandleOnDailyBonusRewarded(DailyBonusTimeChecker argTimeChecker)
    {
        var player = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;
        player.HasPendingDailyBonusToConsume = true;
        RollRewards(player);
        FireOnCacheUpdated();
    }

    private void RollRewards(MiderelPlayerModel argPlayer)
    {
        Rewards = new List<RewardModel>();

        int index = _timeChecker.GetCurrentRewardIndex(argPlayer);
        if (index < 0 || index >= _rewardModel.dailyRewardList.Count)
        {
            return;
        }

        DailyBonusReward day = _rewardModel.dailyRewardList[index];
        List<RewardModel> rewardSet = day.GetRewardSetUsingWeight();
        for (int i = 0; i < day.AnchorsToSpawnChests.Count; ++i)
        {
            RewardModel reward = day.GetRewardUsingWeight(rewardSet);
            if (reward != null)
            {
                Rewards.Add(reward);
            }
        }
    }

    private void FireOnCacheUpdated()
    {
        if (OnCacheUpdated != null)
        {
            OnCacheUpdated(this);
        }
    }
}

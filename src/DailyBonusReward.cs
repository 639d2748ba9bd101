/*
 * Describes one day's daily bonus as chest anchor names plus weighted reward sets;
 * WeightedRandomization first picks a set by weight, then a single RewardModel from a list by
 * weight.
 */
using System.Collections.Generic;

public class DailyBonusReward
{
    public List<string> AnchorsToSpawnChests = new List<string>();

    public List<RewardSet> rewardSets = new List<RewardSet>();

    public DailyBonusReward()
	{
    }

    /// <summary>
    /// With an empty rewardSets, Choose returns null, so reading rewardsInSet throws.
    /// </summary>
    public List<RewardModel> GetRewardSetUsingWeight()
    {
        return WeightedRandomization.Choose(rewardSets).rewardsInSet;
    }
    public RewardModel GetRewardUsingWeight(List<RewardModel> argSetToPickFrom)
    {
        return WeightedRandomization.Choose(argSetToPickFrom);
    }
}

public class RewardSet : IWeighted
{
    public int weight;
    public List<RewardModel> rewardsInSet = new List<RewardModel>();

    public RewardSet()
    {
    }

    public RewardSet(params RewardModel[] rewardsToAdd)
    {
        for (int i = 0; i < rewardsToAdd.Length; ++i)
        {
            rewardsInSet.Add(rewardsToAdd[i]);
        }
    }
    /// <summary>
    /// The other constructors leave weight at zero; zero-weight items are never drawn unless every
    /// weight in the list is zero, in which case Choose returns the first item.
    /// </summary>
    public RewardSet(int argWeight, params RewardModel[] rewardsToAdd)
    {
        weight = argWeight;
        for (int i = 0; i < rewardsToAdd.Length; ++i)
        {
            rewardsInSet.Add(rewardsToAdd[i]);
        }
    }
    public int GetWeight()
    {
        return weight;
    }
}

public class RewardModel : IWeighted
{
    public string itemInventoryId;
    public string itemIconName;
    public int quantity;
    public int weight;

    public RewardModel()
    {
    }

    public int GetWeight()
    {
        return weight;
    }
}

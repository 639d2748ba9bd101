/*
 * Fills reward slots in order from a reward list, turning each key string into an item type. The
 * list must be no longer than Rewards, since slot i is indexed directly for every entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeekendPromoRewardGroup : MonoBehaviour
{
    public List<WeekendPromoReward> Rewards = new List<WeekendPromoReward>();

    public void Initialize(List<Mitosis.WeekendPromoModel.Reward> rewardList)
    {
        for (int i = 0; i < rewardList.Count; i++)
        {
            Mitosis.WeekendPromoModel.Reward currentReward = rewardList[i];
            this.Rewards[i].Initialize(currentReward.Amount, MiderelInventoryConstants.KeyFromString(currentReward.Key));
        }
    }
}

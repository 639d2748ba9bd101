/*
 * On each enable, fetches the rewards for the player's current milestone progress and fills the
 * group whose slot count matches the number of rewards. It also sends that count to an animator
 * integer so the animator can show the matching group. Nothing happens with no milestone reached
 * or a null reward list. A count outside 1–3 fills no group, but the count is still sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitosis;
using UnityEngine;

public class WeekendPromoPrizeSwitcher : MonoBehaviour
{
    [Header("Reward Groups")]
    public WeekendPromoRewardGroup OneReward;
    public WeekendPromoRewardGroup TwoRewards;
    public WeekendPromoRewardGroup ThreeRewards;

    public Animator PrizeSwitcherAnimator;
    /// <summary>
    /// Name of the animator integer parameter that receives the reward count.
    /// </summary>
    public string RewardCountTrigger;

    public void OnEnable()
    {
        this.InitRewards();
    }

    private void InitRewards()
    {
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        if (player.PromoMilestoneProgress > 0)
        {
            List<WeekendPromoModel.Reward> rewardPackage = BaseManager<WeekendPromoManager>.Instance.PromoData.GetMilestoneRewards(player.PromoMilestoneProgress);

            if (rewardPackage != null)
            {
                switch(rewardPackage.Count)
                {
                    case 1: this.OneReward.Initialize(rewardPackage); break;
                    case 2: this.TwoRewards.Initialize(rewardPackage); break;
                    case 3: this.ThreeRewards.Initialize(rewardPackage); break;
                    default: break;
                }
                
                this.PrizeSwitcherAnimator.SetInteger(this.RewardCountTrigger, rewardPackage.Count);
            }
        }
    }
}

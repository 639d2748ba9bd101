/*
 * Holds the weekend promo's layer count, its milestone layers and the rewards for each milestone.
 * Server data can replace the failure mode, the cooldown and the reward lists.
 */
using System;
using System.Collections.Generic;


namespace Mitosis
{
    public class WeekendPromoModel
    {
        public bool HarshFailure;
        public double CooldownSeconds = CommonDataModel.TWO_DAYS_IN_SECONDS;
        public Int32 LayerCount = 0;

        public List<Int32> MilestoneLayers = new List<Int32>();
        public List<List<Reward>> MilestoneRewards = new List<List<Reward>>();

        public WeekendPromoModel()
        {
        }

        /// <summary>
        /// LayerCount and MilestoneLayers are never changed here. The reward lists are replaced
        /// only when the server sends a non-null list; otherwise the existing rewards stay.
        /// </summary>
        public void Override(WeekendPromoServerData serverData)
        {
            HarshFailure = serverData.harshFailure;
            CooldownSeconds = serverData.cooldownSeconds;
            if (serverData.milestoneRewards != null)
            {
                MilestoneRewards.Clear();

                foreach (List<RewardEntryModel> serverRewards in serverData.milestoneRewards)
                {
                    List<Reward> outList = new List<Reward>();

                    foreach (RewardEntryModel rewardEntry in serverRewards)
                    {
                        // The amount is cast to UInt32 before it is stored in the UInt64 field.
                        outList.Add(new Reward { Key = rewardEntry.key, Amount = (UInt32) rewardEntry.amount });
                    }

                    MilestoneRewards.Add(outList);
                }
            }
        }

        /// <summary>
        /// Milestone progress counts from 1. A progress of 1 returns the rewards at index 0, while
        /// 0 or any value above the list's count returns null.
        /// </summary>
        public List<Reward> GetMilestoneRewards(int milestoneProgress)
        {
            if (milestoneProgress > 0 && milestoneProgress <= MilestoneRewards.Count) 
            {
                return MilestoneRewards[milestoneProgress - 1];
            }

            return null;
        }

        [Serializable]
        public struct Reward
        {
            public String Key;
            public UInt64 Amount;
        }
    }
}

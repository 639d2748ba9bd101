/*
 * Builds the list of daily bonus days, either by loading it from JSON in an asset bundle or by
 * assembling a fixed six-day table in code. Each DailyBonusReward in dailyRewardList is one day,
 * and the list's count becomes the consecutive check-in cap in DailyBonusTimeChecker. The debug
 * table reuses the same RewardModel instances across days, so editing one of them after building
 * changes every day that contains it.
 */
using Mitosis;
using System.Collections.Generic;

public class DailyBonusRewardModel
{
    public List<DailyBonusReward> dailyRewardList = new List<DailyBonusReward>();

    public DailyBonusRewardModel()
	{
	}

    public static DailyBonusRewardModel BuildRewardsFromData()
    {
        // Deserializes the whole model from the DailyBonusData asset in the commondata bundle
        // instead of using the hard-coded table below.
        return AssetManager.LoadJson<DailyBonusRewardModel>("commondata", "DailyBonusData");
    }

    public static DailyBonusRewardModel BuildDebugRewards()
    {
        var heart = new RewardModel();
        heart.itemInventoryId = "Hearts";
        heart.itemIconName = "Store_Icon_Heart";
        heart.quantity = 1;

        // Only the two coin rewards have nonzero weight, so within any day's set a weighted pick
        // returns coinLow with chance 10/60 and coinHigh with 50/60, about 17% and 83%.
        var coinLow = new RewardModel();
        coinLow.itemInventoryId = "Coins";
        coinLow.itemIconName = "Store_Icon_Coin";
        coinLow.quantity = 100;
        coinLow.weight = 10;

        var coinHigh = new RewardModel();
        coinHigh.itemInventoryId = "Coins";
        coinHigh.itemIconName = "Store_Icon_Coin";
        coinHigh.quantity = 200;
        coinHigh.weight = 50;

        // The boosts and the 5000-coin entry get weight zero, so GetRewardUsingWeight never
        // returns them while a coin reward with weight is in the list.
        var radial = new RewardModel();
        radial.itemInventoryId = "radial_boost";
        radial.itemIconName = "Store_Icon_Radial";
        radial.quantity = 1;
        radial.weight = 0;

        var linear = new RewardModel();
        linear.itemInventoryId = "linear_boost";
        linear.itemIconName = "Store_Icon_Linear";
        linear.quantity = 1;
        linear.weight = 0;

        var rainbow = new RewardModel();
        rainbow.itemInventoryId = "rainbow_boost";
        rainbow.itemIconName = "Store_Icon_Rainbow";
        rainbow.quantity = 1;
        rainbow.weight = 0;

        var slingshot = new RewardModel();
        slingshot.itemInventoryId = "slingshot_boost";
        slingshot.itemIconName = "Store_Icon_Slingshot";
        slingshot.quantity = 1;
        slingshot.weight = 0;

        var shuffle = new RewardModel();
        shuffle.itemInventoryId = "shuffle_boost";
        shuffle.itemIconName = "Store_Icon_Shuffle";
        // Shuffle grants two per reward, unlike the other boosts here.
        shuffle.quantity = 2;
        shuffle.weight = 0;

        var slingshotCount = new RewardModel();
        slingshotCount.itemInventoryId = "slingshot_boost";
        slingshotCount.itemIconName = "Store_Icon_Slingshot";
        slingshotCount.quantity = 3;
        slingshotCount.weight = 0;

        var bigPlus = new RewardModel();
        bigPlus.itemInventoryId = "Coins";
        bigPlus.itemIconName = "Store_Icon_Coin";
        bigPlus.quantity = 5000;
        bigPlus.weight = 0;

        var ret_val = new DailyBonusRewardModel();

        // Day one has two chest anchors, and each later day adds one anchor and one new reward to
        // its set, so day six has seven anchors and seven rewards.
        var day1 = new DailyBonusReward();
        day1.AnchorsToSpawnChests.Add("Day1Chest1Anchor");
        day1.AnchorsToSpawnChests.Add("Day1Chest2Anchor");
        // Each day holds a single RewardSet built without a weight, so its weight is zero;
        // GetRewardSetUsingWeight then reaches Choose's fallback and returns that only set.
        day1.rewardSets.Add(new RewardSet(coinLow, coinHigh));

        var day2 = new DailyBonusReward();
        day2.AnchorsToSpawnChests.Add("Day2Chest1Anchor");
        day2.AnchorsToSpawnChests.Add("Day2Chest2Anchor");
        day2.AnchorsToSpawnChests.Add("Day2Chest3Anchor");
        day2.rewardSets.Add(new RewardSet(coinLow, coinHigh, linear));

        var day3 = new DailyBonusReward();
        day3.AnchorsToSpawnChests.Add("Day3Chest1Anchor");
        day3.AnchorsToSpawnChests.Add("Day3Chest2Anchor");
        day3.AnchorsToSpawnChests.Add("Day3Chest3Anchor");
        day3.AnchorsToSpawnChests.Add("Day3Chest4Anchor");
        day3.rewardSets.Add(new RewardSet(coinLow, coinHigh, linear, shuffle));

        var day4 = new DailyBonusReward();
        day4.AnchorsToSpawnChests.Add("Day4Chest1Anchor");
        day4.AnchorsToSpawnChests.Add("Day4Chest2Anchor");
        day4.AnchorsToSpawnChests.Add("Day4Chest3Anchor");
        day4.AnchorsToSpawnChests.Add("Day4Chest4Anchor");
        day4.AnchorsToSpawnChests.Add("Day4Chest5Anchor");
        day4.rewardSets.Add(new RewardSet(coinLow, coinHigh, linear, shuffle, radial));

        var day5 = new DailyBonusReward();
        day5.AnchorsToSpawnChests.Add("Day5Chest1Anchor");
        day5.AnchorsToSpawnChests.Add("Day5Chest2Anchor");
        day5.AnchorsToSpawnChests.Add("Day5Chest3Anchor");
        day5.AnchorsToSpawnChests.Add("Day5Chest4Anchor");
        day5.AnchorsToSpawnChests.Add("Day5Chest5Anchor");
        day5.AnchorsToSpawnChests.Add("Day5Chest6Anchor");
        day5.rewardSets.Add(new RewardSet(coinLow, coinHigh, linear, shuffle, radial, slingshot));

        var day6 = new DailyBonusReward();
        day6.AnchorsToSpawnChests.Add("Day6Chest1Anchor");
        day6.AnchorsToSpawnChests.Add("Day6Chest2Anchor");
        day6.AnchorsToSpawnChests.Add("Day6Chest3Anchor");
        day6.AnchorsToSpawnChests.Add("Day6Chest4Anchor");
        day6.AnchorsToSpawnChests.Add("Day6Chest5Anchor");
        day6.AnchorsToSpawnChests.Add("Day6Chest6Anchor");
        day6.AnchorsToSpawnChests.Add("Day6Chest7Anchor");
        day6.rewardSets.Add(new RewardSet(coinLow, coinHigh, linear, shuffle, radial, slingshot, rainbow));

        // Replaces the list created by the field initializer; days are appended in order, giving a
        // Count of six.
        ret_val.dailyRewardList = new List<DailyBonusReward>();
        ret_val.dailyRewardList.Add(day1);
        ret_val.dailyRewardList.Add(day2);
        ret_val.dailyRewardList.Add(day3);
        ret_val.dailyRewardList.Add(day4);
        ret_val.dailyRewardList.Add(day5);
        ret_val.dailyRewardList.Add(day6);

        return ret_val;
    }
}

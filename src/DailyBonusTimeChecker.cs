using System;
using Mitosis;

/// <summary>
/// Tracks the consecutive daily check-in streak on the player model and raises OnDailyBonusRewarded
/// whenever the streak moves forward or restarts.
/// </summary>
public class DailyBonusTimeChecker
{
    public const double ONE_DAY_IN_SECONDS = 24 * 60 * 60;
    public const double TWO_DAYS_IN_SECONDS = 2 * ONE_DAY_IN_SECONDS;

    private int MaxConsecutiveBonusCounter;

    public event Action<DailyBonusTimeChecker> OnDailyBonusRewarded;
    public event Action<DailyBonusTimeChecker> OnDailyBonusExpired;

    private double minWaitTimeForReward = ONE_DAY_IN_SECONDS;
    private double maxWaitTimeForReward = TWO_DAYS_IN_SECONDS;

    public DailyBonusTimeChecker(
        double argMinRewardWaitTime,
        double argMaxRewardWaitTime,
        DailyBonusRewardModel argRewardModel)
    {
        minWaitTimeForReward = argMinRewardWaitTime;
        maxWaitTimeForReward = argMaxRewardWaitTime;
        // The streak length equals the number of configured days. With six days, a player who
        // reaches 6 starts over at 1 on the next check.
        MaxConsecutiveBonusCounter = argRewardModel.dailyRewardList.Count;
        // Subscribes to a static event and never unsubscribes, so every instance created stays
        // alive and reacts to each session start.
        SessionEndpointModel.OnAnyUserSessionStarted += HandleOnAnyUserSessionStarted;
    }

    // Checks for a daily bonus using the network manager's server time estimate
    public void CheckForRewardUsingServerTimeEstimate()
    {
        if (NetworkManager.Instance != null
            && NetworkManager.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate()
            )
        {
            var miderelPlayerModel = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;
            CheckForRewardAndIncrementCounter(
                NetworkManager.Instance.ServerTimeEstimator.GetEstimatedServerTime(),
                miderelPlayerModel);
        }
    }

    // Checks for a daily bonus using the session timestamp
    private void HandleOnAnyUserSessionStarted(SessionEndpointModel.Response sessionPayload)
    {
        var miderelPlayerModel = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;

        var timestampString = sessionPayload.created;
        // DateTime.Parse uses the current culture and throws on a malformed timestamp. Its Kind
        // decides how this value compares with the stored timestamp.
        var timestamp = DateTime.Parse(timestampString);
        CheckForRewardAndIncrementCounter(timestamp, miderelPlayerModel);
    }

    public int GetCurrentRewardIndex(MiderelPlayerModel argMiderelPlayerModel)
    {
        // Check-in counts start at 1, so day 1 maps to index 0 of dailyRewardList. A count of -1
        // gives -2 and must not be used as an index.
        return argMiderelPlayerModel.NumConsecutiveDailyBonusCheckIns - 1;
    }

    /// <summary>
    /// Branches run in order, and at most one fires an event. If the elapsed time is exactly the
    /// minimum or the maximum, or if it is under the minimum, nothing changes.
    /// </summary>
    private void CheckForRewardAndIncrementCounter(DateTime argCurrentTimestamp, MiderelPlayerModel argMiderelPlayerModel)
    {
        // First check against player's number of recorded status
        // If (-1) initialize the counter
        if (argMiderelPlayerModel.NumConsecutiveDailyBonusCheckIns == -1)
        {
            ResetCounter(argCurrentTimestamp, argMiderelPlayerModel);
            FireOnDailyBonusRewarded();
        }
        // If it's already on the max, means all the reward has been claimed
        else if (argMiderelPlayerModel.NumConsecutiveDailyBonusCheckIns >= MaxConsecutiveBonusCounter
            && (argCurrentTimestamp - argMiderelPlayerModel.LastDailyBonusRewardTimestamp).TotalSeconds > minWaitTimeForReward)
        {
            ResetCounter(argCurrentTimestamp, argMiderelPlayerModel);
            FireOnDailyBonusRewarded();
        }
        // If more than the minimum but less than the maximum wait time has passed since we last checked
        // We reward the player with the next reward
        else if (ShouldRewardPlayerWithDailyBonus(argCurrentTimestamp, argMiderelPlayerModel))
        {
            // Stores 1 AM of the check-in date rather than the actual time, so the next window
            // opens at 1 AM the following day no matter when in the day the player checked in.
            argMiderelPlayerModel.LastDailyBonusRewardTimestamp = GetTimestampAt1AM(argCurrentTimestamp);
            argMiderelPlayerModel.NumConsecutiveDailyBonusCheckIns++;

            FireOnDailyBonusRewarded();
        }
        // If more than the maximum wait time has passed, then we reset the bonus, because the user failed to claim it on time
        else if (HasRewardExpired(argCurrentTimestamp, argMiderelPlayerModel))
        {
            ResetCounter(argCurrentTimestamp, argMiderelPlayerModel);
            FireOnDailyBonusRewarded();
        }
    }

    /// <summary>
    /// Keeps the date and sets the time to 01:00:00. For example, 17:45:10 becomes 01:00:00 on
    /// the same day.
    /// </summary>
    private DateTime GetTimestampAt1AM(DateTime otherTimestamp)
    {
        DateTime timestamp = otherTimestamp.Date;

        timestamp = timestamp.AddHours(1);

        return timestamp;
    }

    private void ResetCounter(DateTime argCurrentTimestamp, MiderelPlayerModel argMiderelPlayerModel)
    {
        // Resetting starts a new streak at day 1 and grants that day's reward at once, since every
        // caller fires the rewarded event right after.
        argMiderelPlayerModel.NumConsecutiveDailyBonusCheckIns = 1;
        argMiderelPlayerModel.LastDailyBonusRewardTimestamp = GetTimestampAt1AM(argCurrentTimestamp);
    }

    private bool HasRewardExpired(DateTime argCurrentTimestamp, MiderelPlayerModel argMiderelPlayerModel)
    {
        // Strictly greater, so a gap exactly equal to maxWaitTimeForReward is neither rewarded nor
        // expired.
        return (argCurrentTimestamp - argMiderelPlayerModel.LastDailyBonusRewardTimestamp).TotalSeconds > maxWaitTimeForReward;
    }

    private bool ShouldRewardPlayerWithDailyBonus(DateTime argCurrentTimestamp, MiderelPlayerModel argMiderelPlayerModel)
    {
        var ret_val = false;
        var timeElapsed = argCurrentTimestamp - argMiderelPlayerModel.LastDailyBonusRewardTimestamp;
        // Both bounds are exclusive. With the default one-day and two-day limits, the next reward
        // opens just after 1 AM the next day and closes just before 1 AM two days later.
        if (timeElapsed.TotalSeconds > minWaitTimeForReward
            && timeElapsed.TotalSeconds < maxWaitTimeForReward)
        {
            ret_val = true;
        }

        return ret_val;
    }

    /// <summary>
    /// Nothing in this class calls this method; expiry instead resets the streak and fires
    /// OnDailyBonusRewarded.
    /// </summary>
    private void FireOnDailyBonusExpired()
    {
        if (OnDailyBonusExpired != null)
        {
            OnDailyBonusExpired(this);
        }
    }

    private void FireOnDailyBonusRewarded()
    {
        if (OnDailyBonusRewarded != null)
        {
            OnDailyBonusRewarded(this);
        }
    }
}

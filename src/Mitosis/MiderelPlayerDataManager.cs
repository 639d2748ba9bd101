/*
 * Game-specific player data manager for MiderelPlayerModel: it loads the model, drives the lives
 * timers, spends lives, gates the rate-us dialog and pushes the model to the server. Both timers
 * are static and shared by every instance. CheckAndStartInventoryTimers shuts down the current
 * pair before building a new one. Spending lives and server saves both read the concrete model
 * through GetConcretePlayerModelInstance.
 */
using UnityEngine;
using System;
using Quavinix;

namespace Mitosis
{
public class MiderelPlayerDataManager : PlayerDataManager
{
    /// <summary>
    /// Static, so one pair of timers is shared however many managers exist; only
    /// CheckAndStartInventoryTimers replaces them.
    /// </summary>
    private static TimedInventoryModifier infiniteLivesTimer = null;
    private static TimedInventoryModifier livesTimer = null;

    public MiderelPlayerDataManager() {
    }

    public static MiderelPlayerDataManager GetOverrideInstance()
    {
        // Null when the base Instance is not a MiderelPlayerDataManager.
        return Instance as MiderelPlayerDataManager;
    }

    protected override void CustomInitialize() {
        LoadFromLocal<MiderelPlayerModel>();
    }

    public override void Load(BasePlayerModel data = null) {
        LoadData<MiderelPlayerModel>((data as MiderelPlayerModel));
    }

    public override void CheckAndStartInventoryTimers() {
        // Existing timers are shut down before new ones are made, so a repeat call restarts both
        // instead of stacking extra timers.
        if(livesTimer != null) {
            livesTimer.Shutdown();
            livesTimer = null;
        }

        if (infiniteLivesTimer != null) {
            infiniteLivesTimer.Shutdown();
            infiniteLivesTimer = null;
        }

        int livesDurationSeconds = BasePlayerModel.LIFE_REFRESH_SECONDS;
        // The 7200-second default is used only when the global common data is null.
        float infiniteLivesDurationSeconds = 7200f;
        if(GlobalGameDataManager.GlobalCommonData != null) {
            infiniteLivesDurationSeconds = GlobalGameDataManager.GlobalCommonData.InfiniteLivesDurationSeconds;
        }

        // The duration is floored to whole seconds, so 90.7 becomes 90.
        infiniteLivesTimer = new TimedInventoryModifier(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost.ToString(), -1, Mathf.FloorToInt(infiniteLivesDurationSeconds), 1, 0);
        livesTimer = new TimedInventoryModifier(MiderelInventoryConstants.InventoryItemType.Lives.ToString(), 1, livesDurationSeconds, BasePlayerModel.NUM_MAX_LIVES, 0);
    }

    public void SubtractLives(ulong numLives) {
        MiderelPlayerModel playerModel = GetConcretePlayerModelInstance<MiderelPlayerModel>();
        // While the infinite-lives boost is on, lives are not reduced and nothing is saved.
        if (playerModel.IsInfiniteLivesBoostEnabled()) { return; }

        ulong numLivesBefore = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Lives, numLives);
        // Saves immediately after the decrease.
        SaveData(true);
    }

    public TimeSpan GetTimeRemainingLivesRefresh() {
        // Zero when no lives timer has been started.
        TimeSpan timeAmount = TimeSpan.Zero;
        if (livesTimer != null) {
            timeAmount = livesTimer.GetRemainingTime();
        }
        return timeAmount;
    }

    public bool CanShowRateUsDialog(int level, int numStars, int numCoins) {
        DateTime timestampNow = DateTime.UtcNow;
        DateTime timestampFuture = GetConcretePlayerModelInstance<MiderelPlayerModel>().RateUsCooldownTimestamp;
        int remainingSeconds = TimeUtil.GetTotalSecondsRemaining(timestampNow, timestampFuture);
        // Requires both an elapsed cooldown and a level strictly above the requirement. After
        // that, three stars alone is enough; with two stars, the coin count must reach
        // RATE_US_COIN_REQUIREMENT.
        if (remainingSeconds <= 0 && level > MiderelPlayerModel.RATE_US_LEVEL_REQUIREMENT) {
            if (numStars == 3) {
                return true;
            }
            if (numCoins >= MiderelPlayerModel.RATE_US_COIN_REQUIREMENT) {
                return true;
            }
        }

        return false;
    }

    public void ResetRateUsCooldown() {
        var playerModel = GetConcretePlayerModelInstance<MiderelPlayerModel>();
        // Sets the cooldown to one hour from now; this method does not save the model.
        playerModel.RateUsCooldownTimestamp = DateTime.UtcNow.AddMinutes(60.0);
    }

    protected override void SaveToServer() {
        // When offline, nothing is sent and nothing is queued here.
        if (!NetworkManager.InternetConnected) {
            return;
        }

        UserDataEndpoint.Response userDataResponse = new UserDataEndpoint.Response();
        userDataResponse.data = GetConcretePlayerModelInstance<MiderelPlayerModel>();
        // The whole player model, wrapped in a response object, becomes the PUT body;
        // OnLogUserDataComplete receives the result.
        string strToPut = Newtonsoft.Json.JsonConvert.SerializeObject(userDataResponse);

        NetworkManager.PUT<GenericResponse>(
                NetworkManager.NetworkEndpoints.UserData(),
                NetworkManager.APITokenType.Session_Token,
                strToPut,
                0,
                OnLogUserDataComplete
                );
    }

}
}

using Mitosis;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper class which allows us to log different analytics events with the provided information.
/// </summary>
public class MiderelAnalyticsHelper : AnalyticsHelper
{
    #region CONST

    /// <summary>
    /// Database field character limit for trigger go name so any value greater than this needs to be truncated.
    /// </summary>
    const int TRIGGER_NAME_DB_CHAR_LIMIT = 30;

    #endregion CONST




    /// <summary>
    /// Log an install event
    /// </summary>
    protected override void SF_LogInstallEvent()
    {
        // Log first time install date
        MiderelPlayerModel miderelPlayer = Mitosis.PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        // The install date is stored only when a concrete player model exists; the event below is
        // still sent without it.
        if (miderelPlayer != null)
        {
            // Stored with the device's local time and current culture format, so the string's
            // layout varies between devices.
            miderelPlayer.InstallDate = DateTime.Now.ToString();
        }
        SFInstallEventPayload payload = new SFInstallEventPayload();
        PopulateGenericEventData(payload, PlayerDataManager.BasePlayerModel);

        payload.platform = GetPlatformStringForAnalytics();
        payload.appVersion = Application.version;
        payload.deviceId = NetworkManager.cachedAdvertisingId;
        payload.deviceModel = SystemInfo.deviceModel;
        payload.deviceOs = SystemInfo.operatingSystem;
        payload.country = string.Empty;
        payload.deviceIp = "none";

        
        // Install goes only to the external service; no NetworkManager event is logged here.
        SignalFoxManager.Instance.LogEvent(payload, SignalFoxManager.Endpoint.Init_v2);
    }

    




    /// <summary>
    /// Log an event for when the user has won a daily bonus
    /// </summary>
    /// <param name="argReward">Daily bonus object.</param>
    public static void LogDailyBonus(RewardModel argReward)
    {
        // A plain cast, so a base model of another type is treated the same as no player and
        // nothing is logged.
        MiderelPlayerModel miderelPlayer = PlayerDataManager.BasePlayerModel as MiderelPlayerModel;

        if (miderelPlayer == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Can't log events with a null player");
            return;
        }

        DailyBonusEventPayload eventPayload = new DailyBonusEventPayload();
        PopulateGenericEventData(eventPayload, miderelPlayer);
        eventPayload.nameMajor = "daily";
        // The consecutive check-in count is sent as text in the minor name, e.g. a fifth straight
        // day gives "5".
        eventPayload.nameMinor = miderelPlayer.NumConsecutiveDailyBonusCheckIns.ToString();
        // argReward is not null-checked; a null reward throws after the player check has passed.
        eventPayload.item = argReward.itemInventoryId;
        eventPayload.quantity = argReward.quantity;

        NetworkManager.LogEvent(eventPayload);

        // The external service gets the payload's own converted data rather than the payload
        // object.
        SignalFoxManager.Instance.LogEvent(eventPayload.GetSFEventData(), SignalFoxManager.Endpoint.Bonus_v2);
    }

    /// <summary>
    /// Grabs our sql safe trigger name since our original names are too long for certain events.
    /// Truncates if scene name is longer than the character limit.
    /// </summary>
    /// <param name="originalTriggerName">Original trigger go name. Too long so needs to be sql safe.</param>
    /// <returns></returns>
    static string GetTriggerNameSafe(string originalTriggerName)
    {
        // Null and empty names are returned unchanged.
        string sqlSafeTriggerName = originalTriggerName;

        if (!string.IsNullOrEmpty(originalTriggerName) && originalTriggerName.Length > TRIGGER_NAME_DB_CHAR_LIMIT)
        {
            // Keeps the first 30 characters, e.g. a 42 character name loses its last 12.
            sqlSafeTriggerName = originalTriggerName.Substring(0, TRIGGER_NAME_DB_CHAR_LIMIT);
        }

        return sqlSafeTriggerName;
    }

    /// <summary>
    /// Log an event each time a level is started by the user
    /// </summary>
    /// <param name="argBoardModel">The board / level that has started.</param>
    /// <param name="argMiderelPlayerModel">The current player model</param>
    /// <param name="pregamePowerups">Available pregame powerups that have been activated</param>
    public static void LogLevelStart(IBoardModel argBoardModel, MiderelPlayerModel argMiderelPlayerModel, List<Match3Constants.Color> pregamePowerups)
    {
        // Both models are dereferenced below, so either being null stops the event from being sent
        // to either backend.
        if (argBoardModel == null || argMiderelPlayerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Level Start - Failed to send! board or user was null!");
            return;
        }

        LevelStartEventPayload eventPayload = new LevelStartEventPayload();

        PopulateGenericEventData(eventPayload, argMiderelPlayerModel);

        // Log out the current board we're playing
        string currentGuid = argBoardModel.GetGUID();

        eventPayload.lives = Convert.ToInt32(argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        // FindBoardIndex is zero based, so the first board reports linear level 1; a not-found
        // result of -1 would report 0.
        eventPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(currentGuid) + 1;
        eventPayload.boardGuid = currentGuid.ToString();
        // Replay is true when the board was already completed before this start.
        eventPayload.replay = argMiderelPlayerModel.HasCompletedBoard(currentGuid);
        // get our balance
        eventPayload.freeBalance = Convert.ToInt32(argMiderelPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.paidBalance = Convert.ToInt32(argMiderelPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.appVersion = UnityEngine.Application.version;

        // A null powerup list reports no boosts rather than failing.
        if (pregamePowerups != null)
        {
            eventPayload.boostRainbow = pregamePowerups.Contains(Match3Constants.Color.RainbowBomb);
            eventPayload.boostRadial = pregamePowerups.Contains(Match3Constants.Color.RadialBomb);
            // Horizontal and vertical bombs both count as one linear boost.
            eventPayload.boostLinear = pregamePowerups.Contains(Match3Constants.Color.HorzBomb) || pregamePowerups.Contains(Match3Constants.Color.VertBomb);
        }
        else
        {
            eventPayload.boostRainbow = false;
            eventPayload.boostRadial = false;
            eventPayload.boostLinear = false;
        }

        NetworkManager.LogEvent(eventPayload);

        // The external payload repeats the same values; keep both in step when a field changes.
        SFLevelStartEventPayload sfLevelPayload = new SFLevelStartEventPayload();
        PopulateGenericEventData(sfLevelPayload, argMiderelPlayerModel);
        sfLevelPayload.lives = Convert.ToInt32(argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        sfLevelPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        sfLevelPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(currentGuid) + 1;
        sfLevelPayload.boardGuid = eventPayload.boardGuid;
        sfLevelPayload.appVersion = eventPayload.appVersion;
        sfLevelPayload.replay = argMiderelPlayerModel.HasCompletedBoard(currentGuid);
        // get our balance
        sfLevelPayload.freeBalance = eventPayload.freeBalance;
        sfLevelPayload.paidBalance = eventPayload.paidBalance;

        if (pregamePowerups != null)
        {
            sfLevelPayload.boostRainbow = pregamePowerups.Contains(Match3Constants.Color.RainbowBomb);
            sfLevelPayload.boostRadial = pregamePowerups.Contains(Match3Constants.Color.RadialBomb);
            sfLevelPayload.boostLinear = pregamePowerups.Contains(Match3Constants.Color.HorzBomb) || pregamePowerups.Contains(Match3Constants.Color.VertBomb);
        }
        else
        {
            sfLevelPayload.boostRainbow = false;
            sfLevelPayload.boostRadial = false;
            sfLevelPayload.boostLinear = false;
        }

        SignalFoxManager.Instance.LogEvent(sfLevelPayload, SignalFoxManager.Endpoint.Progress_v2);

    }

    /// <summary>
    /// Log an event for when a task has started.
    /// </summary>
    /// <param name="taskKey">The key of the task being ended.</param>
    /// <param name="subtaskIndex">Last completed index (if any).</param>
    public static void LogTaskStart(string taskKey, int subtaskIndex, MiderelPlayerModel argMiderelPlayerModel)
    {
        // No null check here; a null player model throws at the first dereference.
        TaskStartEventPayload eventPayload = new TaskStartEventPayload();
        PopulateGenericEventData(eventPayload, argMiderelPlayerModel);

        // Grab the last completed zone/task/subtask
        int zone, task, subtask;
        // taskKey and subtaskIndex are not used; the reported position comes from the player's
        // cached last completed task.
        GetLastCompleteZoneTaskSubtask(argMiderelPlayerModel, out zone, out task, out subtask);

        eventPayload.zone = zone;
        eventPayload.task = task;
        eventPayload.subTask = subtask;
        eventPayload.lives = Convert.ToInt32(argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        eventPayload.completedTasks = argMiderelPlayerModel.CompletedTasks.Count;
        // Crystal balance is truncated to int by the cast.
        eventPayload.currencyRemaining = (int)argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals);

        NetworkManager.LogEvent(eventPayload);
    }

    /// <summary>
    /// Log an event for when a task has ended.
    /// </summary>
    /// <param name="taskKey">The key of the task being ended.</param>
    /// <param name="subtaskIndex">Last completed index (if any).</param>
    public static void LogTaskEnd(string taskKey, int subtaskIndex)
    {
        MiderelPlayerModel miderelPlayer = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

        // Returns silently, without the error log the level events write.
        if (miderelPlayer == null)
            return;

        TaskEndEventPayload eventPayload = new TaskEndEventPayload();
        PopulateGenericEventData(eventPayload, miderelPlayer);

        // taskTokens is not read afterwards, but Split still throws when taskKey is null.
        string[] taskTokens = taskKey.Split('.');

        // Grab the last completed zone/task/subtask
        int zone, task, subtask;
        GetLastCompleteZoneTaskSubtask(miderelPlayer, out zone, out task, out subtask);

        eventPayload.zone = zone;
        eventPayload.task = task;
        eventPayload.subTask = subtask;
        eventPayload.lives = Convert.ToInt32(miderelPlayer.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.completedLevels = miderelPlayer.CompletedBoards.Count;
        eventPayload.completedTasks = miderelPlayer.CompletedTasks.Count;
        eventPayload.currencyRemaining = (int)miderelPlayer.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals);
        eventPayload.appVersion = Application.version;
        NetworkManager.LogEvent(eventPayload);

        SFTaskEndEventPayload sfPayload = new SFTaskEndEventPayload();
        sfPayload.zone = eventPayload.zone;
        sfPayload.task = eventPayload.task;
        sfPayload.subTask = eventPayload.subTask;
        sfPayload.lives = eventPayload.lives;
        sfPayload.completedLevels = eventPayload.completedLevels;
        sfPayload.completedTasks = eventPayload.completedTasks;
        sfPayload.currencyRemaining = eventPayload.currencyRemaining;
        // board_guid is copied from the engagement payload, which this method never sets.
        sfPayload.board_guid = eventPayload.board_guid;
        // quantity carries the lives count.
        sfPayload.quantity = eventPayload.lives;
        sfPayload.appVersion = eventPayload.appVersion;

        SignalFoxManager.Instance.LogEvent(sfPayload.GetEventData(), SignalFoxManager.Endpoint.Engagement_v2);
    }

    /// <summary>
    /// Log an event for when a task dialog is opened.
    /// </summary>
    /// <param name="argMiderelPlayerModel">Current player model</param>
    public static void LogTaskDialogOpen(MiderelPlayerModel argMiderelPlayerModel)
    {
        TaskDialogOpenEventPayload eventPayload = new TaskDialogOpenEventPayload();
        PopulateGenericEventData(eventPayload, argMiderelPlayerModel);

        eventPayload.activeTasks = argMiderelPlayerModel.CurrentTasks.Count;
        eventPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        eventPayload.completedTasks = argMiderelPlayerModel.CompletedTasks.Count;
        eventPayload.currencyRemaining = (int)argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals);

        NetworkManager.LogEvent(eventPayload);
    }

    /// <summary>
    /// Log an event for when a task dialog is closed.
    /// </summary>
    /// <param name="argMiderelPlayerModel">Current player model</param>
    public static void LogTaskDialogClose(MiderelPlayerModel argMiderelPlayerModel)
    {
        TaskDialogCloseEventPayload eventPayload = new TaskDialogCloseEventPayload();
        PopulateGenericEventData(eventPayload, argMiderelPlayerModel);

        eventPayload.activeTasks = argMiderelPlayerModel.CurrentTasks.Count;
        eventPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        eventPayload.completedTasks = argMiderelPlayerModel.CompletedTasks.Count;
        eventPayload.currencyRemaining = (int)argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals);

        NetworkManager.LogEvent(eventPayload);
    }

    /// <summary>
    /// Log an event for when the user starts a game session.
    /// </summary>
    /// <param name="argPlayerModel">The player model</param>
    /// <param name="wasAnOfflineSession">True if this was logged after the player came back online. Since we need to log in case the player didn't initiate any interactions, but only the completed autoplay boards</param>
    protected override void LogSessionStart(BasePlayerModel argPlayerModel, bool wasAnOfflineSession)
    {
        // The cast yields null for any other model type, and the next lines then throw.
        MiderelPlayerModel miderelPlayerModel = argPlayerModel as MiderelPlayerModel;

        SessionEventPayload eventPayload = new SessionEventPayload();
        PopulateGenericEventData(eventPayload, miderelPlayerModel);

        eventPayload.appVersion = Application.version;
        eventPayload.zone = miderelPlayerModel.CurrentZone;
        eventPayload.completedLevels = miderelPlayerModel.CompletedBoards.Count;
        eventPayload.freeCoins = Convert.ToInt32(miderelPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.paidCoins = Convert.ToInt32(miderelPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.lives = Convert.ToInt32(miderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.country = string.Empty;
        // The backend gets the Unity device identifier; the external payload also gets the cached
        // advertising id.
        eventPayload.deviceId = SystemInfo.deviceUniqueIdentifier;
        eventPayload.deviceModel = SystemInfo.deviceModel;
        eventPayload.deviceOs = SystemInfo.operatingSystem;
        eventPayload.offline = wasAnOfflineSession;
        // Time zone is always sent as 0.
        eventPayload.tz = 0;

        NetworkManager.LogEvent(eventPayload);

        SFSessionEventPayload sfPayload = new SFSessionEventPayload();
        PopulateGenericEventData(sfPayload, argPlayerModel);
        sfPayload.appVersion = eventPayload.appVersion;
        sfPayload.completedLevels = miderelPlayerModel.CompletedBoards.Count;
        sfPayload.freeCoins = eventPayload.freeCoins;
        sfPayload.paidCoins = eventPayload.paidCoins;
        sfPayload.deviceId = eventPayload.deviceId;
        sfPayload.tz = 0;
        sfPayload.country = eventPayload.country;
        sfPayload.offline = eventPayload.offline;

        sfPayload.lives = Convert.ToInt32(miderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        // Reassigns values already copied from the first payload; both sources are equal here.
        sfPayload.country = string.Empty;
        sfPayload.deviceId = SystemInfo.deviceUniqueIdentifier;
        sfPayload.deviceModel = SystemInfo.deviceModel;
        sfPayload.deviceOs = SystemInfo.operatingSystem;
        sfPayload.deviceIp = eventPayload.deviceIp;
        sfPayload.ad_id = NetworkManager.cachedAdvertisingId;
        // offline marks a session logged after reconnecting, so sessions that only completed
        // autoplay boards still reach the backends.
        sfPayload.offline = wasAnOfflineSession;
        
        SignalFoxManager.Instance.LogEvent(sfPayload, SignalFoxManager.Endpoint.Session_v2);
    }

    /// <summary>
    /// Log an event for when a level ends.
    /// </summary>
    /// <param name="goals">Dictionary in place of List of goals that were not completed during that level</param>
    /// <param name="incrementorMoves">Number of moves gained from incrementor</param>
    /// <param name="totalMovesMade"> The number of moves the user has actually made on that level</param>
    /// <param name="movesPurchased">Total moves purchased in this level</param>
    /// <param name="argBoardModel">The board / level that the user is playing</param>
    /// <param name="argMiderelPlayerModel">The currently logged in player model</param>
    /// <param name="argGameResult">The game results for the level that just finished</param>
    public static void LogLevelEnd(Dictionary<string, int> goals, int incrementorMoves, int totalMovesMade, int movesPurchased, IBoardModel argBoardModel, MiderelPlayerModel argMiderelPlayerModel, Match3Constants.GameResults argGameResult)
    {
        // goals is not checked; a null dictionary throws at goals.Count.
        if (argBoardModel == null || argMiderelPlayerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Level End - Failed to send!  Match3State, player, or game results were null!");
            return;
        }

        string currentGuid = argBoardModel.GetGUID();

        LevelEndEventPayload eventPayload = new LevelEndEventPayload();
        PopulateGenericEventData(eventPayload, argMiderelPlayerModel);

        eventPayload.lives = Convert.ToInt32(argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        // Stars and bombs coins are summed before the ulong cast, so a negative sum would wrap.
        eventPayload.coins = (ulong)(argGameResult.CoinsFromStars + argGameResult.CoinsFromBombs);
        eventPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        eventPayload.replay = argGameResult.PreviouslyBeaten;
        // A quit counts as aborted and never as a win.
        eventPayload.aborted = argGameResult.Result == Match3Constants.GameResults.ResultType.Quit;
        eventPayload.score = argGameResult.Score;
        eventPayload.stars = argGameResult.Stars;
        eventPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(currentGuid) + 1;
        eventPayload.boardGuid = currentGuid.ToString();
        eventPayload.timed = argBoardModel.GetUsesTimer();
        // get our balance
        eventPayload.freeBalance = Convert.ToInt32(argMiderelPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.paidBalance = Convert.ToInt32(argMiderelPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        
        // Set our moves or time played based on the bool of uses time or not
        if (!argBoardModel.GetUsesTimer())
        {
            eventPayload.movesUsed = totalMovesMade;
            eventPayload.movesAvailable = argBoardModel.GetMoves();
        }
        else
        {
            eventPayload.movesUsed = Mathf.RoundToInt(argGameResult.TotalTimePlayed);
            eventPayload.movesAvailable = argBoardModel.GetTimeSeconds();
        }

        eventPayload.win = argGameResult.Result == Match3Constants.GameResults.ResultType.Winner;
        eventPayload.boostSlingshot = argGameResult.SlingshotBoostsUsed;
        eventPayload.boostShuffle = argGameResult.ShuffleBoostsUsed;
        eventPayload.appVersion = UnityEngine.Application.version;
        eventPayload.extraMoves = movesPurchased;
        eventPayload.incrementorMoves = incrementorMoves;

        //Goals left, if any
        eventPayload.goalType1 = "NONE";
        eventPayload.goalLeft1 = 0;

        eventPayload.goalType2 = "NONE";
        eventPayload.goalLeft2 = 0;

        Debug.Log(goals.Count);
        if (goals.Count > 0)
        {
            // Goal order follows dictionary enumeration order, so which goals fill the two slots
            // is not defined by priority; a third goal onward is dropped.
            List<string> keys = new List<string>(goals.Keys);

            eventPayload.goalType1 = keys[0];
            eventPayload.goalLeft1 = goals[keys[0]];

            if (keys.Count > 1)
            {
                eventPayload.goalType2 = keys[1];
                eventPayload.goalLeft2 = goals[keys[1]];
            }
        }


        Debug.Log(eventPayload.goalType1 + ": " + eventPayload.goalLeft1);
        Debug.Log(eventPayload.goalType2 + ": " + eventPayload.goalLeft2);

        NetworkManager.LogEvent(eventPayload);

        // The external level-end payload has no movesAvailable, timed, aborted or incrementorMoves
        // fields set.
        SFLevelEndEventPayload sfLevelPayload = new SFLevelEndEventPayload();
        PopulateGenericEventData(sfLevelPayload, argMiderelPlayerModel);
        sfLevelPayload.lives = Convert.ToInt32(argMiderelPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        sfLevelPayload.coins = (ulong)(argGameResult.CoinsFromStars + argGameResult.CoinsFromBombs);
        sfLevelPayload.completedLevels = argMiderelPlayerModel.CompletedBoards.Count;
        sfLevelPayload.replay = argGameResult.PreviouslyBeaten;
        sfLevelPayload.stars = argGameResult.Stars;
        sfLevelPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(currentGuid) + 1;
        // get our balance
        sfLevelPayload.freeBalance = eventPayload.freeBalance;
        sfLevelPayload.paidBalance = eventPayload.paidBalance;

        // Set our moves or time played based on the bool of uses time or not
        if (!argBoardModel.GetUsesTimer())
        {
            sfLevelPayload.movesUsed = totalMovesMade;
        }
        else
        {
            sfLevelPayload.movesUsed = Mathf.RoundToInt(argGameResult.TotalTimePlayed);
        }

       
        sfLevelPayload.win = argGameResult.Result == Match3Constants.GameResults.ResultType.Winner;
        sfLevelPayload.boostSlingshot = argGameResult.SlingshotBoostsUsed;
        sfLevelPayload.boostShuffle = argGameResult.ShuffleBoostsUsed;
        sfLevelPayload.extraMoves = movesPurchased;
        sfLevelPayload.boardGuid = eventPayload.boardGuid;
        sfLevelPayload.appVersion = eventPayload.appVersion;
        sfLevelPayload.score = argGameResult.Score;

        SignalFoxManager.Instance.LogEvent(sfLevelPayload, SignalFoxManager.Endpoint.Progress_v2);
    }

    /// <summary>
    /// Log an event when the user redeems using coins
    /// </summary>
    /// <param name="paidCoinsBeforePurchase">Amount of paid coins before the purchase was redeemed</param>
    /// <param name="freeCoinsBeforePurchase">Amount of free coins before the purchase was redeemed</param>
    /// <param name="argPlayerModel">Current active player model</param>
    /// <param name="argProductBought">The product that the user redeemed</param>
    /// <param name="argTriggerGoName">The game object that triggered this purchase. Could be from level complete dialog or out of lives...etc</param>
    public static void LogRedeemCoinsEvent(ulong paidCoinsBeforePurchase, ulong freeCoinsBeforePurchase, MiderelPlayerModel argPlayerModel, StoreProductModel argProductBought, string argTriggerGoName)
    {
        // Argument nulls are not checked; a null product or player throws before anything is sent.
        RedeemEventPayload eventPayload = new RedeemEventPayload();
        PopulateGenericEventData(eventPayload, argPlayerModel);

        // Grab the last completed zone/task/subtask
        int zone, task, subtask;
        GetLastCompleteZoneTaskSubtask(argPlayerModel, out zone, out task, out subtask);

        eventPayload.zone = zone;
        eventPayload.task = task;
        eventPayload.level = subtask;

        eventPayload.completedLevels = argPlayerModel.CompletedBoards.Count;
        // Spent coins are before minus after on ulong values; if the balance rose instead, the
        // subtraction wraps or overflows and Convert.ToInt32 throws.
        eventPayload.paidCoins = Convert.ToInt32(paidCoinsBeforePurchase - argPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.freeCoins = Convert.ToInt32(freeCoinsBeforePurchase - argPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        // Trigger names are cut to the database column width of 30 characters.
        eventPayload.trigger = GetTriggerNameSafe(argTriggerGoName);
        eventPayload.package = argProductBought.ProductId;
        eventPayload.lives = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.balance = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;
        eventPayload.boardGuid = argPlayerModel.CurrentActiveBoardGUID.ToString();

        NetworkManager.LogEvent(eventPayload);

        SFRedeemEventPayload sfPayload = new SFRedeemEventPayload();
        PopulateGenericEventData(sfPayload, argPlayerModel);
        sfPayload.completedLevels = argPlayerModel.CompletedBoards.Count;
        sfPayload.paidCoins = Convert.ToInt32(paidCoinsBeforePurchase - argPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        sfPayload.freeCoins = Convert.ToInt32(freeCoinsBeforePurchase - argPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        sfPayload.package = argProductBought.ProductId;
        sfPayload.lives = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        sfPayload.balance = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        sfPayload.appVersion = UnityEngine.Application.version;
        sfPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;

        SignalFoxManager.Instance.LogEvent(sfPayload, SignalFoxManager.Endpoint.Engagement_v2);
    }

    /// <summary>
    /// Log an event when the user makes an IAP purchase
    /// </summary>
    /// <param name="paidCoinsBeforePurchase">Amount of paid coins before the purchase was made</param>
    /// <param name="freeCoinsBeforePurchase">Amount of free coins before the purchase was made</param>
    /// <param name="argPlayerModel">Current active player model</param>
    /// <param name="argProductBought">The product that the user purchased</param>
    /// <param name="argTriggerGoName">The game object that triggered this purchase. Could be from level complete dialog or out of lives...etc</param>
    public static void LogPurchaseEvent(ulong paidCoinsBeforePurchase, ulong freeCoinsBeforePurchase, MiderelPlayerModel argPlayerModel, StoreProductModel argProductBought, string argTriggerGoName)
    {
        PurchaseEventPayload eventPayload = new PurchaseEventPayload();
        PopulateGenericEventData(eventPayload, argPlayerModel);

        // Grab the last completed zone/task/subtask
        int zone, task, subtask;
        GetLastCompleteZoneTaskSubtask(argPlayerModel, out zone, out task, out subtask);

        eventPayload.zone = zone;
        eventPayload.task = task;
        eventPayload.level = subtask;

        eventPayload.completedLevels = argPlayerModel.CompletedBoards.Count;
        // Purchased coins are after minus before, the reverse of the redeem event; the same ulong
        // wrap rule applies if the balance fell.
        eventPayload.paidCoins = Convert.ToInt32(argPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins) - paidCoinsBeforePurchase);
        eventPayload.freeBalance = Convert.ToInt32(argPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.paidBalance = Convert.ToInt32(argPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.trigger = GetTriggerNameSafe(argTriggerGoName);
        eventPayload.package = argProductBought.ProductId;
        // Cost is in cents, e.g. 499 becomes a price of 4.99.
        eventPayload.price = argProductBought.Cost / 100f;
        eventPayload.lives = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.balance = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;
        eventPayload.boardGuid = argPlayerModel.CurrentActiveBoardGUID.ToString();
        eventPayload.appVersion = UnityEngine.Application.version;

        NetworkManager.LogEvent(eventPayload);

        //if we have a facebook manager, log there as well
        if (FacebookManager.Instance != null)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ContentID"] = argProductBought.ProductId;
            // Level is sent as zone.task.subtask, e.g. "2.3.1".
            parameters["Level"] = string.Format("{0}.{1}.{2}", eventPayload.zone, eventPayload.task, eventPayload.level);
            // Facebook always receives the price tagged as USD.
            FacebookManager.Instance.LogPurchaseEvent(eventPayload.price, "USD", parameters);
        }

        // Facebook gets the event only when its manager exists; the external service is called
        // either way.
        SFPurchaseEventPayload sfPayload = new SFPurchaseEventPayload();
        PopulateGenericEventData(sfPayload, argPlayerModel);
        sfPayload.paidCoins = Convert.ToInt32(argPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins) - paidCoinsBeforePurchase);
        sfPayload.package = argProductBought.ProductId;
        sfPayload.price = argProductBought.Cost / 100f;
        sfPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;
        sfPayload.boardGuid = eventPayload.boardGuid;
        sfPayload.appVersion = eventPayload.appVersion;
        // install_ts is the local-format string written when the install event ran, or whatever
        // the model held if that never ran.
        sfPayload.install_ts = argPlayerModel.InstallDate;
        sfPayload.zone = eventPayload.zone;
        sfPayload.task = eventPayload.task;
        sfPayload.completedLevels = eventPayload.completedLevels;
        sfPayload.lives = eventPayload.lives;
        sfPayload.trigger = eventPayload.trigger;
        sfPayload.tz = eventPayload.tz;
        sfPayload.freeBalance = eventPayload.freeBalance;
        sfPayload.paidBalance = eventPayload.paidBalance;

        SignalFoxManager.Instance.LogEvent(sfPayload.GetEventData(), SignalFoxManager.Endpoint.Purchase_v2);
    }

    /// <summary>
    /// Returns the zone/task/subtask of the last completed subtask
    /// </summary>
    /// <param name="pm"></param>
    /// <param name="zone"></param>
    /// <param name="task"></param>
    /// <param name="subtask"></param>
    private static void GetLastCompleteZoneTaskSubtask(MiderelPlayerModel pm, out int zone, out int task, out int subtask)
    {
        // Empty cache means the first subtask of the first task, reported as 0.0.0.
        zone = 0;
        task = 0;
        subtask = 0;
        if (string.IsNullOrEmpty(pm.LastCompletedTaskCached)) //if empty that means that we just executed the first subtask of the first task
        {
            zone = 0;
            task = 0;
            subtask = 0;
        }
        else
        {
            // The cached key must hold at least two dot separated integers, e.g. "2.5" gives zone
            // 2 and task 5; fewer parts or non-numbers throw.
            string[] tokens = pm.LastCompletedTaskCached.Split('.');
            zone = Convert.ToInt32(tokens[0]);
            task = Convert.ToInt32(tokens[1]);
            // The subtask comes from its own cached value, not from the key.
            subtask = Convert.ToInt32(pm.LastCompletedSubtaskCached);
        }
    }

    /// <summary>
    /// Log and event when a settings change is made
    /// </summary>
    /// <param name="argPlayerModel">Current active player model</param>
    /// <param name="minorName">The name of the setting that is being logged</param>
    /// <param name="value">The current value that the user set it to</param>
    public static void LogSettingsEvent(MiderelPlayerModel argPlayerModel, string minorName, string value)
    {
        MiscEventPayload eventPayload = new MiscEventPayload();
        PopulateGenericEventData(eventPayload, argPlayerModel);

        eventPayload.nameMajor = "settings";
        eventPayload.nameMinor = minorName;
        eventPayload.payloadName = "state";
        eventPayload.payloadValue = value;

        NetworkManager.LogEvent(eventPayload);
    }

    /// <summary>
    /// Login an event when the user complete the weekend promo
    /// </summary>
    /// <param name="argPlayerModel">Current active player model</param>
    public static void LogWeekendPromoWinEvent(MiderelPlayerModel argPlayerModel)
    {
        LogSinglePromoEvent(argPlayerModel);
    }

    /// <summary>
    /// Log events for the milestones that were achieved through the weekend promo
    /// </summary>
    /// <param name="argPlayerModel"></param>
    public static void LogWeekendPromoMilestoneEvents(MiderelPlayerModel argPlayerModel)
    {
        // Log all rewards in that milestone
        int milestoneReached = argPlayerModel.PromoMilestoneProgress - 1;
        // Progress is one based while the reward list is zero based, e.g. progress 3 reads
        // rewards[2]; out of range logs one reward-free event.
        if (milestoneReached >= 0 && milestoneReached < WeekendPromoManager.Instance.PromoData.MilestoneRewards.Count)
        {
            List<WeekendPromoModel.Reward> milestone = WeekendPromoManager.Instance.PromoData.MilestoneRewards[milestoneReached];
            if (milestone != null)
            {
                for (int i = 0; i < milestone.Count; ++i)
                {
                    WeekendPromoModel.Reward reward = milestone[i];
                    // One event per reward in the milestone, each with its key and amount
                    // truncated to int.
                    LogSinglePromoEvent(argPlayerModel, reward.Key, (int)reward.Amount);
                }
            }
        }
        else
        {
            // In case we're not logging any milestone rewards, we still need to let the user know that they reached the end. Therefore, we're logging each layer rewarded
            LogSinglePromoEvent(argPlayerModel);
        }
    }

    /// <summary>
    /// Log an event for a single reward from the promo
    /// </summary>
    /// <param name="argPlayerModel">Current active player model</param>
    /// <param name="rewardName">The name of the reward earned</param>
    /// <param name="rewardAmount">The amount of reward </param>
    static void LogSinglePromoEvent(MiderelPlayerModel argPlayerModel, string rewardName = "", int rewardAmount = 0)
    {
        WeekendPromoEventPayload eventPayload = new WeekendPromoEventPayload();
        PopulateGenericEventData(eventPayload, argPlayerModel);

        // Check if the progress reach the milestone, if so write different event name
        string eventName = argPlayerModel.PromoProgress == WeekendPromoManager.Instance.PromoData.LayerCount ? "cake_complete" : "layer_complete";

        eventPayload.promoName = "cake_promo";

        // Retrieve the endDate of the entire campaign if available. If not, grab it from the data itself
        if (argPlayerModel.WeekendPromoCampaign != null)
        {
            // The player's own campaign wins over the global campaign lookup.
            eventPayload.promoEnd = argPlayerModel.WeekendPromoCampaign.endDate;
        }
        else
        {
            CampaignModel campaign = null;
            // If neither source has the campaign, promoEnd stays at default DateTime.
            if (CampaignManager.CampaignData.Campaigns.TryGetValue("Weekend_Promo_Campaign", out campaign))
            {
                eventPayload.promoEnd = campaign.endDate;
            }
        }

        eventPayload.eventName = eventName;
        eventPayload.payloadName = "layer";
        eventPayload.payloadValue = argPlayerModel.PromoProgress;
        eventPayload.rewardType = rewardName;
        eventPayload.rewardValue = rewardAmount;
        eventPayload.lives = Convert.ToInt32(argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        eventPayload.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;
        eventPayload.completedTasks = argPlayerModel.CompletedTasks.Count;
        eventPayload.appVersion = Application.version;
        eventPayload.freeBalance = Convert.ToInt32(argPlayerModel.Amount(MiderelInventoryConstants.InventoryItemType.Coins));
        eventPayload.paidBalance = Convert.ToInt32(argPlayerModel.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins));

        NetworkManager.LogEvent(eventPayload);
    }
}

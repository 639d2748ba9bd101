using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mitosis;

/// <summary>
/// Adds deltaModification to one inventory count every modificationIntervalSeconds, kept between
/// min and max. Time spent while the app was away counts too.
/// </summary>
public class TimedInventoryModifier
{
    /// <summary>
    /// These get set in the constructor (and it's required)
    /// </summary>
    [NonSerialized]
    private String inventoryKeyToModify;
    [NonSerialized]
    private int modificationIntervalSeconds;
    [NonSerialized]
    private int deltaModification;
    [NonSerialized]
    private int maxCounterAmount;
    [NonSerialized]
    private int minCounterAmount;

    private Coroutine updateCoroutine;
    
    public TimedInventoryModifier(String argInventoryKeyToModify, int argDeltaModification, int argModificationIntervalSeconds, int argMaxCounterAmount, int argMinCounterAmount)
    {
        inventoryKeyToModify = argInventoryKeyToModify;
        deltaModification = argDeltaModification;
        modificationIntervalSeconds = argModificationIntervalSeconds;
        maxCounterAmount = argMaxCounterAmount;
        minCounterAmount = argMinCounterAmount;

        // Catches up for the time since the app was last minimized or closed, before the
        // per-second loop starts.
        UpdateWithDeltaTime(DateTime.UtcNow - lastAppMinimizeOrCloseTimestamp);

        // Start the coroutine that will attempt to modify the inventory
        updateCoroutine = MitosisApp.Instance.StartCoroutine(UpdateEverySecondCoroutine());
        
        // These static handlers keep this instance alive until Shutdown removes them.
        MitosisApp.OnMitosisApplicationFocusChanged += Mitosis_MitosisApp_OnApplicationFocusChanged;
        MitosisApp.OnMitosisApplicationQuit += Mitosis_MitosisApp_OnMitosisApplicationQuit;
    }

    /// <summary>
    /// Shutdown is a MUST to make sure we clean out any delegate
    /// </summary>
    public void Shutdown()
    {
        if (updateCoroutine != null)
        {
            MitosisApp.Instance.StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
        
        MitosisApp.OnMitosisApplicationFocusChanged -= Mitosis_MitosisApp_OnApplicationFocusChanged;
        MitosisApp.OnMitosisApplicationQuit -= Mitosis_MitosisApp_OnMitosisApplicationQuit;
    }
    
    public void ResetTimer()
    {
        // Only has an effect when an EntryMap entry already exists for this key.
        remainingTime = TimeSpan.FromSeconds(modificationIntervalSeconds);
    }

    IEnumerator UpdateEverySecondCoroutine()
    {
        while (true)
        {
            // Real time is used so that Time.timeScale changes do not slow down the refill.
            yield return new WaitForSecondsRealtime(1);
            UpdateWithDeltaTime(TimeSpan.FromSeconds(1));
        }
    }

    private void UpdateWithDeltaTime(TimeSpan deltaTime)
    {
        // Zero or negative gaps are ignored, for example when the device clock moved back.
        if (deltaTime.TotalSeconds > 0)
        {
            InventoryDataModel InventoryEntryToModify = PlayerDataManager.BasePlayerModel.InventoryData[inventoryKeyToModify];

            ulong currentAmount = InventoryEntryToModify.TotalAmount();

            // Make sure we're within bounds for the modification type before we do anything
            if ((currentAmount > (ulong) minCounterAmount && deltaModification < 0) || (currentAmount < (ulong) maxCounterAmount && deltaModification > 0))
            {
                // Grab the number of whole intervals that have past after the current one runs out.
                int totalIntervals = (int) (deltaTime - remainingTime).TotalSeconds / modificationIntervalSeconds;

                // Grab the number of seconds that are left over after we take into account the totalIntervals.
                int leftoverSeconds = (int) (deltaTime - remainingTime).TotalSeconds % modificationIntervalSeconds;

                // Apply the delta to the player's inventory (less the current interval's modification since we know we're about to apply that one manually below).
                ApplyDeltaToInventory(deltaModification * Mathf.Max(totalIntervals, 0), InventoryEntryToModify);

                remainingTime = remainingTime.Subtract(deltaTime);

                // This delta we subtract leads us negative, so apply a final modification before readjusting the remainingTime on the delta calculated above.
                if ((int) remainingTime.TotalSeconds <= 0)
                {
                    ApplyDeltaToInventory(deltaModification, InventoryEntryToModify);
                    remainingTime = TimeSpan.FromSeconds(modificationIntervalSeconds).Subtract(TimeSpan.FromSeconds(leftoverSeconds));
                }
            }
            else if ((int) remainingTime.TotalSeconds < modificationIntervalSeconds)
            {
                // At the bound the timer is held at a full interval, so the countdown starts over
                // once the amount leaves the bound.
                remainingTime = TimeSpan.FromSeconds(modificationIntervalSeconds);
            }
        }
    }

    private void ApplyDeltaToInventory(int deltaToApply, InventoryDataModel inventoryEntryToModify)
    {
        // Keeps the result inside [min, max]. If the amount is already outside that range, the
        // clamp allows no change in the wrong direction.
        int currentAmount = (int) inventoryEntryToModify.TotalAmount();
        int maxAllowedIncrease = Mathf.Max(maxCounterAmount - currentAmount, 0);
        int maxAllowedDecrease = Mathf.Min(minCounterAmount - currentAmount, 0);
        int deltaToApplyClamped = Mathf.Clamp(deltaToApply, maxAllowedDecrease, maxAllowedIncrease);

        if (deltaToApplyClamped > 0)
        {
            inventoryEntryToModify.IncreaseAmount((ulong) deltaToApplyClamped);
        }
        else if (deltaToApplyClamped < 0)
        {
            inventoryEntryToModify.DecreaseAmount((ulong) -deltaToApplyClamped);
        }
    }

    /// <summary>
    /// Our playerModel used to be created in MitosisApp.awake() but this was backfiring (especially in editor).
    /// To be safe, we now attempt to access the playerModel directly (since that's what the totalTimeManager ultimately cares about accessing).
    ///
    /// I've protected against both PlayerModel and/or TotalTimeManager timestamp being null along the way just in case.
    /// </summary>
    private DateTime lastAppMinimizeOrCloseTimestamp
    {
        get
        {
            DateTime result = DateTime.UtcNow;
                
            if (PlayerDataManager.BasePlayerModel != null)
            {
                result = PlayerDataManager.BasePlayerModel.TimedInventoryData.lastAppMinimizeOrCloseTimestamp;
            }

            return result;
        }
        set
        {
            if (PlayerDataManager.BasePlayerModel != null)
            {
                PlayerDataManager.BasePlayerModel.TimedInventoryData.lastAppMinimizeOrCloseTimestamp = value;
            }
        }
    }

    private TimeSpan remainingTime
    {
        get
        {
            TimeSpan result = TimeSpan.Zero;

            // A key that is missing from EntryMap reads as zero and ignores writes, so the timer
            // only runs once an entry has been created.
            if (PlayerDataManager.BasePlayerModel != null && PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap.ContainsKey(inventoryKeyToModify))
            {
                result = PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap[inventoryKeyToModify].remainingTime;
            }

            return result;
        }
        set
        {
            if (PlayerDataManager.BasePlayerModel != null && PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap.ContainsKey(inventoryKeyToModify))
            {
                PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap[inventoryKeyToModify].remainingTime = value;
            }
        }
    }

    public TimeSpan GetRemainingTime()
    { 
        return remainingTime;
    }

    /// <summary>
    /// When the app quits we need a timestamp to persist for when the user returns to the app.
    /// </summary>
    private void Mitosis_MitosisApp_OnMitosisApplicationQuit()
    {
        lastAppMinimizeOrCloseTimestamp = DateTime.UtcNow;
    }
    
    /// <summary>
    /// When the app loses focus (i.e. the user alts out or blocks the app view) we need to do one of two things:
    /// 
    /// When focus is regained, we should calculate the amount of time we were purged from processing, adjust the inventory accordingly.
    /// When focus is lost, we should update the static timestamp to be the exact time focus is lost.
    /// </summary>
    /// <param name="hasFocus"></param>
    private void Mitosis_MitosisApp_OnApplicationFocusChanged(bool hasFocus)
    {
        // On refocus, the whole time away is applied in one catch-up step.
        if (hasFocus)
        {
            TimeSpan deltaTime = DateTime.UtcNow - lastAppMinimizeOrCloseTimestamp;
            UpdateWithDeltaTime(deltaTime);
        }
        else
        {
            lastAppMinimizeOrCloseTimestamp = DateTime.UtcNow;
        }
    }
}

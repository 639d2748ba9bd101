/*
 * Data holding a UTC timestamp, set when the object is created, and a map from inventory key to an
 * entry with that key and a remaining TimeSpan starting at zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TimedInventoryData
{
    public DateTime lastAppMinimizeOrCloseTimestamp = DateTime.UtcNow;
    public Dictionary<String, TimedInventoryDataEntry> EntryMap = new Dictionary<string, TimedInventoryDataEntry>();
}

public class TimedInventoryDataEntry
{
    [SerializeField]
    public String keyToModify;

    [SerializeField]
    public TimeSpan remainingTime = TimeSpan.Zero;

    public TimedInventoryDataEntry(String argKey)
    {
        keyToModify = argKey;
    }
}

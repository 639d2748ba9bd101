/*
 * Serializable data for FTUE steps, looked up by Key, with prerequisite keys, a level requirement,
 * per-step cell moves, blocker flags, enter and exit sound keys, and a dialog asset given by
 * bundle ID and asset name.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class FTUEItemModel
{
    public string BundleID;
    public string AssetName;
}

[Serializable]
public class FTUEModel
{
    [Serializable]
    public class FTUECellCoord
    {
        public int Row;
        public int Col;
    }

    [Serializable]
    public class FTUEDialogStepModel
    {
        /// <summary>
        /// Starts as an empty list rather than null, and the sound keys start as empty strings,
        /// when an instance is constructed.
        /// </summary>
        public List<FTUECellCoord> Moves = new List<FTUECellCoord>();
        public bool HasBlockers = false;
        public string OnEnterSFXKey = string.Empty;
        public string OnExitSFXKey = string.Empty;
    }

    public string Key;
    public List<string> FTUEPrerequisites;
    public int LevelRequirement;
    public List<FTUEDialogStepModel> StepsData;
    public FTUEItemModel DialogData;
}

[Serializable]
public class FTUEStepModel
{
    public string Key;
    public List<FTUEItemModel> Items;
}

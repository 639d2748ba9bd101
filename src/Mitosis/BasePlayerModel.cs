/*
 * Holds one player's saved state: profile strings, session counters, settings flags, timestamps,
 * tutorial and analytics markers, and per-type inventories, with the class marked Serializable.
 * The constructor gives the string and collection members starting values, so a fresh model has no
 * null lists or dictionaries. Inventory queries and changes look the type string up in
 * InventoryData and delegate to that InventoryDataModel, returning zero, false or doing nothing
 * when the key is absent. Access tokens are not fields: they live in PlayerPrefs and are read and
 * written through helpers whose setters call PlayerPrefs.Save at once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Mitosis
{
  [Serializable]
  public class BasePlayerModel
  {
    /// <summary>
    /// LIFE_REFRESH_SECONDS is derived at compile time from the minutes value: 30 × 60 = 1800
    /// seconds.
    /// </summary>
    public const int
    NUM_MAX_LIVES = 5,
    LIFE_REFRESH_MINUTES = 30,
    LIFE_REFRESH_SECONDS = LIFE_REFRESH_MINUTES * 60;

    /// <summary>
    /// PlayerPrefs key for the Mitosis token; changing this value leaves tokens saved under the old
    /// key unread.
    /// </summary>
    public const string PLAYER_PREF_KEY_MITOSIS_ACCESS_TOKEN = "mitosis_access_token";
    public const string PLAYER_PREF_KEY_FACEBOOK_ACCESS_TOKEN = "facebook_access_token";
    public const string PLAYER_PREF_KEY_AMAZON_ARN_TOKEN = "amazon_arn_token";

    /// <summary>
    /// LivesRefreshTimestamp starts one refresh period (30 minutes) after construction, in UTC,
    /// while the other timestamps start at DateTime.MinValue, earlier than any real time.
    /// LastLoadedZone starts as "Zone_1" rather than empty.
    /// </summary>
    public BasePlayerModel() {
      ClientSaveDataVersion   = string.Empty;
      PlayerName              = string.Empty;
      FacebookID              = string.Empty;
      FacebookName            = string.Empty;
      email                   = string.Empty;
      InstallDate             = string.Empty;
      LastSession             = string.Empty;
      LastLoadedZone          = "Zone_1";
      Sessions                = 0;
      NumConsecutiveDailyBonusCheckIns = 0;
      OnUpdateCoinReward      = 0;
      lastClientSaveTimestamp = DateTime.MinValue;
      LivesRefreshTimestamp   = DateTime.UtcNow.AddMinutes(LIFE_REFRESH_MINUTES);
      LastDailyBonusRewardTimestamp = DateTime.MinValue;
      AdWatchTimestamp        = DateTime.MinValue;
      AdDismissTimestamp      = DateTime.MinValue;
      CompletedFTUESteps      = new List<string>();
      FunnelAnalyticsSeen     = new Dictionary<string, bool>();
      campaignTouchpointTracker = new Dictionary<string, TouchpointTrackingModel>();
      InventoryData           = new Dictionary<string, InventoryDataModel>();
      TimedInventoryData      = new TimedInventoryData();
    }

    // User specific data
    public bool  HasCollectedFBConnectReward;
    public bool  HasDeclinedNotifications;
    public bool  HasPendingDailyBonusToConsume;

    public string ClientSaveDataVersion;
    public string PlayerID = string.Empty;

    // FB specific identifiers
    public string PlayerName { get; set; }
    public string FacebookID;
    public string FacebookName;
    public string email;

    // Session specific data
    public string InstallDate;
    public string LastSession;
    public string LastLoadedZone { get; set; }
    public int Sessions { get; set; }
    public int NumConsecutiveDailyBonusCheckIns { get; set; }
    public double LastSessionLoggedTimestamp = -1;

    // Session data for ad rewards
    public ulong OnUpdateCoinReward { get; set; }

    // User Setting
    public bool MusicEnabled = true;
    public bool SFXEnabled = true;
    public bool NotifsEnabled = true;
    public bool CinematicsEnabled = true;

    // Allows for easy comparison between the local
    // server and the cloud savable copy
    public DateTime lastClientSaveTimestamp = DateTime.MinValue;

    // Lives
    public DateTime LivesRefreshTimestamp { get; set; }

    // DailyBonus
    public DateTime LastDailyBonusRewardTimestamp { get; set; }

    public DateTime AdWatchTimestamp { get; set; }
    public DateTime AdDismissTimestamp { get; set; }

    // FTUE and other tutorial specific items

    public List<string>  CompletedFTUESteps { get; set; }

    #region Useful Funnel analytics information 
    public Dictionary<string,bool>  FunnelAnalyticsSeen;
    #endregion
    #region Campagin System
    public Dictionary<string, TouchpointTrackingModel> campaignTouchpointTracker;
    #endregion

    /// Inventory Data consisting of all valid
    public Dictionary<string, InventoryDataModel> InventoryData { get; private set; }

    /// <summary>
    /// The private setter means only this class can replace the object; callers reach it through
    /// the getter.
    /// </summary>
    public TimedInventoryData TimedInventoryData { get; private set; }

    /// <summary>
    /// Returns an empty string, not null, when no token has been saved.
    /// </summary>
    public string GetMitosisAccessToken()
    {
      return PlayerPrefs.GetString(PLAYER_PREF_KEY_MITOSIS_ACCESS_TOKEN, string.Empty);
    }

    /// <summary>
    /// Saves PlayerPrefs immediately so the token is on disk before the call returns, not only at
    /// application exit.
    /// </summary>
    public void SetMitosisAccessToken(string str)
    {
      PlayerPrefs.SetString(PLAYER_PREF_KEY_MITOSIS_ACCESS_TOKEN, str);
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Static, so the token can be read without a player model instance.
    /// </summary>
    public static string GetFacebookAccessToken()
    {
      return PlayerPrefs.GetString(PLAYER_PREF_KEY_FACEBOOK_ACCESS_TOKEN, string.Empty);
    }

    public static void SetFacebookAccessToken(string str)
    {
      PlayerPrefs.SetString(PLAYER_PREF_KEY_FACEBOOK_ACCESS_TOKEN, str);
      PlayerPrefs.Save();
    }

    /// <summary>
    /// The token from GetFacebookAccessToken wins whenever it is non-empty; otherwise the Mitosis
    /// token is returned, which may itself be empty. Example: Mitosis "a" and other "" gives "a";
    /// both set gives the other one.
    /// </summary>
    public string GetAppropriateUserTokenForMitosisServerCalls()
    {
      string mitosisToken = GetMitosisAccessToken();
      string facebookToken = GetFacebookAccessToken();

      string token = mitosisToken;

      if (!string.IsNullOrEmpty(facebookToken)) {
        token = facebookToken;
      }
      return token;
    }

    /// <summary>
    /// Clears exactly the token that GetAppropriateUserTokenForMitosisServerCalls would return now,
    /// so after one call the remaining token, if set, becomes the one used.
    /// </summary>
    public void DeleteCurrentUserTokenForMitosisServerCalls()
    {
      string facebookToken = GetFacebookAccessToken();
      if (!string.IsNullOrEmpty(facebookToken)) {
        SetFacebookAccessToken(string.Empty);
      }
      else {
        SetMitosisAccessToken(string.Empty);
      }
    }

    /// <summary>
    /// Same immediate-save pattern as the other token setters.
    /// </summary>
    public void SetAmazonArnToken(string str)
    {
      PlayerPrefs.SetString(PLAYER_PREF_KEY_AMAZON_ARN_TOKEN, str);
      PlayerPrefs.Save();
    }

    public string GetAmazonArnToken()
    {
      return PlayerPrefs.GetString(PLAYER_PREF_KEY_AMAZON_ARN_TOKEN, string.Empty);
    }

    /// <summary>
    /// Flips the flag in memory only; nothing here persists the change.
    /// </summary>
    public void ToggleNotifsEnabled() {
      NotifsEnabled = !NotifsEnabled;
    }

    public void ToggleMusicEnabled() {
      MusicEnabled = !MusicEnabled;
    }

    public void ToggleSFXEnabled() {
      SFXEnabled = !SFXEnabled;
    }

    public void ToggleCinematicsEnabled() {
      CinematicsEnabled = !CinematicsEnabled;
    }

		/// Gets the amount of funds in all inventories of type typeString
    public ulong Amount(string typeString) {
      // A missing type yields 0 rather than throwing; the figure itself comes from
      // InventoryDataModel.
      if (InventoryData.ContainsKey(typeString)) {
        return InventoryData[typeString].Amount ();
      }

      return 0L;
    }

		/// Gets the amount of funds that were paid for in all inventories of type typeString
    public ulong PaidAmount(string typeString) {
      // Same lookup pattern as Amount: unknown type gives 0.
      if (InventoryData.ContainsKey(typeString)) {
        return InventoryData[typeString].PaidAmount ();
      }

      return 0L;
    }

		/// Gets the amount of funds that were paid for and not paid for in all inventories of type typeString
    public ulong TotalAmount(string typeString) {
      // Unknown type gives 0; InventoryDataModel.TotalAmount combines the paid and unpaid figures.
      if (InventoryData.ContainsKey(typeString)) {
        return InventoryData[typeString].TotalAmount ();
      }

      return 0L;
    }

    /// <summary>
    /// Unknown type gives 0.
    /// </summary>
    public ulong UsedAmount(string typeString) {
      if (InventoryData.ContainsKey(typeString)) {
        return InventoryData[typeString].UsedAmount ();
      }

      return 0L;
    }

    /// <summary>
    /// Unknown type gives 0.
    /// </summary>
    public ulong UsedPaidAmount(string typeString) {
      if (InventoryData.ContainsKey(typeString)) {
        return InventoryData[typeString].UsedPaidAmount ();
      }

      return 0L;
    }

    /// <summary>
    /// Unknown type gives 0.
    /// </summary>
    public ulong TotalUsedAmount(string typeString) {
      if (InventoryData.ContainsKey(typeString)) {
        return InventoryData[typeString].TotalUsedAmount ();
      }

      return 0L;
    }

		/// Increases the amount of funds (non paid) in all inventories using typeString
    public void IncreaseAmount (string typeString, ulong amount) {
      // An unknown type is ignored: no entry is created and the amount is dropped.
      if (InventoryData.ContainsKey(typeString)) {
        InventoryData[typeString].IncreaseAmount (amount);
      }
    }

		/// Increases the amount of funds that were paid for in all inventories using typeString
    public void IncreasePaidAmount (string typeString, ulong amount) {
      // An unknown type is ignored, as in IncreaseAmount.
      if (InventoryData.ContainsKey(typeString)) {
        InventoryData[typeString].IncreasePaidAmount (amount);
      }
    }

		/// Decreases the amount of paid and unpaid funds in all inventories using typeString
    public void DecreaseAmount (string typeString, ulong amount) {
      // An unknown type is ignored; the split between paid and unpaid funds is decided by
      // InventoryDataModel.
      if (InventoryData.ContainsKey(typeString)) {
        InventoryData[typeString].DecreaseAmount (amount);
      }
    }

		/// Returns whether the total amount of all inventories using typeString are at max.  At max being currentAmount + usedAmount >= maxAmount
    public bool IsAtMax(string typeString) {
      // Defaults to false, so an unknown type never reports being at max.
      bool ret = false;
      if (InventoryData.ContainsKey(typeString)) {
        ret = InventoryData [typeString].IsAtMaxAmount ();
      }

      return ret;
    }

    /// <summary>
    /// Only stores the name in memory; saving to disk happens elsewhere.
    /// </summary>
    public void SaveLastLoadedZone(string zoneName) {
      LastLoadedZone = zoneName;
    }

    public void SavePlayerName(string playerName) {
      PlayerName = playerName;
    }

    /// <summary>
    /// The base model reports no difference; subclasses override this to compare the fields that
    /// matter to them.
    /// </summary>
    public virtual bool IsCriticalDataDifferent(BasePlayerModel otherModel) { return false; }
  };
}

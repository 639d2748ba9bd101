/*
 * Builds analytic event dictionaries. LogEventPayload captures tz, the UTC time, the player id and
 * the platform when it is constructed, and subclasses override the table name and the event data.
 * InstallEventPayload appends device fields to the base dictionary. SFInstallEventPayload starts a
 * new dictionary with different key names, reuses values from the base data, and adds a timestamp,
 * a timezone and an app id through the SFAnalyticEventUtils helpers.
 */
using System.Collections.Generic;
using System;

namespace Mitosis
{

    #region SFAnalyticEventUtils.cs
    public class SFAnalyticEventUtils
    {

        //Generic method for adding AppId to any SF event
        public static void AddAppIdToEvent(ref Dictionary<string, object> dictToAppendTo)
        {
            // Dictionary.Add throws ArgumentException if "app_id" is already present, unlike
            // AddTimeZoneToEvent, which overwrites.
            dictToAppendTo.Add("app_id", SignalFoxManager.Instance.SkuCode);
        }

        //Generic method for adding timestamp to any SF event
        public static void AddEventTimestampToEvent(ref Dictionary<string, object> dictToAppendTo)
        {
            // Produces UTC time in the pattern yyyy-MM-ddTHH:mm:ss with no zone suffix; Add throws
            // if "event_ts" already exists.
            dictToAppendTo.Add("event_ts", string.Format("{0:yyyy-MM-ddTHH:mm:ss}", System.DateTime.UtcNow).Replace(" ",string.Empty));
        }

        //Generic method for adding Time Zone to any SF event
        public static void AddTimeZoneToEvent(ref Dictionary<string, object> dictToAppendTo)
        {
            // Only the whole Hours part of the offset is kept, so a +05:30 zone is sent as 5.
            TimeSpan curDifference = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);

            string timezoneString = "timezone";

            // Overwrites an existing entry, so calling this twice on one dictionary is allowed.
            if (dictToAppendTo.ContainsKey(timezoneString))
            {
                dictToAppendTo[timezoneString] = curDifference.Hours;
            }
            else
            {
                dictToAppendTo.Add(timezoneString, curDifference.Hours);
            }
        }
    }
    #endregion

    #region LogEventPayload.cs
    public class LogEventPayload : IGenericEventStreamDeliverable
    {
        public int tz;
        public DateTime ts;
        public string uid = string.Empty;
        public string platform = string.Empty;

        public LogEventPayload()
        {
            // Always 0 here; the field is public, so callers can set it after construction.
            this.tz = 0;
            this.ts = System.DateTime.UtcNow;
            // "Undefined" when the manager is absent; otherwise the id is read from the static
            // BasePlayerModel.
            this.uid = BaseManager<PlayerDataManager>.Instance == null ? "Undefined" : PlayerDataManager.BasePlayerModel.PlayerID;
            this.platform = AnalyticsHelper.GetPlatformStringForAnalytics();
        }

        public virtual string GetEventTableName()
        {
            return "generic";
        }

        public virtual Dictionary<string, object> GetEventData()
        {
            // ts goes in as a DateTime object, not a formatted string.
            return new Dictionary<string, object>
            {
                {"tz", this.tz },
                {"ts", this.ts },
                {"uid", this.uid},
                {"platform", this.platform }
            };
        }
    }
    #endregion

    #region InstallEventPayload.cs
    public class InstallEventPayload : LogEventPayload
    {
        public string appVersion;
        public string deviceIp;
        public string country = string.Empty;
        public string deviceId;
        public string deviceModel;
        public string deviceOs;
        public string language;

        public InstallEventPayload() : base()
        {
        }

        public override string GetEventTableName()
        {
            return "install";
        }

        public override Dictionary<string, object> GetEventData()
        {
            // Extends the base dictionary, so the keys tz, ts, uid and platform come first, with
            // camelCase device keys after.
            Dictionary<string, object> replyData = base.GetEventData();

            replyData.Add("appVersion", this.appVersion);
            replyData.Add("deviceIp", this.deviceIp);
            replyData.Add("deviceId", this.deviceId);
            replyData.Add("deviceModel", this.deviceModel);
            replyData.Add("deviceOs", this.deviceOs);
            replyData.Add("language", this.language);
            replyData.Add("country", this.country);

            return replyData;
        }
    }
    #endregion

    #region SFInstallEventPayload.cs
    public class SFInstallEventPayload : LogEventPayload
    {
        public string appVersion;
        public string deviceIp;
        public string country = string.Empty;
        public string deviceId;
        public string deviceModel;
        public string deviceOs;
        public string ad_id = string.Empty;

        public SFInstallEventPayload() : base()
        {
        }

        public override string GetEventTableName()
        {
            return "init";
        }

        public override Dictionary<string, object> GetEventData()
        {
            // A fresh dictionary, so none of the base keys appear under their original names; the
            // base values are copied in below under new keys.
            Dictionary<string, object> replyData = new Dictionary<string, object>();

            Dictionary<string, object> baseEventData = base.GetEventData();

            SFAnalyticEventUtils.AddEventTimestampToEvent(ref replyData);

            replyData.Add("company_assigned_id", baseEventData["uid"]);
            replyData.Add("uid", this.uid);
            replyData.Add("platform", baseEventData["platform"]);
            replyData.Add("latitude", baseEventData["tz"]);
            replyData.Add("app_version", this.appVersion);
            replyData.Add("ip_address", this.deviceIp);
            // deviceId is sent under both user_id and device_id.
            replyData.Add("user_id", this.deviceId);
            replyData.Add("device_id", this.deviceId);
            replyData.Add("device_model", this.deviceModel);
            replyData.Add("device_os", this.deviceOs);
            replyData.Add("country", this.country);
            SFAnalyticEventUtils.AddTimeZoneToEvent(ref replyData);
            replyData.Add("ip", deviceIp);
            replyData.Add("currency", "NONE");
            replyData.Add("ad_id", this.ad_id);
            // The app id is the SignalFoxManager SkuCode.
            SFAnalyticEventUtils.AddAppIdToEvent(ref replyData);

            return replyData;
        }
    }
    #endregion
}

/*
 * Builds a session record. A fresh dictionary gets the timestamp, uid and platform from the base
 * data, the app version and device details, the time zone, the zone as context, coin and lives
 * values, the offline flag, and the app id last. String fields default to empty, so unset device
 * details are sent as empty strings rather than null.
 */
using System;
using System.Collections.Generic;

namespace Mitosis
{
	public class SFSessionEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "session";
		}

        public SFSessionEventPayload()
        {

        }

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
            Dictionary<string, object> data = base.GetEventData();
            SFAnalyticEventUtils.AddEventTimestampToEvent(ref eventData);
            eventData.Add("uid", data["uid"]);
            eventData.Add("platform", data["platform"]);
            eventData.Add("app_version", appVersion);
            eventData.Add("device_model", deviceModel);
            eventData.Add("country", country);
            SFAnalyticEventUtils.AddTimeZoneToEvent(ref eventData);
            // zone is sent as its decimal string, so zone 3 becomes "3".
            eventData.Add("context", zone.ToString());
            // balance is free plus paid coins, so 40 free and 10 paid gives 50. Paid coins alone
            // are sent again as int_value_1.
            eventData.Add("balance", freeCoins + paidCoins);
            eventData.Add("int_value_1", paidCoins);
            eventData.Add("int_name_1","paid coins");
            eventData.Add("int_value_2", lives);
            eventData.Add("int_name_2","lives");
            eventData.Add("ip", deviceIp);
            eventData.Add("device_os", deviceOs);
            eventData.Add("offline", offline);
            eventData.Add("device_id", ad_id);
            SFAnalyticEventUtils.AddAppIdToEvent(ref eventData);
			return eventData;
		}

        public int zone;
        public int completedLevels;
        public int freeCoins;
        public int paidCoins;
        public int lives;
        public bool offline;
        public string appVersion = String.Empty;
        public string deviceIp = String.Empty;
        public string deviceId = String.Empty;
        public string deviceModel = String.Empty;
        public string deviceOs = String.Empty;
        public string country = String.Empty;
        public string ad_id = String.Empty;
	}
}

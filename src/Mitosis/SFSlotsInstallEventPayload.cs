/*
 * Builds an install record for the init table from the timestamp, the base uid and platform, the
 * time zone, and the device, network and country strings set by the caller.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class SFSlotsInstallEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "init";
		}

		public SFSlotsInstallEventPayload ()
		{
			
		}

		public override Dictionary<string, object> GetEventData ()
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			Dictionary<string, object> data = base.GetEventData ();
			SFAnalyticEventUtils.AddEventTimestampToEvent (ref eventData);
			eventData.Add("uid", data["uid"]);
			eventData.Add("platform", data["platform"]);
			SFAnalyticEventUtils.AddTimeZoneToEvent (ref eventData);
			eventData.Add("app_version", appVersion);
            eventData.Add("device_id", deviceId);
            eventData.Add("device_model", deviceModel);
            eventData.Add("device_os", deviceOs);
			eventData.Add("ip", ip);
			eventData.Add("country", country);
			// Here the app id comes from the appId field, unlike the other SF payloads, which call
			// SFAnalyticEventUtils.AddAppIdToEvent. Callers can therefore override the value.
			eventData.Add("app_id",appId);
			return eventData;
		}

		public string appVersion;
        public string deviceId;
        public string deviceModel;
        public string country;
        public string ip;
        public string deviceOs;

		public string appId = "2";
	}
}

/*
 * Builds a level-start record for the same progress table, in the same numbered value/type layout,
 * with type set to level_start. A fresh dictionary gets the timestamp, the inherited uid, the base
 * platform, lives, the replay flag, level, board id and balances, then the app id.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class SFLevelStartEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "progress";
		}

        public SFLevelStartEventPayload()
        {

        }

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			Dictionary<string, object> data = base.GetEventData();
			SFAnalyticEventUtils.AddEventTimestampToEvent(ref eventData);
			eventData.Add("uid", uid);
			eventData.Add("platform", data["platform"]);
			eventData.Add("int_value_1", lives);
			eventData.Add("int_type_1", "lives");
			// completedLevels and linearLevel are turned into strings before they are added, so 12
			// is sent as "12".
			eventData.Add("sub_level", completedLevels.ToString());
			eventData.Add("bool_value_1", replay);
			eventData.Add("bool_type_1", "replay");
			eventData.Add("level", linearLevel.ToString());
			eventData.Add("app_version", appVersion);
			eventData.Add("board_guid", boardGuid);
			eventData.Add("balance_free", freeBalance);
			eventData.Add("balance_paid", paidBalance);
			eventData.Add("type", "level_start");
			SFAnalyticEventUtils.AddAppIdToEvent(ref eventData);
			return eventData;
		}

		public int lives;
		public int linearLevel;
		public string boardGuid;
		public int completedLevels;
		public bool replay;
		public bool boostRainbow;
		public bool boostRadial;
		public bool boostLinear;
		public string user_id = "000";
		public int zone;
		public int task;
        public int freeBalance;
        public int paidBalance;
        public string appVersion;
        public string description = "level_start";
	}
}

/*
 * Builds a level-end record in a generic progress-table layout. GetEventData starts a fresh
 * dictionary instead of extending the base one, and copies only platform from the base data. Game
 * fields map onto numbered value/type pairs, for example int_value_1 carries lives and int_type_1
 * names it. SFAnalyticEventUtils adds the timestamp first and the app id last.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class SFLevelEndEventPayload : LogEventPayload
	{
		public SFLevelEndEventPayload()
        {
			
        }

		public override string GetEventTableName()
		{
			return "progress";
		}
		
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData =  new Dictionary<string, object>();
			// The base dictionary is read only for its platform entry, and the indexer throws if
			// the base never sets that key.
			Dictionary<string, object> data = base.GetEventData();
			SFAnalyticEventUtils.AddEventTimestampToEvent(ref eventData);
			eventData.Add("uid", uid);
			eventData.Add("platform", data["platform"]);
			eventData.Add("int_value_1", lives);
			eventData.Add("int_type_1", "lives");
			eventData.Add("reward_quantity_1", coins);
			eventData.Add("reward_type_1", "coins");
			eventData.Add("bool_value_1", win);
			eventData.Add("bool_type_1", "win");
			// sub_level appears only on replays. For a first play the key is absent, not empty.
			if(replay)
				eventData.Add("sub_level", "replay");
			eventData.Add("score", score);
			eventData.Add("reward_quantity_2", stars);
			eventData.Add("reward_type_2", "stars");
			eventData.Add("level", linearLevel);
			eventData.Add("app_version", appVersion);
			eventData.Add("balance_free", freeBalance);
			eventData.Add("balance_paid", paidBalance);
			// type separates level_end rows from level_start rows, which share the progress table.
			eventData.Add("type", "level_end");
			eventData.Add("board_guid", boardGuid);
			SFAnalyticEventUtils.AddAppIdToEvent(ref eventData);
			return eventData;
		}

		public int lives;
		public int linearLevel;
		public string boardGuid;
        public int completedLevels;
		public ulong coins;
        public bool replay;
        public bool aborted;
        public int score;
        public int stars;
        public int boostSlingshot;
        public int boostShuffle;
        public bool timed;
        public int movesUsed;
        public int movesAvailable;
        public int extraMoves;
        public bool win;
		public int incrementorMoves;
		public int freeBalance;
		public int paidBalance;
		public string appVersion;
		public string user_id = "000";
		public string description = "level_end";
	}
}

/*
 * Builds the key-value body of a level-end analytics event. GetEventData takes the dictionary from
 * the base LogEventPayload, adds one entry per public field under a fixed key, and returns it.
 * GetEventTableName names the target table. Each value is read when GetEventData runs, so callers
 * fill the public fields before asking for the data.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class LevelEndEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "levelEnd";
		}

		public LevelEndEventPayload()
        {
			
        }
		
		/// <summary>
		/// Dictionary.Add throws on a key that already exists, so none of these keys may also come
		/// from base.GetEventData. The keys are the exact strings downstream readers see, so
		/// renaming one changes the event schema.
		/// </summary>
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("lives", lives);
			eventData.Add("linearLevel", linearLevel);
			eventData.Add("boardGuid", boardGuid);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("coins", coins);
			eventData.Add("replay", replay);
			eventData.Add("aborted", aborted);
			eventData.Add("score", score);
			eventData.Add("stars", stars);
			eventData.Add("boostSlingshot", boostSlingshot);
			eventData.Add("boostShuffle", boostShuffle);
			eventData.Add("timed", timed);
			eventData.Add("win", win);
			eventData.Add("movesUsed", movesUsed);
			eventData.Add("movesAvailable", movesAvailable);
			eventData.Add("extraMoves", extraMoves);
			eventData.Add("freeBalance", freeBalance);
			eventData.Add("paidBalance", paidBalance);
			// The field and key names differ in places: appVersion is sent as app_version, and
			// incrementorMoves is sent as increments below.
			eventData.Add("app_version", appVersion);
			eventData.Add("goal_type_1", goalType1);
			eventData.Add("goal_left_1", goalLeft1);
			eventData.Add("goal_type_2", goalType2);
			eventData.Add("goal_left_2", goalLeft2);
			eventData.Add("increments", incrementorMoves);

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
		public int incrementorMoves;
		public bool win;
		public string appVersion;
        public int freeBalance;
        public int paidBalance;
		public string goalType1;
		public int goalLeft1;
		public string goalType2;
		public int goalLeft2;
		public string user_id = "000";
	}
}

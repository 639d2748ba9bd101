/*
 * Builds the level-start analytics event by adding lives, level identity, the replay flag, three
 * boost flags, the app version and currency balances to the base payload's dictionary for the
 * levelStart table.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class LevelStartEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "levelStart";
		}

		public LevelStartEventPayload()
        {
			
        }
		
		/// <summary>
		/// Dictionary.Add throws if base.GetEventData already set a key used here, so any new key
		/// must avoid the base's names.
		/// </summary>
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("lives", lives);
			eventData.Add("linearLevel", linearLevel);
			eventData.Add("boardGuid", boardGuid);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("replay", replay);
			eventData.Add("boostRainbow", boostRainbow);
			eventData.Add("boostRadial", boostRadial);
			eventData.Add("boostLinear", boostLinear);
			eventData.Add("app_version", appVersion);
			eventData.Add("freeBalance", freeBalance);
			eventData.Add("paidBalance", paidBalance);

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
        public string appVersion;
        public int freeBalance;
        public int paidBalance;
	}
}

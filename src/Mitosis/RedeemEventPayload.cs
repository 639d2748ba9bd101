/*
 * Builds the redeem analytics event by adding position, free and paid coin amounts, package,
 * lives, balance, trigger, level and board id to the base payload's dictionary for the redeem
 * table.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class RedeemEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "redeem";
		}

		public RedeemEventPayload()
        {
			
        }
		
		public override Dictionary<string, object> GetEventData()
		{
			// Keys added here must not already exist in the base dictionary, because
			// Dictionary.Add throws on duplicates.
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("zone", zone);
			eventData.Add("task", task);
			eventData.Add("level", level);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("freeCoins", freeCoins);
			eventData.Add("paidCoins", paidCoins);
			eventData.Add("package", package);
			eventData.Add("lives", lives);
			eventData.Add("balance", balance);
			eventData.Add("trigger", trigger);
			eventData.Add("linearLevel", linearLevel);
			eventData.Add("boardGuid", boardGuid);

			return eventData;
		}

		public int zone;
        public int task;
        public int level;
        public int completedLevels;
        public int freeCoins;
        public int paidCoins;
        public string package = System.String.Empty;
        public int lives;
        public int balance;
        public string trigger = System.String.Empty;
		public int linearLevel;
		public string boardGuid;
	}
}

/*
 * Builds the purchase analytics event for the purchase table. It adds the player's position, the
 * package and price, lives, balances, trigger, board id, app version and source to the base
 * dictionary. Fields are read when GetEventData runs, so they must be set first.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class PurchaseEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "purchase";
		}

		public PurchaseEventPayload()
        {
			
        }
		
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("zone", zone);
			eventData.Add("task", task);
			eventData.Add("level", level);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("paidCoins", paidCoins);
			eventData.Add("price", price);
			eventData.Add("package", package);
			eventData.Add("lives", lives);
			eventData.Add("balance", balance);
			eventData.Add("trigger", trigger);
			eventData.Add("linearLevel", linearLevel);
			eventData.Add("boardGuid", boardGuid);
			eventData.Add("freeBalance", freeBalance);
			eventData.Add("paidBalance",paidBalance);
			eventData.Add("appVersion",appVersion);
			eventData.Add("source", source);

			return eventData;
		}

		public int zone;
        public int task;
        public int level;
        public int completedLevels;
        public int freeCoins;
        public int paidCoins;
		public float price;
        public string package = System.String.Empty;
        public int lives;
        public int balance;
        public string trigger = System.String.Empty;
		public int linearLevel;
		public string boardGuid;
		public string appVersion;
		public int freeBalance;
		public int paidBalance;
		/// <summary>
		/// source defaults to client unless the caller overrides it, and package and trigger
		/// default to empty strings.
		/// </summary>
		public string source = "client";
	}
}

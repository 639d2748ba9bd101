/*
 * Builds a redeem record for the engagement table. A fresh dictionary gets the timestamp, the
 * inherited uid, the base platform, coin amounts, package, lives, app version and level, marked
 * with action_type redeem, then the app id.
 */
using System;
using System.Collections.Generic;

namespace Mitosis
{
	public class SFRedeemEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "engagement";
		}

		public SFRedeemEventPayload ()
		{
			
		}

		public override Dictionary<string, object> GetEventData ()
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			Dictionary<string, object> data = base.GetEventData ();
			SFAnalyticEventUtils.AddEventTimestampToEvent (ref eventData);
            eventData.Add("uid", uid);
            eventData.Add("platform", data["platform"]);
            eventData.Add("balance_free", freeCoins);
            eventData.Add("balance_paid", paidCoins);
            // char_value_1 holds the package name and char_name_1 labels it, the same value/name
            // pairing used for int_value_1 below.
            eventData.Add("char_value_1", package);
            eventData.Add("char_name_1", "package");
            // initial_balance is the sum of the three amounts: with balance 100, freeCoins 20 and
            // paidCoins 5 it is 125.
            eventData.Add("initial_balance", balance + freeCoins + paidCoins);
			eventData.Add("int_value_1", lives);
			eventData.Add("int_name_1", "lives");
			eventData.Add("app_version", appVersion);
			eventData.Add("quantity", linearLevel);
			eventData.Add("action_type", "redeem");
			SFAnalyticEventUtils.AddAppIdToEvent (ref eventData);
			return eventData;
		}

		public int completedLevels;
		public int freeCoins;
		public int paidCoins;
		public string package = System.String.Empty;
		public int lives;
		public int balance;
		public string trigger = System.String.Empty;
		public int linearLevel;
		public string boardGuid;
		public string appVersion;
		public string user_id = "000";
		public string description = "redeem";
		public string currency = "NONE";
	}
}

/*
 * Builds a record in a generic purchase-table layout. A fresh dictionary gets the timestamp, an
 * init_ts from the current UTC time, uid and platform copied from the base data, the coin
 * quantity, price and product name, and the time zone. Level and balances follow as numbered asset
 * quantity/type pairs. Payment method and currency are fixed strings, and the app id is added
 * last. The base data must hold both uid and platform, because the indexer throws on a missing
 * key.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class SFPurchaseEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "purchase";
		}

		public SFPurchaseEventPayload()
		{
			
		}
		
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			Dictionary<string, object> data = base.GetEventData();
			SFAnalyticEventUtils.AddEventTimestampToEvent(ref eventData);
			// The format gives a UTC time to the second, with a literal T between date and time.
			eventData.Add("init_ts", string.Format("{0:yyyy-MM-ddTHH:mm:ss}", System.DateTime.UtcNow).Replace(" ", string.Empty));
			eventData.Add("uid", data["uid"]);
			eventData.Add("platform", data["platform"]);
			eventData.Add("quantity",paidCoins);
			eventData.Add("price", price);
			eventData.Add("product_name", package);
			SFAnalyticEventUtils.AddTimeZoneToEvent(ref eventData);
			eventData.Add("asset_quantity_1", linearLevel);
			eventData.Add("asset_type_1", "level");
			eventData.Add("app_version", appVersion);
			// freeBalance and paidBalance are sent twice: here as asset quantities, and below
			// under their own keys.
			eventData.Add("asset_quantity_2", freeBalance);
			eventData.Add("asset_type_2", "free balance");
			eventData.Add("asset_quantity_3", paidBalance);
			eventData.Add("asset_type_3", "paid balance");
			eventData.Add("payment_method", "client");
			eventData.Add("currency", "USD");
			eventData.Add("zone", zone);
			eventData.Add("task", task);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("balance", balance);
			eventData.Add("trigger", trigger);
			eventData.Add("freeBalance", freeBalance);
			eventData.Add("paidBalance",paidBalance);
			eventData.Add("cart_value", lives);
			SFAnalyticEventUtils.AddAppIdToEvent(ref eventData);
			return eventData;
		}

		public int zone;
		public int task;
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
		public string source = "client";
		public string install_ts = string.Empty;
	}
}

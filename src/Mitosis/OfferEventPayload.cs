/*
 * Builds the offer analytics event for the offer table. It adds where the player is (zone, task,
 * level, completed levels) and what was offered (item, quantity, asset id, purchase and redeem
 * flags) to the base payload's dictionary.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class OfferEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "offer";
		}

		public OfferEventPayload()
        {
			
        }
		
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("zone", zone);
			eventData.Add("task", task);
			eventData.Add("level", level);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("item", item);
			eventData.Add("quantity", quantity);
			eventData.Add("purchase", purchase);
			eventData.Add("redeem", redeem);
			eventData.Add("assetId", assetId);

			return eventData;
		}

		public int zone;
        public int task;
        public int level;
        public int completedLevels;
        /// <summary>
        /// String fields start as empty rather than null, so an unset item or asset id is sent as
        /// an empty value.
        /// </summary>
        public string item = System.String.Empty;
        public int quantity;
        public bool purchase;
        public bool redeem;
        public string assetId = System.String.Empty;
	}
}

/*
 * AppsFlyer event payloads. Each subclass overrides the event name and adds string entries to the
 * empty dictionary from the base class. Prices held in cents become dollar strings with two
 * decimals. Arrays become bracketed, comma-separated lists with a trailing comma.
 */
using System.Collections.Generic;

namespace Mitosis
{
    public class AppFlyerPayload : IAppFlyerStreamDeliverable
    {
        public virtual string GetEventName()
        {
            return "af_generic";
        }

        public virtual Dictionary<string, string> GetEventData()
        {
            return new Dictionary<string, string>();
        }
    }

    public class AFPurchasePayload : AppFlyerPayload
    {
        public float price; // price in cents
        public string packageid;
        public int[] quantities; // amounts of items in package
        public string[] types; // names of items in package

        public override string GetEventName()
        {
            return "af_purchase";
        }

        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string, string> replyData = base.GetEventData();

            // Example: price 199 gives 1.99, sent as "1.99".
            float priceInDollars = price / 100f;

            replyData.Add("af_revenue", priceInDollars.ToString("0.00"));

            replyData.Add("af_content_id", packageid);

            // Example: quantities {3, 10} gives "[3,10,]", and an empty array gives "[]";
            // quantities and types must be non-null, because foreach over a null array throws.
            string quantityString = "[";
            foreach (int quant in quantities)
            {
                quantityString += quant + ",";
            }
            quantityString += "]";

            replyData.Add("af_quantity", quantityString);

            string typeString = "[";
            foreach (string type in types)
            {
                typeString += type + ",";
            }
            typeString += "]";

            replyData.Add("af_content_type", typeString);

            return replyData;
        }
    }

    public class AFLevelEndPayload : AppFlyerPayload
    {
        public int linearLevel;
        public int stars;

        public override string GetEventName()
        {
            return "af_level_achieved";
        }

        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string, string> replyData = base.GetEventData();

            // The star count is sent under af_score.
            replyData.Add("af_level", linearLevel.ToString());
            replyData.Add("af_score", stars.ToString());

            return replyData;
        }
    }

    public class AFRedeemPayload : AppFlyerPayload
    {
        public string packageid;
        public string[] itemType;
        public int[] quantity;

        public override string GetEventName()
        {
            return "af_spent_credits";
        }

        /// <summary>
        /// No price field here, only the package id and the item lists; itemType and quantity must
        /// be non-null.
        /// </summary>
        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string, string> replyData = base.GetEventData();

            replyData.Add("af_content_id", packageid);

            string quantityString = "[";
            foreach (int quant in quantity)
            {
                quantityString += quant + ",";
            }
            quantityString += "]";

            string itemString = "[";
            foreach (string type in itemType)
            {
                itemString += type + ",";
            }
            itemString += "]";

            replyData.Add("af_content_type", itemString);
            replyData.Add("af_quantity", quantityString);

            return replyData;
        }
    }

    public class AFCheckoutPayload : AppFlyerPayload
    {
        public float price;
        public string packageid;
        public string[] itemType;
        public int[] quantity;

        public override string GetEventName()
        {
            return "af_initiated_checkout";
        }

        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string, string> replyData = base.GetEventData();

            // Cents to dollars as in AFPurchasePayload, but sent under af_price rather than
            // af_revenue; 499 gives "4.99".
            float priceInDollars = price / 100f;

            replyData.Add("af_price", priceInDollars.ToString("0.00"));

            replyData.Add("af_content_id", packageid);

            string quantityString = "[";
            foreach (int quant in quantity)
            {
                quantityString += quant + ",";
            }
            quantityString += "]";

            string itemString = "[";
            foreach (string type in itemType)
            {
                itemString += type + ",";
            }
            itemString += "]";

            replyData.Add("af_content_type", itemString);
            replyData.Add("af_quantity", quantityString);

            return replyData;
        }
    }
}

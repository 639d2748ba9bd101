using System;
using System.Collections.Generic;

namespace Mitosis
{
    /// <summary>
    /// Class for logging weekend promotion events
    /// </summary>
    public class WeekendPromoEventPayload : LogEventPayload
    {
        /// <summary>
        /// Get our current number of lives.
        /// </summary>
        public int lives;
        /// <summary>
        /// Name of the promo.
        /// </summary>
        public string promoName;
        /// <summary>
        /// The datetime of the promo end.
        /// </summary>
        public DateTime promoEnd;
        /// <summary>
        /// Get the name of the event being triggered, e.g. "layer_complete" or "cake_complete".
        /// </summary>
        public string eventName;
        /// <summary>
        /// Name of the payload.
        /// </summary>
        public string payloadName;
        /// <summary>
        /// This is referring to the layers. We're going to grab it via "PromoProgress".
        /// </summary>
        public int payloadValue;
        /// <summary>
        /// Name of the reward.
        /// </summary>
        public string rewardType;
        /// <summary>
        /// Amount of the reward.
        /// </summary>
        public int rewardValue;
        /// <summary>
        /// Linear level of the current board.
        /// </summary>
        public int linearLevel;
        /// <summary>
        /// Get how many tasks have been completed.
        /// </summary>
        public int completedTasks;
        /// <summary>
        /// Client build version string.
        /// </summary>
        public string appVersion;
        /// <summary>
        /// Current free coin balance.
        /// </summary>
        public int freeBalance;
        /// <summary>
        /// Current paid coin balance.
        /// </summary>
        public int paidBalance;
        /// <summary>
        /// Returns the SQL Table name that this event payload should be logged to
        /// </summary>
        public override string GetEventTableName()
        {
            // Rows for this payload go to the "promotion" table.
            return "promotion";
        }

        /// <summary>
        /// Returns a dictionary with the internal data of this LogPayload.
        /// </summary>
        public override Dictionary<string, object> GetEventData()
        {
            // Keys must not clash with those the base payload already adds, since Dictionary.Add
            // throws on a duplicate key.
            Dictionary<string, object> data = base.GetEventData();
            data.Add("lives", lives);
            data.Add("promoName", promoName);
            // Passed as a DateTime; its text form depends on the serializer used by the logging
            // backends.
            data.Add("promoEnd", promoEnd);
            data.Add("eventName", eventName);
            data.Add("payloadName", payloadName);
            // Holds the promo layer progress at the time of logging.
            data.Add("payloadValue", payloadValue);
            data.Add("rewardType", rewardType);
            data.Add("rewardValue", rewardValue);
            data.Add("linearLevel", linearLevel);
            data.Add("completedTasks", completedTasks);
            data.Add("appVersion", appVersion);
            data.Add("freeBalance", freeBalance);
            data.Add("paidBalance", paidBalance);
            return data;
        }
    }
}

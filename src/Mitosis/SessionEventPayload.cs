using System.Collections.Generic;

namespace Mitosis
{
    /// <summary>
    /// Class for logging events
    /// </summary>
    public class SessionEventPayload : LogEventPayload
    {
        /// <summary>
        /// Value fields default to 0 or false, and string fields below to empty, when a caller
        /// leaves them unset.
        /// </summary>
        public int zone;
        public int completedLevels;
        public int freeCoins;
        public int paidCoins;
        public int lives;
        public bool offline;
        /// <summary>
        /// totalCoins is not sent from this field; the table receives free plus paid coins computed
        /// on the spot.
        /// </summary>
        public int totalCoins;

        public string appVersion = string.Empty;
        public string deviceIp = string.Empty;
        public string deviceId = string.Empty;
        public string deviceModel = string.Empty;
        public string deviceOs = string.Empty;
        public string country = string.Empty;

        /// <summary>
        /// Returns the SQL Table name that this event payload should be logged to
        /// </summary>
        public override string GetEventTableName()
        {
            // Rows for this payload go to the "session" table.
            return "session";
        }

        /// <summary>
        /// Returns a dictionary with the internal data of this LogPayload
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetEventData()
        {
            Dictionary<string, object> data = base.GetEventData();
            data.Add("appVersion", appVersion);
            data.Add("deviceIp", deviceIp);
            data.Add("deviceId", deviceId);
            data.Add("deviceModel", deviceModel);
            data.Add("deviceOs", deviceOs);
            data.Add("country", country);
            data.Add("zone", zone);
            data.Add("completedLevels", completedLevels);
            data.Add("freeCoins", freeCoins);
            data.Add("paidCoins", paidCoins);
            data.Add("lives", lives);
            data.Add("offline", offline);
            // Computed at send time so the total always matches the two coin fields, e.g. 120 free
            // and 30 paid give 150.
            data.Add("totalCoins", freeCoins + paidCoins);
            return data;
        }
    }
}

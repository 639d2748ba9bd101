using System;
using System.Collections.Generic;

namespace Mitosis
{
    // This class handles the constants and helper functions for network end points

    [Serializable]
    public class NetworkEndpointsModel
    {
        /// <summary>
        /// Maps the fixed keys below to endpoint paths. The keys must match the map's content
        /// exactly.
        /// </summary>
        public Dictionary<string, string> EndpointMap = new Dictionary<string, string>();

        private const string ENDPOINT_KEY_STATUS = "StatusEndpoint";
        private const string ENDPOINT_KEY_USERS = "UsersEndpoint";
        private const string ENDPOINT_KEY_USERS_ME = "UsersMeEndpoint";
        private const string ENDPOINT_KEY_SESSION = "SessionEndpoint";
        private const string ENDPOINT_KEY_EVENTS = "EventsEndpoint";
        private const string ENDPOINT_KEY_USER_DATA = "UserDataEndpoint";
        private const string ENDPOINT_KEY_GIFTS = "GiftsEndpoint";
        private const string ENDPOINT_KEY_REQUESTS = "RequestsEndpoint";
        private const string ENDPOINT_KEY_FRIENDS = "FriendsEndpoint";
        private const string ENDPOINT_KEY_PURCHASE = "PurchaseEndpoint";
        private const string ENDPOINT_KEY_STORE = "StoreEndpoint";

        /// <summary>
        /// Each accessor returns an empty string when the key or the whole map is missing, so
        /// callers must check for an empty path.
        /// </summary>
        public string Status()
        {
            return GetKeySafe(ENDPOINT_KEY_STATUS);
        }

        public string Users()
        {
            return GetKeySafe(ENDPOINT_KEY_USERS);
        }

        public string UsersMe()
        {
            return GetKeySafe(ENDPOINT_KEY_USERS_ME);
        }

        public string Session()
        {
            return GetKeySafe(ENDPOINT_KEY_SESSION);
        }

        public string Events()
        {
            return GetKeySafe(ENDPOINT_KEY_EVENTS);
        }

        public string UserData()
        {
            return GetKeySafe(ENDPOINT_KEY_USER_DATA);
        }

        public string Gifts()
        {
            return GetKeySafe(ENDPOINT_KEY_GIFTS);
        }

        public string Requests()
        {
            return GetKeySafe(ENDPOINT_KEY_REQUESTS);
        }

        public string Friends()
        {
            return GetKeySafe(ENDPOINT_KEY_FRIENDS);
        }

        public string Purchases()
        {
            return GetKeySafe(ENDPOINT_KEY_PURCHASE);
        }

        public string Store()
        {
            return GetKeySafe(ENDPOINT_KEY_STORE);
        }

        /// <summary>
        /// Tolerates a null map, which deserialized data can produce.
        /// </summary>
        private string GetKeySafe(string key, string defaultVal = "")
        {
            string returnVal = defaultVal;

            if ((null != EndpointMap) && EndpointMap.ContainsKey(key))
            {
                returnVal = EndpointMap[key];
            }

            return returnVal;
        }
    }

    // base class for all game sessions regardless of message body and response
    [Serializable]
    public class BaseSessionModel
    {
        public BasePlayerModel BasePlayer;
        public BaseManifestModel BaseMainfest;
        public NetworkEndpointsModel Endpoints;
    }

    // simple typed class to make it easier to extend for custom game types
    // Use this as a base message class for all sessions utilizing a "Player model, Campaginmodel, and Configmodel".
    // Extend for custom use cases (i.e. bubble pop game may need more data for the manifest or campaign)
    [Serializable]
    public class NetworkSessionMessage<TPlayer, TCampaign, TManifest> : BaseSessionModel where TPlayer : BasePlayerModel where TCampaign : BaseCampaignModel where TManifest : BaseManifestModel
    {
        /// <summary>
        /// Returns null when BasePlayer is not a TPlayer instead of throwing.
        /// </summary>
        public TPlayer Player { get { return BasePlayer as TPlayer; } }
        /// <summary>
        /// Returns null when BaseMainfest is not a TManifest. TCampaign constrains the type but has
        /// no member here.
        /// </summary>
        public TManifest Mainfest { get { return BaseMainfest as TManifest; } }
    }
}

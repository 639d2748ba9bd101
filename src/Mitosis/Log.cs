using UnityEngine;

namespace Mitosis
{
    // Log
    //
    // Channel logging for the framework; MitosisApp adds it to the app object. Messages go through
    // Debug, prefixed by their channel.
    //
    public class Log : MonoBehaviour
    {
        public const string MITOSIS_APP_CHANNEL = "MitosisApp";
        public const string MIDEREL_APP_CHANNEL = "MiderelApp";
        public const string DATA_MANAGER_CHANNEL = "DataManager";
        public const string NETWORK_MANAGER_CHANNEL = "NetworkManager";
        public const string REST_TASK_CHANNEL = "RESTTask";
        public const string SESSION_TASK_CHANNEL = "SessionTask";
        public const string PLAYER_DATA_CHANNEL = "PlayerData";
        public const string STORE_MANAGER_CHANNEL = "StoreManager";
        public const string ANALYTICS_CHANNEL = "Analytics";
        public const string APPS_FLYER_CHANNEL = "AppsFlyer";
        public const string MATCH3_STATE_CHANNEL = "Match3State";
        public const string SEQUENCE_ACTION_CHANNEL = "SequenceAction";

        // Every channel writes through Debug, so there is nothing more to set up.
        public static void Initialize()
        {
        }

        public static void Show(string channel, string message, Object context = null)
        {
            Debug.Log("[" + channel + "] " + message, context);
        }

        public static void ShowFormat(string channel, string format, params object[] args)
        {
            Show(channel, string.Format(format, args));
        }

        public static void Warning(string channel, string message, Object context = null)
        {
            Debug.LogWarning("[" + channel + "] " + message, context);
        }

        public static void Error(string channel, string message)
        {
            Debug.LogError("[" + channel + "] " + message);
        }
    }
}

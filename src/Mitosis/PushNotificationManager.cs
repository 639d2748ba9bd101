namespace Mitosis
{
    /// <summary>
    /// Handles remote and local push notification management based on user locality and preferences
    /// </summary>
    public class PushNotificationManager : BaseManager<PushNotificationManager>
    {
        /// <summary>
        /// Register and Unregister return at once when this is false.
        /// </summary>
        public bool AreServerPushNotifsEnabled = true; //iOS local notifications still work if disabled
        string _deviceToken = string.Empty;
        string _appArn = string.Empty;

        public static void Initialize()
        {
        }

        public string GetAppARN()
        {
            return _appArn;
        }

        public string GetAPNDeviceToken()
        {
            return _deviceToken;
        }

        protected override void CustomDispose()
        {
        }

        public void Register(BasePlayerModel playerModel)
        {
            if (!Instance.AreServerPushNotifsEnabled)
                return;
        }

        public void Unregister(BasePlayerModel playerModel)
        {
            if (!Instance.AreServerPushNotifsEnabled)
                return;
        }
    }
}

/// <summary>
/// Always returns a new Android notification bridge, whatever the platform.
/// </summary>
public class PushNotificationFactory
{
    public PushNotificationFactory()
    {

    }

    public static IPushNotificationBridge CreateBridge()
    {
        return new AndroidPushNotificationBridge();
    }
}

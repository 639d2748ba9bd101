/// <summary>
/// IPushNotificationBridge that does nothing: scheduling returns -1 instead of an id, cancelling
/// and registering do nothing, and it always reports unregistered.
/// </summary>
public class PcPushNotificationBridge : IPushNotificationBridge
{
    public PcPushNotificationBridge()
    {

    }

    public int ScheduleLocalNotification(float delayInSeconds, string title, string message)
    {
        return -1;
    }

    public void CancelAllNotifications()
    {

    }

    public void CancelNotifications(int notificationId)
    {

    }

    public void RegisterForNotifications()
    {

    }

    public bool HasRegisteredForNotifications()
    {
        return false;
    }
}

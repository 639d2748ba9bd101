/*
 * Implements IPushNotificationBridge on top of the SimpleAndroidNotifications NotificationManager.
 * Scheduling posts a message notification with the app icon after a delay and returns the
 * manager's id. The cancel methods forward to the manager, and registration does nothing and
 * always reports registered.
 */
using UnityEngine;
using System;
using Assets.SimpleAndroidNotifications;

public class AndroidPushNotificationBridge : IPushNotificationBridge
{
    public AndroidPushNotificationBridge()
    {

    }

    public int ScheduleLocalNotification(float delayInSeconds, string title, string message)
    {
        // The float delay becomes a TimeSpan of seconds, so 90.5 means 1 min 30.5 s; the id
        // returned here is what CancelNotifications takes.
        return NotificationManager.SendWithAppIcon(System.TimeSpan.FromSeconds(delayInSeconds), title,
                                            message, new Color(0, 0.6f, 1), NotificationIcon.Message);
    }

    public void RegisterForNotifications()
    {

    }

    public void CancelAllNotifications()
    {
        NotificationManager.CancelAll();
    }

    public void CancelNotifications(int notificationId)
    {
        NotificationManager.Cancel(notificationId);
    }

    public bool HasRegisteredForNotifications()
    {
        //Base Android does not have a subscriber framework like iOS
        return true;
    }
}

using Assets.SimpleAndroidNotifications;
using static UnityEngine.Networking.UnityWebRequest;
using UnityEngine;
using UnityEngine.UI;
using System;

//------------------------------------------------------------------------------
// KEEP ALL USINGS HERE
using Random = UnityEngine.Random;
//------------------------------------------------------------------------------

public interface IPushNotificationBridge
{
    /// <summary>
    /// Schedules the local notification.
    /// </summary>
    /// <param name="delayInSeconds">Seconds in float from now to schedule.</param>
    /// <param name="title">Title of the notification.</param>
    /// <param name="message">Message of the notification.</param>
    /// <returns>The notification identifier.</returns>
    int ScheduleLocalNotification(float delayInSeconds, string title, string message);

    /// <summary>
    /// Registers for notifications when supported.
    /// </summary>
    void RegisterForNotifications();

    /// <summary>
    /// Determines whether this instance has registered for notifications.
    /// </summary>
    /// <returns><c>true</c> if this instance has registered for notifications; otherwise, <c>false</c>.</returns>
    bool HasRegisteredForNotifications();

    /// <summary>
    /// Cancels all notifications.
    /// </summary>
    void CancelAllNotifications();

    /// <summary>
    /// Cancels the notifications.
    /// </summary>
    /// <param name="notificationId">Notification identifier.</param>
    void CancelNotifications(int notificationId);
}

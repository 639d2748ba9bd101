/*
 * Schedules a list of local notifications, each for 10:00 local time a given number of days ahead.
 * It first clears all existing notifications. Then, only if a player model exists and has
 * notifications enabled, it turns each target time into a delay in seconds from now and passes it
 * to the bridge.
 */
using System;
using System.Collections.Generic;

public class LocalPushNotificationModel
{
    //--------------------------SchedulerModel--------------------------
    public string Title;
    public string Message;
    public int NumDaysDelayed;
}

public class PushNotificationScheduler
{
    public PushNotificationScheduler()
    {
    }

    public static void ScheduleStartupNotifications(Mitosis.BasePlayerModel playerModel, IPushNotificationBridge argLocalPushNotificationProvider, List<LocalPushNotificationModel> argNotificationToSchedule)
    {
        // Cancelling before the checks means a missing model or disabled notifications also clears
        // earlier schedules.
        argLocalPushNotificationProvider.CancelAllNotifications();

        if (playerModel == null || playerModel.NotifsEnabled == false)
            return;

        for (int iNotif = 0; iNotif < argNotificationToSchedule.Count; iNotif++)
        {
            LocalPushNotificationModel notifData = argNotificationToSchedule[iNotif];
            DateTime scheduleTime = Get10AmDateTimeInFuture(notifData.NumDaysDelayed);

            // At 08:00 with NumDaysDelayed 2, the target is 10:00 two days later, so the delay is
            // 50 h, or 180000 s; a target in the past gives a negative delay.
            var notifScheduleDiff = scheduleTime - DateTime.Now;

            argLocalPushNotificationProvider.ScheduleLocalNotification((float)notifScheduleDiff.TotalSeconds, notifData.Title, notifData.Message);
        }
    }

    /// <summary>
    /// 10:00 local time, numDaysInFuture days from today; e.g. 15:42 now with 1 day gives 10:00
    /// tomorrow, and 0 days at 15:42 gives 10:00 today, which is in the past.
    /// </summary>
    private static DateTime Get10AmDateTimeInFuture(int numDaysInFuture)
    {
        DateTime futureDate = DateTime.Now + TimeSpan.FromDays(numDaysInFuture);

        return futureDate.Date.AddHours(10);
    }
}

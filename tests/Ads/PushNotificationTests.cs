/*
 * Checks the startup push notification scheduling against the list configured in the common global
 * data. It uses the bridge from the factory and reads the notification manager's pending list.
 * Each test starts with nothing pending and clears the list again on dispose.
 */
using System;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using Mitosis;
using Xunit;
using Game.Tests.Data;

namespace Game.Tests.Ads
{
    public class PushNotificationTests : IDisposable
    {
        readonly IPushNotificationBridge _bridge = PushNotificationFactory.CreateBridge();

        public PushNotificationTests()
        {
            Social.Start(null);
            NotificationManager.CancelAll();
        }

        public void Dispose() { Services.Stop(); NotificationManager.CancelAll(); }

        [Fact]
        public void StartupSchedulesTheConfiguredNotificationsAtTenOnTheirDays()
        {
            var configured = GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule;
            Assert.NotEmpty(configured);

            PushNotificationScheduler.ScheduleStartupNotifications(Social.Player, _bridge, configured);

            Assert.Equal(configured.Select(n => (n.Title, n.Message)), NotificationManager.Notifications.Select(n => (n.Title, n.Message)));
            for (int i = 0; i < configured.Count; i++)
            {
                // Each notification is expected at 10:00 on today's local date plus its day delay,
                // within one second. A delay of 2 days set on a Monday gives Wednesday at 10:00.
                DateTime expected = DateTime.Today.AddDays(configured[i].NumDaysDelayed).AddHours(10);
                Assert.InRange((NotificationManager.Notifications[i].Time - expected).TotalSeconds, -1, 1);
            }
        }

        [Fact]
        public void RescheduleReplacesThePendingOnesAndNotificationsOffClearsThem()
        {
            var configured = GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule;
            PushNotificationScheduler.ScheduleStartupNotifications(Social.Player, _bridge, configured);
            // Scheduling twice still leaves one set, so a new schedule replaces the pending
            // notifications instead of adding to them.
            PushNotificationScheduler.ScheduleStartupNotifications(Social.Player, _bridge, configured);
            Assert.Equal(configured.Count, NotificationManager.Notifications.Count);

            // With notifications turned off for the player, scheduling clears everything pending
            // and adds nothing.
            Social.Player.NotifsEnabled = false;
            PushNotificationScheduler.ScheduleStartupNotifications(Social.Player, _bridge, configured);
            Assert.Empty(NotificationManager.Notifications);
        }
    }
}

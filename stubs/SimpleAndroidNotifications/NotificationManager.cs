// Stand-in for Simple Android Notifications' NotificationManager: shows nothing; keeps the
// scheduled notifications in a list until they are cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Message }

    public static class NotificationManager
    {
        public class Scheduled
        {
            public int Id;
            public TimeSpan Delay;
            public DateTime Time;
            public string Title;
            public string Message;
        }

        public static readonly List<Scheduled> Notifications = new List<Scheduled>();
        static int _lastId;

        /// <summary>
        /// The icon colour and icon are ignored here; the library passes them on to the Android
        /// notification it shows.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            var notification = new Scheduled { Id = ++_lastId, Delay = delay, Time = DateTime.Now + delay, Title = title, Message = message };
            Notifications.Add(notification);
            return notification.Id;
        }

        public static void Cancel(int id) { Notifications.RemoveAll(n => n.Id == id); }
        public static void CancelAll() { Notifications.Clear(); }
    }
}

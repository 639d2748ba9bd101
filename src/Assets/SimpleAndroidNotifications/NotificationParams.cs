using UnityEngine;
using System;

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>
    /// Settings for one local notification. Sound, Vibrate and Light all default to true, so a
    /// silent notification must set each to false explicitly. Id, Delay and the strings have no
    /// defaults here.
    /// </summary>
    public class NotificationParams
    {
        #region Fields
        /// <summary>
        /// Id of notification</summary>
        public int Id;
        /// <summary>
        /// Delay before activating this notification</summary>
        public TimeSpan Delay;
        /// <summary>
        /// Title of notification</summary>
        public string Title;
        /// <summary>
        /// Message of notification</summary>
        public string Message;
        /// <summary>
        /// Is notification should produce sound</summary>
        public bool Sound = true;
        /// <summary>
        /// Is notification should vibrate</summary>
        public bool Vibrate = true;
        /// <summary>
        /// Is notification lights leds</summary>
        public bool Light = true;
        /// <summary>
        /// Text that will be in the notification scroll (can be null)</summary>
        public string Ticker;
        /// <summary>
        /// Icon of notification</summary>
        public NotificationIcon SmallIcon;
        /// <summary>
        /// The color to display small icon</summary>
        public Color SmallIconColor;
        /// <summary>
        /// Large image name (can be null)</summary>
        public string LargeIcon;
        #endregion
    }
}

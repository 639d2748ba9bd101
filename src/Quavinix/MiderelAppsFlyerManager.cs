/*
 * Sets the dev key and app ID before base initialization runs. It also offers a static helper that
 * logs a level-end event with the linear level and star count, but only when a manager instance
 * exists.
 */
using Mitosis;
using UnityEngine;

namespace Quavinix
{
    public class MiderelAppsFlyerManager : AppsFlyerManager
    {
        protected string APPS_FLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
        protected string APPLE_APP_ID = "YOUR_APPLE_APP_ID";
        protected string ANDROID_APP_ID = "YOUR_ANDROID_APP_ID";

        protected override void CustomInitialize()
        {
            SetDevKey(APPS_FLYER_DEV_KEY);
            SetAppID(ANDROID_APP_ID);
            base.CustomInitialize();
        }

        public static void LogLevelEnd(int linearLevel, int stars)
        {
            if (Instance != null)
            {
                AppsFlyerManager.LogEvent(new AFLevelEndPayload() { linearLevel = linearLevel, stars = stars });
            }
        }
    }
}

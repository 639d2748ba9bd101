/*
 * Serializable global configuration: dialog and FTUE definitions, bundle and task contexts, reward
 * settings, daily-bonus timing and local notifications to schedule, plus a static Instance slot.
 * Each of the four Get methods scans its list in order and returns the first entry whose Key
 * equals the requested key. When nothing matches, it logs through Log.ShowFormat and returns null.
 * Duplicate keys therefore resolve to the earliest entry, and callers must handle null.
 */
using System.Collections.Generic;
using System;

namespace Mitosis
{
    [Serializable]
    public class CommonDataModel
    {
        [Serializable]
        public class BundleContextModel
        {
            public string Key = string.Empty;
            public List<string> BundleNames = new List<string>();
        }

        [Serializable]
        public class TaskContextModel
        {
            public string Key = string.Empty;
            /// <summary>
            /// Each new context gets its own Task instance rather than sharing one.
            /// </summary>
            public Task Task = new Task("Task", true);
        }


        #region singleton

        /// <summary>
        /// Stays null until some code assigns it; nothing in this class sets it.
        /// </summary>
        public static CommonDataModel Instance = null;
        #endregion

        /// <summary>
        /// A string property that can be populated by the build pipeline to retain the Git commit hash of the build. 
        /// </summary>
        public string BuildGitCommitHash = string.Empty;
 
        public List<UIDialogModel> DialogModels = new List<UIDialogModel>();
        public List<FTUEModel> FTUEModels = new List<FTUEModel>();

        public int FacebookConnectCoinReward = 500;
        public float PiggyBankMultiplier = 3;
        /// <summary>
        /// 7200 seconds is two hours.
        /// </summary>
        public float InfiniteLivesDurationSeconds = 7200;

        /// <summary>
        /// The field initializer can read ONE_DAY_IN_SECONDS even though it is declared below,
        /// because a const is a compile-time constant. The default window runs from 86400 to 172800
        /// seconds.
        /// </summary>
        public double DailyBonusMinWaitTimeForReward = ONE_DAY_IN_SECONDS; // This is the time that must be waited before we will give another reward
        public double DailyBonusMaxWaitTimeForReward = TWO_DAYS_IN_SECONDS;
        /// <summary>
        /// 24 * 60 * 60 = 86400 seconds, and 48 * 60 * 60 = 172800.
        /// </summary>
        public const double ONE_DAY_IN_SECONDS = 24 * 60 * 60;
        public const double TWO_DAYS_IN_SECONDS = 48 * 60 * 60;

        public List<BundleContextModel> BundleContextModels = new List<BundleContextModel>();

        public List<TaskContextModel> TaskContextModels = new List<TaskContextModel>();

        public List<LocalPushNotificationModel> PushNotificationsToSchedule = new List<LocalPushNotificationModel>();

        /// <summary>
        /// Linear search on every call. String == is used, so a null dialogKey matches only an
        /// entry whose Key is null.
        /// </summary>
        public UIDialogModel GetDialogModel(string dialogKey)
        {
            foreach (UIDialogModel model in DialogModels)
            {
                if (model.Key == dialogKey)
                {
                    return model;
                }
            }

            Log.ShowFormat("CommonDataModel", "Trying to retrieve a dialog that doesn't exist, key:{0}", dialogKey);

            return null;
        }

        public FTUEModel GetFTUEModel(string stepKey)
        {
            foreach (FTUEModel model in FTUEModels)
            {
                if (model.Key == stepKey)
                {
                    return model;
                }
            }

            Log.ShowFormat("CommonDataModel", "Trying to retrieve a FTUE dialog model that doesn't exist, key:{0}", stepKey);

            return null;
        }

        public BundleContextModel GetBundleContextModel(string contextKey)
        {
            foreach (BundleContextModel bundleModel in BundleContextModels)
            {
                if (bundleModel.Key == contextKey)
                {
                    return bundleModel;
                }
            }

            Log.ShowFormat("CommonDataModel", "Trying to retrieve a bundle context that doesn't exist, key:{0}", contextKey);

            return null;
        }

        public TaskContextModel GetTaskContextModel(string contextKey)
        {
            foreach (TaskContextModel taskModel in TaskContextModels)
            {
                if (taskModel.Key == contextKey)
                {
                    return taskModel;
                }
            }

            Log.ShowFormat("CommonDataModel", "Trying to retrieve a task context that doesn't exist, key:{0}", contextKey);

            return null;
        }

    }
}

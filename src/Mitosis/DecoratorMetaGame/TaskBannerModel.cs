/*
 * Banner for a task, either TaskAdded or TaskComplete, with a manual override flag and the task
 * key. The default is TaskAdded with a new key object. The copy constructor builds a new key from
 * the source's key, so the two banners do not share one.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class TaskBannerModel
    {
        public enum BannerType
        {
            TaskAdded,
            TaskComplete
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public BannerType Type;

        public bool ManualOverride;
        public DecoratorMetaTaskKeyModel TaskID;

        public TaskBannerModel()
        {
            Type = BannerType.TaskAdded;
            ManualOverride = false;
            TaskID = new DecoratorMetaTaskKeyModel();
        }

        public TaskBannerModel(TaskBannerModel root)
        {
            Type = root.Type;
            ManualOverride = root.ManualOverride;
            TaskID = new DecoratorMetaTaskKeyModel(root.TaskID);
        }
    }
}

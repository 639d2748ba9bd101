using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Binds one task/subtask step to the anchor and idle state the object uses at that step.
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaObjectTaskInfoModel
    {
        /// <summary>
        /// Task key
        /// Expected Format = Task.TaskNumber : 1.1 or Task.TaskNumber:2.3
        /// </summary>
        public DecoratorMetaTaskKeyModel TaskValue = new DecoratorMetaTaskKeyModel();

        /// <summary>
        /// SubTask key
        /// Expected Format = SubTask : 1 or SubTask:1
        /// </summary>
        public DecoratorMetaSubTaskKeyModel SubTaskValue = new DecoratorMetaSubTaskKeyModel();

        /// <summary>
        /// Name of transform to parent object to in the scene
        /// </summary>
        public string AnchorName = string.Empty;

        /// <summary>
        /// Name of the animation state to play when objects is unlocked
        /// </summary>
        public string IdleStateName = string.Empty;

        /// <summary>
        /// Example: zone 1, task 2, subtask 3 gives "1.2.3".
        /// </summary>
        public string Key
        {
            get
            {
                return TaskValue.Key + "." + SubTaskValue.Key;
            }
        }
    }
}

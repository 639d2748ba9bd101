using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Task model to write to JSON
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSubTaskModel
    {
        /// <summary>
        /// Key portion of the image to show ElfChares1-4 => ElfChares1_4.png
        /// </summary>
        public DecoratorMetaSubTaskKeyModel SubTask = new DecoratorMetaSubTaskKeyModel();

        /// <summary>
        /// Sequence to play when this task is complete
        /// </summary>
        public string TaskCompleteSequenceKey = string.Empty;

        /// <summary>
        /// Cost in opEnergy to complete this task
        /// </summary>
        public int Cost = 1;

        /// <summary>
        /// Tasks to unlock when this task is complete
        /// </summary>
        public List<DecoratorMetaTaskKeyModel> UnlockTasks = new List<DecoratorMetaTaskKeyModel>();

        /// <summary>
        /// Returns the subtask number as text.
        /// </summary>
        public string Key
        {
            get
            {
                return SubTask.Key;
            }
        }
    }
}

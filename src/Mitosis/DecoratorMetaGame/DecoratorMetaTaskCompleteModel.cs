/*
 * Records a finished task and sub-task together with score, star and linear-level numbers, all of
 * which default to zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaTaskCompleteModel
    {
        public DecoratorMetaTaskKeyModel TaskID = new DecoratorMetaTaskKeyModel();
        public DecoratorMetaSubTaskKeyModel SubTaskID = new DecoratorMetaSubTaskKeyModel();

        public int HighScore;
        public int Stars;
        public int LinearLevel;
        
      
    }
}

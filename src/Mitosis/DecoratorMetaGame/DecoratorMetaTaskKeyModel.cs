/*
 * Identifies a task by zone and task number and renders them as a dotted key, so zone 2, task 5
 * gives "2.5". Value comparison works only through == and !=. Equals and GetHashCode stay
 * reference-based, so hashed collections treat equal-valued keys as different.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaTaskKeyModel
    {
        public int Zone;
        public int Task;

        public DecoratorMetaTaskKeyModel()
        {
            Zone = 0;
            Task = 0;
        }
        /// <summary>
        /// Copies both numbers into a separate instance.
        /// </summary>
        public DecoratorMetaTaskKeyModel(DecoratorMetaTaskKeyModel root)
        {
            Zone = root.Zone;
            Task = root.Task;
        }

        public string Key
        {
            get
            {
                // The dot separator keeps keys apart: zone 1, task 12 gives "1.12" and zone 11,
                // task 2 gives "11.2".
                return Zone .ToString()+ "."+ Task.ToString();
            }
        }

        public override string ToString()
        {
            return Key;
        }

        public static bool operator ==(DecoratorMetaTaskKeyModel key1, DecoratorMetaTaskKeyModel key2)
        {
            if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
            {
                return System.Object.ReferenceEquals(key1, key2);
            }

            return (key1.Zone == key2.Zone) && (key1.Task == key2.Task);
        }

        public static bool operator !=(DecoratorMetaTaskKeyModel key1, DecoratorMetaTaskKeyModel key2)
        {
            if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
            {
                return !System.Object.ReferenceEquals(key1, key2);
            }

            // True when either number differs, which is the exact inverse of ==.
            return (key1.Zone != key2.Zone) || (key1.Task != key2.Task);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

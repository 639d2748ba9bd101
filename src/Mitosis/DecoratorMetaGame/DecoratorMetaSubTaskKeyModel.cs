/*
 * Wraps a sub-task number whose text key is just that number, so 3 gives "3". The == and !=
 * operators compare the numbers and treat two nulls as equal. Equals and GetHashCode keep
 * reference behaviour, so lists and dictionaries match only the same instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSubTaskKeyModel
    {
        public int SubTask;

        public string Key
        {
            get
            {
                return SubTask.ToString();
            }
        }

        public override string ToString()
        {
            return Key;
        }

        public static bool operator ==(DecoratorMetaSubTaskKeyModel key1, DecoratorMetaSubTaskKeyModel key2)
        {
            // When either side is null, the result is true only if both sides are null.
            if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
            {
                return System.Object.ReferenceEquals(key1, key2);
            }

            return key1.SubTask == key2.SubTask;
        }

        public static bool operator !=(DecoratorMetaSubTaskKeyModel key1, DecoratorMetaSubTaskKeyModel key2)
        {
            if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
            {
                return !System.Object.ReferenceEquals(key1, key2);
            }

            return key1.SubTask != key2.SubTask;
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

/*
 * Scales a quantity by a percentage and rounds the result with a strategy chosen by string id from
 * a static registry. GetRoundingFunction invokes the delegate registered for the id, or falls back
 * to rounding to the nearest ten. AddRoundingFunction registers or replaces a strategy. The
 * registry is static, so getDictionary returns the same shared dictionary from every instance.
 */
using System.Collections.Generic;

namespace Mitosis
{ 
    public class RoundingFunctionContainer
    {
        public delegate ulong RoundFunctionDelegate (ulong quantity, float percentage);

        /// <summary>
        /// Starts empty, and nothing in this class registers roundFunction1 to roundFunction3, so
        /// every id uses the default until AddRoundingFunction is called.
        /// </summary>
        static Dictionary<string, RoundFunctionDelegate> RoundingFunctionDictionary = new Dictionary<string, RoundFunctionDelegate>();

        public static ulong GetRoundingFunction(string id, ulong quantity, float percentage)
        {
            if (RoundingFunctionDictionary.ContainsKey(id))
            {
                return RoundingFunctionDictionary[id].Invoke(quantity, percentage);
            }
            else
            {
                return defaultRoundFunction(quantity, percentage);
            }
        }

        // No rounding, returns the quantity unchanged
        public static ulong roundFunction1(ulong quantity, float percentage)
        {
            return quantity;
        }

        // Round to tens
        public static ulong roundFunction2(ulong quantity, float percentage)
        {
            // Example: 1234 * 0.5 = 617, then 61.7, rounded to 62, giving 620. Math.Round on a
            // decimal rounds halves to even, so 625 becomes 62.5, then 62, giving 620.
            return (ulong)(10 * System.Math.Round((decimal)(quantity * percentage) / 10));
        }

        // Round to 50, 200, 500 at breakpoints
        public static ulong roundFunction3(ulong quantity, float percentage)
        {
            double value = quantity * percentage;
            // Example: 1234 * 1.5 = 1851, and 1851 / 50 = 37.02, which rounds to 37, giving 1850.
            // For 12345, 12345 / 200 = 61.725, which rounds to 62, giving 12400.
            if (value < 5000)
                return (ulong)(50 * System.Math.Round(value / 50));
            if (value < 50000)
                return (ulong)(200 * System.Math.Round(value / 200));

            return (ulong)(500 * System.Math.Round(value / 500));
        }

        public static ulong defaultRoundFunction(ulong quantity, float percentage)
        {
            // Same arithmetic as roundFunction2, so it rounds to the nearest ten with halves going
            // to even.
            return (ulong)(10 * System.Math.Round((decimal)(quantity * percentage) / 10 ));
        }

        public Dictionary<string, RoundFunctionDelegate> getDictionary()
        {
            return RoundingFunctionDictionary;
        }

        public static void AddRoundingFunction(string key, RoundFunctionDelegate delegateFunc)
        {
            // Indexer assignment adds or overwrites, so registering an existing key replaces it
            // without throwing.
            RoundingFunctionDictionary[key] = delegateFunc;
        }
    }
}

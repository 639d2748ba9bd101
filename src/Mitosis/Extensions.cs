/*
 * Holds a generic clamp and an in-place list shuffle whose random indices come from
 * RandomService.Inst.Master.
 */
using System.Collections.Generic;
using System;

namespace Mitosis
{
    public static class Extensions
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            if (val.CompareTo(max) > 0) return max;
            return val;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            // Walks n down from the end, swapping each slot with an index from Next(n + 1); lists
            // under two items stay unchanged.
            while (n > 1)
            {
                n--;
                int k = RandomService.Inst.Master.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}

/*
 * Picks one item from a list with chance proportional to its integer weight; SumWeights gives the
 * total that Choose draws a number below.
 */
using System;
using System.Collections.Generic;

public static class WeightedRandomization
{
    private static readonly Random SharedRandom = new Random();

    public static T Choose<T>(List<T> list) where T : IWeighted
    {
        if (list.Count == 0) { return default(T); }
        var sum = SumWeights(list);
        // One Random is shared by all calls, so calls made close together give independent choices.
        var rand = SharedRandom;
        int n = rand.Next(sum);
        int offset = 0;
        for (int i = 0; i < list.Count; ++i)
        {
            T c = list[i];
            // Item i claims draws from offset up to offset plus its weight minus one; with weights
            // 10 and 50, draws 0 to 9 pick the first and 10 to 59 the second.
            for (int h = offset; h < c.GetWeight() + offset; ++h)
            {
                if (h >= n)
                {
                    return c;
                }
            }
            offset += c.GetWeight();
        }
        return list[0];
    }

    public static int SumWeights<T>(List<T> list) where T : IWeighted
    {
        var sum = 0;
        for (int i = 0; i < list.Count; ++i)
        {
            sum += list[i].GetWeight();
        }
        return sum;
    }
}

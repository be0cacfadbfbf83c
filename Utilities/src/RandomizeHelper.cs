/*
 * Shuffles a list in place with the Fisher–Yates method: walking down from the end, each position
 * swaps with a randomly picked position at or before it.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    public static class RandomizeHelper
    {
        public static void Shuffle<T>(this IList<T> list, Random rnd)
        {
            for (var i = list.Count; i > 1; i--)
            {
                // Pick random element to swap.
                var j = rnd.Next(i); // 0 <= j <= i-1
                // Swap.
                var tmp = list[j];
                list[j] = list[i - 1];
                list[i - 1] = tmp;
            }
        }
    }
}

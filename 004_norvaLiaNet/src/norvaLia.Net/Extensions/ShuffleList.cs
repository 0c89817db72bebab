/*
 * Extension that shuffles a list in place with a single Fisher–Yates pass.
 */
using System;
using System.Collections.Generic;

namespace norvaLia.Net.Extensions
{
    public static class ShuffleList
    {
        public static void Shuffle<T>(this IList<T> list)
        {
            var rnd = new Random();
            var n = list.Count;
            while (n > 1)
            {
                n--;
                // k ranges over 0..n. With three items, index 2 swaps with one of 0–2, then index
                // 1 swaps with one of 0–1. Lists with fewer than two items are left unchanged.
                var k = rnd.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}

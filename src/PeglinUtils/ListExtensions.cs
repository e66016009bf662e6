using System.Collections.Generic;

namespace PeglinUtils
{
    public static class ListExtensions
    {
        /// <summary>
        /// In-place Fisher–Yates shuffle drawn from UnityEngine.Random, so the order follows
        /// Random.state. The int Range is max-exclusive, so k covers 0 to n.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list) 
        {
            int n = list.Count;
            while (n > 1) {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>The element at the index, or at the nearest end of the list when the index is outside it.</summary>
        public static T GetFromLengthSafeIndex<T>(this IList<T> list, int index)
        {
            return list[UnityEngine.Mathf.Clamp(index, 0, list.Count - 1)];
        }
    }
}

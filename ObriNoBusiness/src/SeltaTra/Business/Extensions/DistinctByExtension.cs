/*
 * Lazily yields each element whose selected key has not appeared before, so the first element for
 * each key wins.
 */
using System;
using System.Collections.Generic;

namespace SeltaTra.Business.Extensions
{
    public static class DistinctByExtension
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // HashSet.Add returns false for a key already seen, which skips the element; keys
            // compare with the default equality comparer.
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
        }
    }
}

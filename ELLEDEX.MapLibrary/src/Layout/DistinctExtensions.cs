/*
 * Gives LINQ's Distinct a key-selector overload. The extension wraps the selector in a comparer,
 * so two items count as duplicates when their selected keys compare equal under the key type's
 * default comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.MapLibrary.Layout
{
    public static class DistinctExtensions
    {
        public static IEnumerable<T> Distinct<T, V>(this IEnumerable<T> source, Func<T, V> keySelector)
        {
            return source.Distinct(new DistinctEqualityComparer<T, V>(keySelector));
        }
    }

    public class DistinctEqualityComparer<T, V> : IEqualityComparer<T>
    {
        Func<T, V> keySelector;

        public DistinctEqualityComparer(Func<T, V> keySelector)
        {
            this.keySelector = keySelector;
        }

        public bool Equals(T x, T y)
        {
            // Equality and hashing both go through the same key, so items judged equal here also
            // hash alike, as Distinct's hash set needs.
            return EqualityComparer<V>.Default.Equals(keySelector(x), keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            return EqualityComparer<V>.Default.GetHashCode(keySelector(obj));
        }
    }
}

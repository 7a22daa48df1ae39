/*
 * Sequence helpers: MinBy returns the element whose projected key is smallest, and FindIndex
 * returns the zero-based position of the first matching item or -1.
 */
using System;
using System.Collections.Generic;

namespace Assets.Src.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Passes a null comparer, which the full overload replaces with
        /// Comparer&lt;TKey&gt;.Default.
        /// </summary>
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector) =>
            MinBy(source, selector, null);

        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (comparer == null) comparer = Comparer<TKey>.Default;

            using (var sourceIterator = source.GetEnumerator())
            {
                // An empty source has no minimum, so it throws rather than return a default
                // element.
                if (!sourceIterator.MoveNext())
                {
                    throw new InvalidOperationException("Sequence contains no elements");
                }

                var min = sourceIterator.Current;
                var minKey = selector(min);
                while (sourceIterator.MoveNext())
                {
                    var candidate = sourceIterator.Current;
                    var candidateProjected = selector(candidate);
                    // Strict less-than keeps the earliest element among ties; for keys 3, 1, 1 the
                    // element at index 1 is returned.
                    if (comparer.Compare(candidateProjected, minKey) < 0)
                    {
                        min = candidate;
                        minKey = candidateProjected;
                    }
                }
                return min;
            }
        }

        public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (predicate == null) throw new ArgumentNullException("predicate");

            // retVal counts the items already rejected, so it equals the current item's index; a
            // match on the third item returns 2.
            int retVal = 0;
            foreach (var item in items)
            {
                if (predicate(item)) return retVal;
                retVal++;
            }
            return -1;
        }

    }
}

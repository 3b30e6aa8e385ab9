/*
 * Splits a sequence into lists of at most batchSizeMax items while walking it only once through a
 * single shared enumerator.
 */
using System.Collections.Generic;

namespace RalsaNexBusiness.Extensions
{
    public static class LinqEx
    {
        public static IEnumerable<IEnumerable<T>> GroupIntoBatches<T>(this IEnumerable<T> items, int batchSizeMax)
        {
            using (IEnumerator<T> enumer = items.GetEnumerator())
            {
                while (enumer.MoveNext())
                {
                    yield return new List<T>(enumer.Take(batchSizeMax));
                }
            }
        }

        private static IEnumerable<T> Take<T>(this IEnumerator<T> enumer, int takeCount)
        {
            // The outer loop has already advanced to the first item, so index 0 skips MoveNext.
            // For 5 items with size 2 this yields [1,2], [3,4], [5]. Checking takeCount first
            // avoids consuming an item at a batch boundary.
            for (int i = 0; i < takeCount && (i == 0 || enumer.MoveNext()); i++)
            {
                yield return enumer.Current;
            }
        }
    }
}

/*
 * Small sequence helpers: a first-match lookup with a caller-chosen fallback, the positions of the
 * largest and smallest elements, and the mean of 3D points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class LinqHelper
    {
        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> selector,
            TSource defaultValue)
        {
            foreach (TSource item in source.Where(item => selector(item))) return item;
            return defaultValue;
        }

        public static int MaxIndex<T>(this IEnumerable<T> sequence) where T : IComparable<T>
        {
            // An empty sequence returns -1; the index check takes the first element whatever it
            // compares to. The strict comparison keeps the earliest of equal maxima, so {3, 7, 7}
            // gives 1.
            int maxIndex = -1;
            T maxValue = default(T);
            int index = 0;
            foreach (T item in sequence)
            {
                if (item.CompareTo(maxValue) > 0 || maxIndex == -1)
                {
                    maxIndex = index;
                    maxValue = item;
                }

                index++;
            }

            return maxIndex;
        }

        public static int MinIndex<T>(this IEnumerable<T> sequence) where T : IComparable<T>
        {
            // Same scheme as MaxIndex with the comparison reversed: {5, 2, 2} gives 1, an empty
            // sequence gives -1.
            int minIndex = -1;
            T minValue = default(T);
            int index = 0;
            foreach (T item in sequence)
            {
                if (item.CompareTo(minValue) < 0 || minIndex == -1)
                {
                    minIndex = index;
                    minValue = item;
                }

                index++;
            }

            return minIndex;
        }

        public static Vector3 Average(this IEnumerable<Vector3> points)
        {
            // Sums all points and divides by the count, so (0,0,0) and (2,4,6) give (1,2,3); an
            // empty input makes Aggregate throw.
            var list = points.ToList();
            return (list.Aggregate((a, b) => a + b) / list.Count());
        }
    }
}

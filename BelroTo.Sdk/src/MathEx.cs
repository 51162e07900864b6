/*
 * Returns the largest of any number of int or float arguments, using LINQ Max.
 */
using System;
using System.Linq;

namespace BelroTo.Sdk
{
    public static class MathEx
    {
        public static int Max(params int[] values)
        {
            // A null and an empty array both throw ArgumentNullException, so at least one value is
            // required.
            if (values == null || values.Length == 0) { throw new ArgumentNullException("values"); }

            return values.Max();
        }

        public static float Max(params float[] values)
        {
            if (values == null || values.Length == 0) { throw new ArgumentNullException("values"); }

            return values.Max();
        }
    }
}

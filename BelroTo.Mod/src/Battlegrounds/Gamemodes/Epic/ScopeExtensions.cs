using System;

namespace BelroTo.Mod
{
    /// <summary>
    /// Let runs an action on a value (used with ?. so that nothing runs for null); Also does the
    /// same and hands the value back, so it can be set up inside an expression.
    /// </summary>
    internal static class ScopeExtensions
    {
        public static void Let<T>(this T value, Action<T> action)
        {
            action(value);
        }

        public static T Also<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}

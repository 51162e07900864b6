/*
 * Runs the first matching action from a list of cases built with Case and Default, matching by
 * type assignability. Cases are checked in the given order and the scan stops at the first hit, so
 * a base-type case or a Default placed early hides later ones. With no match nothing runs.
 */
using System;

namespace BelroTo.Common.Common.Helpers
{
    public static class TypeSwitch
    {
        public class CaseInfo
        {
            public bool IsDefault { get; set; }
            public Type Target { get; set; }
            public Action<object> Action { get; set; }
        }

        public static void Do(object source, params CaseInfo[] cases)
        {
            // GetType on a null source throws NullReferenceException before any case is checked.
            var type = source.GetType();
            foreach (var entry in cases)
                if (entry.IsDefault || entry.Target.IsAssignableFrom(type))
                {
                    entry.Action(source);
                    break;
                }
        }

        /// <summary>
        /// Actions here receive the Type object, not an instance, so the typed
        /// Case&lt;T&gt;(Action&lt;T&gt;) overload fits only where T accepts a Type; the
        /// parameterless Case and Default fit either way.
        /// </summary>
        public static void Do(Type type, params CaseInfo[] cases)
        {
            foreach (var entry in cases)
                if (entry.IsDefault || entry.Target.IsAssignableFrom(type))
                {
                    entry.Action(type);
                    break;
                }
        }

        public static CaseInfo Case<T>(Action action)
        {
            return new CaseInfo()
            {
                Action = x => action(),
                Target = typeof(T)
            };
        }

        /// <summary>
        /// The cast runs only after a match, so under Do(object) it succeeds because source is
        /// assignable to T.
        /// </summary>
        public static CaseInfo Case<T>(Action<T> action)
        {
            return new CaseInfo()
            {
                Action = x => action((T) x),
                Target = typeof(T)
            };
        }

        public static CaseInfo Default(Action action)
        {
            return new CaseInfo()
            {
                Action = x => action(),
                IsDefault = true
            };
        }
    }
}

/*
 * Forwards debug messages and stopwatch calls to delegates assigned elsewhere; until AddMessage or
 * Stopwatcher is set, every call does nothing.
 */
using System;

namespace BelroTo.Common.Common.Helpers
{
    public static class DebugHelper
    {
        public static Action<object[]> AddMessage;
        public static Action<object[]> Stopwatcher;

        public static void Add(params object[] message)
        {
            AddMessage?.Invoke(message);
        }

        public static void AddDirect(object[] message)
        {
            AddMessage?.Invoke(message);
        }

        public static void Stopwatch(string label, bool final = false, string info = null)
        {
            // The handler receives label, final and info as a three-element array in that order
            // and must unpack it by position.
            Stopwatcher?.Invoke(new object[] { label, final, info });
        }
    }
}

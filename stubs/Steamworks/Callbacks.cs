// Stand-in for the Steamworks API (not served by any registry): callback registration. The real
// library queues callbacks until the game pumps them; nothing in the mod pumps, so this stand-in
// delivers each callback it raises at once, on the calling thread.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T> where T : struct
    {
        private static readonly List<Callback<T>> s_registered = new List<Callback<T>>();

        private readonly Action<T> m_handler;

        private Callback(Action<T> handler)
        {
            m_handler = handler;
        }

        public static Callback<T> Create(Action<T> handler)
        {
            var callback = new Callback<T>(handler);
            lock (s_registered)
            {
                s_registered.Add(callback);
            }
            return callback;
        }

        internal static void Raise(T data)
        {
            Callback<T>[] registered;
            lock (s_registered)
            {
                registered = s_registered.ToArray();
            }
            foreach (var callback in registered)
            {
                callback.m_handler(data);
            }
        }
    }

    public sealed class CallResult<T> where T : struct
    {
        private readonly Action<T, bool> m_handler;

        private CallResult(Action<T, bool> handler)
        {
            m_handler = handler;
        }

        public static CallResult<T> Create(Action<T, bool> handler)
        {
            return new CallResult<T>(handler);
        }

        /// <summary>
        /// Waits for the result of the given call: calls of this stand-in complete before they
        /// return, so a known call's result is handed to the handler right here.
        /// </summary>
        public void Set(SteamAPICall_t call)
        {
            object result;
            if (ApiCalls.TryTake(call, out result) && result is T)
            {
                m_handler((T)result, false);
            }
        }
    }

    /// <summary>
    /// Results of asynchronous calls that have completed and not been picked up yet.
    /// </summary>
    internal static class ApiCalls
    {
        private static readonly Dictionary<ulong, object> s_results = new Dictionary<ulong, object>();
        private static ulong s_lastCall;

        internal static SteamAPICall_t Complete(object result)
        {
            lock (s_results)
            {
                var call = new SteamAPICall_t(++s_lastCall);
                s_results[call.m_SteamAPICall] = result;
                return call;
            }
        }

        internal static bool TryTake(SteamAPICall_t call, out object result)
        {
            lock (s_results)
            {
                return s_results.TryGetValue(call.m_SteamAPICall, out result) && s_results.Remove(call.m_SteamAPICall);
            }
        }
    }
}

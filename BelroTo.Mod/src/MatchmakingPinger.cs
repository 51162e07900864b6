/*
 * Fetches the matchmaking data-center list from the master server, pings every listed host five
 * times on background tasks, and hands back an average latency per data-center Id. StartPing
 * creates fresh result tables, starts one task per data center and registers Update to run on each
 * game frame. Update waits until every counter reaches 5, then stops its polling and passes the
 * averages to the stored callback. The fetched list and the averages are kept in static fields, so
 * UseOrFetch and UseOrFetchDataCenters can answer at once when they are already filled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal static class MatchmakingPinger
    {
        /// <summary>
        /// Callback that Update calls with the averages; each StartPing replaces it.
        /// </summary>
        private static Action<IDictionary<int, int>> _callbackAction;

        /// <summary>
        /// Attempts finished per data-center Id, counting failures as well as successes; Update
        /// waits for every value to reach 5.
        /// </summary>
        private static ConcurrentDictionary<int, int> _pingResultsCount;
        /// <summary>
        /// Successful ping times per Id; an Id whose list stays empty is reported as -1.
        /// </summary>
        private static Dictionary<int, List<int>> _pingResultsList;
        public static List<DataCenterDto> _dataCentersInfo;
        public static Dictionary<int, int> _serverPingLocations;

        private static void Update(float time)
        {
            try
            {
                // An InvalidOperationException raised while checking or averaging is caught below,
                // and the check simply runs again on the next frame.
                if (_pingResultsCount.All(pair => pair.Value == 5))
                {
                    // Example: pings of 20 and 30 with three failures give (int)25 = 25; five
                    // failures give -1.
                    var avgResults = _pingResultsList.ToDictionary(pair => pair.Key, pair => pair.Value.Count != 0 ? (int)pair.Value.Average() : -1);
                    // Passing false, paired with the true call in StartPing, ends the per-frame
                    // polling before the callback runs.
                    BattleEvent.GameFrameStarted(Update, false);
                    _callbackAction?.Invoke(avgResults);
                }
            }
            catch (InvalidOperationException)
            {
                Game.Message("ping was updated while checking values, skip this frame");
            }
        }

        public static void StartPing(List<DataCenterDto> pingAddresses, Action<IDictionary<int, int>> callback)
        {
            _callbackAction = callback;
            // Both tables are keyed by Id, so duplicate Ids in the input make ToDictionary throw
            // before any ping starts.
            var resultsList = pingAddresses.ToDictionary(dto => dto.Id, dto => new List<int>());
            var resultsCount = new ConcurrentDictionary<int, int>(pingAddresses.ToDictionary(dto => dto.Id, dto => 0));
            _pingResultsList = resultsList;
            _pingResultsCount = resultsCount;

            foreach (var pingAddress in pingAddresses)
            {
                // The tasks write to the local tables captured here, not the static fields, so a
                // later StartPing that replaces the fields does not receive writes from these
                // tasks.
                Task.Run(() =>
                {
                    for (var i = 0; i < 5; i++)
                    {
                        try
                        {
                            // The host is resolved on every attempt and only the first address is
                            // pinged, with 1000 as the timeout argument.
                            var res = Network.Ping(Dns.GetHostEntry(pingAddress.HostToPing).AddressList[0], 1000);

                            resultsList[pingAddress.Id].Add(res);
                            resultsCount[pingAddress.Id]++;
                        }
                        catch (Exception )
                        {
                            // A failed lookup or ping still counts as an attempt, so every counter
                            // can reach 5 and Update can finish.
                            resultsCount[pingAddress.Id]++;
                        }
                    }
                });
            }

            // Polling starts only after all tasks are launched.
            BattleEvent.GameFrameStarted(Update, true);
        }

        public static void CommenceFetch(Action onGotDataCenters, Action onFailed, Action onGotPingResults)
        {
            My.MasterServer.Get("api/Matchmaking/GetDataCentersToPing", typeof(List<DataCenterDto>), task =>
                {
                    if (task.Response.IsSuccessStatusCode)
                    {
                        _dataCentersInfo = (List<DataCenterDto>)task.Data;
                        // onGotDataCenters runs right after the pings are started, before any ping
                        // result exists.
                        StartPing(_dataCentersInfo, pingResult =>
                        {
                            // The averages are copied into a new dictionary that UseOrFetch later
                            // checks.
                            _serverPingLocations = new Dictionary<int, int>(pingResult);
                            onGotPingResults?.Invoke();
                        });
                        onGotDataCenters?.Invoke();
                    }
                    else
                    {
                        // On failure, an empty map replaces null but keeps earlier results.
                        if (_serverPingLocations == null)
                        { 
                            _serverPingLocations = new Dictionary<int, int>();
                        }
                        onFailed?.Invoke();
                    }
                });
        }

        public static void UseOrFetchDataCenters(Action onGotDataCenters)
        { 
            // A cached list is reused as is; no new pings are started.
            if (_dataCentersInfo != null)
            { 
                onGotDataCenters?.Invoke();
            }
            else
            { 
                // No failure or ping callback is passed, so a failed fetch reports nothing to the
                // caller.
                CommenceFetch(onGotDataCenters, null, null);
            }
        }

        public static void UseOrFetch(Action onGotDataCenters, Action onFailed, Action onGotPingResults)
        {
            // Both the list and the ping results must be present; otherwise everything is fetched
            // and pinged again.
            if (_dataCentersInfo != null && _serverPingLocations != null)
            {
                onGotDataCenters?.Invoke();
                onGotPingResults?.Invoke();
            }
            else
            {
                CommenceFetch(onGotDataCenters, onFailed, onGotPingResults);
            }
        }
    }
}

/*
 * Signs the player or dedicated server in to the configured master server with a Steam session
 * ticket and tracks the result on one shared instance. Authenticate marks the attempt in progress,
 * gets a ticket from the user or game-server API, sends it hex-encoded in a GET, and
 * OnGetAccountResponse cancels the ticket and records success or a failure reason. Every status
 * change raises AuthenticationChanged, whose subscribers read the properties for details. After
 * the first success in the process, a background job times requests to a fixed list of hosts and
 * reports the averages to the master server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using Game = BelroTo.Sdk.Internals.Game;

namespace BelroTo.Mod.Systems.Account
{
    class AccountSystem
    {
        private static EpicLogger Logger = new EpicLogger(typeof (AccountSystem));

        /// <summary>
        /// Created eagerly, and the private constructor blocks other instances, so every caller
        /// shares one authentication state.
        /// </summary>
        private static readonly AccountSystem _instance = new AccountSystem();

        /// <summary>
        /// Set on the first successful authentication and never cleared, so the ping job runs at
        /// most once per process even after later re-authentications.
        /// </summary>
        bool _tempPingAllDataCenterStarted;

        double _lastUpdateSent;

        public static AccountSystem Instance
        {
            get { return _instance; }
        }
        
        #region Auth

        /// <summary>
        /// Raised with no arguments on every status change, so handlers read AuthenticationStatus,
        /// AuthenticationFailedReason and the account properties themselves.
        /// </summary>
        public event AuthenticationChangedHandler AuthenticationChanged;

        private AccountSystem()
        {

        }

        public AuthenticationStatus AuthenticationStatus { get; private set; }
        public AuthenticationFailedReason AuthenticationFailedReason { get; private set; }
        public string AuthenticationFailedResponseData { get; private set; }

        public bool IsAuthenticated
        {
            get { return AuthenticationStatus == AuthenticationStatus.Authenticated; }
        }

        public bool IsAuthenticating {
            get { return AuthenticationStatus == AuthenticationStatus.InProgress; }
        }

        public ulong SteamId { get; private set; }

        public int AccountId { get; private set; }

        public string AccountName { get; private set; }

        /// <summary>
        /// If you need to make sure the call is here after calling Authenticate, hook onto the AuthenticationChanged and wait for result
        /// </summary>
        public void Authenticate()
        {
            // Quick check without the lock; the check inside the lock stops two concurrent callers
            // from both starting a request.
            if (IsAuthenticated || IsAuthenticating)
                return;

            lock (this)
            {
                if (AuthenticationStatus == AuthenticationStatus.InProgress)
                    return;

                AuthenticationStatus = AuthenticationStatus.InProgress;
                // The event fires inside the lock, so handlers see InProgress before any network
                // work starts.
                this.OnAuthenticationChanged();
            }

            if (string.IsNullOrWhiteSpace(ManualConfig.MyConfig.MasterAddress))
            {
                Logger.Error("Master server address not configured.");

                SteamId = Engine.SteamId;
                AccountName = Engine.SteamName;
                AuthenticationStatus = AuthenticationStatus.AuthenticationFailed;
                this.OnAuthenticationChanged();
                return;
            }

            var steamId = Engine.SteamId;
            var steamName = Engine.SteamName;
            
            // A 512-byte first attempt; the reported length decides whether a second, exact-size
            // attempt follows.
            var ticket = new byte[512];
            uint cbTicketLength = 0;
            
            if (Game.IsDedicatedServer)
            {
                _steamSessionTicket = Steamworks.SteamGameServer.GetAuthSessionTicket(ticket, ticket.Length, out cbTicketLength);
            }
            else
            {
                _steamSessionTicket = Steamworks.SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out cbTicketLength);    
            }

            // An invalid handle with a non-zero length is taken as a too-small buffer: a reported
            // length of 600 makes a new 600-byte array and repeats the same call.
            if (_steamSessionTicket == Steamworks.HAuthTicket.Invalid && cbTicketLength > 0)
            {
                ticket = new byte[cbTicketLength];
                if (Game.IsDedicatedServer)
                {
                    _steamSessionTicket = Steamworks.SteamGameServer.GetAuthSessionTicket(ticket, ticket.Length, out cbTicketLength);
                }
                else
                {
                    _steamSessionTicket = Steamworks.SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out cbTicketLength);    
                }
            }
            
            // Fails when the handle is still invalid or no bytes were written, after at most two
            // attempts.
            if (_steamSessionTicket == Steamworks.HAuthTicket.Invalid || cbTicketLength == 0)
            {
                AuthenticationFailedReason = AuthenticationFailedReason.CouldNotGetSteamSessionTicket;
                AuthenticationStatus = AuthenticationStatus.AuthenticationFailed;
                Logger.Error("Could not get steam session ticket");
                this.OnAuthenticationChanged();
                return;
            }
            
            // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and a 240-byte ticket
            // gives 480 characters, which is the capacity reserved here.
            var ticketString = new StringBuilder((int) cbTicketLength*2);
            for (int i = 0; i < cbTicketLength; i++)
                ticketString.AppendFormat("{0:x2}", ticket[i]);

            // The Steam name is escaped because it is free text; the hex ticket needs no escaping.
            // The request is asynchronous, so the outcome arrives only through
            // OnGetAccountResponse.
            My.MasterServer.Get(
                string.Format("api/account/Authenticate/{0}?name={1}&ticket={2}", steamId,Uri.EscapeDataString(steamName), ticketString),
                OnGetAccountResponse);
        }

        /// <summary>
        /// Holds the outstanding ticket between the request and its response so the callback can
        /// cancel it.
        /// </summary>
        private Steamworks.HAuthTicket _steamSessionTicket = Steamworks.HAuthTicket.Invalid;

        private void OnGetAccountResponse(MasterServer.ResponseToHttpTask task)
        {
            // The ticket is cancelled before the response is examined, so it is released on every
            // outcome, including failures.
            if (_steamSessionTicket != Steamworks.HAuthTicket.Invalid)
            {
                if (Game.IsDedicatedServer)
                {
                    Steamworks.SteamGameServer.CancelAuthTicket(_steamSessionTicket);
                }
                else
                {
                    Steamworks.SteamUser.CancelAuthTicket(_steamSessionTicket);    
                }
                _steamSessionTicket = Steamworks.HAuthTicket.Invalid;
            }

            // A missing task or response, with no status code to look at, is reported as Unknown.
            if (task == null
                || task.Response == null)
            {
                AuthenticationFailedReason = AuthenticationFailedReason.Unknown;
                AuthenticationStatus = AuthenticationStatus.AuthenticationFailed;
                OnAuthenticationChanged();
                return;
            }

            if (!task.Response.IsSuccessStatusCode)
            {
                if (task.Response.StatusCode == HttpStatusCode.RequestTimeout)
                    AuthenticationFailedReason = AuthenticationFailedReason.RequestTimeout;
                else
                {
                    AuthenticationFailedReason = AuthenticationFailedReason.RequestFailed;
                    AuthenticationFailedResponseData = task.Response.StatusCode.ToString();
                    if (task.Response.Content != null)
                    {
                        // Blocks the callback until the body is read, so the stored data has the
                        // form "Forbidden: <body>".
                        AuthenticationFailedResponseData += ": " + task.Response.Content.ReadAsStringAsync().Result;
                    }
                }

                AuthenticationStatus = AuthenticationStatus.AuthenticationFailed;
                OnAuthenticationChanged();
                return;
            }

            var responseString = task.Response.Content.ReadAsStringAsync().Result;

            AccountAuthenticateResponseDto response = null;

            try
            {
                response = JsonConvert.DeserializeObject<AccountAuthenticateResponseDto>(responseString);
            }
            catch
            {
                // Any body that cannot be parsed as the expected JSON, such as an HTML page, is
                // recorded as RequestBlocked.
                AuthenticationFailedReason = AuthenticationFailedReason.RequestBlocked;
                AuthenticationStatus = AuthenticationStatus.AuthenticationFailed;
                OnAuthenticationChanged();
                return;
            }

            SteamId = Engine.SteamId;
            AccountId = response.Id;
            AccountName = response.Name;
            // Later master-server requests use this token.
            My.MasterServer.AuthToken = response.AuthToken;
            
            // The status is set before the ping job starts and before the event, so handlers
            // already see Authenticated.
            AuthenticationStatus = AuthenticationStatus.Authenticated;

            if (!_tempPingAllDataCenterStarted)
            {
                _tempPingAllDataCenterStarted = true;

                var pinger = new TempPingAllDataCenters();

                // Ping is async void, so this task finishes at Ping's first await and the
                // measurements go on without holding up authentication.
                Task.Run(() => pinger.Ping());

            }

            OnAuthenticationChanged();
        }

        private void OnAuthenticationChanged()
        {
            // With no subscribers a status change is silent.
            if (AuthenticationChanged != null)
                AuthenticationChanged();
        }

        #endregion
    }

    /// <summary>
    /// Measures average response time to a fixed list of hosts and sends all results in one
    /// master-server request.
    /// </summary>
    class TempPingAllDataCenters
    {
        List<DataCenter> _items;
        public TempPingAllDataCenters()
        {
            _items = new List<DataCenter>() {
            new DataCenter("speedtestwe", "West Europe"),
            new DataCenter("speedtestsea", "Southeast Asia"),
            new DataCenter("speedtestea", "East Asia"),
            new DataCenter("speedtestnsus", "North Central US"),
            new DataCenter("speedtestne", "North Europe"),
            new DataCenter("speedtestscus", "South Central US"),
            new DataCenter("speedtestwus", "West US"),
            new DataCenter("speedtesteus", "East US"),
            new DataCenter("speedtestjpe", "Japan East"),
            new DataCenter("speedtestjpw", "Japan West"),
            new DataCenter("speedtestbs", "Brazil South"),
            new DataCenter("speedtestcus", "Central US"),
            new DataCenter("speedtesteus2", "East US 2"),
            new DataCenter("examplemel", "Australia Southeast"),
            new DataCenter("examplesyd", "Australia East"),
            new DataCenter("speedtestcac", "Canada Central"),
            new DataCenter("speedtestcae", "Canada East")
            };
        }

        /// <summary>
        /// Starts every measurement at once so the hosts are timed concurrently, waits for all of
        /// them, then sends the results.
        /// </summary>
        public async void Ping()
        {
            foreach (var e in _items)
                e.GetTask = GetWithTime(e);

            await Task.WhenAll(_items.Select(e => e.GetTask));

            // Produces entries like "West Europe=42,Southeast Asia=-1", where -1 marks a host that
            // failed.
            var allData = string.Join(",", _items.Select(e => $"{e.Name}={e.Ping}"));

            // No callback is passed, so the outcome of this report is not checked.
            My.MasterServer.Get($"/api/TempStuff/StorePingToAllDataCenters?data={allData}");
        }

        private async Task GetWithTime(DataCenter item)
        {
            var handler = new HttpClientHandler();
            // Requests go straight to each host instead of through a configured proxy, so the
            // proxy does not distort the timings.
            handler.UseProxy = false;
            using (HttpClient client = new HttpClient(handler))
            {
                try
                {
                    // One stopwatch is started and stopped around each request, so it sums only
                    // request time and leaves out the 500 ms pauses.
                    var stopWatch = new System.Diagnostics.Stopwatch();
                    for (int i = 0; i < 10; i++)
                    {
                        stopWatch.Start();
                        // The status code is not checked, so an error response still counts toward
                        // the timing.
                        var r = await client.GetAsync(item.Url);
                        stopWatch.Stop();
                        await Task.Delay(500);
                    }
                    // Integer average of the ten requests: a total of 437 ms gives 43.
                    item.Ping = stopWatch.ElapsedMilliseconds / 10;

                }
                catch
                {
                    // Any exception drops the timings already taken and marks the host with -1.
                    item.Ping = -1;
                }
            }
        }

        private class DataCenter
        {
            public DataCenter(string key, string name)
            {
                Key = key;
                Name = name;
                // Starts at -1, the same value a failed measurement leaves.
                Ping = -1;
            }

            public string Key { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Built from Key on every read, so each host's address differs only by that key.
            /// </summary>
            public string Url { get { return $"http://{Key}.blob.core.windows.net/cb.json"; } }

            public long Ping { get; set; }

            /// <summary>
            /// Set by Ping so it can await all measurements together.
            /// </summary>
            public Task GetTask { get; set; }
        }
    }
}

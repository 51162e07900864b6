/*
 * Sends HTTP GET and POST requests to a master server and delivers each response to a callback at
 * the end of a game frame. The constructor picks the address, builds the shared HttpClient and
 * starts a background worker. Get, Post and SerializeAndPost wrap their arguments in a TaskToSend,
 * which AddTask either queues for the worker or sends at once on the thread pool.
 * SendRequestToMasterServer performs the call, retries timeouts and pushes the callback with its
 * result onto _callbacks, which ExecuteResponseTasks drains each frame. PostSync and GetSyncString
 * instead block the caller and return directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using Steamworks;

namespace BelroTo.Mod.Utils
{
    class MasterServer
    {
        private static EpicLogger Logger = new EpicLogger(typeof(MasterServer));

        /// <summary>
        /// Describes one pending request. NeedSerializing says whether Data is still an object to
        /// turn into JSON or is already the body string. Retries counts the extra attempts left
        /// after a timeout.
        /// </summary>
        private class TaskToSend
        {
            public HttpMethod Method { get; set; }

            public string Path { get; set; }

            public object Data { get; set; }

            public bool NeedSerializing { get; set; }

            public Action<ResponseToHttpTask> Callback { get; set; }

            public int Retries { get; set; }

            public Type ExpectedResponseType { get; set; }

            public bool AsJson { get; set; }
        }

        /// <summary>
        /// Passed to callbacks. Data is filled only when the request named an expected response
        /// type and the status was a success.
        /// </summary>
        public class ResponseToHttpTask
        {
            public HttpResponseMessage Response { get; set; }

            public object Data { get; set; }
        }

        /// <summary>
        /// The three fixed addresses are chosen by build flavour. GetServerType compares against
        /// them to report which server is in use.
        /// </summary>
        private const string MasterServerAddress = "http://livemaster.gamenet.example";
        private const string NightlyServerAddress = "http://nightly.gamenet.example";
        private const string DevBranchServerAddress = "http://dev.gamenet.example";
        /// <summary>
        /// Created once in the constructor and shared by queued, async and sync requests. It stays
        /// null when no address is configured.
        /// </summary>
        private HttpClient _httpClient;
        private string _authToken;

        /// <summary>
        /// The setter removes the X-AUTH-TOKEN header before adding it, so every later request
        /// through the shared client carries exactly one token value.
        /// </summary>
        public string AuthToken
        {
            get
            {
                return _authToken;
            }
            set
            {
                _authToken = value;
                _httpClient.DefaultRequestHeaders.Remove("X-AUTH-TOKEN");
                _httpClient.DefaultRequestHeaders.Add("X-AUTH-TOKEN", value);
            }
        }

        /// <summary>
        /// Item1: server key
        /// Item2: nice name
        /// </summary>
        private List<Tuple<string, string>> knownRegionNames = new List<Tuple<string, string>>
        {
            new Tuple<string, string>("Default", "Select automatically"),
            new Tuple<string, string>("WestEU", "West Europe"),
            new Tuple<string, string>("WestNA", "North America (West)"),
            new Tuple<string, string>("EastNA", "North America (East)"),
            new Tuple<string, string>("SouthBR", "Brazil South"),
            new Tuple<string, string>("EastAS", "East Asia"),
            new Tuple<string, string>("SouthEastAS", "Southeast Asia"),
            new Tuple<string, string>("EastJP", "East Japan"),
            new Tuple<string, string>("EastAU", "East Australia"),
            new Tuple<string, string>("CentralNA", "North America (Central)"),
            new Tuple<string, string>("Custom", "Custom Region"),
        };
        /// <summary>
        /// The worker's Take blocks until a task arrives, so queued tasks are sent one at a time in
        /// the order they were added.
        /// </summary>
        private BlockingCollection<TaskToSend> _queuedTasks = new BlockingCollection<TaskToSend>();
        /// <summary>
        /// Filled from worker and thread-pool threads and emptied by ExecuteResponseTasks, so
        /// callbacks run from the frame-end event and not on the thread that sent the request.
        /// </summary>
        private ConcurrentQueue<Tuple<Action<ResponseToHttpTask>, ResponseToHttpTask>> _callbacks = new ConcurrentQueue<Tuple<Action<ResponseToHttpTask>, ResponseToHttpTask>>();
        /// <summary>
        /// Checked by the worker only between tasks.
        /// </summary>
        private bool _isRunning = true;


        /// <summary>
        /// A --master command-line value overrides the build-based choice. Otherwise the dev-branch
        /// flag wins over the nightly flag, and live is the fallback.
        /// </summary>
        public MasterServer()
        {
            string customMaster = Engine.GetCommandLine("--master");
            if (customMaster != null)
            {
                ManualConfig.MyConfig.MasterAddress = customMaster;
            }
            else
            {
                ManualConfig.MyConfig.MasterAddress = BelroTo.DevBranchBuild
                    ? DevBranchServerAddress
                    : (BelroTo.NightlyBuild
                    ? NightlyServerAddress
                    : MasterServerAddress);
            }

            string address = ManualConfig.MyConfig.MasterAddress;
            // With an empty address the constructor returns early: no HttpClient, no worker and no
            // frame subscription, so queued tasks are never sent.
            if (string.IsNullOrWhiteSpace(address))
            {
                _isRunning = false;
                Engine.Log(LogType.Debug, "Master server url not specified");
                return;
            }
            // The proxy is disabled and each request is limited to 30 seconds. A timeout surfaces
            // as an exception, which the send code turns into RequestTimeout.
            _httpClient = new HttpClient(new HttpClientHandler { UseProxy = false })
            {
                BaseAddress = new Uri(address),
                Timeout = TimeSpan.FromSeconds(30)
            };
            // Raises the process-wide connection limit, which affects every ServicePoint-based
            // connection and not just this client.
            ServicePointManager.DefaultConnectionLimit = 20;
            Task.Run(() =>
            {
                while (_isRunning)
                {
                    try
                    {
                        TaskToSend taskToComplete = _queuedTasks.Take();
                        this.SendRequestToMasterServer(taskToComplete);
                    }
                    catch (Exception ex)
                    {
                        // An exception from a send is not rethrown. It becomes a callback that
                        // prints the error in game at the next frame end, and the loop goes on to
                        // the next task.
                        _callbacks.Enqueue(new Tuple<Action<ResponseToHttpTask>, ResponseToHttpTask>((task) =>
                        {
                            Game.Message("Error in master server: " + ex, color: uint.MaxValue);
                        }, new ResponseToHttpTask()));
                    }
                }
            });
            // Subscribing here is what makes queued callbacks run. Without it, responses would
            // pile up in _callbacks.
            Game.FrameEnded += ExecuteResponseTasks;
        }

        public MyConfig.MasterServerType GetServerType()
        {
            // Compares the address exactly. Any other value, including a custom --master address,
            // is reported as Devbranch.
            if (ManualConfig.MyConfig.MasterAddress == MasterServerAddress)
                return MyConfig.MasterServerType.Live;

            if (ManualConfig.MyConfig.MasterAddress == NightlyServerAddress)
                return MyConfig.MasterServerType.Nightly;

            if (ManualConfig.MyConfig.MasterAddress == DevBranchServerAddress)
                return MyConfig.MasterServerType.Devbranch;

            return MyConfig.MasterServerType.Devbranch;
        }

        public void DebugQueue()
        {
            // Enumerating a BlockingCollection gives a snapshot of waiting tasks without removing
            // them. Tasks sent with async are never in it.
            foreach (var task in _queuedTasks)
            {
                Game.Message(task.Path, color: uint.MaxValue);
            }
        }

        public void Stop() => _isRunning = false;

        /// <summary>
        /// The time argument is ignored. Every callback queued so far is run in FIFO order on each
        /// frame end.
        /// </summary>
        private void ExecuteResponseTasks(float time)
        {
            Tuple<Action<ResponseToHttpTask>, ResponseToHttpTask> tuple;
            while (_callbacks.TryDequeue(out tuple))
                tuple.Item1.Invoke(tuple.Item2);
        }

        private void SendRequestToMasterServer(TaskToSend taskToComplete)
        {
            if (taskToComplete.Method == HttpMethod.Post)
            {
                // The serialized string is kept in data so that a retry can reuse it, and so that
                // it can be attached to the log on a 500.
                var data = taskToComplete.NeedSerializing ?
                    Newtonsoft.Json.JsonConvert.SerializeObject(taskToComplete.Data) :
                    (string)taskToComplete.Data;
                StringContent content;
                // Only AsJson sets a UTF-8 application/json content type. Otherwise StringContent
                // uses its own defaults.
                if (taskToComplete.AsJson)
                    content = new StringContent(data, Encoding.UTF8, "application/json");
                else
                    content = new StringContent(data);
                HttpResponseMessage responseMessage;
                try
                {
                    // Blocks this thread on .Result. Any failure, such as a timeout or a
                    // connection error, is mapped below to a RequestTimeout response so that it
                    // goes through the same retry path.
                    responseMessage = _httpClient.PostAsync(taskToComplete.Path, content).Result;
                }
                catch (Exception)
                {
                    responseMessage =
                        new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                }

                // Retries only on RequestTimeout. For example, Retries = 2 gives up to three
                // attempts, each made by a recursive call on the same thread. Other error statuses
                // go straight to the callback.
                if (responseMessage.StatusCode == HttpStatusCode.RequestTimeout
                    && taskToComplete.Retries != 0)
                {
                    // Stores the already-serialized body back into the task so the retry sends the
                    // same string without serializing it again.
                    if (taskToComplete.NeedSerializing)
                    {
                        taskToComplete.Data = data;
                        taskToComplete.NeedSerializing = false;
                    }
                    taskToComplete.Retries--;
                    this.SendRequestToMasterServer(taskToComplete);
                }
                else
                {
                    // A 500 is logged with the path and the request body, but the callback is
                    // still queued with that response.
                    if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        EpicLogController.Self.AddMessage($"Server status: {responseMessage.StatusCode} {taskToComplete.Path}", data);
                    }

                    // The response is read and parsed here, on the sending thread, before being
                    // queued. Only the callback itself waits for the frame end.
                    if (taskToComplete.Callback != null)
                        _callbacks.Enqueue(Tuple.Create(taskToComplete.Callback, CreateCallbackArgument(responseMessage, taskToComplete)));
                }
            }
            else if (taskToComplete.Method == HttpMethod.Get)
            {
                HttpResponseMessage responseMessage;
                try
                {
                    responseMessage = _httpClient.GetAsync(taskToComplete.Path).Result;
                }
                catch (Exception)
                {
                    responseMessage =
                        new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                }

                // GET follows the same timeout and retry rules as POST. There is no body to
                // preserve.
                if (responseMessage.StatusCode == HttpStatusCode.RequestTimeout
                    && taskToComplete.Retries != 0)
                {
                    taskToComplete.Retries--;
                    this.SendRequestToMasterServer(taskToComplete);
                }
                else
                {
                    // Unlike the POST branch, only the path and status are logged, because a GET
                    // has no body.
                    if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        EpicLogController.Self.AddMessage($"Server status: {responseMessage.StatusCode} {taskToComplete.Path}");
                    }

                    if (taskToComplete.Callback != null)
                        _callbacks.Enqueue(Tuple.Create(taskToComplete.Callback, CreateCallbackArgument(responseMessage, taskToComplete)));
                }
            }
            else
                throw new HttpRequestException(
                    "Unsupported http method: " + taskToComplete.Method);
        }

        private ResponseToHttpTask CreateCallbackArgument(
            HttpResponseMessage response, TaskToSend taskToSend)
        {
            var responseTask = new ResponseToHttpTask { Response = response };
            // The body is read only for success statuses with a requested type. A requested type
            // of string returns the raw text. Any other type is parsed as JSON with the listed
            // converters.
            if (taskToSend.ExpectedResponseType != null && response.IsSuccessStatusCode)
            {
                string data = response.Content.ReadAsStringAsync().Result;
                responseTask.Data = taskToSend.ExpectedResponseType == typeof(string) ?
                    data :
                    Newtonsoft.Json.JsonConvert.DeserializeObject(
                        data,
                        taskToSend.ExpectedResponseType,
                        AbstractGenericDtoConverter.BotOrderConverter,
                        AbstractGenericDtoConverter.PropLogicConverter,
                        AbstractGenericDtoConverter.EpicEventConverter,
                        AbstractGenericDtoConverter.EventConverter,
                        AbstractGenericDtoConverter.ArmyOrderConverter);
            }
            return responseTask;
        }

        /// <summary>
        /// async=true bypasses the queue. The request runs at once on the thread pool and may
        /// finish in any order relative to queued ones. The callback still arrives through
        /// _callbacks.
        /// </summary>
        private void AddTask(TaskToSend task, bool async)
        {
            if (async)
                Task.Run(() => this.SendRequestToMasterServer(task));
            else
                _queuedTasks.Add(task);
        }

        /// <summary>
        /// A GET without an expected type leaves Data null in the callback argument. Only Response
        /// is filled.
        /// </summary>
        public void Get(string path, Action<ResponseToHttpTask> action = null, int retries = 0, bool async = false)
        {
            AddTask(new TaskToSend
            {
                Method = HttpMethod.Get,
                Path = path,
                Retries = retries,
                Callback = action
            }, async);
        }

        public void Get(string path, Type expectedResponseType,
                Action<ResponseToHttpTask> action, int retries = 0, bool async = false)
        {
            AddTask(new TaskToSend
            {
                Method = HttpMethod.Get,
                Path = path,
                Retries = retries,
                Callback = action,
                ExpectedResponseType = expectedResponseType
            }, async);
        }

        /// <summary>
        /// Data is serialized on the sending thread, not when this method is called, so later
        /// changes to the object before sending are included.
        /// </summary>
        public void SerializeAndPost(string path, object data = null,
                            Action<ResponseToHttpTask> action = null,
                            Type type = null, bool async = false)
        {
            AddTask(new TaskToSend
            {
                Method = HttpMethod.Post,
                Path = path,
                NeedSerializing = true,
                Data = data,
                Callback = action,
                ExpectedResponseType = type,
                Retries = 0, // POST binds other agents so don't try again automatically
                AsJson = true // because we know we're sending JSON
            }, async);
        }

        /// <summary>
        /// Make req with no serializing
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <param name="action"></param>
        /// <param name="type"></param>
        /// <param name="async"></param>
        public void Post(string path, string data = "",
            Action<ResponseToHttpTask> action = null,
            Type type = null,
            bool asJson = false,
            bool async = false)
        {
            // Data is sent as given. The content type is JSON only when asJson is true.
            AddTask(new TaskToSend
            {
                Method = HttpMethod.Post,
                Path = path,
                NeedSerializing = false,
                Data = data,
                Callback = action,
                Retries = 0,
                ExpectedResponseType = type,
                AsJson = asJson
            }, async);
        }

        /// <summary>
        /// Blocks the caller until the response arrives. Any exception is shown in game and turned
        /// into a BadRequest response, so the caller always gets a response object.
        /// </summary>
        public HttpResponseMessage PostSync(string path, string data, bool asJson = false)
        {
            try
            {
                StringContent content;
                if (asJson)
                    content = new StringContent(data, Encoding.UTF8, "application/json");
                else
                    content = new StringContent(data);
                return _httpClient.PostAsync(path, content).Result;
            }
            catch (Exception ex)
            {
                Game.Message("Exception!!!: " + ex, color: uint.MaxValue);
                Game.Message("Couldn't write to master server because of " + ex, color: uint.MaxValue);
            }

            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Retries only when the request throws, not on error statuses. Each retry is a recursive
        /// call with one fewer retry. The body is returned whatever the status. Null is returned
        /// once all retries have failed.
        /// </summary>
        public string GetSyncString(string path,
            Action<HttpResponseMessage> handler = null,
            int retries = 0)
        {
            HttpResponseMessage response;
            try
            {
                response = _httpClient.GetAsync(path).Result;
            }
            catch (Exception ex)
            {
                if (retries > 0)
                    return this.GetSyncString(path, handler, retries = retries - 1);
                else
                {
                    Game.Message("Couldn't write to master server because of " + ex, color: uint.MaxValue);
                    return null;
                }
            }
            // The handler sees the response before its body is read and returned.
            if (handler != null)
                handler.Invoke(response);
            return response.Content.ReadAsStringAsync().Result;
        }

        // Is there any chance that we are passed region code from different datacenter? For example
        // we're currently connected to EastNA (it's our master server datacenter) and creating a project in WestEU.
        // In that case we'll get nice display name from the wrong datacenter's list of regions..
        // A: ***CURRENTLY WE CANNOT PLAY OVER THE INTERNET FROM 2 DIFFERENT DATACENTERS, SO THIS
        // CASE SHOULD NEVER OCCUR***
        // And if it could, we should've provided some additional information about the
        // datacenter a system is currently connected (so we can distinguish between two datacenters
        // region's with same name)
        public string GetRegionNameForDisplay(string dataCenterName)
        {
            var region = this.knownRegionNames
                .FirstOrDefault(r => r.Item1 == dataCenterName);
            // Falls back to the key itself when it is unknown, so an unlisted region still shows
            // something.
            return region?.Item2 ?? dataCenterName;
        }

        public string GetDataCenterNameFromRegionDisplay(string regionDisplayName, string defaultIfNotFound = "")
        {
            var region = this.knownRegionNames
                .FirstOrDefault(r => r.Item2 == regionDisplayName);
            // Reverse lookup by display name. An unknown name returns defaultIfNotFound, which is
            // an empty string unless the caller passes a value.
            return region?.Item1 ?? defaultIfNotFound;
        }

        /// <summary>
        /// Returns first pair where passed datacenterName matches the server key of a datacenter:
        /// server key, displayName
        /// </summary>
        /// <param name="dataCenterName"></param>
        /// <returns></returns>
        public Tuple<string, string> GetRegionNameMapping(string dataCenterName)
        {
            var matchingTuple = this.knownRegionNames
                .FirstOrDefault(r => r.Item1 == dataCenterName);
            // When the key is unknown, the name is used as both key and display name, so callers
            // never get null.
            return matchingTuple ?? new Tuple<string, string>(dataCenterName, dataCenterName);
        }
    }
}

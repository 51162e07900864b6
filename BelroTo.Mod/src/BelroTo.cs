/*
 * Boots the mod and moves the player between servers. Init sets the invariant culture, reads
 * build-channel and command-line flags, loads configs, posts a launch analytics event, and hooks
 * engine, network and world events. A server switch runs from SwitchServer through the matchmaking
 * queue, which ServerSwitchUpdater polls, to ConnectToServer, then StartClientForGameMode, then a
 * frame countdown in DelayStartMultiplayerClient, and finally StartMultiplayerClient.
 * Network_Disconnected then picks the next step: a delayed reconnect via CheckReconnect, the next
 * event, the lobby, the strategic map or the barracks. Static fields such as
 * CurrentConnectionString, NumConnectionAttempts, LastConnectedDataCenterID and
 * MapLoader.SuppressUnload carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Steamworks;
using ModLogger = BelroTo.Sdk.Logging.EpicLogger;
using ServerType = BelroTo.Common.ServerType;

namespace BelroTo.Mod
{
    /// <summary>
    /// Has only static members, so every field here is shared by all engine, network and web
    /// callbacks that run across frames.
    /// </summary>
    internal class BelroTo
    {
        public const bool DebugMode = false;
        /// <summary>
        /// Written to only by Engine_UnhandledException in this class.
        /// </summary>
        private static ModLogger Logger = new ModLogger(typeof(BelroTo));
        public static Sdk.Logging.EpicLogController LogController;
        /// <summary>
        /// The active game mode. QuestEvents and the join-event lookup in Network_Disconnected
        /// allow it to be null, but most handlers here dereference it directly, so it must be set
        /// before network events arrive.
        /// </summary>
        public static Gamemode Game;

        public static ClientStatisticsCollector ClientStatistics;
        public static bool FakePlayer;
        public static bool HiddenWindow;
        public static int FrameNumber;
        public static int Port = 0;
        /// <summary>
        /// Set only when a connection string has a fourth field; a shorter string leaves the
        /// previous value in place.
        /// </summary>
        public static string ConnectedServerDataCenterName = null;
        /// <summary>
        /// Engine.Time when a reconnect was scheduled. CheckReconnect waits until 10 seconds past
        /// it.
        /// </summary>
        private static double _disconnectTime = 0;
        /// <summary>
        /// Holds "host:port[:mode[:dataCenter]]" as passed to ConnectToServer.
        /// DelayStartMultiplayerClient splits it again when it connects, and CheckReconnect reuses
        /// it.
        /// </summary>
        public static string CurrentConnectionString = null;
        /// <summary>
        /// Kind and text of the last failure, set by queue and disconnect paths for UI to show. In
        /// this class it is cleared only before entering the strategic map.
        /// </summary>
        public static Tuple<NetworkError, string> LastNetworkDisconnectedError = null;

        private static Dictionary<string, Exception> _uniqueExceptions = new Dictionary<string, Exception>();
        /// <summary>
        /// Set in Init from --nightly or from a Steam beta branch named "nightly"; DevBranchBuild
        /// likewise comes from a branch named "devbranch".
        /// </summary>
        public static bool NightlyBuild = false;
        public static bool DevBranchBuild = false;

        /// <summary>
        /// Relative, Windows-style path. GetDataPath and GetMapPath swap its backslashes for the
        /// platform separator.
        /// </summary>
        public static readonly string ModFolder = @"Mods\BelroTo\";
        public static readonly string DataFolder = Path.Combine(ModFolder, "Data" + @"\");
        public static readonly string MapFolder = Path.Combine(ModFolder, "Maps" + @"\");
        public static readonly string EpicDll = Path.Combine(ModFolder, @"Bin\BelroTo.EpicClient.dll").Replace('\\', Path.DirectorySeparatorChar);

        /// <summary>
        /// These three targets sit under the user directory and are what DownloadEpicDll writes.
        /// GetUserDataPath does not convert separators.
        /// </summary>
        public static readonly string EpicDllNew = GetUserDataPath(@"Epic\BelroTo.EpicClient.dll");
        public static readonly string EpicMdbNew = GetUserDataPath(@"Epic\BelroTo.EpicClient.dll.mdb");
        public static readonly string EpicPdbNew = GetUserDataPath(@"Epic\BelroTo.EpicClient.pdb");

        public static bool Verbose = false;
        /// <summary>
        /// Reset in StartMultiplayerClient and set in Network_Connected. A ConnectionLost that
        /// arrives while it is still false counts as a drop before the handshake and is retried.
        /// </summary>
        private static bool NetConnectedReceived = false;
        /// <summary>
        /// Retry count carried through ConnectToServer. Network_Disconnected stops pre-handshake
        /// retries once it reaches 10.
        /// </summary>
        private static int NumConnectionAttempts = 0;
        /// <summary>
        /// -1 means no data center is known. SwitchServer stores the id it was given, and
        /// BackToLobby tries to resolve one from pings or region preference.
        /// </summary>
        public static int LastConnectedDataCenterID = -1;

        /// <summary>
        /// The same list is passed to both Network.Connect and Network.Host.
        /// </summary>
        private static readonly string[] __checkedFiles = new string[]
        {
            @"Mods\BelroTo\Bin\BelroTo.Common.dll" ,
            @"Mods\BelroTo\Bin\BelroTo.Mod.dll" ,
            @"Mods\BelroTo\Bin\BelroTo.Sdk.dll" ,
        };

        /// <summary>
        /// Event id passed to ConnectToServer, -1 for none. CheckReconnect reuses it so a reconnect
        /// rejoins the same event.
        /// </summary>
        public static long MostRecentJoinedEvent = -1;

        public static QuestEventHandler QuestEvents
        {
            // Null when no mode is active or the mode has no Battlegrounds controller.
            get { return Game?.BattlegroundsServerController?.QuestEvents; }
        }

        /// <summary>
        /// All three gzip files are downloaded into memory before any is written. A failing
        /// DownloadData throws before a file on disk is touched, so a partial set is never written.
        /// Each remote name is the local file name plus ".gz".
        /// </summary>
        private static void DownloadEpicDll()
        {
            // Proxy = null makes the WebClient skip proxy detection and connect directly.
            WebClient client = new WebClient { Proxy = null };

            string dllPath = Path.GetDirectoryName(EpicDllNew);
            if (!Directory.Exists(dllPath))
            {
                Directory.CreateDirectory(dllPath);
            }
            var pathes = new[]
            {
                EpicDllNew, EpicMdbNew, EpicPdbNew
            };
            // Keyed by target path. The three paths differ, so Add never meets a duplicate key.
            Dictionary<string, byte[]> _downloadedFiles = new Dictionary<string, byte[]>();
            foreach (var fileToLoad in pathes)
            {
                _downloadedFiles.Add(fileToLoad, client.DownloadData($@"http://downloads.example/{Path.GetFileName(fileToLoad)}.gz"));
            }
            foreach (var file in _downloadedFiles)
            {
                using (MemoryStream stream = new MemoryStream(file.Value))
                {
                    using (GZipInputStream gStream = new GZipInputStream(stream))
                    {
                        // FileMode.Create truncates an existing file, so each download fully
                        // replaces the previous copy.
                        using (var fileStream = File.Open(file.Key, FileMode.Create))
                        { 
                            gStream.CopyTo(fileStream);
                            fileStream.Close();
                        }
                        gStream.Close();
                    }
                    stream.Close();
                }
            }
        }


        /// <summary>
        /// Order matters: culture is fixed before any parsing or formatting, flags are read before
        /// configs load, and the network and world handlers are hooked before the main menu starts.
        /// </summary>
        public static void Init()
        {
            // Sets both the defaults for new threads and the current thread, so a value such as
            // 1.5 formats and parses with a dot whatever the user's locale.
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

            NightlyBuild = Engine.GetCommandLine("--nightly") != null;
            // An explicit --nightly wins. Passing --live or --master skips beta detection, so both
            // flags stay false.
            if (!NightlyBuild && Engine.GetCommandLine("--live") == null && Engine.GetCommandLine("--master") == null)
            {
                // detect if this is nightly or dev branch
                string betaName;
                // A dedicated server has to ask through the game-server Steam interface. 256 is
                // the buffer size for the branch name, and the call returns false when no beta
                // branch is active.
                if (
                    (Sdk.Internals.Game.IsDedicatedServer
                        ? SteamGameServerApps.GetCurrentBetaName(out betaName, 256)
                        : SteamApps.GetCurrentBetaName(out betaName, 256)))
                {
                    // Any other branch name leaves both flags false.
                    if (betaName == "nightly")
                        NightlyBuild = true;
                    if (betaName == "devbranch")
                        DevBranchBuild = true;
                }
            }

            // The handler logs and shows the error but leaves `handled` unchanged.
            Engine.UnhandledException += Engine_UnhandledException;
            Verbose = Engine.GetCommandLine("--verbose") != null;
            FakePlayer = Engine.GetCommandLine("--fakePlayer") != null;
            HiddenWindow = Engine.GetCommandLine("--hidden") != null;
            Sdk.Internals.Game.Message("Command line: " + Engine.GetCommandLine(), Color.White.ToUnsignedInteger());
            ManualConfig.LoadConfig();
            MappedInputConfig.LoadConfig();
            VoiceCommandsInputConfig.LoadConfig();
            EmoteCommandInputConfig.LoadConfig();
            ModelExplosionData.Init();
            Profile.Message("BelroTo init!!!");

            // Created once and saved, so later launches report the same id. It is the current UTC
            // file time plus a random non-negative int, written as a decimal string.
            if (string.IsNullOrEmpty(ManualConfig.MyConfig.TrackingID))
            {
                ManualConfig.MyConfig.TrackingID = (DateTime.UtcNow.ToFileTime() + new Random().Next()).ToString();
                ManualConfig.SaveConfig();
            }
            // Proxy use is turned off so the request goes straight to the analytics host.
            var httpClient = new HttpClient(new HttpClientHandler { UseProxy = false })
            {
                BaseAddress = new Uri("http://www.google-analytics.com")
            };

            // Form-style key=value pairs. Only the tracking id is URL-encoded, and the event
            // action tells server launches from client launches.
            var content = new StringContent(
                "v=1" +
                "&tid=UA-XXXXXXXXX-X" +
                $"&cid=" + WebUtility.UrlEncode(ManualConfig.MyConfig.TrackingID) +
                $"&t=event" +
                $"&ec=launch" +
                $"&ea=" + (Sdk.Internals.Game.IsDedicatedServer ? "server" : "client"));

            // Not awaited: the launch continues at once, and the response or any failure is
            // ignored.
            httpClient.PostAsync("/collect", content);

            SoundSystem.Initialize();
            Engine.ConsoleCommand += ConsoleCommand.Engine_ConsoleCommand;
            // The main-menu mode is set before the network handlers are attached, so Game is
            // non-null when they first fire.
            Gamemode.SetGamemode("mainmenu", false);

            // Server events serve hosting and dedicated servers; the Client events below drive the
            // connect and disconnect flow of this class.
            Sdk.Internals.Network.Server.PlayerConnected += OnPlayerConnected;
            Sdk.Internals.Network.Server.PlayerSynced += OnPlayerSync;
            Sdk.Internals.Network.Client.Connected += Network_Connected;
            Sdk.Internals.Network.Client.Disconnected += Network_Disconnected;
            Sdk.Internals.Network.Client.Synced += OnClientSynced;

            LogController = new Sdk.Logging.EpicLogController();

            // Every spawned agent gets a query filter for its movement and a dynamic capsule body.
            // Both use the same value agent.Id + 1, so agent 0 gets 1 in each.
            World.AgentSpawned += delegate (Sdk.Internals.Agent agent)
            {
                agent.MovementPhysicsFilter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain, PhysicsQueryFlags.None, (uint)(agent.Id + 1));

                var shape = new Sdk.Internals.Shape(new CapsuleGeometry(0.4f, new Vector3(0, 0, 0.4f), new Vector3(0, 0, 0.9f)), true, true);
                var body = new Body();
                body.AddPart(shape, Sdk.Internals.Assets.Get<PhysicsMaterial>("/core/default"));
                // The body must be finalised before it is attached to the entity.
                body.EndUpdate(BodyUpdateFlags.Default);

                agent.Entity.AddBodyInstance(body, Transform.Identity, EntityBodyPhysicsMode.Dynamic,
                    PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Agent, (uint)(agent.Id + 1)));
                // Commits the new body instance and transform in one update.
                agent.Entity.EndUpdate(EntityUpdateFlags.AddRemoveBodyInstance | EntityUpdateFlags.Transform);
            };

            World.AgentRemoved += delegate (Sdk.Internals.Agent agent)
            {
                if (agent.Entity != null)
                {
                    // Detaches the mod's data from the entity when the agent leaves the world.
                    agent.Entity.UserData = null;
                }
            };

            // Runs three steps per prop: client-side collision for invisible walls, night lighting
            // or fireplane removal, and then resetting the physics interactions of every body.
            World.PropSpawned += delegate (Sdk.Internals.Prop prop)
            {
                if (Helper.Name(prop).Contains("invisible_wall"))
                {
                    // Only clients build these bodies. The box uses half the bounding size as its
                    // extents around the bounding centre; for example, bounds of size (4,2,6) give
                    // half-extents (2,1,3).
                    if (Sdk.Internals.Network.Network.IsClient)
                    {
                        var bounds = prop.Entity.BoundingVolume;
                        Sdk.Internals.Shape shape = new Sdk.Internals.Shape(new BoxGeometry(bounds.Size / 2, bounds.Center), true, true);
                        var body = new Body();
                        body.AddPart(shape, Sdk.Internals.Assets.Get<PhysicsMaterial>("/core/default"));
                        prop.Entity.AddBodyInstance(body, Transform.Identity, EntityBodyPhysicsMode.Static,
                            PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Objects));
                    }
                }

                // Runs on clients, or while the map editor is the active mode, since MapEditor is
                // null otherwise.
                if (Sdk.Internals.Network.Network.IsClient || MapEditor != null)
                {
                    int fireplaneToRemove = -1;
                    for (int j = 0; j < prop.Entity.ModelInstanceCount; j++)
                    {
                        var model = prop.Entity.GetModelInstanceModel(j);
                        // Outside the night variant, no lights are added. The index of a fireplane
                        // model is recorded instead; if there are several, the last one found is
                        // kept.
                        if (SuperKludge.DayNightVariant != @"_nightscene")
                        {
                            if (model.Path.Contains("fireplane_01"))
                            {
                                fireplaneToRemove = j;
                            }
                            continue;
                        }
                        if (model.Path.Contains("point_light") || model.Path.Contains("fireplane_01"))
                        {
                            // Props whose name contains "point_light_2x" get a falloff range of
                            // 20, all others 10.
                            float range = Helper.Name(prop).Contains("point_light_2x") ? 20f : 10f;

                            var light = new Sdk.Internals.Light()
                            {
                                Type = LightType.PointLight,
                                Falloff = new Vector2(1.0f, range),
                            };

                            var entity = prop.Entity;
                            entity.AddLightInstance(light, prop.Entity.GetModelInstanceTransform(j), new Rgb(255, 100, 100).ToVector4());
                            entity.EndUpdate(EntityUpdateFlags.AddRemoveLightInstance);
                        }
                    }
                    // Removal waits until after the loop so the indexes stay valid during
                    // iteration, and at most one model instance is removed.
                    if (fireplaneToRemove >= 0)
                    {
                        prop.Entity.RemoveModelInstance(fireplaneToRemove);
                    }
                }

                // Every body, including an invisible-wall box added above, gets the Objects
                // interaction set; the EndUpdate after the loop commits them together.
                for (int i = 0; i < prop.Entity.BodyInstanceCount; i++)
                {
                    prop.Entity.SetBodyInstancePhysicsInteractions(i, PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Objects));
                }
                prop.Entity.EndUpdate(EntityUpdateFlags.AddRemoveBodyInstance | EntityUpdateFlags.Transform);
            };

            // commandline "autoexec" option
            Sdk.Internals.Game.FrameEnded += AutoExec;

            // Only a windowed client gets the exit hotkey, Steam, account login, statistics and
            // the main menu.
            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                Sdk.Internals.Game.FrameStarted += CheckExitGame;

                SteamHelper.Init();
                My.Account.Authenticate();
                ClientStatistics = new ClientStatisticsCollector();

                if (!BelroTo.HiddenWindow)
                {
                    My.MainMenu.Init();
                }

                var lobbyCmdLineParam = Engine.GetCommandLine("+connect_lobby");
                if (lobbyCmdLineParam != null)
                {
                    // The value must be a numeric Steam id; ulong.Parse throws on any other text.
                    SteamHelper.OnLobbyJoinRequested(new CSteamID(ulong.Parse(lobbyCmdLineParam)));
                }
            }
        }


        /// <summary>
        /// Resolves the --autoexec path against the working directory. A missing file is skipped
        /// without a message; otherwise each line, including blank ones, is echoed and then run as
        /// a console command, in file order.
        /// </summary>
        private static void AutoExec(float frameTime)
        {
            Sdk.Internals.Game.FrameEnded -= AutoExec;
            string autoExecFile = Engine.GetCommandLine("--autoexec");
            if (autoExecFile == null)
                return;
            autoExecFile = Path.GetFullPath(autoExecFile);
            if (File.Exists(autoExecFile))
            {
                Sdk.Internals.Game.Message("Executing " + autoExecFile, Color.White.ToUnsignedInteger());
                var lines = File.ReadAllLines(autoExecFile);
                foreach (var line in lines)
                {
                    Sdk.Internals.Game.Message(line, Color.White.ToUnsignedInteger());
                    ConsoleCommand.Engine_ConsoleCommand(line);
                }
            }
        }

        public static void CheckExitGame(float frameTime)
        {
            // Both keys must be held at the moment a frame starts.
            if (Input.KeyDown(KeyCode.ALT) && Input.KeyDown(KeyCode.F4))
            {
                Exit();
            }
        }

        public static void Exit()
        {
            Engine.Exit();
        }

        public static void NotImplemented(string message = null)
        {
        }

        /// <summary>
        /// Stops any connection first, so the battle starts locally with no network session.
        /// </summary>
        public static void StartSingleplayer(string map)
        {
            Sdk.Internals.Game.Message("Stop network(singleplayer)", uint.MaxValue);
            Sdk.Internals.Network.Network.Stop();
            BattleEvent.Start(map);
        }

        /// <summary>
        /// Connect is called synchronously up to five times, with no pause between tries. The loop
        /// stops early on OK or on any version mismatch, which retrying cannot fix. For example,
        /// five ConnectionFailed results take retries from 5 down to 0 and break after the fifth
        /// call.
        /// </summary>
        public static void StartMultiplayerClient(string ip, int port)
        {
            Sdk.Internals.Game.Message("Stopping network before connecting", Color.White.ToUnsignedInteger());
            Sdk.Internals.Network.Network.Stop();

            Sdk.Internals.Game.Message("Actually connecting to " + ip, Color.White.ToUnsignedInteger());
            var error = NetworkError.ConnectionFailed;
            int retries = 5;
            NetConnectedReceived = false;
            while (error != NetworkError.OK && error != NetworkError.VersionMismatchClient && error != NetworkError.VersionMismatchServer && error != NetworkError.VersionMismatchNightlyClient)
            {
                error = Sdk.Internals.Network.Network.Connect(ip, port, "", "", __checkedFiles);
                if (error != NetworkError.OK)
                {
                    Sdk.Internals.Game.Message("Failed to connect to server: " + error, Color.White.ToUnsignedInteger());
                }
                retries--;
                if (retries == 0)
                {
                    break;
                }
            }
            // A failure is routed through Network_Disconnected as if a live connection had
            // dropped. The same retry and fallback choices then apply, now with the map allowed to
            // unload.
            if (error != NetworkError.OK)
            {
                MapLoader.SuppressUnload = false;
                Network_Disconnected(error, "Failed to connect to server");
            }
            else
            {
                // When the current map was kept, its old agents and props are cleared so the new
                // server's objects replace them.
                if (MapLoader.SuppressUnload)
                {
                    ClearAgentsAndProps();
                }
                Sdk.Internals.Game.Message("Connect succeeded", Color.White.ToUnsignedInteger());
            }
        }

        /// <summary>
        /// Entities are gathered before World clears its lists, because those lists are empty
        /// afterwards. With clearProps false, props and their entities stay, which is what a server
        /// reusing its map needs.
        /// </summary>
        public static void ClearAgentsAndProps(bool clearProps = true)
        {
            var ents = World.Agents.Select(a => a.Entity).ToList();
            if (clearProps)
            {
                ents.AddRange(World.Props.Select(a => a.Entity));
            }
            World.ClearAgents();
            if (clearProps)
            {
                World.ClearProps();
            }
            ents.ForEach(r => SuperKludge.RemoveEntity(r));
        }

        /// <summary>
        /// When the map is kept, EndCurrentNetworkGameMode(true) stops the network without firing
        /// the disconnect handler. After hosting, only agents are cleared and SuppressUnload is
        /// reset.
        /// </summary>
        public static void StartMultiplayerServer(int port, string map)
        {
            Sdk.Internals.Game.Message("Stop network(multiplayer server)", Color.White.ToUnsignedInteger());
            if (MapLoader.SuppressUnload)
            {
                EndCurrentNetworkGameMode(true);
            }
            else
            {
                Sdk.Internals.Network.Network.Stop();
            }
            // Hosts with the same checked-file list that clients send when connecting.
            var err = Sdk.Internals.Network.Network.Host(port, "", "skip_check", __checkedFiles);
            if (err == NetworkError.OK)
            {
                Sdk.Internals.Game.Message("Starting server", Color.White.ToUnsignedInteger());
                BattleEvent.Start(map);
                if (MapLoader.SuppressUnload)
                {
                    ClearAgentsAndProps(false);
                    MapLoader.SuppressUnload = false;
                }
            }
            else
            {
                Sdk.Internals.Game.Message("Failed to start server, error: " + err, Color.White.ToUnsignedInteger());
                // A hosting failure goes through the same disconnect handling as a client drop.
                Network_Disconnected(err, "Failed to start server");
            }
        }

        /// <summary>
        /// Stops the network and, on clients, runs the mode's client cleanup, so Game must be set.
        /// The world is cleared, and the window closed, only when the map is not being kept.
        /// </summary>
        public static void End(bool stayOnLoadingScreen = false)
        {
            Sdk.Internals.Game.Message("Stop network(END)", Color.White.ToUnsignedInteger());
            Sdk.Internals.Network.Network.Stop();
            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                Game.ClientCleanupOnQuit();
            }
            if (!MapLoader.SuppressUnload)
            {
                World.Clear();
                if (!Sdk.Internals.Game.IsDedicatedServer && !HiddenWindow)
                    World.Window.Close();
            }

            BattleEvent.End();
        }

        /// <summary>
        /// On Windows, GetDataPath("x.json") gives "Mods\BelroTo\Data\x.json"; on other platforms
        /// the backslashes become the platform separator.
        /// </summary>
        public static string GetDataPath(string path) { return Path.Combine(DataFolder, path).Replace('\\', Path.DirectorySeparatorChar); }
        public static string GetUserDataPath(string path) { return Path.Combine(Sdk.Internals.Game.UserDirectoryPath, path); }
        public static string GetMapPath(string path) { return Path.Combine(MapFolder, path).Replace('\\', Path.DirectorySeparatorChar); }

        /// <summary>
        /// Parses "host:port[:mode[:dataCenter]]"; for example, "host:7777:Lobby:eu" gives port
        /// 7777, mode Lobby and data center eu. A missing port field throws
        /// IndexOutOfRangeException, and a non-numeric one throws FormatException.
        /// </summary>
        public static void ConnectToServer(string hostPortMode, int reconnectAttempt = 0, long eventID = -1)
        {
            MostRecentJoinedEvent = eventID;

            var args = hostPortMode.Split(':');
            var host = args[0];
            var port = int.Parse(args[1]);
            var modeName = "";

            if (args.Length > 2)
            {
                modeName = args[2];
            }
            if (args.Length > 3)
            {
                ConnectedServerDataCenterName = args[3];
            }

            Sdk.Internals.Game.Message($"Trying to connect to server {hostPortMode} attempt number {reconnectAttempt} mode {modeName}", Color.White.ToUnsignedInteger());
            CurrentConnectionString = hostPortMode;
            NumConnectionAttempts = reconnectAttempt;
            // With a mode in the string, the client starts at once. Otherwise the master server is
            // asked for the server's parameters, and the name of the returned Type becomes the
            // mode.
            if (!string.IsNullOrEmpty(modeName))
            {
                StartClientForGameMode(modeName);
            }
            else
            {
                My.MasterServer.Get($"api/BattlegroundsServers/GetCurrentServerParams?host={host}&port={port}", typeof(string), task =>
                {
                    if (task.Response.IsSuccessStatusCode)
                    {
                        // Result blocks the callback until the body is read. On a failed request
                        // modeName stays empty, and the main loading screen is used.
                        var responseContent = task.Response.Content.ReadAsStringAsync().Result;
                        var response = JsonConvert.DeserializeObject<ServerInitResponseDto>(responseContent);
                        modeName = response.Type.ToString();
                    }
                    StartClientForGameMode(modeName);
                });
            }
        }

        /// <summary>
        /// Frames left before the client connects; values above zero mean a start is pending.
        /// </summary>
        private static int clientStartDelay = 0;

        /// <summary>
        /// Chooses a loading screen by mode name, which must match exactly, and starts an 8-frame
        /// countdown. When the map is kept, no loading screen is shown and the countdown is 5
        /// frames. With 8, End runs on the fourth frame and the connect on the eighth; with 5, End
        /// runs on the first frame and the connect on the fifth.
        /// </summary>
        private static void StartClientForGameMode(string modeName)
        {
            Sdk.Internals.Game.Message("StartClientForGameMode: show loading screen", Color.White.ToUnsignedInteger());
            if (!MapLoader.SuppressUnload)
            {
                if (modeName == "SequentialBattle")
                {
                    My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenConquest");
                }
                else if (modeName == "Raid")
                {
                    My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenRaidCastleSiege");
                }
                else if (modeName == "Lobby" || modeName == "Arena" || modeName == "Waves" || modeName == "Tutorial")
                {
                    My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenLobby");
                }
                else
                {
                    My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenMain");
                }
                clientStartDelay = 8;
            }
            else
            {
                clientStartDelay = 5;
            }
            Sdk.Internals.Game.FrameStarted += DelayStartMultiplayerClient;
        }

        public static bool MultiplayerClientStarting()
        {
            return clientStartDelay > 0;
        }

        /// <summary>
        /// Ticks once per frame start. It ends the current mode when the count reaches 4, and
        /// connects and unsubscribes itself at 0.
        /// </summary>
        private static void DelayStartMultiplayerClient(float time)
        {
            if (!MapLoader.SuppressUnload)
            {
                My.MainMenu.UpdateLoadingScreen();
            }
            clientStartDelay--;
            if (clientStartDelay == 4)
            {
                Sdk.Internals.Game.Message("DelayStartMultiplayerClient: ending game mode", Color.White.ToUnsignedInteger());
                // The old mode is torn down before the connect, and the loading screen is redrawn
                // afterwards while the map is being unloaded.
                End(true);
                if (!MapLoader.SuppressUnload)
                {
                    My.MainMenu.UpdateLoadingScreen();
                }
            }
            else if (clientStartDelay == 0)
            {
                Sdk.Internals.Game.Message("DelayStartMultiplayerClient: done", Color.White.ToUnsignedInteger());
                Sdk.Internals.Game.FrameStarted -= DelayStartMultiplayerClient;
                // The string is read at connect time, so the most recent ConnectToServer call
                // decides the target.
                var args = CurrentConnectionString.Split(':');
                var host = args[0];
                var port = int.Parse(args[1]);

                Sdk.Internals.Game.Message("Starting multiplayer client", Color.White.ToUnsignedInteger());
                StartMultiplayerClient(host, port);
            }
        }

        private static void Engine_UnhandledException(Exception e, ref bool handled)
        {
            Logger.Error(e.ToString());
            // Logs the full exception text and shows only its message on screen.
            DebugMessage.AddAsync(e.Message, GuiColor.Orange);
        }

        private static void Network_Connected()
        {
            Sdk.Internals.Game.Message("Client connected", Color.White.ToUnsignedInteger());
            // Marks the handshake as done, so a later ConnectionLost is no longer treated as a
            // pre-connect drop and retried.
            NetConnectedReceived = true;
            Game.NetMsg.Init();
        }

        /// <summary>
        /// SuppressUnload is set first because End, StartMultiplayerClient and
        /// StartClientForGameMode read it later. The disconnect handler is detached around Stop so
        /// this deliberate stop does not start reconnects or barracks transitions.
        /// </summary>
        public static void EndCurrentNetworkGameMode(bool stayOnMap)
        {
            MapLoader.SuppressUnload = stayOnMap;
            Game.ClientCleanupOnQuit();
            Sdk.Internals.Network.Client.Disconnected -= Network_Disconnected;
            Sdk.Internals.Network.Network.Stop();
            Sdk.Internals.Network.Client.Disconnected += Network_Disconnected;

            if (!MapLoader.SuppressUnload)
            {
                World.Clear();
            }

            // Leaving the map shows the main loading screen while the next server is found.
            if (!stayOnMap)
            {
                My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenMain");
            }
            BattleEvent.End();
        }

        /// <summary>
        /// Polls the matchmaking queue from battle frames. It unregisters itself before each
        /// request and registers again only on retry responses, so only one request is in flight at
        /// a time. Each final outcome calls one of the three callbacks and leaves it unregistered.
        /// </summary>
        private class ServerSwitchUpdater
        {
            private Action _onSuccess;
            private Action _onError;
            private Action _onCancel;
            private KeyCode _cancelKey;
            private double _timeStarted;
            /// <summary>
            /// Seconds of World.Time since construction before the wait fails. Once the server
            /// reports it is waiting for minimum players, this becomes the 300-second limit, or 0
            /// when that wait is not allowed; with 0, the next poll fails at once.
            /// </summary>
            private double _waitInQueueTimeout = 120;
            private double _waitInQueueTimeoutForMinimumPlayers = 5 * 60;
            /// <summary>
            /// Set by Terminate so a response arriving afterwards does nothing.
            /// </summary>
            private bool _terminated;
            private WhenToEndGameMode _whenToEndGameMode;
            private long _eventID;

            /// <summary>
            /// Starts polling at once and records the start time for the timeout.
            /// </summary>
            public ServerSwitchUpdater(Action onSuccess, Action onError, Action onCancel, WhenToEndGameMode whenToEnd, KeyCode cancelKey, bool allowMinimumPlayerWait, long eventID)
            {
                _onSuccess = onSuccess;
                _onError = onError;
                _onCancel = onCancel;
                _whenToEndGameMode = whenToEnd;
                _cancelKey = cancelKey;
                _eventID = eventID;
                BattleEvent.BattleFrameStarted(UpdateInQueue);
                _timeStarted = World.Time;
                if (!allowMinimumPlayerWait)
                {
                    _waitInQueueTimeoutForMinimumPlayers = 0;
                }
            }

            public void Terminate()
            {
                BattleEvent.BattleFrameStarted(UpdateInQueue, false);
                _terminated = true;
            }

            /// <summary>
            /// The cancel key is checked every frame. Requests go out at most once per 5 seconds of
            /// Engine.Time, using the shared timestamp that SwitchServer resets, so the first poll
            /// comes about 5 seconds after joining the queue.
            /// </summary>
            void UpdateInQueue(float time)
            {
                if (InputHandler.KeyClicked(_cancelKey, true))
                {
                    Sdk.Internals.Game.Message("Cancel key pressed whilst updating server connect queue");
                    BattleEvent.BattleFrameStarted(UpdateInQueue, false);
                    _onCancel();
                    return;
                }
                if (Engine.Time < _lastServerSwitchUpdateSent + 5)
                {
                    return;
                }
                BattleEvent.BattleFrameStarted(UpdateInQueue, false);

                if (World.Time - _timeStarted > _waitInQueueTimeout)
                {
                    LastNetworkDisconnectedError = Tuple.Create<NetworkError, string>(NetworkError.ConnectionFailed, "Timed out connecting to server");
                    _onError();
                    return;
                }
                _lastServerSwitchUpdateSent = Engine.Time;
                My.MasterServer.Get($"api/Matchmaking/GetQueueUpdate?alreadyInDuel={(Game is DuelGamemode).ToString()}", typeof(string), task =>
                {
                    if (!_terminated)
                    {
                        if (task.Response.IsSuccessStatusCode)
                        {
                            // The reply text decides the outcome. Text beginning with "error" in
                            // any case is a failure, the minimum-players message means keep
                            // waiting, other non-empty text is a connection string, and empty text
                            // means still queued.
                            var error = (string)task.Data;

                            if (error.ToLower().StartsWith("error"))
                            {
                                LastNetworkDisconnectedError = Tuple.Create<NetworkError, string>(NetworkError.ConnectionFailed, error);
                                _onError();
                                return;
                            }
                            if (error == StringID.waiting_for_minimum_players_server_message.ToString())
                            {
                                Sdk.Internals.Game.Message("Waiting for minimum players to sign up, retrying ...");
                                _waitInQueueTimeout = _waitInQueueTimeoutForMinimumPlayers;
                                BattleEvent.BattleFrameStarted(UpdateInQueue);
                                return;
                            }
                            if (!string.IsNullOrWhiteSpace(error))
                            {
                                Sdk.Internals.Game.Message("ConnectToServer after GetQueueUpdate");
                                _onSuccess();
                                if (_whenToEndGameMode == WhenToEndGameMode.AfterSuccess)
                                {
                                    // The map is kept only when both the current and the target
                                    // mode allow it.
                                    BelroTo.EndCurrentNetworkGameMode(ShouldStayOnMap(error));
                                }
                                // The event id goes along so a later reconnect can rejoin the same
                                // event.
                                ConnectToServer(error, eventID: _eventID);
                                return;
                            }
                            Sdk.Internals.Game.Message("Retry after GetQueueUpdate");
                            BattleEvent.BattleFrameStarted(UpdateInQueue);
                        }
                        else
                        {
                            Sdk.Internals.Game.Message("GetQueueUpdate error status code " + task.Response.StatusCode + ", retrying ...");
                            BattleEvent.BattleFrameStarted(UpdateInQueue);
                        }
                    }
                }, 10);
            }
        }

        /// <summary>
        /// DoNot leaves ending the current mode to the caller. Immediately ends it, unloading the
        /// map, before queuing. AfterSuccess ends it once a connection string arrives and keeps the
        /// map where ShouldStayOnMap allows.
        /// </summary>
        public enum WhenToEndGameMode
        {
            DoNot, Immediately, AfterSuccess
        }

        /// <summary>
        /// Returns true only when the current mode is Waves, Lobby or Tutorial and the string's
        /// third field names one of those three, in any case. For example, in the lobby "h:1:Waves"
        /// gives true, while "h:1:Arena" and "h:1" give false.
        /// </summary>
        static bool ShouldStayOnMap(string connectingString)
        {
            var args = connectingString.Split(':');
            if (BelroTo.Game is WavesGamemode || BelroTo.Game is LobbyGamemode || BelroTo.Game is TutorialGamemode)
            {
                if (args.Length > 2)
                {
                    var mode = args[2].ToLower();
                    if (mode == "waves" || mode == "lobby" || mode == "tutorial")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Engine.Time of the last queue request, shared by SwitchServer and every updater for the
        /// 5-second throttle.
        /// </summary>
        static double _lastServerSwitchUpdateSent = 0;
        /// <summary>
        /// The current queue poller, if any; TerminatePendingServerSwitch stops it before it is
        /// replaced.
        /// </summary>
        static ServerSwitchUpdater pendingServerJoin = null;

        public static void TerminatePendingServerSwitch()
        {
            if (pendingServerJoin != null)
            {
                pendingServerJoin.Terminate();
                pendingServerJoin = null;
            }
        }

        /// <summary>
        /// Joins the matchmaking queue for one server type. An immediate connection string connects
        /// at once; otherwise a ServerSwitchUpdater polls until success, error, timeout or cancel.
        /// </summary>
        public static void SwitchServer(
            int dataCenterId,
            ServerType serverType,
            Action onSuccess,
            Action onError,
            Action onCancel,
            WhenToEndGameMode whenToEndGameMode = WhenToEndGameMode.AfterSuccess,
            KeyCode cancelKey = KeyCode.ESCAPE,
            long eventID = -1,
            bool allowMinimumPlayerWait = true)
        {
            LastConnectedDataCenterID = dataCenterId;

            // Stops any earlier poller first, so its late responses cannot also connect.
            TerminatePendingServerSwitch();
            if (whenToEndGameMode == WhenToEndGameMode.Immediately)
            {
                EndCurrentNetworkGameMode(false);
            }
            // Resets the throttle so the new updater waits its first 5 seconds.
            _lastServerSwitchUpdateSent = Engine.Time;
            var parameters = new MatchmakingParametersDto
            {
                ServerTypeEnabled = serverType,
                PingToLocations = new Dictionary<int, int>(),
                EventID = eventID,
                BypassMatchmaking = serverType.BypassableWithoutPermission()
            };

            // Only a known data center is sent, with ping 0. With -1 the ping map is left empty.
            if (dataCenterId != -1)
            {
                parameters.PingToLocations[dataCenterId] = 0;
            }

            My.MasterServer.SerializeAndPost("api/Matchmaking/AddToQueue", parameters, task =>
            {
                if (task.Response.IsSuccessStatusCode)
                {
                    var error = (string)task.Data;
                    // Empty text means the player is queued, and polling starts.
                    if (string.IsNullOrWhiteSpace(error))
                    {
                        pendingServerJoin = new ServerSwitchUpdater(onSuccess, onError, onCancel, whenToEndGameMode, cancelKey, allowMinimumPlayerWait, eventID);
                        return;
                    }
                    if (error.ToLower().StartsWith("error"))
                    {
                        LastNetworkDisconnectedError = Tuple.Create<NetworkError, string>(NetworkError.ConnectionFailed, error);
                        onError();
                        return;
                    }
                    // A ban notice is shown in the barracks and recorded as EpicBanned before the
                    // error callback runs.
                    if (error.StartsWith("You will be unbanned"))
                    {
                        Sdk.Internals.Game.Message("Unbanned message shown after AddToQueue, going to barracks");
                        LastNetworkDisconnectedError = Tuple.Create<NetworkError, string>(NetworkError.EpicBanned, error);
                        My.Barracks.ShowError(error);
                        onError();
                        return;
                    }
                    // Any other text is taken as a connection string, and the client connects
                    // without polling.
                    Sdk.Internals.Game.Message("ConnectToServer after AddToQueue");
                    onSuccess();
                    if (whenToEndGameMode == WhenToEndGameMode.AfterSuccess)
                    {
                        EndCurrentNetworkGameMode(ShouldStayOnMap(error));
                    }
                    ConnectToServer(error, eventID: eventID);
                }
                else
                {
                    Sdk.Internals.Game.Message("AddToQueue error status code " + task.Response.StatusCode);
                    LastNetworkDisconnectedError = Tuple.Create<NetworkError, string>(NetworkError.ConnectionFailed, "Error returned " + task.Response.ReasonPhrase);
                    onError();
                }
            }, typeof(string), false);
        }

        /// <summary>
        /// Dedicated servers only log. On clients, the join event is looked up before
        /// BattleEvent.End, pre-handshake drops are retried, a next-map hand-off reconnects, and
        /// otherwise the destination is the next event, the lobby, the strategic map or the
        /// barracks.
        /// </summary>
        private static void Network_Disconnected(NetworkError error, string reason)
        {
            Sdk.Internals.Game.Message($"Connection error ({error}): {reason}", 0xFFAA4411u);
            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                long joinEvent = -1;
                ServerType battleType = ServerType.None;
                // These reason strings are compared exactly, so they must match the server's text.
                if (reason == "Battle finished.")
                {
                    joinEvent = Game?.JoinEventOnExit(out battleType) ?? -1;
                }

                My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenMain");
                BattleEvent.End();

                // The count starts at the reconnectAttempt given to ConnectToServer and grows here
                // on each retry. A ConnectionLost before the handshake is retried until it reaches
                // 10, then falls through to the normal handling.
                if (error == NetworkError.ConnectionLost && !NetConnectedReceived
                    && NumConnectionAttempts < 10)
                {
                    Sdk.Internals.Game.Message("ConnectionLost received before connected callback, retrying ...");
                    NumConnectionAttempts++;
                    _disconnectTime = Engine.Time;
                    Sdk.Internals.Game.FrameStarted += CheckReconnect;
                    return;
                }

                // A next-map hand-off reconnects to the same server after the same 10-second
                // delay, without raising the attempt count.
                if (reason == "Battle over - going to next map.")
                {
                    _disconnectTime = Engine.Time;
                    Sdk.Internals.Game.FrameStarted += CheckReconnect;
                    return;
                }

                switch (error)
                {
                    case NetworkError.VersionMismatchClient:
                    case NetworkError.VersionMismatchServer:
                    case NetworkError.VersionMismatchNightlyClient:
                        reason = $"your game is out of date ({reason})";
                        break;
                }
                // Normal battle endings and OK are not stored as errors, so no failure message is
                // left for the UI.
                if (error != NetworkError.OK && reason != "Battle finished." && reason != "Battle over - going to next map.")
                {
                    LastNetworkDisconnectedError = Tuple.Create(error, reason);
                }

                // Auto-joining the next event disables the minimum-players wait, so that message
                // fails the switch on the next poll. Error and cancel both fall back to the lobby
                // or the barracks.
                if (joinEvent > 0)
                {
                    var lobbyIfFailed = Game.ShouldGoToLobbyOnExit();
                    Sdk.Internals.Game.Message("(auto-)joining next event");
                    SwitchServer(LastConnectedDataCenterID, battleType, () => { }, () =>
                    {
                        if (lobbyIfFailed)
                        {
                            BackToLobby();
                            return;
                        }
                        Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                    }, () =>
                    {
                        if (lobbyIfFailed)
                        {
                            BackToLobby();
                            return;
                        }
                        Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                    }, WhenToEndGameMode.DoNot, eventID: joinEvent, allowMinimumPlayerWait: false);
                }
                else if (Game.ShouldGoToLobbyOnExit() && LastConnectedDataCenterID != -1)
                {
                    BackToLobby();
                }
                else if (Game.ShouldGoToStrategicMapOnExit())
                {
                    // Cleared so the strategic map opens without an old failure message.
                    LastNetworkDisconnectedError = null;
                    Sdk.Internals.Game.FrameStarted += EnterStrategicMap;
                }
                else
                {
                    Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                }
            }
        }

        /// <summary>
        /// Runs on the next frame start and unsubscribes itself, so the mode switch happens outside
        /// the network callback.
        /// </summary>
        static void EnterStrategicMap(float time)
        {
            Sdk.Internals.Game.FrameStarted -= EnterStrategicMap;
            Gamemode.SwitchGamemode(typeof(GameModes.StrategicMap.StrategicMapGameMode), true);
            (My.Gamemode as GameModes.StrategicMap.StrategicMapGameMode).Start(LastConnectedDataCenterID, GameModes.StrategicMap.StrategicMapGameMode.FromGameServer);
        }

        /// <summary>
        /// With a known data center, this queues for a Lobby server and falls back to the barracks
        /// on error or cancel. Otherwise MatchmakingPinger supplies a data center and BackToLobby
        /// calls itself once one is set; an id other than -1 takes the first branch, which ends the
        /// recursion.
        /// </summary>
        public static void BackToLobby()
        {
            My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenLobby");
            if (LastConnectedDataCenterID != -1)
            {
                Sdk.Internals.Game.Message("Going back to duel lobby ...");
                SwitchServer(LastConnectedDataCenterID, ServerType.Lobby, () => { }, () =>
                {
                    MapLoader.SuppressUnload = false;
                    Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                }, () =>
                {
                    MapLoader.SuppressUnload = false;
                    Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                }, WhenToEndGameMode.DoNot);
            }
            else
            {
                MatchmakingPinger.UseOrFetch(
                    () =>
                    {
                        if (!string.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference)
                            && ManualConfig.MyConfig.RegionPreference != @"Default")
                        {
                            // Matches the saved region preference against data center names,
                            // ignoring case. No match leaves -1 and does nothing further.
                            LastConnectedDataCenterID = MatchmakingPinger._dataCentersInfo
                                                            ?.FirstOrDefault(d => string.Equals(d.Name,
                                                                ManualConfig.MyConfig.RegionPreference,
                                                                StringComparison.InvariantCultureIgnoreCase))?.Id
                                                        ?? -1;
                            if (LastConnectedDataCenterID != -1)
                            {
                                BackToLobby();
                            }
                        }
                    },
                    () =>
                    {
                        MapLoader.SuppressUnload = false;
                        Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                    },
                    () =>
                    {
                        if (LastConnectedDataCenterID == -1)
                        {
                            // Picks the location with the lowest ping value; for example, {3: 80,
                            // 5: 40} gives 5.
                            if ((MatchmakingPinger._serverPingLocations?.Count ?? 0) > 0)
                            {
                                LastConnectedDataCenterID = MatchmakingPinger._serverPingLocations.OrderBy(d => d.Value)
                                    .FirstOrDefault().Key;
                            }
                            if (LastConnectedDataCenterID != -1)
                            {
                                BackToLobby();
                                return;
                            }
                            // With no data center found at all, the player goes to the barracks
                            // with the map allowed to unload.
                            MapLoader.SuppressUnload = false;
                            Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
                        }
                    }
                    );
            }
        }

        /// <summary>
        /// Runs every frame after a scheduled reconnect. Escape gives up and goes to the barracks;
        /// otherwise, after 10 seconds, it reconnects with the saved string, attempt count and
        /// event.
        /// </summary>
        private static void CheckReconnect(float time)
        {
            if (Input.KeyClicked(KeyCode.ESCAPE))
            {
                Sdk.Internals.Game.Message("Escape pressed in CheckReconnect, going to barracks ...");
                MapLoader.SuppressUnload = false;
                Sdk.Internals.Game.FrameStarted -= CheckReconnect;
                Sdk.Internals.Game.FrameStarted += GameModes.Barracks.BarracksGameMode.EnterBarracks;
            }
            else if (Engine.Time > _disconnectTime + 10)
            {
                Sdk.Internals.Game.FrameStarted -= CheckReconnect;
                ConnectToServer(CurrentConnectionString, NumConnectionAttempts, MostRecentJoinedEvent);
            }
        }

        private static void OnPlayerConnected(Sdk.Internals.Network.Player player)
        {
            // send game mode
            Game.NetMsg.SetGamemode.SendToClient(player, Game.Name, SuperKludge.MapName + SuperKludge.DayNightVariant);
        }

        private static void OnPlayerSync(Sdk.Internals.Network.Player player)
        {
            // Player-connected logic runs only after the player has synced, not on the raw
            // connect.
            BattleEvent.InvokePlayerConnected(player);
        }

        private static void OnClientSynced()
        {
            Sdk.Internals.Game.Message("Client synced", Color.White.ToUnsignedInteger());
        }

        /// <summary>
        /// Typed views of Game. The direct casts throw InvalidCastException when another mode is
        /// active; only MapEditor uses `as` and returns null, which PropSpawned relies on.
        /// </summary>
        public static global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Epic EpicMode => (global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Epic)Game;
        public static ScheduledGamemode ScheduledMode => (ScheduledGamemode)Game;
        public static TutorialGamemode Tutorial => (TutorialGamemode)Game;
        public static RaidGamemode Raid => (RaidGamemode)Game;
        public static LobbyGamemode Lobby => (LobbyGamemode)Game;
        public static WavesGamemode Waves => (WavesGamemode)Game;
        public static ArenaGamemode Arena => (ArenaGamemode)Game;
        public static global::BelroTo.Mod.EpicBattle EpicBattle => (EpicBattle)Game;
        public static DuelGamemode Duel => (DuelGamemode)Game;
        public static ConquestBattle ConquestBattle => (ConquestBattle)Game;
        public static Skirmish Skirmish => (Skirmish)Game;
        public static Development Development => (Development)Game;
        public static Deathmatch DeathMatch => (Deathmatch)Game;
        public static MapEditor MapEditor => Game as MapEditor;
        public static global::BelroTo.Mod.GameModes.SequentialBattle.SequentialBattle SequentialBattle => (global::BelroTo.Mod.GameModes.SequentialBattle.SequentialBattle)Game;
    }
}

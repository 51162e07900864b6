/*
 * Advertises the running server to a remote server list and handles player respawning.
 * RegisterServer posts the server's name, location, map, game mode and player count at
 * construction, on every player connect or disconnect, and from a per-frame check once 240 seconds
 * have passed; each successful post triggers a fresh download of the list. The static list methods
 * download JSON, add a localhost row and print a padded table. RespawnSteady collects spawn points
 * from world props, lets clients ask the server for a respawn with a chosen weapon, and spawns
 * player and bot agents at cycled or given positions.
 */
using Newtonsoft.Json;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{

    /// <summary>
    /// All posts share one WebClient, so only one upload is in flight at a time. SendData drops an
    /// overlapping request and uses the LastPing timer to retry it on the next frame.
    /// </summary>
    class RegisterServer
    {
        /// <summary>
        /// One server-list row. The JSON deserializer in GetServerList matches these field names
        /// against the keys it receives.
        /// </summary>
        public struct ServerData
        {
            public string name;
            public string location;
            public string map;
            public string gamemode;
            public int players;
            public string ip;
        }

        /// <summary>
        /// World time of the last post attempt. ServerPing compares it against 240 seconds, and
        /// SendData pushes it back so a dropped post is retried.
        /// </summary>
        public float LastPing = 0f;
        private WebClient _webClient;
        private Uri _uri;

        public RegisterServer()
        {
            _webClient = new WebClient();
            // With no proxy set, requests go directly to the endpoint and skip any
            // system-configured proxy.
            _webClient.Proxy = null;
            _uri = new Uri("http://login.serverlist.example/serverbrowser.php");
            // Makes a POST send its body at once instead of first waiting for an HTTP 100-Continue
            // reply.
            ServicePointManager.FindServicePoint(_uri).Expect100Continue = false;
            // The handler is attached before the first upload so that upload's completion is not
            // missed.
            _webClient.UploadValuesCompleted += GetResponse;
            HostServer();
            // Posting again on connect and disconnect keeps the advertised player count current.
            // HostServer's optional Player parameter lets it serve as this callback.
            BattleEvent.NetworkPlayerConnected(HostServer, true);
            BattleEvent.NetworkPlayerDisconnected(HostServer, true);
            BattleEvent.BattleFrameStarted(ServerPing);
        }

        /// <summary>
        /// Acts only on a completed upload with no error, no cancellation and a non-null body. In
        /// that case it decodes the reply and downloads the list synchronously on the completion
        /// callback.
        /// </summary>
        private void GetResponse(object sender, UploadValuesCompletedEventArgs e)
        {
            string returnMsg;
            if (e.Error == null && !e.Cancelled && e.Result != null)
            {
                returnMsg = System.Text.Encoding.ASCII.GetString(e.Result);
                GetServerList();
            }
        }

        private void ServerPing(float time)
        {
            // For example, if the last post was at time 1000, the next automatic post happens on
            // the first frame after time 1240.
            if (World.Time - LastPing > 240f)
            {
                HostServer();
            }
        }

        private void HostServer(Player player = null)
        {
            // The timestamp is set before sending, so even a dropped post resets the 240-second
            // timer unless SendData moves it back.
            LastPing = (float) World.Time;
            // The name falls back to the account name and the location to an empty string when
            // they are not configured. The player count is sent as text.
            SendData(new NameValueCollection
            {
                {"name", ManualConfig.MyConfig.RegisterServerName ?? My.Account.AccountName},
                {"location", ManualConfig.MyConfig.RegisterServerLocation ?? ""},
                {"map", SuperKludge.MapName},
                {"gamemode", BelroTo.Game.Name},
                {"players", Network.Players.Count().ToString()}
            });
        }

        private void SendData(NameValueCollection data)
        {
            // If LastPing was just set to 1000, it becomes 760. On the next frame World.Time - 760
            // exceeds 240, so ServerPing calls HostServer again and retries the post.
            if (_webClient.IsBusy)
            {
                LastPing -= 240f;
                return;
            }
            // The upload is asynchronous; its result arrives in GetResponse.
            _webClient.UploadValuesAsync(_uri, "POST", data);
        }

        /// <summary>
        /// Downloads and parses the list synchronously, so the caller blocks until the request
        /// finishes.
        /// </summary>
        public static ServerData[] GetServerList()
        {
            var webClient = new WebClient();
            var result = webClient.DownloadString("http://login.serverlist.example/serverbrowser.php").ToString();

            var servers = JsonConvert.DeserializeObject<List<ServerData>>(result);
            
            // Add localhost
            servers.Add(new ServerData
            {
                name = $"localhost",
                location = $"unknown",
                map = $"localhost",
                gamemode = "Epic",
                players = 0,
                ip = $"localhost"
            });
            // Localhost is added after the downloaded rows, so it is always last and the returned
            // array has at least one entry.
            return servers.ToArray();
        }

        public static void ShowServersInConsole()
        {
            var servers = GetServerList();

            // Each column width is the longest value in that column, but at least 4. That minimum
            // fits the longest header, "Name".
            var maxNameLength = Math.Max(4, servers.OrderByDescending(x => x.name.Length).First().name.Length);
            var maxLocationLength = Math.Max(4, servers.OrderByDescending(x => x.location.Length).First().location.Length);
            var maxMapLength = Math.Max(4, servers.OrderByDescending(x => x.map.Length).First().map.Length);
            var maxGamemodeLength = Math.Max(4, servers.OrderByDescending(x => x.gamemode.Length).First().gamemode.Length);
            var maxPlayersLength = Math.Max(4, servers.OrderByDescending(x => x.players.ToString().Length).First().players.ToString().Length);
            var maxIpLength = Math.Max(4, servers.OrderByDescending(x => x.ip.Length).First().ip.Length);

            // Six columns need seven '|' characters. With widths 9, 7, 5, 4, 4 and 9 the line is
            // 38 + 7 = 45 characters long.
            var tableLength = 7 + maxNameLength + maxLocationLength + maxMapLength + maxGamemodeLength + maxPlayersLength + maxIpLength;
            var separator = new string('-', tableLength);
            // The doubled braces come out as literal braces. With a name width of 9 the first cell
            // becomes "{0,-9}", a left-aligned value padded to 9 characters.
            var format = $"|{{0,-{maxNameLength}}}|{{1,-{maxLocationLength}}}|{{2,-{maxMapLength}}}|{{3,-{maxGamemodeLength}}}|{{4,-{maxPlayersLength}}}|{{5,-{maxIpLength}}}|";

            Gui.Message(separator, uint.MaxValue);

            Gui.Message(string.Format(format, "Name", "Loc", "Map", "GM", "#", "IP"), uint.MaxValue);

            Gui.Message(separator, uint.MaxValue);

            if(servers.Count() > 0)
            {
                foreach (var server in servers)
                {
                    // Each row is followed by its own separator line.
                    Gui.Message(string.Format(format, server.name, server.location, server.map, server.gamemode, server.players, server.ip), uint.MaxValue);
                    Gui.Message(separator, uint.MaxValue);
                }
            }

        }
    }

    /// <summary>
    /// Holds the spawn points and respawn flow for one battle. The server spawns agents, while
    /// clients show a selection panel and send their choice to the server.
    /// </summary>
    class RespawnSteady
    {
        public WeaponDamageSystem LogicWeaponDamageSystem;
        public AgentAi LogicWeaponAi;

        #region Network

        /// <summary>
        /// Carries the selected weapon index from a client to the server, which then respawns the
        /// sending player.
        /// </summary>
        private class SendRespawnNetworkAction : AbstractNetmsgAction
        {
            #region Variables
            private IntNetworkElementBits _weaponSelected;
            private RespawnSteady _respawnSteady;
            #endregion

            #region Constructor / Deconstructor
            public SendRespawnNetworkAction(RespawnSteady respawnSteady) : base()
            {
                _respawnSteady = respawnSteady;
                // The weapon index travels in an 8-bit integer element registered on this action.
                // SendToServer(i) supplies its value.
                _weaponSelected = new IntNetworkElementBits(this, 8);
            }
            #endregion

            #region Properties

            public override string Name => "SendRespawn";

            #endregion

            #region Network Methods

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only the server side acts on the message, so clients receiving it do nothing.
                if (connection == NetmsgConnection.Server) // Server received
                    _respawnSteady.RespawnPlayer(sender, _weaponSelected.Value);
            }

            #endregion
        }
        #endregion

        #region Variables

        private static Random _respawnRandom = null;
        private static Random _random = new Random();

        private AbstractNetmsgAction _sendRespawn;

        public List<SpawnpointPositions> Spawnpoints => _spawnPoints;
        private List<SpawnpointPositions> _spawnPoints;
        private List<SpawnpointPositions> _spawnPointsHorse;

        public bool AllowPlayerRespawn = true;

        #endregion

        #region Constructor / Deconstructor

        /// <summary>
        /// Scans the world props once. In deathmatch only props whose names contain
        /// "spawn_point_team" count as spawn points. Otherwise any name containing "spawn_point"
        /// counts.
        /// </summary>
        public RespawnSteady(bool deathmatch = false)
        {
            _respawnRandom = new Random();

            _spawnPoints = new List<SpawnpointPositions>();
            _spawnPointsHorse = new List<SpawnpointPositions>();

            foreach (var prop in World.Props)
            {
                if (deathmatch)
                {
                    if (Helper.Name(prop).Contains("spawn_point_team"))
                    {
                        _spawnPoints.Add(new SpawnpointPositions(prop.Position.Translation, 5, 3));
                    }
                }
                else
                {
                    if (Helper.Name(prop).Contains("spawn_point"))
                    {
                        _spawnPoints.Add(new SpawnpointPositions(prop.Position.Translation, 5, 3));
                    }
                    // A prop named exactly "spawn_point_horse" also contains "spawn_point", so it
                    // lands in both lists.
                    if (Helper.Name(prop).Equals("spawn_point_horse"))
                    {
                        _spawnPointsHorse.Add(new SpawnpointPositions(prop.Position.Translation, 5, 3));
                    }
                }
            }

            // This must run before CreateRespawnIndicationLabel, because the client panel's
            // Selected delegate sends through _sendRespawn.
            RegisterNetmessageActions();

            // Dedicated servers get no panel and no per-frame respawn check.
            if (!Game.IsDedicatedServer)
            {
                CreateRespawnIndicationLabel();
                BattleEvent.BattleFrameStarted(CheckRespawn);
            }

        }

        public void Destroy()
        {
            if (!Game.IsDedicatedServer)
            {
                BelroTo.Game.GuiManager.HideControl("respawnLabel");
            }
        }
        #endregion
        
        /// <summary>
        /// These stay at -1 or null until SetDebugEquipment supplies a bot loadout. RespawnBot
        /// falls back to them when no weapon is given.
        /// </summary>
        private int _botWeapon = -1;

        private int _botOffhand = -1;

        private List<string> _botEquipment;

        /// <summary>
        /// The counter is static, so the round-robin position in GetRandomSpawn is shared by every
        /// instance and continues across battles.
        /// </summary>
        private static int _spawnCounts = 0;

        #region Respawn Indiccation
        private bool _respawnLabelShown = false;
        private Sdk.Gui.Control _respawnPanel;

        private void CreateRespawnIndicationLabel()
        {
            // With a hidden window no panel is created. CheckRespawn skips all panel access under
            // the same condition.
            if (BelroTo.HiddenWindow)
            {
                return;
            }
            if (Network.IsClient)
            {
                // Network clients get a weapon panel whose choice is sent to the server. Otherwise
                // a debug equipment panel spawns the local player directly.
                _respawnPanel = new Mod.Battlegrounds.Logic.Combat.GUI.SelectWeaponPanelNew();
                _respawnPanel.Visible = false;
                _respawnPanel.Anchor = Sdk.Gui.AnchorStyle.None;
                BelroTo.Game.NewGui.Add(_respawnPanel, Sdk.Gui.Alignment.Center);
                ((Mod.Battlegrounds.Logic.Combat.GUI.SelectWeaponPanelNew) _respawnPanel).Selected += delegate (int i)
                {
                    this._sendRespawn.SendToServer(i);
                };

            }
            else
            {
                _respawnPanel = new Mod.Battlegrounds.Gamemodes.Development.Gui.SelectDebugEquipNew();
                _respawnPanel.Visible = false;
                _respawnPanel.Anchor = Sdk.Gui.AnchorStyle.None;
                BelroTo.Game.NewGui.Add(_respawnPanel, Sdk.Gui.Alignment.Center);
                ((Mod.Battlegrounds.Gamemodes.Development.Gui.SelectDebugEquipNew) _respawnPanel).Selected += SetDebugEquipment;
            }
        }

        /// <summary>
        /// Stores the bot loadout for later RespawnBot calls, then respawns the local player with
        /// its chosen weapon, offhand and equipment.
        /// </summary>
        public void SetDebugEquipment(int myWeapon, int myOffhand, List<string> myEquipment, int botWeapon, int botOffhand, List<string> botEquipment)
        {
            _botWeapon = botWeapon;
            _botOffhand = botOffhand;
            _botEquipment = botEquipment;
            RespawnPlayer(Network.MyPlayer, myWeapon, myEquipment, myOffhand);
        }


        /// <summary>
        /// Runs every frame. It toggles the respawn panel together with mouse and input locking,
        /// and makes a fake player request respawns automatically.
        /// </summary>
        private void CheckRespawn(float time)
        {
            if (!AllowPlayerRespawn) return;

            if (!BelroTo.HiddenWindow)
            {
                // A living player or a member of team id 2 gets the panel hidden. The flag makes
                // the hide run only once per transition.
                if (PlayerExtension.Get<PlayerData>(Network.MyPlayer).IsAlive() || PlayerExtension.Get<PlayerData>(Network.MyPlayer).Team?.Id == 2)
                {
                    if (_respawnLabelShown)
                    {
                        _respawnLabelShown = false;
                        _respawnPanel.Visible = false;
                        BelroTo.Game.NewGui.MouseEnabled = false;
                        InputHandler.InputLocked = false;
                    }
                }
                else
                {
                    // The panel is shown only when the game's name is "Deathmatch". While it is
                    // open, input is locked and the mouse is enabled for the GUI.
                    if (BelroTo.Game.Name.Equals("Deathmatch"))
                    {
                        if (!_respawnLabelShown)
                        {
                            _respawnLabelShown = true;
                            _respawnPanel.Visible = true;
                            BelroTo.Game.NewGui.MouseEnabled = true;
                            InputHandler.InputLocked = true;
                        }
                    }
                }
            }
            if (BelroTo.FakePlayer)
            {
                // A fake player with no agent or a dead one asks for weapon 0 on every frame until
                // it has an agent again.
                if (Network.MyPlayer.Agent == null || Network.MyPlayer.Agent.IsDead)
                {
                    _sendRespawn.SendToServer(0);
                }
            }
        }
        #endregion

        public void InitialAutoSpawn()
        {
            BelroTo.Game.LogicJoinTeam.SendJoinTeamMsgToServer(1);
        }
        #region Random respawn
        
        private void RegisterNetmessageActions()
        {
            _sendRespawn = new SendRespawnNetworkAction(this);
        }
        #endregion
        
        /// <summary>
        /// Spawns only when the player has no valid living agent and its team is active. In every
        /// other case it returns null.
        /// </summary>
        public Agent RespawnPlayer(Player player, int selectedWeapon, List<string> myEquipment = null, int selected_offhand = -1)
        {
            if (player.Agent == null || !player.Agent.Valid || player.Agent.IsDead)
            {
                if (PlayerExtension.Get<PlayerData>(player).Team.Active)
                {
                    return SpawnAgent(PlayerExtension.Get<PlayerData>(player), selectedWeapon, myEquipment, selected_offhand);
                }
				
            }
            return null;
        }

        public Agent RespawnPlayer(Player player, Transform pos, int selectedWeapon, List<string> myEquipment = null)
        {
            if (player.Agent == null || !player.Agent.Valid || player.Agent.IsDead)
            {
				if (PlayerExtension.Get<PlayerData>(player).Team.Active)
				{
					return SpawnAgent(pos, PlayerExtension.Get<PlayerData>(player), selectedWeapon, myEquipment);
				}
			}
			return null;
        }

        public Agent RespawnBot(AgentAiFakePlayer botPlayer, int selectedWeapon = -1)
        {
            if (botPlayer.Agent == null || !botPlayer.Agent.Valid || botPlayer.Agent.IsDead)
            {
                // The bot object is passed as the PlayerData, and an explicit weapon overrides the
                // stored bot weapon. The new agent is linked back to the bot in both directions.
                var agent = SpawnAgent(botPlayer, selectedWeapon != -1 ? selectedWeapon : _botWeapon, _botEquipment, _botOffhand);
                botPlayer.Agent = agent;
                AgentExtension.Get<HumanAgentData>(agent).PlayerData = botPlayer;
                if (BelroTo.Game.PlayersEventsManager != null)
                {
                    BelroTo.Game.PlayersEventsManager.OnBotSpawn(botPlayer);
                }
            }
            return null;
        }

        public Agent RespawnBot(AgentAiFakePlayer botPlayer, Vector3 position, int selectedWeapon = -1)
        {
            if (botPlayer.Agent == null || !botPlayer.Agent.Valid || botPlayer.Agent.IsDead)
            {
                var agent = SpawnAgent(new Transform(position), botPlayer, selectedWeapon != -1 ? selectedWeapon : _botWeapon, _botEquipment, _botOffhand);
                botPlayer.Agent = agent;
                AgentExtension.Get<HumanAgentData>(agent).PlayerData = botPlayer;
                if (BelroTo.Game.PlayersEventsManager != null)
                {
                    BelroTo.Game.PlayersEventsManager.OnBotSpawn(botPlayer);
                }
            }

            return null;
        }

        /// <summary>
        /// Shared spawn path. The Player link is set only when the PlayerData has one, so bot
        /// agents stay without a Player. The agent's HumanAgentData always points back to the
        /// PlayerData.
        /// </summary>
        protected virtual Agent SpawnAgent(Transform position, PlayerData playerData = null, int selectedWeapon = -1,
            List<string> equipment = null, int selected_offhand = -1)
        {
            if (!playerData.Team.Active)
                return null;

            var agent = HumanAgentData.Spawn(position, selectedWeapon, equipment, selected_offhand);
            if (playerData.Player != null)
            {
                agent.Player = playerData.Player;
            }

            AgentExtension.Get<HumanAgentData>(agent).PlayerData = playerData;


            return agent;
        }

        protected virtual Agent SpawnAgent(PlayerData playerData = null, int selectedWeapon = -1,
            List<string> equipment = null, int selected_offhand = -1)
        {
            if (!playerData.Team.Active)
                return null;

            var agent = HumanAgentData.Spawn(GetRandomSpawn(), selectedWeapon, equipment, selected_offhand);
            if (playerData.Player != null)
            {
                agent.Player = playerData.Player;
            }

            AgentExtension.Get<HumanAgentData>(agent).PlayerData = playerData;


            return agent;
        }

        /// <summary>
        /// Cycles through the spawn points in order rather than randomly. With 3 points, counts 0,
        /// 1, 2, 3 pick indices 0, 1, 2, 0. With no spawn points it returns a default Transform.
        /// </summary>
        public Transform GetRandomSpawn()
        {
            Transform rndSpawn = new Transform();
            if (_spawnPoints.Count > 0)
            {
                var spawnIndex = _spawnCounts++ % _spawnPoints.Count;
                Vector3 randSpawnPoint = _spawnPoints[spawnIndex].GetSpawnPosition();
                rndSpawn = new Transform(randSpawnPoint);
            }

            return rndSpawn;
        }
    }
}

/*
 * Keeps the game's list of player and bot records (PlayerData) the same on the server and on
 * clients. On the server, connect and disconnect callbacks, plus bot, team and kill methods called
 * from elsewhere, give out ids, change the local list and broadcast network actions. On clients,
 * the nested actions receive those messages and apply them to the local list, agents and teams,
 * reaching the manager through BelroTo.Game.PlayersEventsManager. The constructor rebuilds the
 * static action fields, so sends always use the actions of the most recently constructed manager.
 * Bots and humans take ids from one per-instance counter that starts at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Class that seamlessly handles all Events from Network & BattleEvent regarding players, agents & teams.
    /// It abstract player data and provides friendly & consistent events.
    /// 
    /// </summary>
    internal class PlayersEventsManager
    {
        /// <summary>
        /// Used after a client connection initializes.
        /// </summary>
        public static AbstractNetmsgAction AddPlayerData;

        /// <summary>
        /// Used when a new bot spawns next round.
        /// </summary>
        public static AbstractNetmsgAction AddBot;

        /// <summary>
        /// Used when a bot spawns in the world.
        /// </summary>
        public static AbstractNetmsgAction SpawnBot;

        /// <summary>
        /// Reflects team switching (player or teamkick, autobalance)
        /// </summary>
        public static AbstractNetmsgAction SwitchTeam;

        /// <summary>
        /// Removes a player data from players list.
        /// </summary>
        public static AbstractNetmsgAction RemovePlayerData;

        /// <summary>
        /// Used when an agent is killed.
        /// </summary>
        public static AbstractNetmsgAction AgentKill;

        /// <summary>
        /// Fired when an initialized player disconnects from the server.
        /// </summary>
        public event PlayerEventHandler PlayerDisconnected;
        
        /// <summary>
        /// Write-only. It replaces the factory that AddBotNetworkAction uses on clients to build
        /// each received bot record. The default builds an AgentAiFakePlayer with default combat
        /// settings.
        /// </summary>
        public System.Func<PlayerData> BotDataCreator
        {
            set => _botDataCreator = value;
        }

        /// <summary>
        /// Raised on clients by the AddPlayerData and SwitchTeam handlers as (teamId,
        /// playerDataId). SwitchTeam passes the team id exactly as received, so a 0 is reported as
        /// 0 and not as the id of the team it picked.
        /// </summary>
        public event PlayerTeamChangedEventHandler PlayerTeamChanged;

        /// <summary>
        /// Fired after a player has been initialized.
        /// </summary>
        public event PlayerEventHandler PlayerInitialized;

        /// <summary>
        /// Raised in OnAgentKilled with the killer's Player whenever the killer has one, self-kills
        /// included.
        /// </summary>
        public event PlayerEventHandler PlayerKill;

        /// <summary>
        /// Raised in OnAgentKilled with the victim's Player whenever the victim has one.
        /// </summary>
        public event PlayerEventHandler PlayerKilled;

        /// <summary>
        /// GetOrCreate returns the data already attached to the player or attaches a new one.
        /// </summary>
        private static readonly Func<Player, PlayerData> DefaultPlayerDataCreator = player => player.GetOrCreate<PlayerData>();
        private static readonly Func<PlayerData> DefaultBotDataCreator = () => new AgentAiFakePlayer(CombatAiSettings.Default, "");
        /// <summary>
        /// Also used by PlayerDataNetworkElement on clients to build each received record, and it
        /// is passed a null player when the sender marked the record as having none.
        /// </summary>
        private readonly Func<Player, PlayerData> _playerDataCreator;
        private Func<PlayerData> _botDataCreator = DefaultBotDataCreator;
        private bool _activeEventsFiring;
        private bool _autoPlayerDataCreation;
        /// <summary>
        /// Shared by OnBotAdd and GenerateNextPlayerDataId, so bots and humans never draw the same
        /// id from one manager. Post-increment means the first id is 0.
        /// </summary>
        private int _playerDataNextId;

        /// <summary>
        /// Uses GetOrCreate for player data, fires connection events and creates data
        /// automatically.
        /// </summary>
        public PlayersEventsManager() : this(DefaultPlayerDataCreator)
        {
        }

        /// <summary>
        /// AgentControlChanged is always registered and the network actions are always created.
        /// Connect and disconnect handling is wired only when activeEventsFiring is true. With
        /// autoPlayerDataCreation false, OnPlayerConnected expects PlayerData to be attached to the
        /// player already.
        /// </summary>
        public PlayersEventsManager(Func<Player, PlayerData> playerDataCreator,
            bool activeEventsFiring = true,
            bool autoPlayerDataCreation = true)
        {
            _playerDataCreator = playerDataCreator;
            _activeEventsFiring = activeEventsFiring;
            _autoPlayerDataCreation = autoPlayerDataCreation;
            BattleEvent.AgentControlChanged(OnAgentControlChanged);
            CreateNetworkMessages();

            if (activeEventsFiring)
                WireEvents();
        }

        /// <summary>
        /// Linear search of the game's players list; returns null when no record has that id.
        /// </summary>
        public PlayerData GetById(int id)
        {
            return BelroTo.Game.Players.FirstOrDefault(data => data.Id == id);
        }

        /// <summary>
        /// On any instance that is not a dedicated server, relinks the agent's HumanAgentData to
        /// the new controller's PlayerData and reapplies team tint. It does nothing when the agent
        /// has no user data, when control did not change, or when the new player is null or has no
        /// data.
        /// </summary>
        private void OnAgentControlChanged(Agent agent, Player oldPlayer, Player newPlayer)
        {
            // Client only
            if (Game.IsDedicatedServer || agent.UserData == null || oldPlayer == newPlayer || newPlayer?.UserData == null)
                return;

            // If a client, fix agentdata
            agent.Get<HumanAgentData>().PlayerData = newPlayer.Get<PlayerData>();
            agent.Get<HumanAgentData>().TintWithTeamColors();
        }

        /// <summary>
        /// Overwrites the static fields each time. Only AddBot keeps a reference to this instance,
        /// so that received bots are built with this manager's _botDataCreator.
        /// </summary>
        private void CreateNetworkMessages()
        {
            AddBot = new AddBotNetworkAction(this);
            AddPlayerData = new AddPlayerDataNetworkAction();
            SpawnBot = new SpawnBotNetworkAction();
            SwitchTeam = new SwitchTeamNetworkAction();
            RemovePlayerData = new RemovePlayerDataNetworkAction();
            AgentKill = new AgentKillNetworkAction();
        }

        private void WireEvents()
        {
            BattleEvent.NetworkPlayerConnected(OnPlayerConnected);
            BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected);
        }
        
        /// <summary>
        /// Runs everywhere except on clients. It assigns the next id, adds the bot to the local
        /// list and broadcasts id, team id, kills and deaths. data.Team must be set, because its Id
        /// is read here.
        /// </summary>
        public void OnBotAdd(PlayerData data)
        {
            if (Network.IsClient)
                return;
            
            data.Id = _playerDataNextId++;
            BelroTo.Game.Players.Add(data);
            AddBot.SendToInitializedClientsExcludeServer(data.Id, data.Team.Id, data.Kills, data.Deaths);
        }

        /// <summary>
        /// Server only. data.Agent must already be set; clients link the bot record to the agent
        /// with that id.
        /// </summary>
        public void OnBotSpawn(PlayerData data)
        {
            if (Network.IsServer)
            {
                SpawnBot.SendToInitializedClientsExcludeServer(data.Id, data.Agent.Id);
            }
        }

        /// <summary>
        /// Server only. It only tells clients to drop the record and leaves the local players list
        /// as it is.
        /// </summary>
        public void OnBotRemove(PlayerData data)
        {
            if (Network.IsServer)
            {
                RemovePlayerData.SendToInitializedClientsExcludeServer(data.Id);
            }
        }

        /// <summary>
        /// A null team sends nothing. Clients are told the team's actual id, so the 0 case in
        /// SwitchTeamNetworkAction is not produced here.
        /// </summary>
        public void OnTeamSwitch(PlayerData playerData, Team team)
        {
            if (Network.IsServer && team != null)
                SwitchTeam.SendToInitializedClientsExcludeServer(playerData.Id, team.Id);
        }

        /// <summary>
        /// Updates stats and raises events for both sides of a kill, then the server forwards the
        /// kill to clients by agent ids. killer must not be null. The victim always gets a death
        /// when it has battleground stats. The killer gets a kill only when it is not also the
        /// victim. Quest events fire only on the server, outside the lobby gamemode, for a non-self
        /// kill of an agent controlled by a player, where the two agents are not allies.
        /// </summary>
        public void OnAgentKilled(Agent victim, Agent killer)
        {
            if (victim.Player != null)
            {
                if (victim.Get<HumanAgentData>().PlayerData is BattlegroundsPlayerData bpd && bpd.GetStats() != null)
                    bpd.GetStats().Deaths++;
                PlayerKilled?.Invoke(victim.Player);
            }

            if (killer.Player != null)
            {
                var pdKiller = killer.Get<HumanAgentData>();
                if (pdKiller.PlayerData is BattlegroundsPlayerData bpdKiller && bpdKiller.GetStats() != null && killer != victim)
                    bpdKiller.GetStats().Kills++;
                PlayerKill?.Invoke(killer.Player);

                if (!(BelroTo.Game is LobbyGamemode))
                {
                    // Quest events
                    if (Network.IsServer)
                    {
                        if (victim != killer && victim.Player != null && IsRewardableAction(victim, killer))
                        {
                            BelroTo.QuestEvents?.OnPlayerKilledPlayerServer(killer);
                            BelroTo.QuestEvents?.OnPlayerAssist(killer.Player);
                            BelroTo.QuestEvents?.OnPlayerKill(killer, victim, pdKiller);
                        }
                    }
                }
            }

            if (Network.IsServer)
                AgentKill.SendToInitializedClientsExcludeServer(victim.Id, killer.Id);
        }


        /// <summary>
        /// Returns true when there is no team-hit punisher or when it does not report the agents as
        /// allies. Comparing with != true makes a null result count as rewardable.
        /// </summary>
        public bool IsRewardableAction(Agent agent1, Agent agent2)
        {
            return BelroTo.Game.TeamhitsPunisher?.AgentsAreOnAlliedTeam(agent1, agent2) != true;
        }

        /// <summary>
        /// Post-increment: returns the current counter, then advances it. Three calls on a new
        /// manager return 0, 1 and 2.
        /// </summary>
        public int GenerateNextPlayerDataId()
        {
            return _playerDataNextId++;
        }

        /// <summary>
        /// The order matters. The new record is sent to the other initialized clients and to the
        /// new player. Then the new player receives tint data for spawned agents and every existing
        /// record. The new record joins the local list only after that loop, so the loop never
        /// sends the new player its own record a second time. Last, the record is marked
        /// initialized and PlayerInitialized fires.
        /// </summary>
        public void OnPlayerConnected(Player player)
        {
            var data = _autoPlayerDataCreation ? _playerDataCreator(player) : player.Get<PlayerData>();

            data.Id = GenerateNextPlayerDataId();

            // Logs the id just assigned from the shared counter.
            Game.Message("Player allocated ID " + data.Id);

            // Send our own player data for ourself
            // All clients except player
            AddPlayerData.SendToInitializedClientsExcludeServerAndPlayer(player, data);
            // Send to current or new client on next tick
            AddPlayerData.SendToClient(player, data);

            // Send already spawned clients tint data
            foreach (var agent in World.Agents)
            {
                // Agents with no HumanAgentData are skipped by the null-conditional call.
                agent.Get<HumanAgentData>()?.SendToNewPlayer(player);
            }

            // Send all players to the new player
            foreach (var foreignPlayer in BelroTo.Game.Players)
            {
                // Bots are sent the same way OnBotAdd and OnBotSpawn send them: AddBot first, then
                // SpawnBot only if the bot is alive, so the client already has the record when the
                // spawn links it to an agent.
                if (foreignPlayer.IsBot)
                {
                    AddBot.SendToClient(player, foreignPlayer.Id, foreignPlayer.Team.Id, foreignPlayer.Kills, foreignPlayer.Deaths);
                    if (foreignPlayer.IsAlive())
                        SpawnBot.SendToClient(player, foreignPlayer.Id, foreignPlayer.Agent.Id);
                    
                }
                else
                {
                    AddPlayerData.SendToClient(player, foreignPlayer);
                }
            }

            // Initialize locally
            BelroTo.Game.Players.Add(data);
            // Set only after the record is in the local list.
            data.Initialized = true;
            data.LastActive = Engine.Time;
            // Add to spam checker
            data.LastReceivedHitTime = Engine.Time - 60;
            // Like the other three timestamps, this is set 60 before the current Engine.Time, so
            // the spam checker sees the player as idle from the start.
            data.LastGaveHitTime = Engine.Time - 60;
            data.LastGotBlockedTime = Engine.Time - 60;
            data.LastDidBlockTime = Engine.Time - 60;

            // Raised only after the record is in the list and its timestamps are set.
            PlayerInitialized?.Invoke(player);
        }

        /// <summary>
        /// Players without UserData, meaning no PlayerData was attached, skip cleanup, but
        /// PlayerDisconnected is still raised for them.
        /// </summary>
        public void OnPlayerDisconnected(Player player)
        {
            Game.Message("Player disconnected: " + player.Name + " id: " + player.Get<PlayerData>()?.Id.ToString()??"");
            
            // Dispose of player data if he played, both on server & clients
            if (player.UserData != null)
            {
                // Assumes that UserData being non-null means Get<PlayerData>() returns a record.
                if (player.Get<PlayerData>().IsAlive())
                {
                    // A living player is killed before the record is removed.
                    player.Get<PlayerData>().Suicide();
                }
                // The server tells clients to remove the record, and then every instance removes
                // it from its team and from the players list.
                if (Network.IsServer)
                    RemovePlayerData.SendToInitializedClientsExcludeServer(player.Get<PlayerData>().Id);
                
                player.Get<PlayerData>().Team.Players.Remove(player.Get<PlayerData>());
                BelroTo.Game.Players.Remove(player.Get<PlayerData>());
            }

            PlayerDisconnected?.Invoke(player);
        }

        /// <summary>
        /// Client-side handler for one player record. The _data element both writes the record when
        /// it is sent and parses it on receipt.
        /// </summary>
        private class AddPlayerDataNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "AddPlayerData";
            private readonly PlayerDataNetworkElement _data;

            public AddPlayerDataNetworkAction()
            {
                _data = new PlayerDataNetworkElement(this);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Every nested action in this class throws on any connection kind other than
                // ClientToClients.
                if (connection != NetmsgConnection.ClientToClients)
                    throw new Exception("Client-only method");

                var player = _data.Value.Player;
                var data = _data.Value;

                Game.Message("Add player Data received for name: " + player?.Name);

                // If this client already received a world message and created his player object, put in place the right data.
                if (player.Agent != null && player.Agent.Valid && player.Agent.UserData != null)
                {
                    // The agent already exists, so the received data is attached now. A pending
                    // DeferredSpawn runs once and is cleared so it cannot run again.
                    var humanAgentData = player.Agent.Get<HumanAgentData>();
                    humanAgentData.PlayerData = data;
                    if (humanAgentData.DeferredSpawn != null)
                    {
                        humanAgentData.DeferredSpawn();
                        humanAgentData.DeferredSpawn = null;
                    }
                }
                
                // There's a synchronization issue here
                // If the client gets the player message before the world message, it won't be able to apply player data since no agent object has been created.
                // Log this.
                else if (player.Agent != null && player.Agent.UserData == null)
                {
                    // Logs only; the agent keeps no PlayerData from this message.
                    Game.Message("Agent playerData not assigned: Agent.UserData is null");
                }

                // Added whatever the agent's state, so the record is listed even when the agent
                // link could not be made.
                BelroTo.Game.Players.Add(data);
                
                // data.Team must have been filled in by PlayerData.MessageGet, because its Id is
                // read here.
                BelroTo.Game.PlayersEventsManager.PlayerTeamChanged?.Invoke(data.Team.Id, data.Id);
            }
        }

        /// <summary>
        /// Client-side handler that rebuilds a bot record from the four fields OnBotAdd sends. The
        /// element constructor arguments set the wire format for both ends, because the same class
        /// serializes and parses.
        /// </summary>
        private class AddBotNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "AddBot";
            private readonly IntNetworkElementBits _playerDataId;
            private readonly IntNetworkElementBits _teamId;
            private readonly IntNetworkElementBits _kills;
            private readonly IntNetworkElementBits _deaths;
            private PlayersEventsManager _manager; 

            public AddBotNetworkAction(PlayersEventsManager manager)
            {
                _manager = manager;
                _playerDataId = new IntNetworkElementBits(this, 32, 0);
                _teamId = new IntNetworkElementBits(this, 4, 0);
                _kills = new IntNetworkElementBits(this, 16, -100);
                _deaths = new IntNetworkElementBits(this, 16, 0);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ClientToClients)
                    throw new Exception("Client-only method");

                Game.Message("Received bot with id" + _playerDataId.Value + " from " + sender.Id);

                // Uses the manager passed at construction, so a BotDataCreator set on that manager
                // takes effect.
                var data = _manager._botDataCreator();

                data.Id = _playerDataId.Value;
                // The team id indexes BelroTo.Game.Teams directly.
                data.Team = BelroTo.Game.Teams[_teamId.Value];
                data.Kills = _kills.Value;
                data.Deaths = _deaths.Value;
                
                BelroTo.Game.Players.Add(data);
            }
        }

        /// <summary>
        /// Client-side handler that links a known bot record to its agent. An unknown record id is
        /// ignored without a log.
        /// </summary>
        private class SpawnBotNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "SpawnBot";
            private readonly IntNetworkElementBits _playerDataId;
            private readonly IntNetworkElementBits _agentId;

            public SpawnBotNetworkAction()
            {
                _playerDataId = new IntNetworkElementBits(this, 32, 0);
                _agentId = new IntNetworkElementBits(this, 32, 0);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ClientToClients)
                    throw new Exception("Client-only method");

                var data = BelroTo.Game.Players.FirstOrDefault(pd => pd.Id == _playerDataId.Value);
                if (data == null)
                    return;

                var agent = World.GetAgentById(_agentId.Value);
                // Assigned before the checks, so when no agent is found the record's Agent becomes
                // null.
                data.Agent = agent;
                
                if (agent == null)
                {
                    Game.Message("Bot spawn failed due to lack of agent", GuiColor.Red.Value);
                    return;
                }
                
                if (agent.Get<HumanAgentData>() == null)
                {
                    Game.Message("Bot spawn failed due to lack of human agent data", GuiColor.Red.Value);
                    return;
                }

                // Links the agent back to the record only when it has HumanAgentData.
                agent.Get<HumanAgentData>().PlayerData = data;
            }
        }

        /// <summary>
        /// Client-side handler that moves a known record to another team. An unknown record id is
        /// ignored.
        /// </summary>
        private class SwitchTeamNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "SwitchTeam";
            private readonly IntNetworkElementBits _playerDataId;
            private readonly IntNetworkElementBits _teamId;

            public SwitchTeamNetworkAction()
            {
                _playerDataId = new IntNetworkElementBits(this, 32, 0);
                _teamId = new IntNetworkElementBits(this, 8, 0);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ClientToClients)
                    throw new Exception("Client-only method");

                var data = BelroTo.Game.Players.FirstOrDefault(pd => pd.Id == _playerDataId.Value);
                if (data == null)
                    return;

                // A team id of 0 picks the team with the fewest players. OrderByDescending is
                // stable, so with counts [3, 1, 1] in list order the result is [3, 1, 1], and
                // Last() takes the third team. Any other id indexes Teams.
                var team = _teamId.Value == 0
                    ? BelroTo.Game.Teams.OrderByDescending(t => t.Players.Count).Last()
                    : BelroTo.Game.Teams[_teamId.Value];

                data.Team = team;
                
                // Passes the received team id, not the id of the team chosen above.
                BelroTo.Game.PlayersEventsManager.PlayerTeamChanged?.Invoke(_teamId.Value, _playerDataId.Value);
            }
        }

        /// <summary>
        /// Client-side handler that drops a record by id. It logs and returns when the id is not
        /// listed.
        /// </summary>
        private class RemovePlayerDataNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "RemovePlayerData";
            private readonly IntNetworkElementBits _playerDataId;

            public RemovePlayerDataNetworkAction()
            {
                _playerDataId = new IntNetworkElementBits(this, 32, 0);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ClientToClients)
                    throw new Exception("Client-only method");

                Game.Message("Removing player with data id " + _playerDataId.Value);
                
                var playerData = BelroTo.Game.Players.FirstOrDefault(pd => pd.Id == _playerDataId.Value);
                if (playerData == null)
                {
                    Game.Message("... no playerData found in players list");
                    return;
                }

                BelroTo.Game.Players.Remove(playerData);
                playerData.Team = null;
            }
        }

        /// <summary>
        /// Client-side handler that replays the server's kill through Game.AgentHit with zero
        /// damage and the death flag set.
        /// </summary>
        private class AgentKillNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "AgentKill";
            private readonly IntNetworkElementBits _victimId;
            private readonly IntNetworkElementBits _sourceId;

            public AgentKillNetworkAction()
            {
                _victimId = new IntNetworkElementBits(this, 11, 0);
                _sourceId = new IntNetworkElementBits(this, 11, 0);
            }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ClientToClients)
                    throw new Exception("Client-only method");

                var victim = World.GetAgentById(_victimId.Value);
                var killer = World.GetAgentById(_sourceId.Value);
                
                // Agents are looked up by the ids OnAgentKilled sent. A missing agent is passed on
                // as whatever GetAgentById returns.
                BelroTo.Game.AgentHit(victim, killer, 0, death: true);
            }
        }

        /// <summary>
        /// Serializes a PlayerData with its player id and title ahead of the fields PlayerData
        /// writes itself.
        /// </summary>
        private class PlayerDataNetworkElement : AbstractNetworkElement<PlayerData>
        {
            public PlayerDataNetworkElement(AbstractNetmsgAction action) : base(action)
            {
            }

            /// <summary>
            /// Reads in the order MessagePut writes: player id, where -1 means no player, then
            /// title text, title type and the record's own fields. It builds the record with the
            /// manager's _playerDataCreator and always gives it a fresh TitleDto.
            /// </summary>
            public override void MessageGet(Message message, Player sender)
            {
                int id = message.TakeInt(12, -1);
                var player = id == -1
                    ? null
                    : Network.GetPlayerById(id);
                Game.Message("PlayerDataNetworkElement Player id: " + id + " player null? " + (player == null) + " name " + player?.Name);
                // Reaches the manager through BelroTo.Game, so it must be set when the message
                // arrives.
                Value = BelroTo.Game.PlayersEventsManager._playerDataCreator(player);
                Value.Title = new Common.Battlegrounds.Dto.TitleDto();
                Value.Title.Text = message.TakeString();
                Value.Title.Type = (CharacterTitleType) message.TakeInt(2);
                Value.MessageGet(message);
                if(player != null && player.Get<PlayerData>() != null)
                    Game.Message("PlayerData.Id " + player.Get<PlayerData>().Id  + " in Value: " + Value.Id);
            }

            /// <summary>
            /// Writes what MessageGet reads, in the same order: player id (-1 for a bot), title
            /// text, title type, then the rest of the PlayerData.
            /// </summary>
            public override void MessagePut(Message message, PlayerData value)
            {
                message.PutInt(value.Player?.Id ?? -1, 12, -1);
                // A missing title is sent as empty text with type 0. MessageGet always creates a
                // TitleDto, so the receiver never sees a null title.
                message.PutString(value.Title?.Text ?? "");
                message.PutInt((int)(value.Title?.Type ?? 0), 2);
                value.MessagePut(message);
            }
        }
        /// <summary>
        /// Argument order is team id first, then record id, matching both Invoke calls.
        /// </summary>
        public delegate void PlayerTeamChangedEventHandler(int teamId, int playerDataId);
    }
}

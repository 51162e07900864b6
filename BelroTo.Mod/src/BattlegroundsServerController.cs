/*
 * Runs the server side of a battlegrounds match against the master server: each battle frame
 * `Update` sends a heartbeat and applies the squad, ban and mute events that come back. It also
 * flushes batched XP and stats, and sends queued player-data requests on their own timers.
 * Connecting players wait in `_playersToInit` until a batch reply creates their `TPlayerData`,
 * which joins `Players`. From then on, XP from kills, assists and vicinity collects in
 * `_xpToSend`, keyed by character id. On Duel and SequentialBattle servers that are not yet full,
 * it polls regional player counts and may advise human players to switch to the other
 * Skirmish/SequentialBattle type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Utils;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class BattlegroundsServerController<TPlayerData> : BattlegroundsServerController where TPlayerData : BattlegroundsPlayerData, new()
    {
        /// <summary>
        /// The timestamps below hold the last `Engine.Time` a batch was sent. `Update` compares
        /// each one with its delay constant, so each batch goes out at most once per delay.
        /// </summary>
        private double _lastSentHeartbeatUpdated = 0;
        private const double HeartbeatDelay = 5;

        /// <summary>
        /// Starting at `XpDelay` (5) instead of 0 means the first player-data batch can't be sent
        /// until `Engine.Time` passes 5 + 3 = 8.
        /// </summary>
        private double _lastSentPlayersInit = XpDelay; // this sets the delay
        private const double PlayersToInitDelay = 3;

        private double _lastSentXp = 0;
        private const double XpDelay = 5;

        private double _lastSentStats = 0;
        private const double StatsDelay = 10;

        /// <summary>
        /// Keyed by the processed Steam id from `OnPlayerConnected`. `ReceivedPlayersInitRequest`
        /// looks players up by the `SteamId` the master server returns, so the two ids must match.
        /// </summary>
        private Dictionary<long, Player> _playersToInit = new Dictionary<long, Player>();
        private Dictionary<long, AddXpDto> _xpToSend = new Dictionary<long, AddXpDto>(); // key: character id

        /// <summary>
        /// Set far in the future by the constructor, then rebased on the first battle frame by
        /// `StartRegionPlayerCountTimer`.
        /// </summary>
        protected const double CheckRegionPlayerCountsDelay = 30;
        protected double _lastCheckRegionPlayerCounts;

        /// <summary>
        /// Indexed by the numeric value of `ServerType`. It remembers which other server type was
        /// under its switch threshold at the last poll, so a notice fires only when that type rises
        /// back over it.
        /// </summary>
        private bool[] otherServerTypeWasBelowPlayerThreshold = new bool[10];
        /// <summary>
        /// The pending recommendation shown to eligible players. Null means there is nothing to
        /// show; it is reset to null on each poll and whenever the server has too many human
        /// players.
        /// </summary>
        private ServerTypePlayerStats sendPlayerCountNotificationToNewPlayers;

        public List<TPlayerData> Players = new List<TPlayerData>();

        /// <summary>
        /// Hooks `Update` into every battle frame and picks a random `TimeOfDay` between 0 and 1
        /// for the match.
        /// </summary>
        public BattlegroundsServerController()
            : base(false)
        {
            Game.Message("Server started!!!");
            StatisticsCollector = new BattlegroundsStatisticsCollector(this);
            BattleEvent.BattleFrameStarted(Update);
            QuestEvents = new QuestEventHandler();
            var random = new Random();
            TimeOfDay = random.NextFloat();

            // Pushes the region check far away so it cannot fire before
            // `StartRegionPlayerCountTimer` sets the real start on the first battle frame.
            _lastCheckRegionPlayerCounts = Engine.Time + 1000000;
            BattleEvent.BattleFrameStarted(StartRegionPlayerCountTimer);
            sendPlayerCountNotificationToNewPlayers = null;
        }

        /// <summary>
        /// Runs once: it calls `BattleFrameStarted` with `false` for itself, then sets the first
        /// region check. On Duel servers the timestamp is backdated by the full delay, so the check
        /// runs on the next frame. Other servers get their first check 30 + 30 = 60 seconds after
        /// the first frame.
        /// </summary>
        private void StartRegionPlayerCountTimer(float time)
        {
            BattleEvent.BattleFrameStarted(StartRegionPlayerCountTimer, false);
            if (ServerInitParams?.Type == ServerType.Duel)
                _lastCheckRegionPlayerCounts = Engine.Time - CheckRegionPlayerCountsDelay;
            else
                _lastCheckRegionPlayerCounts = Engine.Time + CheckRegionPlayerCountsDelay;
        }

        /// <summary>
        /// Per-frame driver for all timed work. Nothing runs after `_battleEnded`; `OnBattleEnd`
        /// does the final flush.
        /// </summary>
        private void Update(float time)
        {
            if (_battleEnded)
                return;


            if (Engine.Time > _lastSentHeartbeatUpdated + HeartbeatDelay)
            {
                _lastSentHeartbeatUpdated = Engine.Time;
                // `updatePlayers` stays false during the first 120 seconds after
                // `BattleStartedTime`, so early heartbeats report the count without asking the
                // master to update active players.
                var sendActivePlayersUpdate = Engine.Time > BattleStartedTime + 120; // do not update player count until game started (we don't want to count players who are not in battle yet)
                My.MasterServer.Get("api/BattlegroundsServers/Heartbeat?players=" + BelroTo.Game.Players.Count + "&updatePlayers=" + sendActivePlayersUpdate, typeof(List<Common.Master.Dto.Epic.Events.EventDto>), task =>
                {
                    var eventsDto = (List<Common.Master.Dto.Epic.Events.EventDto>) task.Data;
                    if (eventsDto != null)
                    {
                        foreach (var eventDto in eventsDto)
                        {
                            switch (eventDto.Type)
                            {
                                case Common.Master.Dto.Epic.Events.GameEventType.SQUAD_CHANGED:
                                    // The master sends the Steam id as a signed number; it is cast
                                    // to `ulong` to compare with the network players.
                                    ulong playerSteamId = (ulong) ((Common.Master.Dto.Epic.Events.PlayerSquadChangedEventDto) eventDto.Dto).PlayerSteamId;
                                    var player = Network.Players.FirstOrDefault(candidate => candidate.SteamId == playerSteamId);
                                    if (player != null)
                                    {
                                        var squadChangedEventDto = (Common.Master.Dto.Epic.Events.PlayerSquadChangedEventDto) eventDto.Dto;
                                        int squad;
                                        // The master's squad ids are mapped to small local numbers
                                        // in order of first sight. The first new id becomes 1, the
                                        // next 2, and so on. An id of zero or less means no squad,
                                        // local 0.
                                        if (squadChangedEventDto.SquadId > 0)
                                        {
                                            if (!SquadIds.TryGetValue(squadChangedEventDto.SquadId, out squad))
                                            {
                                                squad = SquadIds.Count + 1;
                                                SquadIds.Add(squadChangedEventDto.SquadId, squad);
                                            }
                                        }
                                        else
                                        {
                                            squad = 0;
                                        }

                                        var changed = false;
                                        if (player.Get<BattlegroundsPlayerData>().Squad != squad)
                                        {
                                            Game.Message("Squad changed event found for " + player.Name);
                                            changed = true;
                                        }

                                        // The squad is assigned even when unchanged. Only a real
                                        // change, by a player with a squad or a clan tag, can
                                        // trigger the rebalance below.
                                        player.Get<BattlegroundsPlayerData>().Squad = squad;

                                        if (changed)
                                        {
                                            if (squadChangedEventDto.SquadId > 0 || !string.IsNullOrEmpty(player.Get<BattlegroundsPlayerData>().ClanTag))
                                            {
                                                // Moves the player to a team only when squad
                                                // affinity is forced and the teams were not fixed in
                                                // advance.
                                                if (BelroTo.Game.ForceSquadAffinity() && !BattlegroundsTeamBalancer.PredeterminedTeams)
                                                {
                                                    // transfer by squad update if squad update occurs
                                                    BattlegroundsTeamBalancer.SelectTeamForPlayer(player.Get<BattlegroundsPlayerData>(), true);
                                                }
                                            }
                                        }
                                    }

                                    break;
                                case Common.Master.Dto.Epic.Events.GameEventType.PLAYER_BANNED:
                                {
                                    var banEvent = (Common.Master.Dto.Epic.Events.PlayerBannedEventDto) eventDto.Dto;
                                    var bannedPlayer = Network.Players.FirstOrDefault(candidate => (long) candidate.SteamId == banEvent.PlayerSteamId);
                                    bannedPlayer?.Kick("You have been banned!");
                                    break;
                                }
                                case Common.Master.Dto.Epic.Events.GameEventType.PLAYER_MUTED:
                                {
                                    var muteEvent = (Common.Master.Dto.Epic.Events.PlayerMutedEventDto) eventDto.Dto;
                                    var mutedPlayer = Network.Players.FirstOrDefault(candidate => (long) candidate.SteamId == muteEvent.PlayerSteamId);
                                    if (mutedPlayer != null)
                                        mutedPlayer.Get<PlayerData>().MutedUntil = muteEvent.MutedUntil;
                                    break;
                                }
                                // Any event type not handled above throws inside the heartbeat
                                // callback. The events after it in the same reply are then not
                                // processed.
                                default:
                                    throw new Exception("Wrong event type: " + eventDto.Type);
                            }
                        }
                    }
                });
            }

            // `DateTime.MinValue` means no session end was set. Otherwise the server is restarted
            // once it runs 15 seconds past the scheduled end.
            if (SessionEndUTC != DateTime.MinValue && DateTime.UtcNow > SessionEndUTC.AddSeconds(15))
            {
                Game.Message("Server failed to finish by end time (maybe due to errors?), forcing a restart ");
                RestartServer(0, true);
            }

            // The XP and stats flushes run on their own 5 and 10 second timers. Player-data
            // requests go out only when someone is queued.
            if (Engine.Time > _lastSentXp + XpDelay)
                SendXp();

            if (Engine.Time > _lastSentStats + StatsDelay)
                SendPlayersStats();

            if (Engine.Time > _lastSentPlayersInit + PlayersToInitDelay && _playersToInit.Count > 0)
                SendPlayersInitRequest();

            // Too many human players makes any pending recommendation void. With few enough, only
            // Duel and SequentialBattle servers poll the master for regional counts every 30
            // seconds.
            if (BelroTo.Game.Players.Where(pdata => !pdata.IsBot).Count() > BattlegroundsConstants.Server.MaxPlayersOnServerForPlayerCountNotification[(int) ServerInitParams?.Type])
            {
                sendPlayerCountNotificationToNewPlayers = null;
            }
            else if (ServerInitParams?.Type == ServerType.Duel || ServerInitParams?.Type == ServerType.SequentialBattle)
            {
                if (Engine.Time > _lastCheckRegionPlayerCounts + CheckRegionPlayerCountsDelay)
                {
                    _lastCheckRegionPlayerCounts = Engine.Time;
                    var dto = new MatchmakingParametersDto();
                    dto.PingToLocations = new Dictionary<int, int>();
                    // Cleared before the request, so no old recommendation survives a poll. It is
                    // set again only if the reply crosses a threshold.
                    sendPlayerCountNotificationToNewPlayers = null;
                    My.MasterServer.SerializeAndPost("api/Matchmaking/GetPlayersOnline?datacenter=" + ManualConfig.MyConfig.Datacenter, dto, task =>
                    {
                        var data = (List<ServerTypePlayerStatsDto>) task.Data;
                        if (data != null)
                            NotifyPlayerCounts(data);
                    }, typeof(List<ServerTypePlayerStatsDto>));
                }
            }
        }

        /// <summary>
        /// Duel servers pass the counts on to the duel controller. Other servers only look at the
        /// other one of the Skirmish and SequentialBattle types.
        /// </summary>
        private void NotifyPlayerCounts(List<ServerTypePlayerStatsDto> data)
        {
            if (ServerInitParams?.Type == ServerType.Duel)
            {
                BelroTo.Duel?.DuelServerController?.NotifyPlayerCounts(data);
                return;
            }

            foreach (var serverTypePlayerStatsDto in data)
            {
                if ((serverTypePlayerStatsDto.ServerType == ServerType.Skirmish || serverTypePlayerStatsDto.ServerType == ServerType.SequentialBattle)
                    && ServerInitParams?.Type != serverTypePlayerStatsDto.ServerType) // it's the "other" Skirmish/SequentialBattle server
                {
                    // Hysteresis against flapping. With a threshold of 6, counts 5, 7, 5, 8 notify
                    // at 7 and again at 8, but counts 7, 8, 9 notify only once. A threshold of 0
                    // notifies on every poll.
                    if (serverTypePlayerStatsDto.AssignedPlayers >= BattlegroundsConstants.Server.MinPlayersOnOtherServerToRecommendSwitch[(int) serverTypePlayerStatsDto.ServerType])
                    {
                        if (otherServerTypeWasBelowPlayerThreshold[(int) serverTypePlayerStatsDto.ServerType] 
                            || BattlegroundsConstants.Server.MinPlayersOnOtherServerToRecommendSwitch[(int)serverTypePlayerStatsDto.ServerType] == 0
                            ) // server was below the threshold recently (not to notify for every small change around levels like "6,7,5,6,8,6,7,5" etc.)
                        {
                            sendPlayerCountNotificationToNewPlayers = new ServerTypePlayerStats
                            {
                                ServerType = serverTypePlayerStatsDto.ServerType,
                                AssignedPlayers = serverTypePlayerStatsDto.AssignedPlayers,
                                MaxPlayers = serverTypePlayerStatsDto.MaxPlayers,
                                DataCentreID = serverTypePlayerStatsDto.DataCenterID
                            };

                            // Counts the notices sent in this pass. The statistics endpoint is
                            // then posted once with the total rather than once per player.
                            int notificationSent = 0;
                            // instantly show everyone on server
                            foreach (var player in Network.Players.Where(player => player != Network.ServerPlayer && player.UserData != null && player.Get<PlayerData>().IsBot == false))
                            {
                                // Passing `reCheckCount` false skips the player-count check (count
                                // taken as 0), since the count was already checked in `Update`.
                                // `sendMasterNotification` false leaves the reporting to the
                                // single post below.
                                notificationSent += CheckPendingLowPlayerNotification(player, false, false);
                            }

                            if (notificationSent > 0)
                                My.MasterServer.Post($"api/Statistics/PlayerCountNotificationSent?targetServerType={serverTypePlayerStatsDto.ServerType.ToString()}&numPlayers={notificationSent}");
                        }

                        otherServerTypeWasBelowPlayerThreshold[(int) serverTypePlayerStatsDto.ServerType] = false;
                    }
                    else
                    {
                        otherServerTypeWasBelowPlayerThreshold[(int) serverTypePlayerStatsDto.ServerType] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 if a notice was sent to this player, otherwise 0. A player gets a notice only
        /// if the data is initialized and no earlier notice was sent. The
        /// `SentPlayerCountNotification` flag keeps repeated calls from connect events and polls
        /// from sending twice.
        /// </summary>
        public override int CheckPendingLowPlayerNotification(Player player, bool reCheckCount = true, bool sendMasterNotification = true)
        {
            // this gets triggered by a timer in battlegrounds server, but on pay per win server (and possibly other server types?) there might be no "isBot==false" players at battle start
            // so for them we check on each player connect/disconnect until we should know how many players are on this server
            if (sendPlayerCountNotificationToNewPlayers != null)
            {
                var currentPlayerCount = reCheckCount ? BelroTo.Game.Players.Where(pdata => !pdata.IsBot).Count() : 0;
                if (currentPlayerCount <= BattlegroundsConstants.Server.MaxPlayersOnServerForPlayerCountNotification[(int) ServerInitParams?.Type])
                {
                    if (player.UserData != null && player.Get<PlayerData>().Initialized && !player.Get<BattlegroundsPlayerData>().SentPlayerCountNotification)
                    {
                        BattlegroundsNetworkMessages.PlayerCountNotification.SendToClient(player, ServerInitParams?.Type,
                            sendPlayerCountNotificationToNewPlayers.ServerType,
                            sendPlayerCountNotificationToNewPlayers.AssignedPlayers,
                            sendPlayerCountNotificationToNewPlayers.DataCentreID);

                        if (player.UserData != null && player.Get<BattlegroundsPlayerData>() != null)
                            player.Get<BattlegroundsPlayerData>().SentPlayerCountNotification = true;

                        if (sendMasterNotification)
                            My.MasterServer.Post($"api/Statistics/PlayerCountNotificationSent?targetServerType={sendPlayerCountNotificationToNewPlayers.ServerType.ToString()}&numPlayers=1");

                        return 1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Snapshots the queue so the reply handler sees exactly the players in this request. The
        /// live queue is cleared right away, and players who connect during the request wait for
        /// the next batch.
        /// </summary>
        public void SendPlayersInitRequest()
        {
            // ReSharper disable once InconsistentNaming
            var playersWaiting = new Dictionary<long, Player>(_playersToInit);

            // The body is a JSON array of the queued processed Steam ids. Each id in the reply is
            // looked up in the snapshot.
            My.MasterServer.Post("api/Battlegrounds/GetPlayerForServerBatch", JsonConvert.SerializeObject(playersWaiting.Keys)
                , task => ReceivedPlayersInitRequest(task, playersWaiting), typeof(List<BattlegroundsPlayerDto>), false, true);

            _lastSentPlayersInit = Engine.Time;
            _playersToInit.Clear();
        }

        /// <summary>
        /// Ignored once the battle has ended. A failed HTTP status kicks every still-valid waiting
        /// player, because none can be set up without master data.
        /// </summary>
        protected virtual void ReceivedPlayersInitRequest(ResponseToHttpTask task, Dictionary<long, Player> playersWaiting)
        {
            if (_battleEnded)
                return;

            if (!task.Response.IsSuccessStatusCode)
            {
                Game.Message("Failed to get data from master server " + task.Response.StatusCode);

                var waitingPlayers = playersWaiting.Values.Where(player => player.Valid).ToList();
                for (var index = 0; index < waitingPlayers.Count; index++)
                {
                    var player = waitingPlayers[index];
                    Game.Message("Data request for player failed: " + player.Name);
                    player.Kick("Failed to get data from server");
                }

                return;
            }

            var members = (List<BattlegroundsPlayerDto>) task.Data;
            for (var index = 0; index < members.Count; index++)
            {
                var battlegroundsPlayerDto = members[index];
                var player = playersWaiting[battlegroundsPlayerDto.SteamId];
                // Players who disconnected while the request was in flight are skipped.
                if (!player.Valid)
                    continue;

                if (battlegroundsPlayerDto.AssignedTeam < 0)
                {
                    Game.Message("Got AssignedTeam " + battlegroundsPlayerDto.AssignedTeam + " for player: " + player.Name + ", kicking ...");
                    // A negative `AssignedTeam` is a rejection. A value of -2 means not approved
                    // for the event; any other negative value means no data was found.
                    player.Kick(battlegroundsPlayerDto.AssignedTeam == -2 ? "You are not approved to join this event" : "Player data not found on server");
                }
                else
                {
                    // Builds the player's data from the DTO, attaches it to the network player and
                    // tracks it in `Players`. Only then is the data-obtained event raised, so
                    // handlers can read it through `player.Get`.
                    var pdata = new TPlayerData();
                    pdata.Initialize(battlegroundsPlayerDto, player);
                    player.UserData = pdata;
                    Players.Add(pdata);
                    InvokePlayerDataObtained(player);
                }
            }
        }

        public override void OnPlayerConnected(Player player)
        {
            // The server's own player is never queued for a data request.
            if (player == Network.MyPlayer)
                return;

            Game.Message("Player connected: " + player.Name);
            // The Steam id goes through SuperKludge.ProcessSteamId before use as a key. A player
            // who connects again before the batch is sent replaces the earlier connection.
            _playersToInit[SuperKludge.ProcessSteamId(player.SteamId)] = player;
        }

        public override void OnRoundEnd()
        {
            My.MasterServer.Post("api/Statistics/SaveRoundStatistics", JsonConvert.SerializeObject(StatisticsCollector.OnRoundEnd()));
        }

        /// <summary>
        /// XP and CP pile up per character in `_xpToSend` until the next `SendXp`, so repeated
        /// awards merge into one entry. Score is recomputed from total XP with integer truncation:
        /// 255 XP gives a score of 25.
        /// </summary>
        public override void AddXp(BattlegroundsPlayerData data, int xp, int cp)
        {
            // A zero Steam id is rejected before anything is recorded.
            if (data.SteamId == 0)
                throw new Exception("THE FUCK?");
            if (!_xpToSend.TryGetValue(data.CharacterId, out AddXpDto dto))
            {
                dto = new AddXpDto
                {
                    CharacterId = data.CharacterId
                };
                _xpToSend.Add(data.CharacterId, dto);
            }

            dto.Xp += xp;
            dto.Cp += cp;

            data.XpGainedCurrentRound += xp;
            data.XpGained += xp;
            data.Score = (int) (data.XpGained / 10.0);

            // Only the broadcast value is clamped to -1000 to 60000; `data.Score` keeps its full
            // value.
            BattlegroundsNetworkMessages.SetPlayerScore.SendToInitializedClientsExcludeServer(data.Id, MathHelper.Clamp(data.Score, -1000, 60000));
            StatisticsCollector.OnXpEarned(data.SteamId, xp);
        }

        /// <summary>
        /// Only the per-round counter is reset; `XpGained` and the score keep counting across
        /// rounds.
        /// </summary>
        public override void OnRoundStarted()
        {
            foreach (var player in Players)
            {
                player.XpGainedCurrentRound = 0;
            }

            StatisticsCollector.OnRoundStarted();
        }

        /// <summary>
        /// `Update` stops running once the battle ends, so this flushes stats and XP one last time
        /// outside their timers.
        /// </summary>
        public override void OnBattleEnd()
        {
            SendPlayersStats();
            SendXp();
        }

        /// <summary>
        /// Sums damage on the victim by each human attacker from the victim's enemy team, leaving
        /// out the killer. Assist XP is then shared by each attacker's part of the victim's maximum
        /// health.
        /// </summary>
        public override void DistributeAssistXp(HumanAgentData victim, HumanAgentData killer, int assistXp)
        {
            var damageByPlayer = new Dictionary<PlayerData, int>();
            foreach (var tuple in victim.DealthDamageBy)
            {
                if (tuple.Item1 != killer.PlayerData)
                {
                    if (tuple.Item1.Team != victim.PlayerData.Team)
                    {
                        if (!tuple.Item1.IsBot) // exclude bots
                        {
                            damageByPlayer.TryGetValue(tuple.Item1, out int current);
                            damageByPlayer[tuple.Item1] = current + tuple.Item2;
                        }
                    }
                }
            }

            foreach (var pair in damageByPlayer)
            {
                var attackerData = (BattlegroundsPlayerData) pair.Key;
                var takenDamage = victim.MaxHealth;

                // Integer math. With 50 assist XP, 40 damage and 100 max health, the attacker gets
                // 20. One point of damage gives 0 XP, but still counts as an assist below.
                var xp = assistXp * pair.Value / takenDamage;
                if (xp > 0)
                    attackerData.EarnXp(xp, XpRewards.Assist);

                attackerData.GetStats().Assists++;
                BelroTo.QuestEvents?.OnPlayerAssist(attackerData.Player);
            }
        }

        /// <summary>
        /// Splits vicinity XP evenly, rounded down, among living agents within the distance whose
        /// team differs from the victim's, excluding the killer. For example, 100 XP over 3 agents
        /// gives 33 each. With no agents in range nothing is awarded.
        /// </summary>
        public override void DistributeVicinityXp(HumanAgentData victim, HumanAgentData killer, float distance, int vicinityXp)
        {
            var agentsInVicinity = TransformHelper.GetAgentInRange(victim.Agent.Position.Translation, distance, true)
                .Where(agent => agent.IsAlive && agent.Get<HumanAgentData>().PlayerData.Team.Id != victim.PlayerData.Team.Id && agent.Get<HumanAgentData>() != killer).ToList();

            for (var index = 0; index < agentsInVicinity.Count; index++)
            {
                var agent = agentsInVicinity[index];
                ((BattlegroundsPlayerData) agent.Get<HumanAgentData>().PlayerData).EarnXp(vicinityXp / agentsInVicinity.Count, XpRewards.Vicinity);
            }
        }

        /// <summary>
        /// Even with nothing to send, the timer is reset, so the next check waits a full delay.
        /// </summary>
        private void SendXp()
        {
            if (_xpToSend.Count == 0)
            {
                _lastSentXp = Engine.Time;
                return;
            }

            // The list is built before `_xpToSend` is cleared, so later awards start a fresh
            // batch.
            My.MasterServer.SerializeAndPost("api/Battlegrounds/Xp/AddBatch", _xpToSend.Values.ToList(), null, null, true);
            _lastSentXp = Engine.Time;
            _xpToSend.Clear();
        }

        /// <summary>
        /// Takes a copy of each non-empty stats object before `ClearStats` resets every player. The
        /// next interval then counts only new activity.
        /// </summary>
        public void SendPlayersStats()
        {
            SendPlayerStatsInternal(Players
                .Where(data => !data.IsStatsEmpty())
                .Select(data => Tuple.Create<long, AbstractBattleStatsDto>(data.SteamId, data.GetStats().Copy()))
                .ToList());
            Players.ForEach(data => data.ClearStats());
            _lastSentStats = Engine.Time;
        }

        /// <summary>
        /// Does nothing in this class. A subclass that overrides it decides what becomes of the
        /// collected `(SteamId, stats)` pairs.
        /// </summary>
        protected virtual void SendPlayerStatsInternal(List<Tuple<long, AbstractBattleStatsDto>> statsBySteamId, bool sync = false)
        {
        }
    }
}

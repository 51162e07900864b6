/*
 * Collects per-round battleground statistics from game events and returns them as a
 * GameRoundStatisticsDto. The constructor subscribes to player initialize and disconnect events
 * and to gamemode spawn and hit events, which fill _players, _disconnectedPlayers and the round
 * record during play. OnRoundStarted opens a round by replacing the record, stamping the start
 * time and clearing every player's stats. OnRoundEnd fills in duration, team sizes and per-player
 * statistics, and only after that drops players who left. OnXpEarned adds experience to a player
 * already in _players.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Battlegrounds
{
    using Common.Master.Dto.Statistics.Gameround;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;
    using global::BelroTo.Sdk.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class BattlegroundsStatisticsCollector
    {
        private static EpicLogger Logger = new EpicLogger(typeof(BattlegroundsStatisticsCollector));

        private BattlegroundsServerController _serverController;

        public DateTime CurrentRoundStart { get; set; }
        /// <summary>
        /// All user statistics of the current round mapped with their steam id.
        /// </summary>
        private Dictionary<long, BattlegroundsPlayerStatisticsData> _players = new Dictionary<long, BattlegroundsPlayerStatisticsData>();
        /// <summary>
        /// List of disconnected user steam ids, so we can remove them on round end
        /// </summary>
        private List<long> _disconnectedPlayers = new List<long>();
        /// <summary>
        /// Replaced on each OnRoundStarted; until then, PlayersLeft and team kills are counted into
        /// this instance.
        /// </summary>
        private GameRoundStatisticsDto _currentRound = new GameRoundStatisticsDto();

        public BattlegroundsStatisticsCollector(BattlegroundsServerController serverController)
        {
            this._serverController = serverController;
            BelroTo.Game.PlayersEventsManager.PlayerInitialized += p =>
            {
                // An existing entry is kept, so a reconnecting player keeps their stats object;
                // keys are the processed steam id, and OnXpEarned must be given that same form.
                if (!this._players.ContainsKey(p.SteamId.ProcessSteamId())) { this._players.Add(p.SteamId.ProcessSteamId(), new BattlegroundsPlayerStatisticsData(p.Get<PlayerData>(), p.SteamId.ProcessSteamId())); }
            };
            BelroTo.Game.PlayersEventsManager.PlayerInitialized += p =>
            {
                // Remove from disconnectes list if a users reconnects
                this._disconnectedPlayers.Remove(p.SteamId.ProcessSteamId());
            };
            // A disconnected player stays in _players until OnRoundEnd, so their stats are still
            // reported for the round they left.
            BelroTo.Game.PlayersEventsManager.PlayerDisconnected += p => this._disconnectedPlayers.Add(p.SteamId.ProcessSteamId());
            BelroTo.Game.PlayersEventsManager.PlayerDisconnected += _ => this._currentRound.PlayersLeft += 1;
            // Events
            My.Gamemode.AgentHitAgent += this.AgentHitAgent;
            My.Gamemode.PlayerSpawnQueue.PlayerSpawned += this.AgentSpawned;
        }

        public void OnRoundStarted()
        {
            this._currentRound = new GameRoundStatisticsDto();
            this.CurrentRoundStart = DateTime.UtcNow;

            // Reset stats of players - mainly reset kills and deaths for each round
            foreach (var player in this._players.Values)
            {
                player.ClearStats();
            }
        }

        private void AgentSpawned(PlayerData player, Agent agent)
        {
            // Died is subscribed before the player check, so bot agents also raise AgentDied.
            agent.Died += this.AgentDied;
            if (agent.Player == null) { return; }
            var steamId = agent.Player.SteamId.ProcessSteamId();
            if (this._players.TryGetValue(steamId, out var data))
            {
                data.LastSpawnTime = DateTime.UtcNow;
            }
            else
            {
                Logger.Warning("BattlegroundsStatisticsCollector AgentSpawned fails!");
            }
        }

        private void AgentDied(Agent agent)
        {
            // Agents with no player are not recorded; a message is shown unless the agent's player
            // data marks a bot.
            if (agent == null || agent.Player == null)
            {
                // Too many nulls in bg AgentHitAgent crashes (agent is the problem). so we will ignore disconnect spawns for now.
                if (agent == null || agent.GetPlayerData<PlayerData>() == null || !agent.GetPlayerData<PlayerData>().IsBot)
                {
                    Game.Message("null in BattlegroundsStatisticsCollector.AgentDied agent is null? " + (agent == null), uint.MaxValue);
                }
                return;
            }
            var steamId = agent.Player.SteamId.ProcessSteamId();
            if (this._players.TryGetValue(steamId, out var data))
            {
                data.LastDeathTime = DateTime.UtcNow;
                // Whole seconds between the last spawn and this death are truncated, e.g. spawn at
                // 12.4 s and death at 95.9 s gives 83.
                data.LifeDuration.Add((int)(data.LastDeathTime - data.LastSpawnTime).TotalSeconds);
            }
            else
            {
                Logger.Warning("BattlegroundsStatisticsCollector AgentDied fails!");
            }
        }

        private void AgentHitAgent(Agent agent, Agent source, int damage, bool death)
        {
            // Only killing hits count, credited to the source's team; a null source or a team id
            // other than 1 or 2 adds nothing.
            if (!death) { return; }

            if (source?.GetPlayerData<PlayerData>()?.Team?.Id == 1)
            {
                this._currentRound.Team1Kills += 1;
            }

            if (source?.GetPlayerData<PlayerData>()?.Team?.Id == 2)
            {
                this._currentRound.Team2Kills += 1;
            }
        }

        public GameRoundStatisticsDto OnRoundEnd()
        {
            this._currentRound.Timestamp = DateTime.UtcNow;
            this._currentRound.RoundDuration = (int)(DateTime.UtcNow - this.CurrentRoundStart).TotalSeconds;
            // Count team sizes
            this._currentRound.Team1Players = this._players.Values.Count(a => a.Data.Team?.Id == 1);
            this._currentRound.Team2Players = this._players.Values.Count(a => a.Data.Team?.Id == 2);

            this._currentRound.GameVersion = Game.ReleaseVersion;
            // Stats are mapped before disconnected players are removed, so players who left still
            // appear in this round's list.
            this._currentRound.PlayerStatistics = this._players.Values.Select(s => s.Map()).ToList();
            
            // Remove disconnected players
            foreach (var player in this._disconnectedPlayers)
            {
                this._players.Remove(player);
            }
            this._disconnectedPlayers.Clear();

            // The returned object is still the live round record until OnRoundStarted replaces it,
            // so later disconnects still raise its PlayersLeft.
            return this._currentRound;
        }

        public void OnXpEarned(long steamId, int xp)
        {
            if (this._players.TryGetValue(steamId, out var data))
            {
                data.XpGained += xp;
            }
            else
            {
                Logger.Warning("BattlegroundsStatisticsCollector OnXpEarned fails!");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Server side of a battlegrounds game server: what the master server gave this server, and
    /// the calls the gamemodes make without knowing the player data type. The work per player data
    /// type is in BattlegroundsServerController&lt;TPlayerData&gt;.
    /// </summary>
    internal abstract class BattlegroundsServerController
    {
        /// <summary>
        /// Reply of the master server to AddToServersList; null until then.
        /// </summary>
        public static ServerInitResponseDto ServerInitParams;

        /// <summary>
        /// DateTime.MinValue means the session has no end time.
        /// </summary>
        public static DateTime SessionEndUTC = DateTime.MinValue;

        /// <summary>
        /// Auth token the server was started with ("addtoserverlist ... token:").
        /// </summary>
        public static string UninitAuthToken;

        public event PlayerEventHandler PlayerDataObtained;

        public QuestEventHandler QuestEvents;
        protected BattlegroundsStatisticsCollector StatisticsCollector;

        /// <summary>
        /// Sent to each player once their data is obtained (SendTimeOfDay).
        /// </summary>
        public float TimeOfDay;

        public double BattleStartedTime;

        /// <summary>
        /// Master squad id to the small squad number used in this battle.
        /// </summary>
        protected Dictionary<long, int> SquadIds = new Dictionary<long, int>();

        protected bool _battleEnded;
        private bool _restarting;
        private double _restartTime;

        protected BattlegroundsServerController(bool battleEnded)
        {
            _battleEnded = battleEnded;
            BattleStartedTime = Engine.Time;
        }

        /// <summary>
        /// Registers this server with the master server under the given key; the reply sets
        /// ServerInitParams.
        /// </summary>
        public static void AddToServersList(string key, ServerHostParamsDto serverParams)
        {
            My.MasterServer.SerializeAndPost("api/BattlegroundsServers/AddToServersList?key=" + key, serverParams, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    Game.Message("Failed to add server to the servers list: " + task.Response.StatusCode);
                    return;
                }

                ServerInitParams = (ServerInitResponseDto) task.Data;
            }, typeof(ServerInitResponseDto));
        }

        public abstract void OnPlayerConnected(Player player);

        /// <summary>
        /// A server with few players may now fall under the notification limit, so the players
        /// still here are checked again.
        /// </summary>
        public virtual void OnPlayerDisconnected(Player player)
        {
            foreach (var other in Network.Players.Where(p => p != player && p != Network.ServerPlayer && p.UserData != null && !p.Get<PlayerData>().IsBot).ToList())
            {
                CheckPendingLowPlayerNotification(other);
            }
        }

        public abstract void OnRoundStarted();
        public abstract void OnRoundEnd();
        public abstract void OnBattleEnd();
        public abstract void AddXp(BattlegroundsPlayerData data, int xp, int cp);
        public abstract void DistributeAssistXp(HumanAgentData victim, HumanAgentData killer, int assistXp);
        public abstract void DistributeVicinityXp(HumanAgentData victim, HumanAgentData killer, float distance, int vicinityXp);
        public abstract int CheckPendingLowPlayerNotification(Player player, bool reCheckCount = true, bool sendMasterNotification = true);

        /// <summary>
        /// Called by the subclass once the player's data has been set up.
        /// </summary>
        protected void InvokePlayerDataObtained(Player player)
        {
            BattlegroundsNetworkMessages.SendTimeOfDay.SendToClient(player, TimeOfDay);
            PlayerDataObtained?.Invoke(player);
        }

        /// <summary>
        /// The first win of a UTC day gives the daily bonus.
        /// </summary>
        public bool DailyWinAvailable(Player player)
        {
            var data = player?.UserData as BattlegroundsPlayerData;
            return data != null && data.MostRecentFirstWin.Date < DateTime.UtcNow.Date;
        }

        /// <summary>
        /// A client asks for this after changing its character in the in-game barracks: its data
        /// is fetched again from the master server.
        /// </summary>
        public void RequestUpdateForPlayer(BattlegroundsPlayerData playerData)
        {
            var player = playerData.Player;
            My.MasterServer.Post("api/Battlegrounds/GetPlayerForServerBatch", JsonConvert.SerializeObject(new[] {playerData.SteamId}), task =>
            {
                if (!task.Response.IsSuccessStatusCode || !player.Valid)
                    return;

                var dto = ((List<BattlegroundsPlayerDto>) task.Data).FirstOrDefault(d => d.SteamId == playerData.SteamId);
                if (dto != null && dto.AssignedTeam >= 0)
                    playerData.Initialize(dto, player);
            }, typeof(List<BattlegroundsPlayerDto>), false, true);
        }

        /// <summary>
        /// Ends the battle once: stats and XP are flushed and every player is sent back with the
        /// "Battle finished." reason the clients know. Later calls do nothing.
        /// </summary>
        public void GoToPostBattle(int winningTeam = 0)
        {
            if (_battleEnded)
                return;

            Game.Message("Battle finished, winning team: " + winningTeam);
            OnBattleEnd();
            _battleEnded = true;
            KickAll("Battle finished.");
            RestartServer(5);
        }

        /// <summary>
        /// Sends every player away with "Battle over - going to next map." and ends this server
        /// after delaySeconds, so the host starts it again. A second call only counts when forced.
        /// </summary>
        public void RestartServer(int delaySeconds = 5, bool force = false)
        {
            if (_restarting && !force)
                return;

            _restarting = true;
            KickAll("Battle over - going to next map.");
            _restartTime = Engine.Time + delaySeconds;
            Game.FrameStarted -= CheckRestart;
            Game.FrameStarted += CheckRestart;
        }

        private void CheckRestart(float time)
        {
            if (Engine.Time < _restartTime)
                return;

            Game.FrameStarted -= CheckRestart;
            Engine.Exit();
        }

        private static void KickAll(string reason)
        {
            foreach (var player in Network.Players.Where(p => p != Network.ServerPlayer).ToList())
            {
                player.Kick(reason);
            }
        }
    }
}

/*
 * Collects connecting players and asks the master server for their epic battle data in one batch,
 * at most once per PlayersInitDelay seconds of engine time. Update decides when a batch is due,
 * and SendInitRequest posts the waiting ids and handles the reply. Each accepted player gets an
 * EpicBattlePlayerData as UserData before PlayerInitialized is raised. That event is chained into
 * PlayersEventsManager.OnPlayerConnected. When PlayersEventsManager raises its own
 * PlayerInitialized, OnPlayerInitialized sends that player the current battle state and spawn
 * positions.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;
using BelroTo.Common.EpicBattle;
using BelroTo.Common.Master.Dto;
using BelroTo.Mod;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

#endregion

namespace BelroTo.Mod
{
    class EpicBattlePlayerInitializer
    {
        private const double PlayersInitDelay = 5;
        /// <summary>
        /// Players waiting for the next batch, keyed by the processed Steam id. The same id is sent
        /// to the master server and matched against each returned SteamId.
        /// </summary>
        private readonly Dictionary<long, Player> _playersAwaitingInitialization = new Dictionary<long, Player>();
        public event PlayerEventHandler PlayerInitialized;
        /// <summary>
        /// Engine time of the last batch. It starts at 0, so the first batch can go out once
        /// Engine.Time passes PlayersInitDelay.
        /// </summary>
        private double _lastInitSent;

        public EpicBattlePlayerInitializer()
        {
            BattleEvent.BattleFrameStarted(Update);
            BattleEvent.NetworkPlayerConnected(OnPlayerConnected);

            PlayerInitialized += My.Gamemode.PlayersEventsManager.OnPlayerConnected;
            My.Gamemode.PlayersEventsManager.PlayerInitialized += OnPlayerInitialized;

        }

        private void OnPlayerConnected(Player player)
        {
            // A newer connection replaces one with the same processed id that is already waiting,
            // for example on a quick reconnect before the batch is sent.
            _playersAwaitingInitialization[SuperKludge.ProcessSteamId(player.SteamId)] = player;
        }

        private void Update(float time)
        {
            // Example: after a batch sent at 12.0, the next one waits until Engine.Time exceeds
            // 17.0. Nothing is sent while no player is waiting.
            if (_playersAwaitingInitialization.Count > 0 && _lastInitSent + PlayersInitDelay < Engine.Time)
            {
                SendInitRequest();
            }
        }

        private void SendInitRequest()
        {
            // The callback uses this snapshot because the live dictionary is cleared right after
            // posting and refills with players who connect before the reply arrives.
            var copy = new Dictionary<long, Player>(_playersAwaitingInitialization);
            My.MasterServer.Post("api/EpicBattle/GetPlayerForServerBatch", JsonConvert.SerializeObject(copy.Keys),
                (ResponseToHttpTask task) =>
                {
                    // When the request fails, every player in this batch is kicked, since none of
                    // them can be given data.
                    if (!task.Response.IsSuccessStatusCode)
                    {
                        Sdk.Internals.Game.Message("Failed to get players data from master server");
                        foreach (Player player in copy.Values)
                        {
                            player.Kick("Failed to get data from master server");
                        }
                        return;
                    }

                    foreach (EpicBattlePlayerDto playerDto in (List<EpicBattlePlayerDto>) task.Data)
                    {
                        Player pl = copy[playerDto.SteamId];

                        // Only this player is skipped; later players in the batch are still
                        // handled.
                        if (!pl.Valid) continue;

                        // A KingdomId of -1 marks a player whom the master server does not place
                        // in this battle.
                        if (playerDto.KingdomId == -1)
                        {
                            pl.Kick("You can't fight in this battle");
                        }
                        else
                        {
                            var epicBattlePlayer = new EpicBattlePlayerData(pl);
                            epicBattlePlayer.Initialize(playerDto, pl);
                            pl.UserData = epicBattlePlayer;
                            PlayerInitialized?.Invoke(pl);
                        }
                    }

                },
                typeof(List<EpicBattlePlayerDto>));

            _playersAwaitingInitialization.Clear();
            _lastInitSent = Engine.Time;
        }

        public void OnPlayerInitialized(Player player)
        {
            EpicBattleStateSyncNetworkMessages.InitialState.SendToClient(player, BelroTo.EpicBattle.State, BelroTo.EpicBattle.SpawnPositions);
        }
    }
}

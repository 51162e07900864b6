/*
 * Sends the mode's player stats to the master server and, after player initialization, resyncs
 * troops when the peak number of attackers has changed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    class SequentialBattlegroundsServerController : BattlegroundsServerController<SequentialBattlePlayerData>
    {
        /// <summary>
        /// When sync is true, the list is serialized here with Json.NET and passed to PostSync.
        /// Otherwise the raw list goes to SerializeAndPost. Both paths use the same endpoint.
        /// </summary>
        protected override void SendPlayerStatsInternal(List<Tuple<long, AbstractBattleStatsDto>> statsBySteamId, bool sync=false)
        {
            if (sync)
            {
                My.MasterServer.PostSync("api/Stats/SequentialBattle", JsonConvert.SerializeObject(statsBySteamId));
            }
            else
            {
                My.MasterServer.SerializeAndPost("api/Stats/SequentialBattle", statsBySteamId);
            }
        }

        /// <summary>
        /// PeakAttackers is read before and after the base handling, and troops are resynced only
        /// if it changed. Example: 4 before and 6 after triggers SyncTroops, while 4 and 4 does
        /// not.
        /// </summary>
        protected override void ReceivedPlayersInitRequest(global::BelroTo.Mod.Utils.MasterServer.ResponseToHttpTask task, Dictionary<long, global::BelroTo.Sdk.Internals.Network.Player> playersWaiting)
        {
            int oldPeakAttakers = BelroTo.SequentialBattle.PeakAttackers;
            base.ReceivedPlayersInitRequest(task, playersWaiting);

            if (BelroTo.SequentialBattle.PeakAttackers != oldPeakAttakers)
            {
                SequentialControllers.SequentialBattle.SyncTroops();
            }
        }
    }
}

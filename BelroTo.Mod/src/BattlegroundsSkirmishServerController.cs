/*
 * Posts a list of per-player battle stats, each paired with a long id, to the master server's
 * InstantBattle stats endpoint, as a blocking PostSync of the JSON when sync is true and through
 * SerializeAndPost otherwise.
 */
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Master.Dto;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using static BelroTo.Mod.Utils.MasterServer;

namespace BelroTo.Mod
{
    class BattlegroundsSkirmishServerController : BattlegroundsServerController<SkirmishPlayerData>
    {

        protected override void SendPlayerStatsInternal(List<Tuple<long, AbstractBattleStatsDto>> statsBySteamId, bool sync = false)
        {
            if (sync)
            {
                My.MasterServer.PostSync("api/Stats/InstantBattle", JsonConvert.SerializeObject(statsBySteamId));
            }
            else
            {
                My.MasterServer.SerializeAndPost("api/Stats/InstantBattle", statsBySteamId);
            }
        }
    }
}

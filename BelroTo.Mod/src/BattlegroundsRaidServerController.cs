/*
 * Sends raid player stats, keyed by Steam id, to the master server's raid endpoint: serialized
 * here and sent with PostSync when sync is set, otherwise handed to SerializeAndPost.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BelroTo.Common;

namespace BelroTo.Mod
{
	class BattlegroundsRaidServerController : BattlegroundsServerController<RaidPlayerData>
	{
		protected override void SendPlayerStatsInternal(List<Tuple<long, AbstractBattleStatsDto>> statsBySteamId, bool sync = false)
		{
			if(sync)
			{
				My.MasterServer.PostSync("api/Stats/Raid", JsonConvert.SerializeObject(statsBySteamId), false);
			}
			else
			{
				My.MasterServer.SerializeAndPost("api/Stats/Raid", statsBySteamId, null, null, false);
			}
		}
	}
}

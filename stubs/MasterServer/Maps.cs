// Stands in for the master server's strategic map (raid mode status per region), the epic global map
// and the epic battles list. The stand-in holds no map objectives, settlements or epic battles, so
// their lists stay empty and the actions on them are refused (orders, garrisons and SelectBattle get
// the unknown path's 404).
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.EpicBattle;
using static MasterServer.Server;

namespace MasterServer
{
	static class Maps
	{
		public static void Register()
		{
			On("GET", "api/Battlegrounds/Map/GetRaidModeStatus", r =>
			{
				var p = r.Player;
				var clan = Store.ClanOf(p);
				var dc = Matchmaking.DataCenters.FirstOrDefault(d => d.Id == r.QL("dataCenterID")) ?? Matchmaking.DataCenters[0];
				var clanDc = Matchmaking.DataCenters.FirstOrDefault(d => d.Name == clan?.Details.PreferredDataCenter);
				return new RaidStatusDto
				{
					DataCenterName = dc.Name,
					PlayerAvailableTroops = p.Character.Points.Troops,
					ClanDataCenterName = clanDc?.Name,
					ClanDataCenterID = clanDc?.Id ?? 0,
					ClanMemberCount = clan?.Members.Count() ?? 0,
					ClanID = clan?.Details.Id ?? 0,
					ClanTag = clan?.Details.Tag,
					PlayerID = p.Id,
					HighestTitle = p.Character.SelectedTitle,
					Clans = Clans.All.Values.Where(c => c.Details.Privacy != BelroTo.Common.Battlegrounds.ClanPrivacy.Disbanded)
						.Select(c => new ClanMapStatusDto
						{
							Id = c.Details.Id, Name = c.Details.Name, Emblem = c.Details.Emblem,
							BackgroundColour = c.Details.BackgroundColour, MemberCount = c.Members.Count()
						}).ToList(),
					Statuses = new List<MapObjectiveStatusDto>(),
					Objectives = new List<MapObjectiveDto>(),
					Armies = new List<MapArmyDto>(),
					ClanChestCurrency = clan?.ChestCurrency ?? 0,
					PlayerCurrency = p.Character.Points.Currency
				};
			});
			// CreateArmy, CreateRegiment, ModifyRegiment, DisbandArmy: there is no objective or army to act on
			On("POST", "api/Battlegrounds/Map/{id}", r => Msg(r.Id == "DisbandArmy" ? StringID.CannotDisband : StringID.CannotFindAttackArmy));
			// raid servers report the troops used
			On("POST", "api/Battlegrounds/Map/UpdateTroopsUsed", r => Text(""), false);

			On("GET", "Api/GlobalMap/MapInfo", r => new GlobalMapInfoDto { Armies = new List<DeprecatedArmyDto>(), Settlements = new List<GlobalMapSettlementDto>() });

			On("GET", "api/EpicBattles/GetBattlesToJoinList", r => new List<EpicBattleShortInformationDto>());
			// epic battle servers: no battle to host, so GetEpicBattle answers empty (the server asks again)
			On("GET", "api/EpicBattle/GetEpicBattle", r => Text(""), false);
			On("POST", "api/EpicBattle/Heartbeat", r => Text(""), false);
			On("POST", "api/EpicBattle/GetPlayerForServerBatch", r => new List<object>(), false);
		}
	}
}

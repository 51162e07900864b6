// Stands in for the master server's side of the dedicated game servers: the players' data for a
// batch of Steam ids, and storing what the servers report (xp and currency, chests and troops, titles,
// statistics). Nothing is computed from a battle here: the servers send the amounts.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Master.Dto.Epic.Events;
using static MasterServer.Server;

namespace MasterServer
{
	static class GameServers
	{
		static long _itemIds, _propIds;
		static readonly List<YieldDto> _yields = new List<YieldDto>();

		public static void Register()
		{
			// body: JSON array of Steam ids; an unknown player gets AssignedTeam -1 (kicked)
			On("POST", "api/Battlegrounds/GetPlayerForServerBatch", r =>
				(r.BodyAs<List<long>>() ?? new List<long>()).Select(id =>
				{
					var p = Store.BySteam(id);
					return p == null ? new BattlegroundsPlayerDto { SteamId = id, AssignedTeam = -1 } : ForServer(p);
				}).ToList(), false);

			On("GET", "api/BattlegroundsServers/Heartbeat", r => new List<EventDto>(), false);

			// the Epic mode's world server: one tile of an empty world (no players, settlements, props or walls
			// stored here; the yields it posted), its token in the header, and blocks of a thousand new item and prop ids
			On("GET", "api/GameServerInit/InitServer", r => new Resp
			{
				Text = Newtonsoft.Json.JsonConvert.SerializeObject(new EpicServerInitResultDto { TileId = 1, Servers = new Dictionary<int, string>() }),
				Token = "epic-world-server"
			}, false);
			// each call hands out the next block of a thousand ids (the first id of the block)
			On("GET", "api/Item/GetThousandsIdsQuota", r => Text(Convert.ToString(_itemIds += 1000)), false);
			On("GET", "api/PropObject/GetIdsQuota", r => Text(Convert.ToString(_propIds += 1000)), false);
			On("GET", "api/yield/GetYieldsForServer", r => _yields, false);
			On("POST", "api/yield/CreateYield", r => { _yields.Add(r.BodyAs<YieldDto>()); return Text(""); }, false);
			On("GET", "api/Settlement/GetForServer", r => new List<object>(), false);
			On("GET", "api/Players/GetForServer", r => new List<object>(), false);
			On("GET", "api/propobject/GetPropsForTile/{id}", r => new List<object>(), false);
			On("GET", "api/Walls/GetForServer", r => new Dictionary<long, object>(), false);
			On("GET", "api/Events/GetEpicEventsForServer", r => new List<object>(), false);
			On("POST", "api/BattlegroundsServers/PrepTimeComplete", Logged, false);
			On("POST", "api/Statistics/PlayerCountNotificationSent", Logged, false);
			On("POST", "api/Statistics/PlayerCountNotificationClientResult", Logged, false);
			On("POST", "api/Statistics/SaveRoundStatistics", Logged, false);
			On("POST", "api/Stats/InstantBattle", Logged, false);
			On("POST", "api/Stats/Raid", Logged, false);
			On("POST", "api/Stats/SequentialBattle", Logged, false);

			On("POST", "api/Battlegrounds/Xp/AddBatch", r =>
			{
				foreach (var xp in r.BodyAs<List<AddXpDto>>() ?? new List<AddXpDto>())
				{
					var c = Store.ById(xp.CharacterId)?.Character;
					if (c == null)
						continue;
					c.Xp += xp.Xp;
					c.Points.Currency += xp.Cp;
				}
				return Text("");
			}, false);
			On("POST", "api/BattlegroundsServers/GrantChestsAndTroops/{id}", r =>
			{
				var c = Character(r);
				if (c == null)
					return Fail(404, "Unknown character");
				foreach (var chest in r.BodyAs<List<ChestCountDto>>() ?? new List<ChestCountDto>())
					AddChests(c.Points, chest.Rarity, chest.Count);
				c.Points.Troops += (int)r.QL("troops", 0);
				if (r.QB("firstWin"))
					c.MostRecentFirstWin = DateTime.UtcNow;
				return Text("");
			}, false);
			// the request names no rarity: a common chest
			On("GET", "api/BattlegroundsServers/GrantWorldChest/{id}", r =>
			{
				var c = Character(r);
				if (c == null)
					return Fail(404, "Unknown character");
				AddChests(c.Points, Rarity.Common, 1);
				return new AwardedWorldChestDto { CharacterId = c.Id, Rarity = (int)Rarity.Common, WorldChestsObtained = 1 };
			}, false);
			On("GET", "api/BattlegroundsServers/AddTitle/{id}", r =>
			{
				var c = Character(r);
				if (c == null)
					return Fail(404, "Unknown character");
				var text = r.Q("titletext") ?? "";
				if (c.Titles.All(t => t.Text != text))
					c.Titles.Add(new TitleDto { Id = c.Titles.Count + 1, Type = CharacterTitleType.Suffix, Text = text });
				return Text("");
			}, false);
		}

		static object Logged(Req r)
		{
			Console.WriteLine($"{r.Verb} /{r.Path}{r.RawQuery}: {(r.Body.Length > 200 ? r.Body.Substring(0, 200) + "..." : r.Body)}");
			return Text("");
		}

		static BarrackCharacterDto Character(Req r) => long.TryParse(r.Id, out var id) ? Store.ById(id)?.Character : null;

		public static void AddChests(CharacterPointsDto points, Rarity rarity, int count)
		{
			switch (rarity)
			{
				case Rarity.Common: points.CommonChests += count; break;
				case Rarity.Uncommon: points.UncommonChests += count; break;
				case Rarity.Rare: points.RareChests += count; break;
				case Rarity.Royal: points.RoyalChests += count; break;
			}
		}

		/// <summary>A player as a game server needs it: equipped items with their parts, stats, perks, title;
		/// the team is the one of the scheduled battle the player queued for (1 attack, 2 defend), else 0.</summary>
		static BattlegroundsPlayerDto ForServer(Player p)
		{
			var c = p.Character;
			var equipped = p.Inventory.Where(i => p.Equipment.Any(e => e.ItemId == i.Id)).ToList();
			var partIds = new HashSet<long>(equipped.SelectMany(i => i.PartIds ?? new List<long>()));
			return new BattlegroundsPlayerDto
			{
				CharacterId = c.Id,
				Name = p.Name,
				SteamId = p.SteamId,
				Inventory = equipped,
				Parts = Store.Template.MasterData.Parts.Where(x => partIds.Contains(x.Id)).ToList(),
				CharMorphData = c.CharMorphData,
				Level = c.Level,
				AssignedTeam = Scheduler.Find(p.QueueEvent, p)?.Team ?? 0,
				Squad = p.SquadId,
				Points = c.Points,
				Stats = c.Stats,
				Skills = c.Skills,
				Perks = Store.Template.MasterData.Perks.Where(x => c.Perks.Contains(x.Type)).ToList(),
				VisualFeatures = c.VisualFeatures.Select(v => v.Feature).ToList(),
				Title = c.SelectedTitle,
				MostRecentFirstWin = c.MostRecentFirstWin,
				ClanEmblem = c.ClanEmblem,
				ClanEmblemColour = c.ClanEmblemColour,
				ClanTag = c.ClanTag,
				IsEventInitiator = Scheduler.Events.TryGetValue(p.QueueEvent, out var ev) && ev.InitiatingPlayerName == p.Name,
				Quests = p.Quests
			};
		}
	}
}

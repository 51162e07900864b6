// Stands in for the master server's database: players, their character, items and quests, kept in
// memory for one run; the item catalogue (and the strategic map's given states) comes from an optional file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds.Stats;
using Newtonsoft.Json;

namespace MasterServer
{
	class Player
	{
		public int Id;
		public long SteamId;
		public string Name, Token;
		public BarrackCharacterDto Character;
		public List<ItemDto> Inventory = new List<ItemDto>();
		public List<EquipmentDto> Equipment = new List<EquipmentDto>();
		public List<QuestDto> Quests = new List<QuestDto>();
		public List<AwardedItemDto> Awarded = new List<AwardedItemDto>();
		public List<UnlockableItemProgressDto> Progress = new List<UnlockableItemProgressDto>();
		public HashSet<string> Tutorials = new HashSet<string>();
		// clan membership (ClanId 0 = none) and a pending invite/request
		public int ClanId;
		public ClanRank Rank;
		public ClanMessageType JoinMessage;
		public int PendingClanId;
		// matchmaking and squad
		public long SquadId;
		public string Assigned;
		public ServerType QueueType;
		public long QueueEvent = -1;
	}

	static class Store
	{
		public static readonly Dictionary<long, Player> Players = new Dictionary<long, Player>();
		/// <summary>The catalogue and the start of each new character: a file shaped like the
		/// barracks' initial data (MasterData, Character, Items, QuestProgression), or empty lists;
		/// its "Map" section gives the strategic map's states (Maps.Given).</summary>
		public static BarracksInitialDataDto Template;
		static long _nextId = 1;

		public static long NextId() => _nextId++;

		public static void Load(string file)
		{
			var json = file != null ? File.ReadAllText(file) : "{}";
			Template = JsonConvert.DeserializeObject<BarracksInitialDataDto>(json);
			Maps.Load(Newtonsoft.Json.Linq.JObject.Parse(json)["Map"]?.ToObject<Maps.Given>());
			Template.MasterData = Template.MasterData ?? new BarracksMasterDataDto();
			Template.MasterData.Parts = Template.MasterData.Parts ?? new List<ItemPartDto>();
			Template.MasterData.Unlockables = Template.MasterData.Unlockables ?? new List<UnlockableItemDto>();
			Template.MasterData.Perks = Template.MasterData.Perks ?? new List<PerkDto>();
			Template.Items = Template.Items ?? new ItemsSummaryDto();
			Template.HallOfFameEntries = Template.HallOfFameEntries ?? new List<HallOfFameEntryDto>();
			var ids = (Template.Items.Inventory ?? new List<ItemDto>()).Select(i => i.Id)
				.Concat((Template.Items.Equipment ?? new List<EquipmentDto>()).Select(e => e.Id));
			_nextId = ids.DefaultIfEmpty(0).Max() + 1;
		}

		public static Player ByToken(string token) =>
			token == null ? null : Players.Values.FirstOrDefault(p => p.Token == token);

		public static Player BySteam(long steamId) => Players.TryGetValue(steamId, out var p) ? p : null;

		public static Player ById(long id) => Players.Values.FirstOrDefault(p => p.Id == id);

		/// <summary>The player signing in: made on the first sign-in from the template, kept after.</summary>
		public static Player SignIn(long steamId, string name)
		{
			var p = BySteam(steamId);
			if (p == null)
			{
				p = new Player { Id = Players.Count + 1, SteamId = steamId };
				var c = Copy(Template.Character) ?? new BarrackCharacterDto();
				c.Id = p.Id;
				c.Level = Math.Max(c.Level, 1);
				c.Points = c.Points ?? new CharacterPointsDto();
				c.Stats = c.Stats ?? CharacterStatsDto.CreateWithMinValues();
				c.Skills = c.Skills ?? CharacterSkillsDto.CreateWithMinValues();
				c.Slots = c.Slots ?? new CharacterSlotsDto();
				c.VisualFeatures = c.VisualFeatures ?? new List<VisualFeatureDto>();
				c.Perks = c.Perks ?? new List<CharacterPerk>();
				c.UnlockedPerks = c.UnlockedPerks ?? new List<CharacterPerk>();
				c.Titles = c.Titles ?? new List<TitleDto>();
				c.SequentialBattleStats = c.SequentialBattleStats ?? new SequentialBattleStatsDto();
				c.SkirmishStats = c.SkirmishStats ?? new SkirmishStatsDto();
				c.StrategicMapStats = c.StrategicMapStats ?? new StrategicMapStatsDto();
				p.Character = c;
				p.Inventory = Copy(Template.Items.Inventory) ?? new List<ItemDto>();
				p.Equipment = Copy(Template.Items.Equipment) ?? new List<EquipmentDto>();
				p.Progress = Copy(Template.Items.Progress) ?? new List<UnlockableItemProgressDto>();
				p.Quests = Copy(Template.Quests) ?? new List<QuestDto>();
				foreach (var q in p.Quests)
					q.CharacterId = c.Id;
				Players[steamId] = p;
			}
			p.Name = name;
			p.Character.Name = name;
			p.Token = Guid.NewGuid().ToString("N");
			return p;
		}

		public static T Copy<T>(T o) where T : class =>
			o == null ? null : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));

		public static ItemsSummaryDto Items(Player p) => new ItemsSummaryDto
		{
			CharacterId = p.Character.Id,
			Inventory = p.Inventory,
			Equipment = p.Equipment,
			Progress = p.Progress
		};

		public static BarracksPartialDataDto Partial(Player p) => new BarracksPartialDataDto
		{
			Character = p.Character,
			Items = Items(p),
			AwardedItems = p.Awarded,
			Quests = p.Quests,
			HasCompletedTutorial = p.Tutorials.Count > 0,
			QuestProgression = Template.QuestProgression
		};

		public static Clan ClanOf(Player p) => p.ClanId != 0 && Clans.All.TryGetValue(p.ClanId, out var c) ? c : null;
	}
}

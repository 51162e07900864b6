// Stands in for the master server's strategic map (Militari: its regions, the clans' strongholds, the
// armies players enlist), the epic global map, the epic battles list and the Epic mode's campaign
// (sign-up to a kingdom, the world). No battles are fought here: armies stay enlisting, and the states only
// the backend's timed rules make (a region held by a clan, marched on; an army marching, moving, retreating)
// are those the catalog's "Map" section gives, served as given (nothing moves them on). The epic global
// map holds no settlements (orders and garrisons get the unknown path's 404); the epic battles list
// holds one battle to join, which an epic battle server is given to host.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.EpicBattle;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using ArmyOrderDto = BelroTo.Common.Battlegrounds.Dto.ArmyOrderDto;
using static MasterServer.Server;

namespace MasterServer
{
	static class Maps
	{
		/// <summary>The epic battles open to join: the stand-in starts with one (no campaign makes more).</summary>
		public static readonly List<EpicBattleShortInformationDto> EpicBattles = new List<EpicBattleShortInformationDto>
		{
			new EpicBattleShortInformationDto
			{
				Id = 1, Attacker = 1, Defender = 2, AttackersName = "Northmen", DefendersName = "Southmen",
				AttackersTroopsCount = 100, DefendersTroopsCount = 100, Status = EpicBattleShortInformationDto.EpicBattleStatus.Scheduled,
				StartingTime = DateTime.UtcNow.Date.AddDays(1)
			}
		};

		// the Epic campaign: two regions (instances), a kingdom in each and the land around their starts
		static readonly List<EpicInstanceDto> Instances = new List<EpicInstanceDto>
		{
			new EpicInstanceDto { InstanceId = 1, Name = "North", TurnTime = 12, TickTime = TimeSpan.FromHours(1), PeasantsConvertTileCost = 10 },
			new EpicInstanceDto { InstanceId = 2, Name = "South", TurnTime = 12, TickTime = TimeSpan.FromHours(1), PeasantsConvertTileCost = 10 }
		};
		static BattleServerDataDto BattleToHost(EpicBattleShortInformationDto battle) => new BattleServerDataDto
		{
			Id = battle.Id,
			AttackerKingdom = new KingdomDto { Id = battle.Attacker },
			DefenderKingdom = new KingdomDto { Id = battle.Defender },
			AttackerUnits = new List<BattleServerTroopsDto> { Troops(battle.AttackersTroopsCount) },
			DefenderUnits = new List<BattleServerTroopsDto> { Troops(battle.DefendersTroopsCount) }
		};
		static BattleServerTroopsDto Troops(int amount) => new BattleServerTroopsDto
		{
			Position = new PointDto(), TroopAmount = amount, TroopLoadout = new TroopLoadoutDto { Weapon = "knightly_sword" }
		};

		static readonly List<KingdomDto> Kingdoms = new List<KingdomDto>
		{
			new KingdomDto { Id = 1, InstanceId = 1, Name = "Highlands", Color = 0xFF2040A0, PlayerIds = new List<long>(), StartPosition = new DiscretePointDto(34, 34) },
			new KingdomDto { Id = 2, InstanceId = 2, Name = "Lowlands", Color = 0xFFA02020, PlayerIds = new List<long>(), StartPosition = new DiscretePointDto(36, 35) }
		};
		// the world map's placeholder terrain (15000 wide round the origin: stubs/engine/maps.txt) lies under the whole map
		// (tiles of 200 from -7000); the castles stand near the origin (Highlands' on the tile under it); each castle's tile
		// is its kingdom's
		static readonly List<TileDto> Tiles = Enumerable.Range(0, 38 * 38).Select(i => new DiscretePointDto(i % 38, i / 38)).Select((at, i) => new TileDto
		{
			Id = i + 1, Position = at, TerrainType = TileTerrainType.Field,
			KingdomOwnerId = Kingdoms.FirstOrDefault(k => k.StartPosition == at)?.Id ?? 0, IsOwnedByKingdom = Kingdoms.Any(k => k.StartPosition == at)
		}).ToList();
		static readonly EpicTickInfoDto Tick = new EpicTickInfoDto { LastTick = DateTime.UtcNow, LastTurn = DateTime.UtcNow };

		static EpicPlayerWithPassphraseDto EpicPlayer(Player p)
		{
			var kingdom = Kingdoms.FirstOrDefault(k => k.PlayerIds.Contains(p.Id));
			return kingdom == null ? null : new EpicPlayerWithPassphraseDto { Id = p.Id, Name = p.Name, KingdomId = kingdom.Id };
		}

		static EpicRegisterDto EpicRegister(Player p)
		{
			var me = EpicPlayer(p);
			return new EpicRegisterDto
			{
				EpicInstance = Instances.First(i => i.InstanceId == (Kingdoms.FirstOrDefault(k => k.Id == me?.KingdomId)?.InstanceId ?? 1)),
				EpicTickInfo = Tick, Kingdoms = Kingdoms, EpicInstances = Instances, SignedUp = me != null, MyPlayer = me
			};
		}

		// the strategic map (Militari): its regions, one stronghold per clan (stored when the clan is first seen on
		// the map, all on one spot beside the regions) and the armies the players enlist, as their requests give them
		static readonly List<MapObjectiveDto> Regions = new[] { "Greyford", "Oakhill", "Stonebridge" }.Select((name, i) => new MapObjectiveDto
		{
			Id = i + 1, Name = name, Type = i == 2 ? MapObjectiveType.AbandonedVillage : MapObjectiveType.InnerFief,
			MaxTeamSize = 10, MinimumTroops = 50, MaximumTroops = 1000, TroopsGeneratedPerDay = 10, LocationX = 19 + 3 * i, LocationY = 20 + 4 * (i % 2),
			BattleMap = "raid"
		}).ToList();
		static readonly Dictionary<int, MapObjectiveDto> Strongholds = new Dictionary<int, MapObjectiveDto>();
		static readonly List<MapArmyDto> Armies = new List<MapArmyDto>();
		static List<MapObjectiveStatusDto> _givenStatuses = new List<MapObjectiveStatusDto>();

		/// <summary>The catalog's "Map" section: objectives' statuses by the objective's Id (the regions 1 to 3, a clan's
		/// stronghold 100 + the clan's id) with OccupyingClan (its Id: the clans made in the run, 1 the first) and MarchedOn;
		/// armies as MapArmyDto (Id, InitiatingClanID, CommanderName, Order: Type, Progress, StartLocation and TargetLocation
		/// with ObjectiveID, X, Y; OurClanRegiments: PlayerId, PlayerName, Troops), stored as CreateArmy stores its own.</summary>
		public class Given
		{
			public List<MapObjectiveStatusDto> Statuses = new List<MapObjectiveStatusDto>();
			public List<MapArmyDto> Armies = new List<MapArmyDto>();
		}

		public static void Load(Given map)
		{
			if (map == null)
				return;
			_givenStatuses = map.Statuses;
			foreach (var army in map.Armies)
			{
				army.PlayerCanAmbush = army.PlayerCanAmbush ?? new StringDto { Id = StringID.NONE };
				army.OurClanRegiments.ForEach(g => g.ArmyID = army.Id);
				Armies.Add(army);
			}
		}

		static MapObjectiveDto StrongholdOf(Clan clan)
		{
			if (!Strongholds.TryGetValue(clan.Details.Id, out var home))
				Strongholds[clan.Details.Id] = home = new MapObjectiveDto
				{
					Id = 100 + clan.Details.Id, Name = clan.Details.Name, Type = MapObjectiveType.Stronghold, StrongholdID = 100 + clan.Details.Id,
					MaxTeamSize = 10, MinimumTroops = 50, MaximumTroops = 1000, LocationX = 16, LocationY = 24
				};
			return home;
		}

		static ClanMapStatusDto MapStatus(Clan c) => new ClanMapStatusDto
		{
			Id = c.Details.Id, Name = c.Details.Name, Emblem = c.Details.Emblem, BackgroundColour = c.Details.BackgroundColour, MemberCount = c.Members.Count()
		};

		/// <summary>An army with its stored regiments counted, and whether the asking player has one.</summary>
		static MapArmyDto ForPlayer(MapArmyDto army, Player p)
		{
			var a = Store.Copy(army);
			a.RegimentCount = army.OurClanRegiments.Count;
			a.TroopTotal = army.OurClanRegiments.Sum(g => g.Troops);
			a.PlayerHasRegiment = army.OurClanRegiments.Any(g => g.PlayerId == p.Id);
			a.PlayerCanSchedule = army.CommanderName == p.Name && army.EventID <= 0;
			return a;
		}

		/// <summary>The player's regiment in an army holds the troops the request gives.</summary>
		static void SetRegiment(MapArmyDto army, Player p, int troops)
		{
			var regiment = army.OurClanRegiments.FirstOrDefault(g => g.PlayerId == p.Id);
			if (regiment == null)
				army.OurClanRegiments.Add(regiment = new RegimentDto { ArmyID = army.Id, PlayerId = p.Id, PlayerName = p.Name, PlayerTitle = p.Character.SelectedTitle });
			regiment.Troops = troops;
		}

		/// <summary>The player's army on the objective that holds no booked raid yet, for a map slot.</summary>
		public static MapArmyDto ToSchedule(Player p, long objectiveId) =>
			Armies.FirstOrDefault(a => a.CommanderName == p.Name && a.Order.TargetLocation.ObjectiveID == objectiveId && a.EventID <= 0);

		static object Regiment(Req r)
		{
			var army = Armies.FirstOrDefault(a => a.Id == r.QL("armyID"));
			if (army == null)
				return Msg(StringID.CannotFindAttackArmy);
			SetRegiment(army, r.Player, (int)r.QL("troops", 0));
			Console.WriteLine($"army {army.Id}: regiment of {r.Player.Name}, {r.QL("troops", 0)} troops");
			return Msg(StringID.StrategicMap_JoinedOrCancelBattle, army.Id, r.Player.Id);
		}

		public static void Register()
		{
			On("GET", "api/Battlegrounds/Map/GetRaidModeStatus", r =>
			{
				var p = r.Player;
				var clan = Store.ClanOf(p);
				var dc = Matchmaking.DataCenters.FirstOrDefault(d => d.Id == r.QL("dataCenterID")) ?? Matchmaking.DataCenters[0];
				var clanDc = Matchmaking.DataCenters.FirstOrDefault(d => d.Name == clan?.Details.PreferredDataCenter);
				var stronghold = clan == null ? null : StrongholdOf(clan);
				// a member's regions are under its clan's stronghold
				var objectives = Regions.Select(Store.Copy).Concat(Strongholds.Values).ToList();
				objectives.Where(o => o.Type != MapObjectiveType.Stronghold).ToList().ForEach(o => o.StrongholdID = stronghold?.Id ?? 0);
				return new RaidStatusDto
				{
					DataCenterName = dc.Name,
					PlayerAvailableTroops = p.Character.Points.Troops,
					PlayerCommittedTroops = Armies.SelectMany(a => a.OurClanRegiments).Where(g => g.PlayerId == p.Id).Sum(g => g.Troops),
					ClanDataCenterName = clanDc?.Name,
					ClanDataCenterID = clanDc?.Id ?? 0,
					ClanMemberCount = clan?.Members.Count() ?? 0,
					ClanID = clan?.Details.Id ?? 0,
					ClanTag = clan?.Details.Tag,
					ClanStrongholdID = stronghold?.Id ?? 0,
					PlayerID = p.Id,
					// the client reads the title's text and how many other members' armies the player may join
					HighestTitle = p.Character.SelectedTitle ?? new TitleDto(),
					MaxShareArmies = 1,
					Clans = Clans.All.Values.Where(c => c.Details.Privacy != BelroTo.Common.Battlegrounds.ClanPrivacy.Disbanded).Select(MapStatus).ToList(),
					Objectives = objectives,
					Statuses = objectives.Select(o =>
					{
						// the holder: the clan the catalog names, else a stronghold's own clan
						var given = _givenStatuses.FirstOrDefault(s => s.Id == o.Id);
						var holder = Clans.All.TryGetValue(given?.OccupyingClan?.Id ?? Strongholds.FirstOrDefault(h => h.Value == o).Key, out var c) ? c : null;
						return new MapObjectiveStatusDto
						{
							Id = o.Id,
							OccupyingClan = holder == null ? null : MapStatus(holder),
							MarchedOn = given?.MarchedOn ?? false,
							AttackEvent = Armies.Where(a => a.Order.TargetLocation.ObjectiveID == o.Id).Max(a => (long?)a.EventID) ?? 0,
							// what the clan holds (its stronghold, a region) answers the id the objective panel offers its treasury
							// and enlisting under
							CanInitiateAttack = clan == null ? StringID.None : holder == clan ? StringID.UnknownPleaseCheckItemIsProtected
								: o.Type != MapObjectiveType.Stronghold ? StringID.SelectAttack : StringID.None
						};
					}).ToList(),
					Armies = Armies.Select(a => ForPlayer(a, p)).ToList(),
					ClanChestCurrency = clan?.ChestCurrency ?? 0,
					PlayerCurrency = p.Character.Points.Currency
				};
			});
			// enlisting: an army of the player's clan for the region the request names (its commander's regiment
			// holds the troops given); others join with their own regiment. The player's troop points are not touched
			// and no time passes: the order starts and ends now, from the clan's stronghold.
			On("POST", "api/Battlegrounds/Map/CreateArmy", r =>
			{
				var clan = Store.ClanOf(r.Player);
				var target = Regions.FirstOrDefault(o => o.Id == r.QL("objectiveID"));
				if (clan == null)
					return Msg(StringID.NotAMember);
				if (target == null)
					return Msg(StringID.ERROR_UNABLE_TO_SCHEDULE_ATTACK);
				var home = StrongholdOf(clan);
				var now = DateTime.UtcNow;
				var army = new MapArmyDto
				{
					Id = Armies.Count == 0 ? 1 : Armies.Max(a => a.Id) + 1,
					InitiatingClanID = clan.Details.Id,
					CommanderName = r.Player.Name,
					PlayerCanAmbush = new StringDto { Id = StringID.NONE },
					OurClanRegiments = new List<RegimentDto>(),
					Order = new ArmyOrderDto
					{
						Type = ArmyOrderState.ENLIST,
						StartLocation = new ArmyLocationDto { ObjectiveID = home.Id, X = home.LocationX, Y = home.LocationY },
						TargetLocation = new ArmyLocationDto { ObjectiveID = target.Id, X = target.LocationX, Y = target.LocationY },
						StartTime = now,
						EndTime = now
					}
				};
				Armies.Add(army);
				SetRegiment(army, r.Player, (int)r.QL("troops", 0));
				Console.WriteLine($"army {army.Id} of {clan.Details.Name} for {target.Name} from {home.Name}: {r.Player.Name}, {r.QL("troops", 0)} troops");
				return Msg(StringID.StrategicMap_JoinedOrCancelBattle, army.Id, r.Player.Id, army.Order.EndTime.ToString("yyyy-MM-dd HH:mm"));
			});
			On("POST", "api/Battlegrounds/Map/CreateRegiment", r => Regiment(r));
			On("POST", "api/Battlegrounds/Map/ModifyRegiment", r => Regiment(r));
			On("POST", "api/Battlegrounds/Map/DisbandArmy", r =>
			{
				var army = Armies.FirstOrDefault(a => a.Id == r.QL("armyID"));
				if (army == null)
					return Msg(StringID.CannotDisband);
				Armies.Remove(army);
				Console.WriteLine($"army {army.Id} disbanded by {r.Player.Name}");
				return Msg(StringID.VALID);
			});
			// raid servers report the troops used
			On("POST", "api/Battlegrounds/Map/UpdateTroopsUsed", r => Text(""), false);

			On("GET", "Api/GlobalMap/MapInfo", r => new GlobalMapInfoDto { Armies = new List<DeprecatedArmyDto>(), Settlements = new List<GlobalMapSettlementDto>() });

			On("GET", "api/EpicBattles/GetBattlesToJoinList", r => EpicBattles);
			// a side of a listed battle: the game server of epic battles, as ConnectToServer takes it
			On("GET", "api/EpicBattles/SelectBattle", r =>
			{
				var battle = EpicBattles.FirstOrDefault(b => b.Id == r.QL("battleId"));
				var team = r.QL("teamId");
				if (battle == null || (team != battle.Attacker && team != battle.Defender))
					return Fail(404, "No such battle or side");
				if (team == battle.Attacker) battle.AttackerPlayersCount++;
				else battle.DefenderPlayersCount++;
				return Text($"{Matchmaking.AddressFor(ServerType.EpicBattle)}:{ServerType.EpicBattle}:{Matchmaking.DataCenters[0].Name}");
			});
			// the Epic mode (BelroTo.EpicClient, `em`): its campaign sign-up and world. The world is the stand-in's start data and
			// the players who joined a kingdom; orders are taken and logged, nothing moves (no turns are run).
			On("GET", "api/TheEpic/Register", r => EpicRegister(r.Player));
			On("POST", "api/TheEpic/Register", r =>
			{
				var kingdom = Kingdoms.FirstOrDefault(k => k.Id == (r.BodyAs<KingdomDto>()?.Id ?? 0));
				if (kingdom == null)
					return Fail(400, "No such kingdom");
				foreach (var k in Kingdoms)
					k.PlayerIds.Remove(r.Player.Id);
				kingdom.PlayerIds.Add(r.Player.Id);
				return EpicRegister(r.Player);
			});
			// each player who joined a kingdom holds one army (of its kingdom's one loadout) and one group of peasants on
			// the kingdom's castle tile (its start), where they stay; the client finds units of both kinds by id, so the
			// peasants' ids start at 1000000
			On("GET", "api/TheEpic/World", r =>
			{
				var players = Kingdoms.SelectMany(k => k.PlayerIds.Select(id => new EpicPlayerDto { Id = id, Name = Store.ById(id)?.Name, KingdomId = k.Id })).ToList();
				var castle = Kingdoms.ToDictionary(k => k.Id, k => k.StartPosition);
				return new WorldSummaryDto
				{
					TickInfo = Tick, MyPlayer = EpicPlayer(r.Player), Kingdoms = Kingdoms, Players = players, Tiles = Tiles,
					Armies = players.Select(p => new ArmyDto { Id = p.Id, OwnerId = p.Id, KingdomId = p.KingdomId, Amount = 20, LoadoutId = p.KingdomId, SpeedPoints = 10, SpeedPointsPerTurn = 10, Position = castle[p.KingdomId] }).ToList(),
					Peasants = players.Select(p => new PeasantDto { Id = 1000000 + p.Id, OwnerId = p.Id, KingdomId = p.KingdomId, Amount = 50, SpeedPoints = 10, SpeedPointsPerTurn = 10, Position = castle[p.KingdomId] }).ToList(),
					TroopLoadout = Kingdoms.Select(k => new TroopLoadoutDto { Id = k.Id, Name = "Militia", KingdomId = k.Id }).ToList(),
					Castles = new List<CastleDto>(), TileClaimInProgress = new List<TileClaimInProgressDto>(), Battles = new List<BattleDto>()
				};
			});
			On("POST", "api/TheEpic/SendUnits", r =>
			{
				var order = r.BodyAs<GroupMovementOrderDto>();
				Console.WriteLine($"epic order SendUnits from {r.Player.Name}: units {string.Join(", ", order.Ids)} from {order.MovementOrder.StartPosition} to {order.MovementOrder.MovementDirections.Last()}");
				return Text("");
			});
			On("POST", "api/TheEpic/{id}", r =>
			{
				Console.WriteLine($"epic order {r.Id}{r.RawQuery} from {r.Player.Name}");
				return Text("");
			});

			// epic battle servers: the listed battle to host, each side one company of its troops, with its token in the header
			On("GET", "api/EpicBattle/GetEpicBattle", r => new Resp { Text = Newtonsoft.Json.JsonConvert.SerializeObject(BattleToHost(EpicBattles[0])), Token = "epic-battle-server" }, false);
			On("POST", "api/EpicBattle/Heartbeat", r => Text(""), false);
			On("POST", "api/EpicBattle/GetPlayerForServerBatch", r => new List<object>(), false);
		}
	}
}

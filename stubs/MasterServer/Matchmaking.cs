// Stands in for the master server's matchmaking and squads: data centers to ping, the queue (answered
// at once with "host:port:Mode:DataCenter", the string BelroTo.ConnectToServer splits), the game
// servers' registration and squads tied to Steam lobbies.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Squads;
using static MasterServer.Server;

namespace MasterServer
{
	class Squad
	{
		public long Id, Leader;
		public List<long> Members = new List<long>();
		public HashSet<long> Joined = new HashSet<long>();
		public string Assigned;
	}

	static class Matchmaking
	{
		public static readonly List<DataCenterDto> DataCenters = new List<DataCenterDto>
		{
			// a region key the client knows (MasterServer.knownRegionNames): the clan and battle screens map the
			// shown region name back to it
			new DataCenterDto { Id = 1, Name = "WestEU", HostToPing = "127.0.0.1", LobbyIsLive = true }
		};
		/// <summary>Game servers registered with AddToServersList: key ("host:port" when they give one) to params.</summary>
		public static readonly Dictionary<string, ServerHostParamsDto> Servers = new Dictionary<string, ServerHostParamsDto>();
		static readonly Dictionary<long, Squad> Squads = new Dictionary<long, Squad>();

		public static void Register()
		{
			On("GET", "api/Matchmaking/GetDataCentersToPing", r => DataCenters, false);
			On("GET", "api/Matchmaking/GetBypassAllowed", r => new { Allowed = false });

			On("POST", "api/Matchmaking/AddToQueue", r =>
			{
				var dto = r.BodyAs<MatchmakingParametersDto>() ?? new MatchmakingParametersDto();
				var type = dto.ServerTypeEnabled;
				if (dto.EventID > 0 && Scheduler.Events.TryGetValue(dto.EventID, out var ev))
					type = ev.ServerType;
				// the stand-in's one data center (it picks none by ping)
				var dc = DataCenters[0];
				var p = r.Player;
				p.QueueType = type;
				p.QueueEvent = dto.EventID;
				p.Assigned = $"{AddressFor(type)}:{type}:{dc.Name}";
				var squad = SquadOf(p);
				if (squad != null && squad.Leader == p.SteamId)
				{
					squad.Assigned = p.Assigned;
					squad.Joined = new HashSet<long> { p.SteamId };
				}
				Console.WriteLine($"queue {p.Name}: {p.Assigned}");
				return Text(p.Assigned);
			});
			On("GET", "api/Matchmaking/GetQueueUpdate", r => Text(r.Player.Assigned ?? ""));
			// the client gives no player to join
			On("GET", "api/MatchmakingController/JoinPlayerSteam", r => Text("error"));

			On("GET", "api/BattlegroundsServers/GetCurrentServerParams", r =>
			{
				var address = r.Q("host") + ":" + r.Q("port");
				var type = Servers.TryGetValue(address, out var s) ? s.ServerType
					: Store.Players.Values.Where(p => p.Assigned != null && p.Assigned.StartsWith(address + ":")).Select(p => p.QueueType).FirstOrDefault();
				return new ServerInitResponseDto { Type = type };
			}, false);

			// game servers
			On("POST", "api/BattlegroundsServers/AddToServersList", r =>
			{
				var dto = r.BodyAs<ServerHostParamsDto>() ?? new ServerHostParamsDto();
				Servers[r.Q("key") ?? ""] = dto;
				Console.WriteLine($"game server {r.Q("key")}: {dto.ServerType} {dto.Map}");
				return new ServerInitResponseDto { Type = dto.ServerType };
			}, false);
			On("POST", "api/Matchmaking/GetPlayersOnline", r =>
				Store.Players.Values.Where(p => p.Assigned != null).GroupBy(p => p.QueueType)
					.Select(g => new ServerTypePlayerStatsDto
					{
						ServerType = g.Key,
						DataCenterID = DataCenters[0].Id,
						AssignedPlayers = g.Count()
					}).ToList(), false);

			On("POST", "api/Squads/CreateSquad", r =>
			{
				Leave(r.Player);
				var squad = new Squad { Id = r.QL("steamId"), Leader = r.Player.SteamId };
				squad.Members.Add(r.Player.SteamId);
				Squads[squad.Id] = squad;
				r.Player.SquadId = squad.Id;
				return SquadFor(r.Player);
			});
			On("POST", "api/Squads/AcceptInvite", r =>
			{
				if (!Squads.TryGetValue(r.QL("id"), out var squad))
					return new AcceptSquadInviteDto { ReasonAcceptingFailed = "Squad not found" };
				if (squad.Id != r.Player.SquadId)
				{
					Leave(r.Player);
					squad.Members.Add(r.Player.SteamId);
					r.Player.SquadId = squad.Id;
				}
				return new AcceptSquadInviteDto { Squad = SquadFor(r.Player), LeaveCurrentServer = squad.Assigned != null };
			});
			On("POST", "api/Squads/DeleteSquad", r =>
			{
				var squad = SquadOf(r.Player);
				if (squad != null && squad.Leader == r.Player.SteamId)
				{
					foreach (var m in squad.Members)
						Store.BySteam(m).SquadId = 0;
					Squads.Remove(squad.Id);
				}
				return SquadFor(r.Player);
			});
			On("GET", "api/Squads/LeaveSquad", r =>
			{
				Leave(r.Player);
				return SquadFor(r.Player);
			});
			On("GET", "api/Squads/KickPlayer", r =>
			{
				var squad = SquadOf(r.Player);
				var target = Store.BySteam(r.QL("steamId"));
				if (squad != null && squad.Leader == r.Player.SteamId && target != null && target.SquadId == squad.Id)
					Leave(target);
				return SquadFor(r.Player);
			});
			On("GET", "api/Squads/MakeLeader", r =>
			{
				var squad = SquadOf(r.Player);
				if (squad != null && squad.Leader == r.Player.SteamId && squad.Members.Contains(r.QL("steamId")))
					squad.Leader = r.QL("steamId");
				return SquadFor(r.Player);
			});
			On("GET", "api/Squads/GetSquadUpdate", r =>
			{
				var dto = SquadFor(r.Player);
				// a member is sent to the leader's server once
				if (dto?.AssignedServer != null)
					SquadOf(r.Player).Joined.Add(r.Player.SteamId);
				return dto;
			});
		}

		/// <summary>A registered game server of that type that gave its "host:port" as key, else the default one.</summary>
		public static string AddressFor(ServerType type) =>
			Servers.Where(s => s.Value.ServerType == type && s.Key.Contains(":")).Select(s => s.Key).FirstOrDefault() ?? GameServer;

		public static Squad SquadOf(Player p) => p.SquadId != 0 && Squads.TryGetValue(p.SquadId, out var s) ? s : null;

		static void Leave(Player p)
		{
			var squad = SquadOf(p);
			p.SquadId = 0;
			if (squad == null)
				return;
			squad.Members.Remove(p.SteamId);
			if (squad.Members.Count == 0)
				Squads.Remove(squad.Id);
		}

		static SquadDto SquadFor(Player p)
		{
			var squad = SquadOf(p);
			if (squad == null)
				return null;
			return new SquadDto
			{
				SteamLobbyId = squad.Id,
				AssignedServer = squad.Assigned,
				PlayerIsLeader = squad.Leader == p.SteamId,
				PlayerJoinedBattle = squad.Joined.Contains(p.SteamId),
				Players = squad.Members.Select(Store.BySteam).Select(m => new SquadPlayerDto
				{
					SteamId = m.SteamId,
					Name = m.Name,
					IsLeader = m.SteamId == squad.Leader,
					IsAccepted = true
				}).ToList()
			};
		}
	}
}

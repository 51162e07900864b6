// Stands in for the master server's clans: creation, details, membership, invites and join requests,
// leader actions and the clan chest, answered with the StringDto results the client's clan screens test.
// The creator is stored as the Leader and anyone who joins as a Member.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using Newtonsoft.Json;
using static MasterServer.Server;

namespace MasterServer
{
	class Clan
	{
		public ClanDetailsWithStatusMessageDto Details;
		public int ChestCurrency;
		public IEnumerable<Player> Members => Store.Players.Values.Where(p => p.ClanId == Details.Id);
	}

	static class Clans
	{
		const string C = "api/Battlegrounds/Clan/";
		public static readonly Dictionary<int, Clan> All = new Dictionary<int, Clan>();

		public static void Register()
		{
			On("GET", C + "ClanCreationInfo", r => new ClanCreationInfoDto
			{
				BackgroundColours = new List<uint> { 0xFFFFFFFF, 0xFF2040A0, 0xFFA02020 },
				BackgroundColourNames = new List<string> { "White", "Blue", "Red" },
				Emblems = new List<string> { "emblems/crest_1_a" },
				DataCenters = Matchmaking.DataCenters.Select(d => new DataCenterNameDto { Id = d.Id, Name = d.Name }).ToList(),
				MinGenerationReached = true
			});
			On("GET", C + "ClanList", r => All.Values.Where(c => c.Details.Privacy != ClanPrivacy.Disbanded)
				.Select(c => JsonConvert.DeserializeObject<ClanSummaryDto>(JsonConvert.SerializeObject(Details(c)))).ToList());
			On("GET", C + "GetMembershipStatus", r =>
			{
				var p = r.Player;
				var clan = Store.ClanOf(p);
				return new ClanMembershipStatusDto
				{
					ClanName = clan?.Details.Name,
					ClanID = clan?.Details.Id ?? p.PendingClanId,
					Rank = clan != null ? p.Rank : ClanRank.None,
					JoinMessage = clan != null ? ClanMessageType.InClan : p.JoinMessage,
					PreferredDataCenterID = Matchmaking.DataCenters.FirstOrDefault(d => d.Name == clan?.Details.PreferredDataCenter)?.Id ?? 0,
					ChestCurrency = clan?.ChestCurrency ?? 0
				};
			});
			On("GET", C + "ClanDetails", r =>
			{
				if (!All.TryGetValue((int)r.QL("id"), out var clan))
					return Fail(404, "Clan not found");
				var p = r.Player;
				var d = Store.Copy(Details(clan));
				d.StatusMessage = p.PendingClanId != d.Id ? StringID.Zero
					: p.JoinMessage == ClanMessageType.InviteToJoinClan ? StringID.ClanInviteReceived : StringID.ClanStatusPending;
				d.OurClanChestCurrency = Store.ClanOf(p)?.ChestCurrency ?? 0;
				return d;
			});
			On("GET", C + "GetClanMembers", r =>
			{
				var clan = Store.ClanOf(r.Player);
				if (clan == null)
					return new List<ClanMemberDto>();
				var rows = clan.Members.Select(m => Member(m, m.Rank, ClanMessageType.None));
				if (r.QB("includePending"))
					rows = rows.Concat(Store.Players.Values.Where(m => m.ClanId == 0 && m.PendingClanId == clan.Details.Id)
						.Select(m => Member(m, ClanRank.None, m.JoinMessage == ClanMessageType.InviteToJoinClan ? ClanMessageType.RequestToMember : ClanMessageType.MemberToLeader)));
				return rows.ToList();
			});

			On("POST", C + "Create", r =>
			{
				var d = r.BodyAs<ClanDetailsWithStatusMessageDto>() ?? new ClanDetailsWithStatusMessageDto();
				if (r.Player.ClanId != 0)
					return Msg(StringID.AlreadyMember);
				if (string.IsNullOrWhiteSpace(d.Name))
					return Msg(StringID.NameTooShort);
				if (string.IsNullOrWhiteSpace(d.Tag))
					return Msg(StringID.TagTooShort);
				// a name stored for another clan: the client's create form shows the refusal with that clan's name and tag
				var taken = All.Values.FirstOrDefault(c => c.Details.Privacy != ClanPrivacy.Disbanded && string.Equals(c.Details.Name, d.Name, StringComparison.OrdinalIgnoreCase));
				if (taken != null)
					return Msg(StringID.ClanAlreadyExists, taken.Details.Name, taken.Details.Tag);
				d.Id = All.Count + 1;
				All[d.Id] = new Clan { Details = d };
				Join(r.Player, d.Id, ClanRank.Leader);
				return Msg(StringID.SV_BG_SUCC_CREATE);
			});
			On("POST", C + "UpdateDetails", r =>
			{
				var d = r.BodyAs<ClanDetailsWithStatusMessageDto>() ?? new ClanDetailsWithStatusMessageDto();
				var clan = Store.ClanOf(r.Player);
				if (clan == null || r.Player.Rank != ClanRank.Leader || clan.Details.Id != d.Id)
					return Msg(StringID.ErrorUpdatingClan);
				clan.Details = d;
				foreach (var m in clan.Members)
					Join(m, d.Id, m.Rank);
				return Msg(StringID.Success);
			});
			On("POST", C + "Disband", r => Leader(r, clan =>
			{
				clan.Details.Privacy = ClanPrivacy.Disbanded;
				foreach (var m in clan.Members.ToList())
					Join(m, 0, ClanRank.None);
				return Msg(StringID.SV_BG_SUCC_CREATE);
			}));

			On("POST", C + "GetInviteableFriends", r =>
				(r.BodyAs<List<ulong>>() ?? new List<ulong>()).Where(id => Store.BySteam((long)id)?.ClanId == 0).ToList());
			On("POST", C + "SendInvites", r => Leader(r, clan =>
			{
				foreach (var id in r.BodyAs<List<ulong>>() ?? new List<ulong>())
				{
					var p = Store.BySteam((long)id);
					if (p == null || p.ClanId != 0)
						return Msg(StringID.InviteSomeInClans);
					p.PendingClanId = clan.Details.Id;
					p.JoinMessage = ClanMessageType.InviteToJoinClan;
				}
				return Msg(StringID.Success);
			}));
			On("POST", C + "AcceptInvite", r =>
			{
				if (!Pending(r, ClanMessageType.InviteToJoinClan))
					return Msg(StringID.InviteNotFound);
				Join(r.Player, r.Player.PendingClanId, ClanRank.Member);
				return Msg(StringID.MsgOK);
			});
			On("POST", C + "RequestToJoin", r =>
			{
				if (r.Player.ClanId != 0)
					return Msg(StringID.AlreadyMember);
				if (!All.TryGetValue((int)r.QL("clanID"), out var clan) || clan.Details.Privacy == ClanPrivacy.Disbanded)
					return Msg(StringID.ClanNotFound);
				r.Player.PendingClanId = clan.Details.Id;
				r.Player.JoinMessage = ClanMessageType.Request;
				return Msg(StringID.MsgSuccess);
			});
			On("POST", C + "CancelJoin", r =>
			{
				if (!Pending(r, ClanMessageType.Request))
					return Msg(StringID.ServerErrorCancellingJoin);
				Join(r.Player, 0, ClanRank.None);
				return Msg(StringID.ClanRequestCancelled);
			});
			On("POST", C + "LeaveClan", r =>
			{
				if (r.Player.ClanId != r.QL("clanID") || r.Player.Rank == ClanRank.Leader)
					return Msg(StringID.NotAMember);
				Join(r.Player, 0, ClanRank.None);
				return Msg(StringID.MsgOK);
			});
			On("POST", C + "TransferLeadership", r => Leader(r, clan =>
			{
				var target = Store.ById(r.QL("playerID"));
				if (target == null || target.ClanId != clan.Details.Id || target == r.Player)
					return Msg(StringID.ClanTransferLeadershipInvalid);
				target.Rank = ClanRank.Leader;
				r.Player.Rank = ClanRank.Officer;
				clan.Details.Leader = target.Name;
				return Msg(StringID.MsgOK);
			}));
			// action: CancelInvite, RejectRequest, AcceptRequest, Remove
			On("POST", C + "LeaderActionForPlayer", r => Leader(r, clan =>
			{
				var target = Store.ById(r.QL("playerID"));
				var action = r.Q("action");
				if (target == null || target == r.Player)
					return Msg(StringID.InvalidPlayer);
				if (action == "Remove" && target.ClanId == clan.Details.Id)
					Join(target, 0, ClanRank.None);
				else if (action == "AcceptRequest" && target.ClanId == 0 && target.PendingClanId == clan.Details.Id)
					Join(target, clan.Details.Id, ClanRank.Member);
				else if ((action == "CancelInvite" || action == "RejectRequest") && target.ClanId == 0 && target.PendingClanId == clan.Details.Id)
					Join(target, 0, ClanRank.None);
				else
					return Msg(StringID.ErrorUpdatingClanMember);
				return Msg(StringID.Success);
			}));
			On("POST", C + "ContributeToChest", r =>
			{
				var clan = Store.ClanOf(r.Player);
				var amount = (int)r.QL("amount", 0);
				var points = r.Player.Character.Points;
				if (clan == null || clan.Details.Id != r.QL("clanID"))
					return Msg(StringID.NotAMember);
				if (amount <= 0 || amount > points.Currency)
					return Msg(StringID.NotEnoughGold);
				points.Currency -= amount;
				clan.ChestCurrency += amount;
				Console.WriteLine($"clan chest of {clan.Details.Name}: {r.Player.Name} adds {amount}, now {clan.ChestCurrency} ({r.Player.Name} keeps {points.Currency})");
				return Msg(StringID.Success);
			});
		}

		static ClanDetailsWithStatusMessageDto Details(Clan clan)
		{
			clan.Details.MemberCount = clan.Members.Count();
			clan.Details.Leader = clan.Members.FirstOrDefault(m => m.Rank == ClanRank.Leader)?.Name;
			return clan.Details;
		}

		static ClanMemberDto Member(Player p, ClanRank rank, ClanMessageType message) => new ClanMemberDto
		{
			PlayerName = p.Name,
			PlayerId = p.Id,
			Rank = rank,
			JoinMessage = message,
			HighestTitle = p.Character.SelectedTitle?.Text,
			Level = p.Character.Level,
			Troops = p.Character.Points.Troops
		};

		/// <summary>Runs a leader's action on the clan named by clanID.</summary>
		static object Leader(Req r, Func<Clan, object> action)
		{
			var clan = Store.ClanOf(r.Player);
			if (clan == null || clan.Details.Id != r.QL("clanID") || r.Player.Rank != ClanRank.Leader)
				return Msg(StringID.NotAMember);
			return action(clan);
		}

		static bool Pending(Req r, ClanMessageType kind) =>
			r.Player.ClanId == 0 && r.Player.PendingClanId == r.QL("clanID") && r.Player.JoinMessage == kind;

		/// <summary>Puts the player in the clan (0 = none) and copies its tag and emblem to the character.</summary>
		static void Join(Player p, int clanId, ClanRank rank)
		{
			p.ClanId = clanId;
			p.Rank = rank;
			p.PendingClanId = 0;
			p.JoinMessage = ClanMessageType.None;
			var d = Store.ClanOf(p)?.Details;
			p.Character.ClanTag = d?.Tag;
			p.Character.ClanEmblem = d?.Emblem;
			p.Character.ClanEmblemColour = d?.BackgroundColour ?? 0;
		}
	}
}

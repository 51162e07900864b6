// Stands in for the master server's battle scheduler: booked battles (ad hoc slots the players
// request, and the strategic map's raids), sign-ups, approvals and the team messages. Team 1 attacks (a sign-up with raidModeAttack), else 0 (none).
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using static MasterServer.Server;
using MT = BelroTo.Common.Battlegrounds.Dto.BattleSchedulerEventMessageDto.MessageType;

namespace MasterServer
{
	class SignUp
	{
		public Player Player;
		public int Team;
		public ScheduledEventPlayerStatus Status;
	}

	static class Scheduler
	{
		const string S = "api/Battlegrounds/BattleScheduler/";
		/// <summary>The slot length BookedTimeSlots answers (the client's booking view offers one time per slot) and
		/// each booked battle's length.</summary>
		public const int SlotMinutes = 60;
		public static readonly Dictionary<long, BattleSchedulerEventDto> Events = new Dictionary<long, BattleSchedulerEventDto>();
		static readonly Dictionary<long, List<SignUp>> SignUps = new Dictionary<long, List<SignUp>>();
		static readonly Dictionary<long, Dictionary<MT, string>> Messages = new Dictionary<long, Dictionary<MT, string>>();

		public static void Register()
		{
			Func<Req, object> adhoc = r =>
			{
				var dto = r.BodyAs<BattleSchedulerRequestAdhocSlotDto>() ?? new BattleSchedulerRequestAdhocSlotDto();
				var dc = Matchmaking.DataCenters.FirstOrDefault(d => d.Id == dto.DataCenterID);
				if (dc == null)
					return Msg(StringID.ErrorRequestingSlot);
				var when = dto.TimeUTC.ToUniversalTime();
				// a time already stored for a battle in the data center is refused with that time, which the client's
				// create dialog reads (UTC, "yyyy-MM-dd HH:mm") and shows in local time
				var clash = Events.Values.FirstOrDefault(e => e.DataCenterName == dc.Name && e.WhenUtc == when);
				if (clash != null)
					return Msg(StringID.ERROR_BATTLESCHEDULER_TOO_CLOSE_TO_ANOTHER_SLOT, clash.WhenUtc.ToString("yyyy-MM-dd HH:mm"));
				var ev = new BattleSchedulerEventDto
				{
					Id = Store.NextId(),
					WhenUtc = when,
					EndUtc = when.AddMinutes(SlotMinutes),
					InitiatingPlayerName = r.Player.Name,
					InitiatingClanName = Store.ClanOf(r.Player)?.Details.Name,
					DataCenterName = dc.Name,
					ServerType = dto.ServerType,
					Source = ScheduledBattleSource.AdHoc,
					EventName = $"{dto.ServerType} by {r.Player.Name}"
				};
				Events[ev.Id] = ev;
				SignUps[ev.Id] = new List<SignUp>();
				Messages[ev.Id] = new Dictionary<MT, string>();
				return Msg(StringID.RESULT_BATTLESCHEDULER_SLOT_REQUESTED, ev.Id);
			};
			On("POST", S + "RequestAdhocSlot", adhoc);
			// a map slot: the raid of the asking commander's army on the objective, booked as an ad hoc slot is, in the
			// clan's data center; the army holds the event, and the reply names the army after the event
			On("POST", S + "RequestMapSlot", r =>
			{
				var dto = r.BodyAs<BattleSchedulerRequestMapSlotDto>() ?? new BattleSchedulerRequestMapSlotDto();
				var army = Maps.ToSchedule(r.Player, dto.ObjectiveID);
				if (army == null)
					return Msg(StringID.ERROR_UNABLE_TO_SCHEDULE_ATTACK);
				var dc = Matchmaking.DataCenters.FirstOrDefault(d => d.Name == Store.ClanOf(r.Player)?.Details.PreferredDataCenter);
				r.Body = Newtonsoft.Json.JsonConvert.SerializeObject(new BattleSchedulerRequestAdhocSlotDto { DataCenterID = dc?.Id ?? 0, ServerType = ServerType.Raid, TimeUTC = dto.TimeUTC });
				var reply = (StringDto)adhoc(r);
				if (reply.Id == StringID.RESULT_BATTLESCHEDULER_SLOT_REQUESTED)
				{
					army.EventID = Convert.ToInt64(reply.Params[0]);
					// the commander attacks in his army's raid
					SignUps[army.EventID].Add(new SignUp { Player = r.Player, Team = 1, Status = ScheduledEventPlayerStatus.Approved });
					reply.Params.Add(Convert.ToString(army.Id));
					Console.WriteLine($"raid {army.EventID} of army {army.Id} on objective {dto.ObjectiveID} at {dto.TimeUTC:yyyy-MM-dd HH:mm}");
				}
				return reply;
			});
			// no ambush is offered (armies answer PlayerCanAmbush NONE)
			On("POST", S + "RequestAmbushSlot", r => Msg(StringID.ERROR_UNABLE_TO_SCHEDULE_ATTACK));

			// the slots (SlotMinutes each, counted from StartSlotUTC) already booked in the data center
			On("GET", S + "BookedTimeSlots", r =>
			{
				var now = DateTime.UtcNow;
				var start = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
				var dc = Matchmaking.DataCenters.FirstOrDefault(d => d.Id == r.QL("dataCenterID"))?.Name;
				return new BattleSchedulerSlotsDto
				{
					SlotLengthMinutes = SlotMinutes,
					StartSlotUTC = start,
					Slots = new HashSet<int>(Events.Values.Where(e => e.DataCenterName == dc && e.WhenUtc >= start)
						.Select(e => (int)((e.WhenUtc - start).TotalMinutes / SlotMinutes)))
				};
			});
			On("GET", S + "GetEvents", r =>
			{
				IEnumerable<BattleSchedulerEventDto> list;
				if (r.Q("singleEventID") != null)
					list = Events.Values.Where(e => e.Id == r.QL("singleEventID"));
				else
				{
					var dc = Matchmaking.DataCenters.FirstOrDefault(d => d.Id == r.QL("dataCenterID"))?.Name;
					var until = DateTime.UtcNow.AddDays(r.QL("daysAhead", 7));
					list = Events.Values.Where(e => e.DataCenterName == dc && e.EndUtc > DateTime.UtcNow && e.WhenUtc < until);
				}
				return list.OrderBy(e => e.WhenUtc).Select(e => ForPlayer(e, r.Player)).ToList();
			});
			On("GET", S + "GetImminentEvents", r =>
			{
				var until = DateTime.UtcNow.AddMinutes(r.QL("minutesAhead", 30));
				return Events.Values.Where(e => e.WhenUtc < until && e.EndUtc > DateTime.UtcNow)
					.Select(e => new { e, s = Find(e.Id, r.Player) }).Where(x => x.s != null)
					.Select(x => new BattleSchedulerImminentEventDto
					{
						Id = x.e.Id, WhenUtc = x.e.WhenUtc, EndUtc = x.e.EndUtc, DataCenterName = x.e.DataCenterName,
						ServerType = x.e.ServerType, QueryingPlayerApproved = x.s.Status == ScheduledEventPlayerStatus.Approved
					}).ToList();
			});
			On("GET", S + "GetApprovedPlayerCount", r =>
				List(r).Count(s => s.Status == ScheduledEventPlayerStatus.Approved));
			On("GET", S + "GetPlayers", r =>
			{
				var id = r.QL("eventID");
				if (!Events.TryGetValue(id, out var ev))
					return Fail(404, "Event not found");
				var e = ForPlayer(ev, r.Player);
				return new BattleSchedulerEventPlayersDto
				{
					Players = SignUps[id].Select(s => new BattleSchedulerPlayerDto
					{
						PlayerId = s.Player.Id,
						PlayerName = s.Player.Name,
						ApprovalStatus = s.Status,
						Team = s.Team,
						IsApprover = s.Player.Name == ev.InitiatingPlayerName,
						ClanTag = s.Player.Character.ClanTag
					}).ToList(),
					AttackPlayerCount = e.AttackPlayerCount,
					DefendPlayerCount = e.DefendPlayerCount,
					AttackPlayerCountApprovedOnly = e.AttackPlayerCountApprovedOnly,
					DefendPlayerCountApprovedOnly = e.DefendPlayerCountApprovedOnly,
					Messages = Messages[id].Select(m => new BattleSchedulerEventMessageDto { Type = m.Key, Message = m.Value }).ToList()
				};
			});
			On("GET", S + "GetSignUpMessage", r =>
				Messages.TryGetValue(r.QL("eventID"), out var m) && m.TryGetValue(r.QB("attack") ? MT.AttackSignUp : MT.DefendSignUp, out var text)
					? Text(text) : Text(""));
			On("POST", S + "UpdateSignUpMessage", r => SetMessage(r, MT.AttackSignUp, MT.DefendSignUp));
			On("POST", S + "UpdateTeamMessage", r => SetMessage(r, MT.AttackTeam, MT.DefendTeam));
			On("POST", S + "AcceptPlayer", r => Approve(r, ScheduledEventPlayerStatus.Approved));
			On("POST", S + "DeclinePlayer", r => Approve(r, ScheduledEventPlayerStatus.Declined));

			On("POST", S + "SignUp", r =>
			{
				if (!Events.TryGetValue(r.QL("eventID"), out var ev))
					return Msg(StringID.BattleNotFound);
				var s = Find(ev.Id, r.Player);
				if (s == null)
					SignUps[ev.Id].Add(s = new SignUp { Player = r.Player });
				// the side the request names (raidModeAttack: attack), else none; the sign-up is stored as approved,
				// as the reply the client shows says (confirmed), so it is listed to join when the battle is imminent
				s.Team = r.QB("raidModeAttack") ? 1 : 0;
				s.Status = ScheduledEventPlayerStatus.Approved;
				return Msg(StringID.CLIENT_OKM_YOURE_CONFIRMED, ev.WhenUtc.ToString("yyyy-MM-dd HH:mm"));
			});
			On("POST", S + "Leave", r =>
			{
				List(r).RemoveAll(s => s.Player == r.Player);
				return Msg(StringID.GENERAL_OK);
			});
			// automatic sign-up to a coming battle: the stand-in picks none
			On("GET", S + "AutoSignUp", r => new AutoSignUpResultDto());
		}

		static List<SignUp> List(Req r) => SignUps.TryGetValue(r.QL("eventID"), out var l) ? l : new List<SignUp>();

		public static SignUp Find(long eventId, Player p) => SignUps.TryGetValue(eventId, out var l) ? l.FirstOrDefault(s => s.Player == p) : null;

		/// <summary>The event with its counts and the asking player's status filled in.</summary>
		static BattleSchedulerEventDto ForPlayer(BattleSchedulerEventDto ev, Player p)
		{
			var e = Store.Copy(ev);
			var l = SignUps[ev.Id];
			var mine = Find(ev.Id, p);
			e.SignedUpPlayerCount = l.Count;
			e.AttackPlayerCount = l.Count(s => s.Team == 1);
			e.DefendPlayerCount = l.Count(s => s.Team == 2);
			e.AttackPlayerCountApprovedOnly = l.Count(s => s.Team == 1 && s.Status == ScheduledEventPlayerStatus.Approved);
			e.DefendPlayerCountApprovedOnly = l.Count(s => s.Team == 2 && s.Status == ScheduledEventPlayerStatus.Approved);
			// the list's buttons: NotInvolvedYet offers SIGN UP, Confirmed is signed up (as the client's own update after SignUp)
			e.QueryingPlayerStatus = mine == null ? ScheduledEventPlayerStatus.NotInvolvedYet
				: mine.Status == ScheduledEventPlayerStatus.Declined ? ScheduledEventPlayerStatus.Declined : ScheduledEventPlayerStatus.Confirmed;
			e.HasAttackMessage = Messages[ev.Id].ContainsKey(MT.AttackSignUp);
			e.HasDefendMessage = Messages[ev.Id].ContainsKey(MT.DefendSignUp);
			return e;
		}

		static object SetMessage(Req r, MT attack, MT defend)
		{
			if (!Events.TryGetValue(r.QL("eventID"), out var ev))
				return Fail(404, "Event not found");
			Messages[ev.Id][r.QL("team") == 1 ? attack : defend] = r.BodyAs<string>() ?? "";
			return Text("");
		}

		static object Approve(Req r, ScheduledEventPlayerStatus status)
		{
			var s = List(r).FirstOrDefault(x => x.Player.Id == r.QL("playerID"));
			if (s == null)
				return Msg(StringID.InvalidPlayer);
			s.Status = status;
			return Msg(StringID.NONE);
		}
	}
}

// Stands in for the master server's account endpoints: Steam sign-in, the main menu's message and
// event list, and the small per-player calls (xp, mute/ban, ping report, Discord link).
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using static MasterServer.Server;

namespace MasterServer
{
	static class Account
	{
		public static void Register()
		{
			// GET api/account/Authenticate/{steamId}?name=&ticket= : the ticket is not checked here
			On("GET", "api/account/Authenticate/{id}", r =>
			{
				if (!long.TryParse(r.Id, out var steamId))
					return Fail(400, "Bad steam id");
				var p = Store.SignIn(steamId, r.Q("name") ?? ("Player" + steamId));
				Console.WriteLine($"signed in {p.Name} ({steamId}) as player {p.Id}");
				return new AccountAuthenticateResponseDto { Id = p.Id, Name = p.Name, AuthToken = p.Token };
			}, false);

			// the main menu reads this with a WebClient, no token: plain text, one line per label
			On("GET", "api/MenuMessage/GetMessageText", r =>
				Text($"Local master server stand-in (version {r.Q("version")}).\nNo news."), false);

			// main menu event panels: the battles booked in the battle scheduler, up to N per region
			On("GET", "Api/ScheduledEvent/GetEvents", r =>
			{
				var limit = (int)r.QL("limitPerRegion", 2);
				return Scheduler.Events.Values
					.Where(e => e.EndUtc > DateTime.UtcNow)
					.OrderBy(e => e.WhenUtc)
					.GroupBy(e => e.DataCenterName)
					.SelectMany(g => g.Take(limit))
					.Select(e => new ScheduledEventDto { Name = e.EventName, Region = e.DataCenterName, WhenUtc = e.WhenUtc })
					.ToList();
			}, false);

			On("GET", "api/TempStuff/StorePingToAllDataCenters", r =>
			{
				Console.WriteLine($"ping report from {r.Player?.Name}: {r.Q("data")}");
				return Text("");
			}, false);

			// the scheduler opens this URL in a browser; the stand-in has no Discord link
			On("GET", "api/Discord/RequestAuthorizeUser", r => Text(""));

			// "xp|currency" for the health bar
			On("GET", "api/Players/Xp", r => Text(r.Player.Character.Xp + "|" + r.Player.Character.Points.Currency));

			// votes and chat reports: logged only, the stand-in keeps no sanctions
			On("POST", "api/KickBan/MutePlayer", KickBan, false);
			On("POST", "api/KickBan/BanPlayer", KickBan, false);
		}

		static object KickBan(Req r)
		{
			Console.WriteLine($"{r.Path} steamId={r.Q("steamId")}");
			return Text("");
		}
	}
}

// Clans from the clan screen (what the barracks' CLAN button opens: ClanViewController.Open) against the
// master-server stand-in; other players are the stand-in's own accounts, acting through its HTTP API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.Clan;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class ClansTests : IClassFixture<MasterServerFixture>, IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly ClanViewController _clans;

		public ClansTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			_master = master;
			MasterServerFixture.PointModAt(master.Address);
			StandIn.SignIn(engine);
			// each test starts outside any clan
			var me = StandIn.Me(master);
			var status = me.Get<ClanMembershipStatusDto>("api/Battlegrounds/Clan/GetMembershipStatus");
			if (status.Rank == ClanRank.Leader) me.Post("api/Battlegrounds/Clan/Disband?clanID=" + status.ClanID);
			else if (status.Rank != ClanRank.None) me.Post("api/Battlegrounds/Clan/LeaveClan?clanID=" + status.ClanID);
			else if (status.JoinMessage == ClanMessageType.Request) me.Post("api/Battlegrounds/Clan/CancelJoin?clanID=" + status.ClanID);
			_gui = new GuiManager(new Window(), true);
			_clans = new ClanViewController(_gui);
		}

		readonly GuiManager _gui;

		public void Dispose() => StandIn.Drop(_gui);

		void Open()
		{
			_clans.Open();
			Assert.True(MasterServerFixture.Until(_engine, () => _clans.IsOpen() && _clans.membershipStatus != null));
		}

		void Tab(int n) => StandIn.Click(StandIn.Field<Control>(StandIn.Field<object>(_clans, "tabContainer"), "Tab" + n + "Button"));

		object Editor => StandIn.Field<object>(_clans, "detailsEditor");
		object Info => StandIn.Field<object>(_clans, "info");

		string Action1 => StandIn.Field<Control>(Info, "ActionButton1").Visible ? StandIn.Field<Button>(Info, "ActionButton1").Text : null;

		void Create(string name, string tag)
		{
			// the region box is set from the nearest data center: the pings end first, as the screen opens
			Assert.True(MasterServerFixture.Until(_engine, () => MatchmakingPinger._serverPingLocations != null));
			Tab(2); // CREATE
			Assert.True(MasterServerFixture.Until(_engine, () => StandIn.Field<Control>(Editor, "ActionButton").Visible
				&& StandIn.Field<Control>(Editor, "ActionButton").Text == "CREATE CLAN"));
			StandIn.Field<TextBox>(Editor, "ClanName").Text = name;
			StandIn.Field<TextBox>(Editor, "ClanTag").Text = tag;
			StandIn.Click(StandIn.Field<Control>(Editor, "ActionButton"));
			StandIn.Confirm(_clans);
		}

		[Fact]
		public void ANameAlreadyTakenShowsTheServersMessage()
		{
			var name = "Taken " + Guid.NewGuid().ToString("N").Substring(0, 6);
			StandIn.Player(_master, "Owner").Post("api/Battlegrounds/Clan/Create", new ClanDetailsDto { Name = name, Tag = "TKN", PreferredDataCenter = "WestEU" });
			Open();
			Create(name, "TK2");

			var error = StandIn.Field<Label>(Editor, "ErrorMessage");
			Assert.True(MasterServerFixture.Until(_engine, () => !string.IsNullOrEmpty(error.Text)));
			Assert.Equal($"Clan {name} already exists with tag TKN", error.Text);
			Assert.Equal(ClanRank.None, _clans.membershipStatus.Rank);
		}

		[Fact]
		public void TheListShowsOtherClansAndADetailsOfferJoin()
		{
			var name = "Wolves " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var leader = StandIn.Player(_master, "Wolf");
			leader.Post("api/Battlegrounds/Clan/Create", new ClanDetailsDto { Name = name, Tag = "WLF", PreferredDataCenter = "WestEU", Description = "Howl" });
			Open();

			var list = StandIn.Field<ListBox>(StandIn.Field<object>(_clans, "browser"), "ClanList");
			Assert.True(MasterServerFixture.Until(_engine, () => list.Items.Cast<ClanSummaryDto>().Any(c => c.Name == name)));
			list.SetSelected(list.Items.Cast<ClanSummaryDto>().ToList().FindIndex(c => c.Name == name), true);

			Assert.True(MasterServerFixture.Until(_engine, () => StandIn.Field<Control>(Info, "ClanName").Text == name && Info is Control c && c.Visible));
			Assert.Equal("Wolf", StandIn.Field<Control>(Info, "Leader").Text);
			Assert.Equal("1", StandIn.Field<Control>(Info, "Members").Text);
			// no invite or request: no status line
			Assert.Equal("", StandIn.Field<Control>(Info, "Status").Text);
			Assert.Equal("JOIN", Action1);
		}

		[Fact]
		public void AJoinRequestAcceptedByTheLeaderMakesAMemberWhoCanLeave()
		{
			var name = "Bears " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var leader = StandIn.Player(_master, "Bear");
			leader.Post("api/Battlegrounds/Clan/Create", new ClanDetailsDto { Name = name, Tag = "BRS", PreferredDataCenter = "WestEU" });
			var clan = leader.Get<ClanMembershipStatusDto>("api/Battlegrounds/Clan/GetMembershipStatus").ClanID;
			Open();
			StandIn.Call(StandIn.Field<object>(_clans, "infoController"), "Open", clan);
			Assert.True(MasterServerFixture.Until(_engine, () => Action1 == "JOIN"));

			StandIn.Click(StandIn.Field<Control>(Info, "ActionButton1"));
			Assert.True(MasterServerFixture.Until(_engine, () => Action1 == "CANCEL REQUEST"));
			Assert.Equal("SENT", StandIn.Notification(_clans.notification));

			var me = leader.Get<List<ClanMemberDto>>("api/Battlegrounds/Clan/GetClanMembers?includePending=true").Single(m => m.PlayerName != "Bear");
			leader.Post($"api/Battlegrounds/Clan/LeaderActionForPlayer?clanID={clan}&playerID={me.PlayerId}&action=AcceptRequest");
			_clans.Close();
			Open();
			Assert.Equal(clan, _clans.membershipStatus.ClanID);
			Assert.NotEqual(ClanRank.None, _clans.membershipStatus.Rank);
			Assert.True(MasterServerFixture.Until(_engine, () => Action1 == "LEAVE CLAN"));

			StandIn.Click(StandIn.Field<Control>(Info, "ActionButton1"));
			Assert.True(MasterServerFixture.Until(_engine, () => _clans.membershipStatus.Rank == ClanRank.None));
			Assert.Equal(-1, _clans.membershipStatus.ClanID);
			Assert.Equal(2 - 1, leader.Get<List<ClanMemberDto>>("api/Battlegrounds/Clan/GetClanMembers?includePending=true").Count);
		}

		[Fact]
		public void TheLeaderSeesMembersAndAcceptsARequestFromTheList()
		{
			Open();
			var name = "Hawks " + Guid.NewGuid().ToString("N").Substring(0, 6);
			Create(name, "HWK");
			Assert.True(MasterServerFixture.Until(_engine, () => _clans.membershipStatus.Rank == ClanRank.Leader));
			// the new clan's page, with the leader's action
			Assert.True(MasterServerFixture.Until(_engine, () => StandIn.Field<Control>(Info, "ClanName").Text == name));
			Assert.Equal("INVITE FRIENDS", Action1);
			var applicant = StandIn.Player(_master, "Hopeful");
			applicant.Post("api/Battlegrounds/Clan/RequestToJoin?clanID=" + _clans.membershipStatus.ClanID);
			_clans.RefreshMemberList();

			var list = StandIn.Field<ListBox>(StandIn.Field<object>(_clans, "memberList"), "MemberList");
			Func<string, ClanMemberDto> row = n => list.Items.Cast<ClanMemberDto>().FirstOrDefault(m => m.PlayerName == n);
			Assert.True(MasterServerFixture.Until(_engine, () => row("Hopeful") != null));
			Assert.Equal(ClanMessageType.MemberToLeader, row("Hopeful").JoinMessage);
			Assert.Equal(ClanRank.Leader, row(Engine.SteamName).Rank);

			var view = StandIn.Field<object>(_clans, "memberList");
			((Delegate)StandIn.Field<object>(view, "OnActionButtonClickedForMember")).DynamicInvoke(row("Hopeful"), 2); // accept
			Assert.True(MasterServerFixture.Until(_engine, () => row("Hopeful")?.JoinMessage == ClanMessageType.None));
			Assert.NotEqual(ClanRank.None, row("Hopeful").Rank);
		}

		[Fact]
		public void DisbandingFromTheEditTabLeavesNoClan()
		{
			Open();
			Create("Owls " + Guid.NewGuid().ToString("N").Substring(0, 6), "OWL");
			Assert.True(MasterServerFixture.Until(_engine, () => _clans.membershipStatus.Rank == ClanRank.Leader));
			var clan = _clans.membershipStatus.ClanID;

			Tab(3); // EDIT CLAN
			Assert.True(MasterServerFixture.Until(_engine, () => StandIn.Field<Control>(Editor, "DisbandButton").Visible));
			StandIn.Click(StandIn.Field<Control>(Editor, "DisbandButton"));
			StandIn.Confirm(_clans);

			Assert.True(MasterServerFixture.Until(_engine, () => _clans.membershipStatus.Rank == ClanRank.None && _clans.membershipStatus.ClanID == 0));
			Assert.DoesNotContain(StandIn.Me(_master).Get<List<ClanSummaryDto>>("api/Battlegrounds/Clan/ClanList"), c => c.Id == clan);
		}
	}

	/// <summary>The stand-in's HTTP API as another player (or as the signed-in one), and reflection on the client's views.</summary>
	sealed class StandIn
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		static long _nextSteamId = 76561190000000000;
		readonly string _address, _token;

		StandIn(string address, string token) { _address = address; _token = token; }

		/// <summary>A new player signed in to the stand-in (its own Steam id).</summary>
		public static StandIn Player(MasterServerFixture master, string name)
		{
			var steamId = _nextSteamId++ + new Random().Next(1, 1000000) * 1000L;
			var reply = JsonConvert.DeserializeObject<AccountAuthenticateResponseDto>(
				Send(master.Address, null, "GET", $"api/account/Authenticate/{steamId}?name={Uri.EscapeDataString(name)}", null));
			return new StandIn(master.Address, reply.AuthToken);
		}

		/// <summary>The client's own player, with the token it signed in with.</summary>
		public static StandIn Me(MasterServerFixture master) => new StandIn(master.Address, My.MasterServer.AuthToken);

		public T Get<T>(string path) => JsonConvert.DeserializeObject<T>(Send(_address, _token, "GET", path, null));
		public string Post(string path, object body = null) => Send(_address, _token, "POST", path, JsonConvert.SerializeObject(body ?? new object()));

		static string Send(string address, string token, string verb, string path, string body)
		{
			using (var web = new WebClient { Encoding = Encoding.UTF8 })
			{
				if (token != null) web.Headers["X-AUTH-TOKEN"] = token;
				if (body == null) return web.DownloadString(address + "/" + path);
				web.Headers[HttpRequestHeader.ContentType] = "application/json";
				return web.UploadString(address + "/" + path, verb, body);
			}
		}

		public static T Field<T>(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, Any);
				if (f != null) return (T)f.GetValue(f.IsStatic ? null : o);
				var p = t.GetProperty(name, Any);
				if (p != null) return (T)p.GetValue(o);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			var type = o as Type ?? o.GetType();
			for (var t = type; t != null; t = t.BaseType)
			{
				var m = t.GetMethods(Any).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
				if (m != null)
					try { return m.Invoke(o is Type ? null : o, args); }
					catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
			throw new MissingMethodException(type.Name, name);
		}

		/// <summary>What the barracks screens rest on, as at Play: Init's sound list and Steam callbacks (once), the barracks
		/// game mode and its item data; the mod reads Mods/BelroTo/Data under the current directory (here a copy of the
		/// repository's). Returns what to call to put the current directory and the game mode back.</summary>
		public static Action InBarracks([System.Runtime.CompilerServices.CallerFilePath] string source = null)
		{
			string cwd = Environment.CurrentDirectory, run = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BelroTo.Tests.Online"),
				from = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source), "..", "..", "..", "BelroTo.Mod", "Data");
			foreach (var file in System.IO.Directory.GetFiles(from, "*", System.IO.SearchOption.AllDirectories))
			{
				var to = System.IO.Path.Combine(run, "Mods", "BelroTo", "Data", file.Substring(from.Length + 1));
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(to));
				System.IO.File.Copy(file, to, true);
			}
			Environment.CurrentDirectory = run;
			var before = BelroTo.Mod.BelroTo.Game;
			Start.ClientModesTests.ClientSound();
			if (typeof(SteamHelper).GetField("m_lobbyCreated", Any).GetValue(null) == null)
				SteamHelper.Init();
			Gamemode.SwitchGamemode(typeof(BelroTo.Mod.GameModes.Barracks.BarracksGameMode));
			if (My.HACK_Items == null) My.HACK_Items = new Items();
			return () =>
			{
				Environment.CurrentDirectory = cwd;
				// the sound system's frames need a game mode: without one before, the plain development mode
				Gamemode.SwitchGamemode(before?.GetType() ?? typeof(Development));
			};
		}

		/// <summary>Signs in to the stand-in the mod points at. A barracks made by an earlier test reloads its data on
		/// sign-in, as after a start: its master data and character are loaded anew from this stand-in.</summary>
		public static void SignIn(EngineFixture engine)
		{
			if (BelroTo.Mod.Systems.Barracks.BarracksSystem.HasInstance)
			{
				var barracks = My.Barracks;
				typeof(BelroTo.Mod.Systems.Barracks.MasterDataModel).GetProperty("Initialized").SetValue(barracks.MasterData, false);
				typeof(BelroTo.Mod.Systems.Barracks.CharactersModel).GetProperty("Initialized").SetValue(barracks.Characters, false);
			}
			Assert.Equal(AuthenticationStatus.Authenticated, MasterServerFixture.SignIn(engine));
		}

		/// <summary>Play's barracks (after InBarracks): signs in to the stand-in and waits for the barracks' initial data.</summary>
		public static BelroTo.Mod.Systems.Barracks.BarracksSystem OpenBarracks(EngineFixture engine, MasterServerFixture master)
		{
			MasterServerFixture.PointModAt(master.Address);
			var barracks = My.Barracks;
			SignIn(engine);
			Assert.True(MasterServerFixture.Until(engine, () => barracks.Characters.Initialized), master.Log);
			return barracks;
		}

		/// <summary>Before a job that ends in BelroTo.ConnectToServer: it stays on this map (the loading screen belongs to the
		/// main menu). Returns what to call after: the found connection is not started (the delayed client start is dropped).</summary>
		public static Action Connecting()
		{
			BelroTo.Mod.BelroTo.CurrentConnectionString = null;
			MapLoader.SuppressUnload = true;
			return () =>
			{
				Game.FrameStarted -= (FrameEventHandler)Delegate.CreateDelegate(typeof(FrameEventHandler),
					typeof(BelroTo.Mod.BelroTo).GetMethod("DelayStartMultiplayerClient", Any));
				MapLoader.SuppressUnload = false;
			};
		}

		/// <summary>A GUI made by a test stops drawing (its window's frames no longer reach it).</summary>
		public static void Drop(GuiManager gui)
		{
			var frame = typeof(Window).GetEvent("Frame");
			frame.RemoveEventHandler(gui.Window, Delegate.CreateDelegate(frame.EventHandlerType, gui, typeof(GuiManager).GetMethod("OnWindowFrame", Any)));
		}

		/// <summary>A click on a control, as the GUI raises it.</summary>
		public static void Click(Control control) => Call(control, "RaiseClick");

		/// <summary>YES on the confirmation a controller shows (its confirmation view).</summary>
		public static void Confirm(object controller)
		{
			var container = Field<Control>(controller, "confirmationContainer");
			Assert.True(container.Visible, "no confirmation shown");
			Click(Field<Control>(Field<object>(controller, "confirmation"), "YesButton"));
		}

		/// <summary>The header of a NotificationScreen while it shows, else null.</summary>
		public static string Notification(Control screen) =>
			screen.Visible ? Field<Label>(Field<object>(screen, "_panel"), "_header").Text : null;

		public static string NotificationText(Control screen) =>
			screen.Visible ? Field<Label>(Field<object>(screen, "_panel"), "_content").Text : null;
	}
}

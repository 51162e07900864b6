// Parties from the PARTY screen (SquadScreen, bound to the barracks' SquadModel) against the master-server
// stand-in: a party made on a Steam lobby, a friend joining it, the leader's kick, leaving and removing it.
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Squads;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class SquadsTests : IClassFixture<MasterServerFixture>, IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly GuiManager _gui;
		readonly SquadScreen _screen;
		readonly SquadModel _model = new SquadModel();

		public SquadsTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			_master = master;
			_leave = StandIn.InBarracks();
			// PointModAt resets the sign-in status to NotAuthenticated, so signing in has to come
			// after it.
			MasterServerFixture.PointModAt(master.Address);
			StandIn.SignIn(engine);
			// Leaving first means Create and the kick test start without a party left over from an
			// earlier test.
			StandIn.Me(master).Get<SquadDto>("api/Squads/LeaveSquad");
			_gui = new GuiManager(new Window(), true);
			_screen = new SquadScreen { DataSource = _model };
			_gui.Add(_screen);
		}

		readonly Action _leave;

		public void Dispose()
		{
			StandIn.Drop(_gui);
			_leave();
		}

		/// <summary>
		/// The screen's private control is read by its field name, so each name used below must
		/// match a field of SquadScreen.
		/// </summary>
		Control Button(string name) => StandIn.Field<Control>(_screen, name);

		/// <summary>
		/// The create request's reply is handled at frame ends, so frames run until the model holds
		/// the squad. Until gives up after 5000 ms and returns false.
		/// </summary>
		void Create()
		{
			StandIn.Click(Button("_createSquadLabel"));
			Assert.True(MasterServerFixture.Until(_engine, () => _model.Squad != null));
		}

		[Fact]
		public void AFriendWhoAcceptsIsListedAndTheLeaderCanKickHim()
		{
			Create();
			var friend = StandIn.Player(_master, "Friend");
			var joined = friend.Post("api/Squads/AcceptInvite?id=" + _model.Squad.SteamLobbyId);
			Assert.Contains("Friend", joined);

			// the barracks polls GetSquadUpdate; the screen shows what it answers
			_model.UpdateWithSquadDto(StandIn.Me(_master).Get<SquadDto>("api/Squads/GetSquadUpdate"));
			Assert.Equal(2, _model.Squad.Players.Count);
			// Friend's row is found by its name label; that row's Kick label belongs to Friend
			// alone.
			var row = StandIn.Field<Panel>(_screen, "_playersInSquad").Children.OfType<Panel>()
				.Single(p => p.Children.OfType<Label>().Any(l => l.Text == "Friend"));
			var kick = row.Children.OfType<Label>().Single(l => l.Text == "Kick");

			StandIn.Click(kick);
			Assert.True(MasterServerFixture.Until(_engine, () => _model.Squad.Players.Count == 1));
			// Once Friend is kicked, Friend's own GetSquadUpdate answers null, meaning no party.
			Assert.Null(friend.Get<SquadDto>("api/Squads/GetSquadUpdate"));
		}

		[Fact]
		public void AMemberCanLeaveTheParty()
		{
			var leader = StandIn.Player(_master, "Leader");
			// The lobby id changes with each run: Next adds a number from 1000 to 999999 to a
			// fixed base.
			var lobby = 0x0186000000000000L + new Random().Next(1000, 1000000);
			leader.Post("api/Squads/CreateSquad?steamId=" + lobby);
			// a friend's invite accepted in Steam (SteamHelper.OnLobbyJoinRequested): the stand-in answers the party
			var accepted = Newtonsoft.Json.JsonConvert.DeserializeObject<AcceptSquadInviteDto>(
				StandIn.Me(_master).Post("api/Squads/AcceptInvite?id=" + lobby));
			_model.UpdateWithSquadDto(accepted.Squad);
			Assert.True(Button("_leaveSquad").Visible);
			// This player joined the party and did not make it, so the screen offers Leave rather
			// than Remove.
			Assert.False(_model.Squad.PlayerIsLeader);

			StandIn.Click(Button("_leaveSquad"));
			Assert.True(MasterServerFixture.Until(_engine, () => _model.Squad == null));
			Assert.True(Button("_createSquadLabel").Visible);
			// After this player leaves, the leader's party is down to one player.
			Assert.Single(leader.Get<SquadDto>("api/Squads/GetSquadUpdate").Players);
		}

		[Fact]
		public void RemovingThePartyLeavesNone()
		{
			Create();
			// the party's leader sees its buttons
			Assert.True(Button("_removeSquad").Visible);
			Assert.True(Button("_invitePlayers").Visible);
			Assert.False(Button("_createSquadLabel").Visible);
			StandIn.Click(Button("_removeSquad"));

			Assert.True(MasterServerFixture.Until(_engine, () => _model.Squad == null));
			Assert.True(Button("_createSquadLabel").Visible);
			Assert.Null(StandIn.Me(_master).Get<SquadDto>("api/Squads/GetSquadUpdate"));
		}
	}
}

// The battle scheduler from its screen (what the barracks' BATTLES button opens: BattleSchedulerController.Open)
// against the master-server stand-in: battles booked by other players, signing up, the players of a battle.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.BattleScheduler;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Online
{
	/// <summary>
	/// Runs the battle scheduler's screen against the master server that MasterServerFixture
	/// starts, driving it with simulated clicks and engine frames. The constructor points the mod
	/// at that server and signs in, in that order, because PointModAt resets the sign-in status.
	/// Other players, made through StandIn.Player, book battles and sign up over HTTP. Their event
	/// ids are then looked up in the screen's list and its row buttons, which the helpers reach
	/// through private fields. Dispose closes the controller and restores the intro setting that
	/// the constructor overrides.
	/// </summary>
	[Collection("Engine")]
	public class SchedulerTests : IClassFixture<MasterServerFixture>, IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly GuiManager _gui;
		readonly BattleSchedulerController _scheduler;
		/// <summary>
		/// Holds the config flag as it was before the constructor set it, so Dispose can restore it
		/// and later tests see the setting unchanged.
		/// </summary>
		readonly bool _introShown;

		public SchedulerTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			_master = master;
			MasterServerFixture.PointModAt(master.Address);
			StandIn.SignIn(engine);
			_introShown = ManualConfig.MyConfig.BattleSchedulerIntroShown;
			ManualConfig.MyConfig.BattleSchedulerIntroShown = true;
			_gui = new GuiManager(new Window(), true);
			_scheduler = new BattleSchedulerController(_gui);
		}

		public void Dispose()
		{
			_scheduler.Close();
			StandIn.Drop(_gui);
			ManualConfig.MyConfig.BattleSchedulerIntroShown = _introShown;
		}

		/// <summary>A battle booked by another player, in a free hour from now on.</summary>
		long Book(StandIn who)
		{
			// Reads the hours already booked in the coming seven days, as slot indexes counted
			// from StartSlotUTC.
			var taken = who.Get<BattleSchedulerSlotsDto>("api/Battlegrounds/BattleScheduler/BookedTimeSlots?dataCenterID=1&daysAhead=7");
			// Takes the first index from 2 to 151 that is not booked; for example, with 2 and 3
			// taken it picks 4, which is four hours after StartSlotUTC. First throws if all 150
			// are taken.
			int slot = Enumerable.Range(2, 150).First(i => !taken.Slots.Contains(i));
			var reply = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(who.Post("api/Battlegrounds/BattleScheduler/RequestAdhocSlot",
				new BattleSchedulerRequestAdhocSlotDto { DataCenterID = 1, ServerType = ServerType.Conquest, TimeUTC = taken.StartSlotUTC.AddHours(slot) }));
			Assert.Equal(StringID.RESULT_BATTLESCHEDULER_SLOT_REQUESTED, reply.Id);
			// On success the reply's first parameter is the new event's id, sent as text.
			return long.Parse(reply.Params[0]);
		}

		/// <summary>
		/// Reaches the list view's event ListBox through private fields; its Items are the event
		/// DTOs and its Children are the row views.
		/// </summary>
		ListBox Events => StandIn.Field<ListBox>(StandIn.Field<object>(_scheduler, "listView"), "EventList");

		/// <summary>
		/// Returns null while the event is not in the list, which the waits below poll on.
		/// </summary>
		BattleSchedulerEventDto Shown(long id) => Events.Items.OfType<BattleSchedulerEventDto>().FirstOrDefault(e => e.Id == id);

		Control Row(long id, string button)
		{
			// Waits until every item has its row view, so that an item's index is also its row's
			// child index; the wait's result is not checked.
			MasterServerFixture.Until(_engine, () => Events.Children.OfType<BattleSchedulerItemView>().Count() == Events.Items.Count);
			return StandIn.Field<Control>(Events.Children[Events.Items.IndexOf(Shown(id))], button);
		}

		void OpenOn(long id)
		{
			_scheduler.Open();
			Assert.True(MasterServerFixture.Until(_engine, () => Shown(id) != null), "event not listed");
		}

		[Fact]
		public void SigningUpConfirmsThePlayerAndTellsWhenTheBattleStarts()
		{
			var id = Book(StandIn.Player(_master, "Booker"));
			OpenOn(id);
			// The event was booked by another player, so the player is not signed up and the row
			// offers SIGN UP.
			Assert.Equal("SIGN UP", Row(id, "ActionButton").Text);
			Assert.True(Row(id, "ActionButton").Visible);

			StandIn.Click(Row(id, "ActionButton"));
			Assert.True(MasterServerFixture.Until(_engine, () => Shown(id).QueryingPlayerStatus == ScheduledEventPlayerStatus.Confirmed));
			Assert.Equal("INFO", StandIn.Notification(_scheduler.notification));
			// the lookup has no text for this id: it shows the id's name (the start time is its parameter)
			Assert.Equal(StringLookup.GetString(StringID.CLIENT_OKM_BATTLE_STARTS_AT_TIME, "at"), StandIn.NotificationText(_scheduler.notification));
		}

		[Fact]
		public void PlayersShowsWhoSignedUp()
		{
			var booker = StandIn.Player(_master, "Booker");
			var id = Book(booker);
			// Both players sign up directly on the server before the screen opens; the list is
			// expected to show them in that order.
			booker.Post("api/Battlegrounds/BattleScheduler/SignUp?eventID=" + id, new BattleSchedulerPlayerDto());
			StandIn.Player(_master, "Second").Post("api/Battlegrounds/BattleScheduler/SignUp?eventID=" + id, new BattleSchedulerPlayerDto());
			OpenOn(id);

			StandIn.Click(Row(id, "Players"));
			var list = StandIn.Field<ListBox>(StandIn.Field<object>(StandIn.Field<object>(_scheduler, "playerListController"), "view"), "PlayerList");
			Assert.True(MasterServerFixture.Until(_engine, () => list.Items.Count == 2));
			Assert.Equal(new[] { "Booker", "Second" }, list.Items.Cast<string>());
		}

		[Fact]
		public void TheTeamsOfABattleOpenedAgainShowItsMessageOverAnEditNotSaved()
		{
			var booker = StandIn.Player(_master, "Booker");
			var id = Book(booker);
			// Stores the attackers' message (team 1) on the server, so it is what the team list
			// should show when it opens.
			booker.Post("api/Battlegrounds/BattleScheduler/UpdateSignUpMessage?eventID=" + id + "&team=1", "Bring shields");
			var teams = StandIn.Field<BattleSchedulerTeamListController>(_scheduler, "teamListController");
			var box = StandIn.Field<TextBox>(StandIn.Field<object>(teams, "view"), "AttackerMessageBox");
			// A battle of set teams whose attackers this player leads (what the backend answers their admin; the
			// stand-in has no team admins): its players open the team list.
			void OpenTeams()
			{
				OpenOn(id);
				// These are set after each open, on the entry in the list, so the Players button
				// leads to the team list.
				Shown(id).IsPredeterminedTeams = true;
				Shown(id).QueryingPlayerTeam1Status = ScheduledEventPlayerTeamStatus.ADMIN;
				StandIn.Click(Row(id, "Players"));
				Assert.True(MasterServerFixture.Until(_engine, () => teams.IsVisible()));
			}
			OpenTeams();
			Assert.Equal("Bring shields", box.Text);

			// An edit, not saved, and the scheduler closed; opened again at once (the team list from its cache).
			box.Text = "Bring bows";
			_scheduler.Close();
			OpenTeams();

			// The unsaved edit does not survive closing; the reopened list shows the server's
			// message again.
			Assert.Equal("Bring shields", box.Text);
		}
			/// <summary>SCHEDULE opens the booking view; once its free slots are in, the third offered time is picked.</summary>
		DateTime PickSlot(out Control create)
		{
			_scheduler.Open();
			var list = StandIn.Field<object>(_scheduler, "listView");
			Assert.True(MasterServerFixture.Until(_engine, () => ((Control)list).Visible && StandIn.Field<ComboBox>(list, "Region").Text == "West Europe"));
			StandIn.Click(StandIn.Field<Control>(list, "ScheduleButton"));
			var view = StandIn.Field<AbstractBattleCreateView>(_scheduler, "createView");
			Assert.True(MasterServerFixture.Until(_engine, () => view.GetTimeField().Items?.Count > 3 && view.GetTimeField().Enabled));
			// Items[2] is the third offered time; the wait above makes sure more than three are
			// loaded and the field is enabled.
			view.GetTimeField().Text = (string)view.GetTimeField().Items[2];
			create = StandIn.Field<Control>(view, "ScheduleButton");
			// Builds the date with the current year and parses it in the current culture, so month
			// names shown in French parse in the French test, then converts it to UTC to match the
			// events' WhenUtc.
			return DateTime.ParseExact(view.GetDate() + " " + DateTime.Now.Year + " " + view.GetTime(), "d MMMM yyyy HH:mm", System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
		}

		[Fact]
		public void SchedulingABattleListsIt()
		{
			var when = PickSlot(out var create);
			StandIn.Click(create);

			// Finds the new event by the exact time that was picked.
			Func<BattleSchedulerEventDto> mine = () => Events.Items.OfType<BattleSchedulerEventDto>().FirstOrDefault(e => e.WhenUtc == when);
			Assert.True(MasterServerFixture.Until(_engine, () => mine() != null));
			Assert.Equal(Engine.SteamName, mine().InitiatingPlayerName);
			Assert.Equal(ServerType.Conquest, mine().ServerType);
		}

		[Fact]
		public void SchedulingInFrenchListsTheBattle()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Switches to French so that the shown dates and the parsing above use French month
			// names; finally restores the previous culture even if the test fails.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
			try { SchedulingABattleListsIt(); }
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
		}

		[Fact]
		public void ASlotBookedMeanwhileShowsTheServersMessage()
		{
			var when = PickSlot(out var create);
			// Another player books that same time before create is clicked, so the server refuses
			// the player's request.
			StandIn.Player(_master, "Faster").Post("api/Battlegrounds/BattleScheduler/RequestAdhocSlot",
				new BattleSchedulerRequestAdhocSlotDto { DataCenterID = 1, ServerType = ServerType.War, TimeUTC = when });
			StandIn.Click(create);

			Assert.True(MasterServerFixture.Until(_engine, () => StandIn.Notification(_scheduler.notification) == "ERROR"));
			// The expected message names the picked time converted back to local time, in the
			// format the assert builds.
			Assert.Equal(StringLookup.GetString(StringID.ERROR_BATTLESCHEDULER_TOO_CLOSE_TO_ANOTHER_SLOT, when.ToLocalTime().ToString("ddd d MMMM HH:mm")),
				StandIn.NotificationText(_scheduler.notification));
		}
	}
}

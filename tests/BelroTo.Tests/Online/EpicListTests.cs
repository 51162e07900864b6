// The epic battles list (the barracks' "epicbattles" action opens EpicBattlesScreen) against the
// master-server stand-in: its battle is listed, and joining a side connects to the server it names.
using System;
using System.Linq;
using BelroTo.Common.EpicBattle;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class EpicListTests : IClassFixture<MasterServerFixture>, IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly GuiManager _gui;
		/// <summary>
		/// Starts hidden: only Open makes it visible, so a test that never opens it draws nothing.
		/// </summary>
		readonly EpicBattlesScreen _screen = new EpicBattlesScreen { Visible = false };
		/// <summary>
		/// Returned by StandIn.Connecting; Dispose calls it to drop the delayed client start and
		/// allow map unloads again.
		/// </summary>
		readonly Action _connected;

		public EpicListTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			_master = master;
			MasterServerFixture.PointModAt(master.Address);
			StandIn.SignIn(engine);
			_gui = new GuiManager(new Window(), true);
			_gui.Add(_screen);
			// Set after sign-in, so any join in a test leaves CurrentConnectionString set for its
			// assertions while the connection itself is never started.
			_connected = StandIn.Connecting();
		}

		public void Dispose()
		{
			_connected();
			StandIn.Drop(_gui);
		}

		/// <summary>
		/// Private fields read by reflection: this content control holds one child row per listed
		/// battle.
		/// </summary>
		Control Rows => StandIn.Field<Control>(StandIn.Field<object>(_screen, "_panel"), "_content");

		void Open()
		{
			_screen.Open();
			Assert.True(MasterServerFixture.Until(_engine, () => Rows.Visible && Rows.Children.Count > 0));
		}

		[Fact]
		public void TheBarracksMenuOpensTheList()
		{
			// The finally block restores the current directory and game mode even when an
			// assertion fails.
			var leave = StandIn.InBarracks();
			try
			{
				var barracks = StandIn.OpenBarracks(_engine, _master);
				var menu = StandIn.Field<Control>(StandIn.Field<object>(barracks, "_menu"), "actualPanel");
				// The menu entry is found by its Tag, so its place or label doesn't matter; Single
				// fails if none or several match.
				StandIn.Click(menu.Children.Single(c => Equals(c.Tag, "epicbattles")));

				var screen = StandIn.Field<EpicBattlesScreen>(barracks, "_epicBattlesScreen");
				Assert.True(screen.Visible);
				Assert.True(MasterServerFixture.Until(_engine, () => StandIn.Field<Control>(StandIn.Field<object>(screen, "_panel"), "_content").Children.Count > 0), _master.Log);
			}
			finally { leave(); }
		}

		[Fact]
		public void TheListShowsTheBattlesToJoin()
		{
			Open();

			var row = Rows.Children.Single();
			Assert.Equal("Northmen: 100", StandIn.Field<Label>(row, "_attackersLabel").Text);
			Assert.Equal("Southmen: 100", StandIn.Field<Label>(row, "_defendersLabel").Text);
			Assert.Equal("Scheduled", StandIn.Field<Label>(row, "_statusLabel").Text);
		}

		[Fact]
		public void AFailedListRequestLeavesAnEmptyList()
		{
			// Open is not used here: it would wait for rows that never come.
			MasterServerFixture.PointModAt("http://127.0.0.1:1");
			_screen.Open();

			Assert.True(MasterServerFixture.Until(_engine, () => Rows.Visible));
			Assert.Empty(Rows.Children);
		}

		[Fact]
		public void JoiningASideConnectsToTheServerNamed()
		{
			Open();
			StandIn.Click(StandIn.Field<Control>(Rows.Children.Single(), "_detailsButton"));
			var details = StandIn.Field<Panel>(_screen, "_detailsPanel").Children.Single();
			StandIn.Click(StandIn.Field<Control>(StandIn.Field<object>(details, "_defendersPanel"), "_joinLabel"));

			Assert.True(MasterServerFixture.Until(_engine, () => BelroTo.Mod.BelroTo.CurrentConnectionString != null), _master.Log);
			Assert.Equal("127.0.0.1:41447:EpicBattle:WestEU", BelroTo.Mod.BelroTo.CurrentConnectionString);
			Assert.False(_screen.Visible);
			Assert.Equal(1, StandIn.Me(_master).Get<System.Collections.Generic.List<EpicBattleShortInformationDto>>("api/EpicBattles/GetBattlesToJoinList").Single().DefenderPlayersCount);
		}
	}
}

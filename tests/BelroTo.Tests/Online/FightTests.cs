// Fight from the barracks' FIGHT button against the master-server stand-in: the JOIN popup lists the pinged
// data centers, To Battle queues, and the queue's answer "host:port:Mode:DataCenter" goes to ConnectToServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BelroTo.Common;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class FightTests : IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly Action _leave;
		readonly bool _onboardShown;
		BarracksSystem _barracks;

		public FightTests(EngineFixture engine)
		{
			_engine = engine;
			// the shipped catalog: the sword equipped in MainHand, the slot FIGHT looks at as Item3
			_master = new MasterServerFixture();
			_leave = StandIn.InBarracks();
			_onboardShown = ManualConfig.MyConfig.ToBattleOnboardShown;
			ManualConfig.MyConfig.ToBattleOnboardShown = true;
			// each test pings anew
			MatchmakingPinger._dataCentersInfo = null;
			MatchmakingPinger._serverPingLocations = null;
			_connected = StandIn.Connecting();
		}

		readonly Action _connected;

		public void Dispose()
		{
			_connected();
			if (_barracks != null) { _barracks.LookingForBattle = false; _barracks.CloseScreens(); }
			ManualConfig.MyConfig.ToBattleOnboardShown = _onboardShown;
			_master.Dispose();
			_leave();
		}

		/// <summary>Signs in (a player who has done the tutorial) and waits for the barracks' initial data.</summary>
		void Open(bool tutorialDone = true)
		{
			_barracks = StandIn.OpenBarracks(_engine, _master);
			if (tutorialDone)
				StandIn.Me(_master).Get<object>($"api/Battlegrounds/Character/CompleteTutorial/{My.Account.AccountId}?tutorial_reference=basic");
			_barracks.LoadPartialData();
			Assert.True(MasterServerFixture.Until(_engine, () => _barracks.HasCompletedTutorial == tutorialDone));
		}

		object Popup => StandIn.Field<object>(StandIn.Field<object>(_barracks, "_matchMakingScreen"), "_panel");

		string Text(string label) => StandIn.Field<Label>(Popup, label).Text;

		/// <summary>FIGHT, then waits for the data centers and the pings.</summary>
		void Fight()
		{
			StandIn.Call(_barracks, "MenuAction", _barracks, "joinfight");
			Assert.True(MasterServerFixture.Until(_engine, () => MatchmakingPinger._serverPingLocations != null && MatchmakingPinger._dataCentersInfo != null));
		}

		[Fact]
		public void ToBattleQueuesAndConnectsToTheServerTheQueueNames()
		{
			Open();
			Fight();
			// the JOIN popup lists the pinged data center under its region's name
			Assert.True(((Control)StandIn.Field<object>(_barracks, "_matchMakingScreen")).Visible);
			Assert.Contains(Tuple.Create("WestEU", "West Europe"), StandIn.Field<List<Tuple<string, string>>>(Popup, "regions"));
			StandIn.Click(StandIn.Field<Control>(Popup, "_toBattleButton"));

			Assert.True(MasterServerFixture.Until(_engine, () => BelroTo.Mod.BelroTo.CurrentConnectionString != null), _master.Log);
			Assert.Equal("127.0.0.1:41447:Matchmaking:WestEU", BelroTo.Mod.BelroTo.CurrentConnectionString);
			Assert.Equal(1, BelroTo.Mod.BelroTo.LastConnectedDataCenterID);
			Assert.False(_barracks.LookingForBattle);
		}

		[Fact]
		public void NoRegionListShowsTheCodesMessage()
		{
			Open();
			// the master server stops answering (a port nobody listens on)
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var dead = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			MasterServerFixture.PointModAt(dead);
			StandIn.Call(_barracks, "MenuAction", _barracks, "joinfight");

			Assert.True(MasterServerFixture.Until(_engine, () => Text("_statusMessage") != ""));
			Assert.Equal("Region list not available", Text("_statusMessage"));
			MasterServerFixture.PointModAt(_master.Address);
		}

		[Fact]
		public void WithoutAWeaponFightSaysSo()
		{
			Open();
			StandIn.Me(_master).Get<object>("api/Battlegrounds/Items/Unequip?itemId=2");
			_barracks.LoadPartialData();
			Assert.True(MasterServerFixture.Until(_engine, () => _barracks.Items.Equipment[BelroTo.Common.Battlegrounds.EquipmentSlot.Item3].Item == null));

			StandIn.Call(_barracks, "MenuAction", _barracks, "joinfight");
			Assert.Equal("You must select a weapon to join the game", StandIn.Field<Label>(_barracks, "_error").Text);
			Assert.False(((Control)StandIn.Field<object>(_barracks, "_matchMakingScreen")).Visible);
		}
	}
}

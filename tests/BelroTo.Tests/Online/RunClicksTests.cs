// The barracks' jobs as a run reaches them, with the stand-in's shipped catalog (stubs/MasterServer/catalog.json).
using System;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Gui;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class RunClicksTests : IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly Action _leave, _connected;
		readonly bool _onboardShown;
		BarracksSystem _barracks;

		public RunClicksTests(EngineFixture engine)
		{
			_engine = engine;
			_master = new MasterServerFixture();
			_leave = StandIn.InBarracks();
			_onboardShown = ManualConfig.MyConfig.ToBattleOnboardShown;
			ManualConfig.MyConfig.ToBattleOnboardShown = true;
			MatchmakingPinger._dataCentersInfo = null;
			MatchmakingPinger._serverPingLocations = null;
			_connected = StandIn.Connecting();
		}

		public void Dispose()
		{
			_connected();
			if (_barracks != null) { _barracks.LookingForBattle = false; _barracks.CloseScreens(); }
			ManualConfig.MyConfig.ToBattleOnboardShown = _onboardShown;
			_master.Dispose();
			_leave();
		}

		/// <summary>The shipped character's sword is equipped in MainHand; FIGHT looks for a weapon under Item3 (the same slot).</summary>
		[Fact]
		public void FightWithTheShippedSwordOpensTheJoinPopup()
		{
			_barracks = StandIn.OpenBarracks(_engine, _master);
			var error = StandIn.Field<Label>(_barracks, "_error");
			error.Visible = false;

			StandIn.Call(_barracks, "MenuAction", _barracks, "joinfight");

			Assert.True(((Control)StandIn.Field<object>(_barracks, "_matchMakingScreen")).Visible);
			Assert.False(error.Visible, error.Text);
		}
	}
}

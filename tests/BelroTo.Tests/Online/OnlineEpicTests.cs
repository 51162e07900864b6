// The Epic mode's campaign sign-up (EpicNetworkData.Register, as TheEpic.Start calls it when `em` starts the
// mode) against the master-server stand-in: the kingdom picker, the sign-up, the world it then loads.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.EpicSignalR;
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Mod.Systems.Account;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class OnlineEpicTests : IClassFixture<MasterServerFixture>, IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly TheEpic _before = TheEpic.Self;
		readonly TheEpic _epic;
		readonly GuiManager _gui;

		public OnlineEpicTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			_master = master;
			MasterServerFixture.PointModAt(master.Address);
			StandIn.SignIn(engine);
			// the parts of the mode the sign-up uses, as TheEpic.Start makes them
			_epic = new TheEpic { Data = new EpicNetworkData(), Grid = new EpicGrid() };
			_epic.Actions = new EpicActions();
			_epic.Gui = new TheEpicGui();
			_gui = new GuiManager(new Window(), true);
			_gui.Add(_epic.Gui);
		}

		public void Dispose()
		{
			BattleEvent.BattleFrameStarted((FrameEventHandler)Delegate.CreateDelegate(typeof(FrameEventHandler), _epic.Data, "RefreshOnTime"), false);
			StandIn.Drop(_gui);
			TheEpic.Self = _before;
		}

		static IEnumerable<Button> Buttons(Control control) =>
			control.Children.OfType<Button>().Concat(control.Children.SelectMany(Buttons));

		[Fact]
		public void SigningUpToAKingdomLoadsTheWorld()
		{
			_epic.Data.Register();
			Assert.True(MasterServerFixture.Until(_engine, () => _epic.Gui.Children.OfType<EpicSelectKingdom>().Any()));
			var picker = _epic.Gui.Children.OfType<EpicSelectKingdom>().Single();
			StandIn.Click(Buttons(picker).Single(b => b.Text == "North"));
			StandIn.Click(Buttons(picker).Single(b => b.Text == "Highlands"));

			Assert.True(MasterServerFixture.Until(_engine, () => _epic.Data.Loaded), _master.Log);
			Assert.Equal("Highlands", _epic.Data.MyKingdom.Name);
			Assert.Equal(Engine.SteamName, _epic.Data.MyEpicPlayer.Name);
			Assert.Equal(24, _epic.Data.GetDictionary<TileDto>().Count);
			Assert.True(StandIn.Me(_master).Get<EpicRegisterDto>("api/TheEpic/Register").SignedUp);
		}
	}
}

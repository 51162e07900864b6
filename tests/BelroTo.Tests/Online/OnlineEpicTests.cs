// The Epic mode's campaign sign-up (EpicNetworkData.Register, as TheEpic.Start calls it when `em` starts the
// mode) against the master-server stand-in: the kingdom picker, the sign-up, the world it then loads, and an
// order to the army it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.Epic;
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
			// the queue that redraws the map's tiles over frames, not run here: drawing units needs the combat data the
			// mod loads at its start
			_epic.DelayedActionController = new DelayedActionController();
			Unsubscribe(_epic.DelayedActionController, "Update");
			_gui = new GuiManager(new Window(), true);
			_gui.Add(_epic.Gui);
		}

		public void Dispose()
		{
			Unsubscribe(_epic.Data, "RefreshOnTime");
			StandIn.Drop(_gui);
			TheEpic.Self = _before;
		}

		static void Unsubscribe(object target, string handler) =>
			BattleEvent.BattleFrameStarted((FrameEventHandler)Delegate.CreateDelegate(typeof(FrameEventHandler), target, handler), false);

		static IEnumerable<Button> Buttons(Control control) =>
			control.Children.OfType<Button>().Concat(control.Children.SelectMany(Buttons));

		static IEnumerable<Control> Descendants(Control control) =>
			control.Children.Concat(control.Children.SelectMany(Descendants));

		[Fact]
		public void TheArmyOnTheCastleTileMovedByItsOrderIsSentToTheClickedHex()
		{
			// a stand-in of its own, where the player joins a kingdom (the other test starts from one not signed up)
			using (var master = new MasterServerFixture(null))
			{
				StandIn.SignIn(_engine);
				// the rest of the mode's interface, as TheEpic.LoadGui adds it; the kingdom as its picker's button joins it
				_epic.NewGui = _gui;
				_gui.Add(_epic.GuiWindow = new TheEpicGuiWindow());
				_gui.Add(_epic.EpicTooltip = new EpicTooltip());
				_epic.Data.Register(new KingdomDto { Id = 1 });
				Assert.True(MasterServerFixture.Until(_engine, () => _epic.Data.Loaded), master.Log);
				// the hex grid, as the map builds it once the world is loaded (the hexes are picked here by the pick
				// method, not by the grid's mouse)
				_epic.Grid.Initialize();
				Assert.True(MasterServerFixture.Until(_engine, () => _epic.Grid.TerrainHexMap.Tiles.All(t => t != null)));
				Unsubscribe(_epic.Grid, "CheckMouse");

				var hexes = _epic.Grid.TerrainHexMap;
				_epic.Actions.ActiveAction.MouseClickedLeftAction(hexes.GetHexByCoordinate(_epic.Data.MyKingdom.StartPosition));
				var army = Descendants(_epic.Gui).OfType<TheEpicCheckbox<IUnitEntity>>().Single(c => c.Element is ArmyDto);
				StandIn.Call(army, "OnClick");
				// Move is as wide as its text (with its border and padding: the stand-in measures text 0 wide) and lies in
				// the Units panel, which grows to hold the orders under the units
				var move = Buttons(_epic.Gui).Single(b => b.Text == "Move");
				Control units = move;
				while (!(units is TheEpicPanel)) units = units.Parent;
				Assert.True(MasterServerFixture.Until(_engine, () => move.Width > 0));
				Assert.True(move.ScreenPosition.Y + move.Height <= units.ScreenPosition.Y + units.Height);
				StandIn.Click(move);
				_epic.Actions.ActiveAction.MouseClickedLeftAction(hexes.GetHexByCoordinate(new DiscretePointDto(36, 34)));

				Assert.True(MasterServerFixture.Until(_engine, () => master.Log.Contains(
					$"epic order SendUnits from {Engine.SteamName}: units {army.Element.Id} from (34|34) to (36|34)")), master.Log);
			}
		}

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
		}
	}
}

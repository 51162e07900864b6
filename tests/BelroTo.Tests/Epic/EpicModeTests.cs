// The Epic mode (BelroTo.EpicClient) against the master-server stand-in: the mode signs up, loads the stand-in's world and
// builds its grid. Each test hands the mode that world with units of its own, as its world request reads it;
// each job is read back from the order the stand-in logs (a move: OnlineEpicTests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.EpicSignalR;
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Tests.Online;
using Xunit;

namespace BelroTo.Tests.Epic
{
	[Collection("Engine")]
	public class EpicModeTests : IClassFixture<EpicModeFixture>
	{
		readonly TheEpic _epic;
		readonly EpicModeFixture _mode;

		public EpicModeTests(EpicModeFixture mode)
		{
			_epic = mode.Epic;
			_mode = mode;
			mode.Units();
			_epic.Actions.ActiveAction.MouseClickedRightAction(Hex(34, 34));
			_epic.Actions.UnitSelection.SelectedEntities.Clear();
		}

		[Fact]
		public void ClickingAHexSelectsItAndShowsItsUnits()
		{
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(1, 1));

			Assert.Equal(new DiscretePointDto(1, 1), _epic.Actions.TileSelection.SelectedHex.EpicCoords);
			Assert.Equal(new long[] { 100, 200 }, _epic.Actions.UnitSelection.ShowUnits.Select(u => u.Id).OrderBy(id => id));

			_epic.Actions.ActiveAction.MouseClickedRightAction(Hex(1, 1));
			Assert.Null(_epic.Actions.TileSelection.SelectedHex);
		}

		[Theory]
		[InlineData("charge", "AttackTile", 200)]
		[InlineData("convert", "ConvertTiles", 100)]
		[InlineData("castle", "ClaimCastleArea", 100)]
		[InlineData("teleport", "TeleportUnitsCheat", 100)]
		public void OrderSendsTheUnits(string order, string endpoint, long unit)
		{
			var units = _epic.Actions.UnitSelection;
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(1, 1));
			units.Select(units.ShowUnits.Single(u => u.Id == unit));

			Func<bool, object, bool> give = order == "move" ? units.MoveOrder : order == "charge" ? units.ChargeOrder
				: order == "convert" ? units.PeasantConvertOrder : order == "castle" ? (Func<bool, object, bool>)units.PeasantCastleOrder : units.UnitTeleport;
			Assert.True(give(true, null));
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(3, 1));

			// One order only: a teleport is not also sent as a move.
			Assert.Equal(new[] { endpoint }, _mode.Orders());
			Assert.IsType<EpicActionHexSelection>(_epic.Actions.ActiveAction);
		}

		[Fact]
		public void RecruitingTurnsTheSelectedPeasantsIntoTheHomeCastleLoadout()
		{
			var recruitment = _epic.Actions.ArmyRecruitment;
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(34, 34));
			var loadout = recruitment.GetAvailableRecruitments();
			Assert.Equal(300, loadout.Id);
			// Nothing to recruit until peasants are selected.
			Assert.False(recruitment.RecruitTroop(false, loadout));

			_epic.Actions.UnitSelection.Select(_epic.Actions.UnitSelection.ShowUnits.Single());
			Assert.True(recruitment.RecruitTroop(true, loadout));
			Assert.Equal(new[] { "RecruitUnits" }, _mode.Orders());
		}

		[Fact]
		public void AnArmyOfAnUnknownLoadoutStillLetsItsTileBeBuilt()
		{
			var hex = (EpicMapGridHex)Hex(1, 1);
			hex.Armies.Single().Data.LoadoutId = 999;
			// the tile's rebuild, as CreateMapEntityMesh queues it
			StandIn.Call(hex, "RecreateTile");
			Assert.NotNull(StandIn.Field<MeshRenderBatch[][]>(hex, "_mapEntityMeshes"));
		}

		MapGridHex Hex(int x, int y) => _epic.Grid.TerrainHexMap.GetHexByCoordinate(new DiscretePointDto(x, y));
	}

	[Collection("Engine")]
	public class TroopDesignerTreeTests
	{
		public TroopDesignerTreeTests(EngineFixture engine) { }

		[Fact]
		public void OnlyARootOrAChildOfAnActiveItemCanBeEquipped()
		{
			var tree = new EpicItemTreeDto
			{
				[ItemBlueprintType.Gloves] = new EpicItemTreeNodeDto
				{
					Children = new List<EpicItemTreeNodeDto> { new EpicItemTreeNodeDto { PeasantCost = 5, Children = new List<EpicItemTreeNodeDto>() } }
				}
			};
			var designer = new GuiTroopDesignerTree(tree, new TroopLoadoutDto());
			var canEquip = new List<bool>();
			designer.CanEquip += b => canEquip.Add(b);

			// Nothing of the loadout is in the tree, so no item is active.
			var items = Descendants(designer).Where(c => c.Tag is EpicItemTreeDesignNodeDto).ToList();
			EpicModeFixture.Click(items.Single(c => ((EpicItemTreeDesignNodeDto)c.Tag).Parent == null));
			EpicModeFixture.Click(items.Single(c => ((EpicItemTreeDesignNodeDto)c.Tag).Parent != null));

			Assert.Equal(new[] { true, false }, canEquip);
		}

		[Fact]
		public void ASingleChildCategoryOpenedByItsIconStaysOpenWhenThePointerLeavesTheIcon()
		{
			// the icon shows the item's model: a mode with the item data
			if (ManualConfig.MyConfig == null) ManualConfig.LoadConfig();
			var leave = StandIn.InBarracks();
			try { SingleChildCategory(); } finally { leave(); }
		}

		void SingleChildCategory()
		{
			var sword = new EpicItemTreeNodeDto { ItemKey = "knightly_sword", PeasantCost = 5, Children = new List<EpicItemTreeNodeDto>() };
			var tree = new EpicItemTreeDto
			{
				[ItemBlueprintType.MeleeOneHand] = new EpicItemTreeNodeDto
				{
					OnlyOneChild = true,
					Children = new List<EpicItemTreeNodeDto> { new EpicItemTreeNodeDto { PeasantCost = 5, Children = new List<EpicItemTreeNodeDto> { sword } } }
				}
			};
			var designer = new GuiTroopDesignerTree(tree, new TroopLoadoutDto());
			// the icon on the fixed line above the pages, and its page
			var area = designer.Children[0].Children[1];
			var icon = area.Children[0].Children.Single();
			var page = area.Children[1].Children.Single();

			// hovering shows the page as a preview only
			Raise(icon, "OnMouseEnter");
			Assert.True(page.Visible);
			Assert.False(page.Enabled);
			Raise(icon, "OnMouseLeave");
			Assert.False(page.Visible);

			// a click opens it, and the pointer then moves on to it
			Raise(icon, "OnMouseEnter");
			EpicModeFixture.Click(icon);
			Raise(icon, "OnMouseLeave");
			Assert.True(page.Visible);
			Assert.True(page.Enabled);
		}

		static void Raise(Control control, string handler) =>
			typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);

		static IEnumerable<Control> Descendants(Control control) =>
			control.Children.Concat(control.Children.SelectMany(Descendants));
	}

	/// <summary>
	/// The mode the Epic tests share, started once against the master-server stand-in (the mod's master server
	/// client is pointed at it for each test). Disposing ends it as a mode's end does.
	/// </summary>
	public sealed class EpicModeFixture : IDisposable
	{
		internal TheEpic Epic;
		readonly EngineFixture _engine = new EngineFixture();
		readonly MasterServerFixture _master = new MasterServerFixture();
		string _token;
		int _logged;

		public EpicModeFixture()
		{
			Start();
		}

		public void Dispose()
		{
			BattleEvent.CleanBattleEnd();
			_master.Dispose();
		}

		/// <summary>
		/// Starts the mode as TheEpic.Start and its map do, signed out: the kingdom picker joins Highlands (its home
		/// castle on (34, 34)), then the world loads and the grid is built. The world is read on orders only.
		/// </summary>
		void Start()
		{
			StandIn.SignIn(_engine);
			_token = My.MasterServer.AuthToken;
			World.Clear();
			World.Create(new Vector3(-188500, -188500, -81000), new Vector3(188500, 188500, 81000));
			Epic = new TheEpic();
			Epic.Data = new EpicNetworkData();
			Epic.Grid = new EpicGrid();
			Epic.Actions = new EpicActions();
			Epic.Gui = new TheEpicGui();
			Epic.GuiWindow = new TheEpicGuiWindow();
			Epic.EpicTooltip = new EpicTooltip();
			Epic.NewGui = new GuiManager(World.Window, true);
			Epic.NewGui.Add(Epic.Gui);
			Epic.NewGui.Add(Epic.GuiWindow);
			Epic.NewGui.Add(Epic.EpicTooltip);

			Epic.Data.Register();
			Pump(() => Epic.Gui.Children.OfType<EpicSelectKingdom>().Any());
			var picker = Epic.Gui.Children.OfType<EpicSelectKingdom>().Single();
			Click(Buttons(picker).Single(b => b.Text == "North"));
			Click(Buttons(picker).Single(b => b.Text == "Highlands"));
			Pump(() => Epic.Data.Loaded);
			BattleEvent.BattleFrameStarted((FrameEventHandler)Delegate.CreateDelegate(typeof(FrameEventHandler), Epic.Data, "RefreshOnTime"), false);

			Units();
			Epic.Grid.Initialize();
			Pump(() => Epic.Grid.TerrainHexMap.Tiles.All(t => t != null));
		}

		/// <summary>
		/// The stand-in's world with the player's units: peasants 100 and army 200 on (1, 1), peasants 101 on the
		/// home castle (34, 34), whose loadout 300 recruits there.
		/// </summary>
		internal void Units()
		{
			MasterServerFixture.PointModAt(_master.Address);
			My.MasterServer.AuthToken = _token;
			var world = StandIn.Me(_master).Get<WorldSummaryDto>("api/TheEpic/World");
			long me = world.MyPlayer.Id;
			world.Peasants = new List<PeasantDto>
			{
				new PeasantDto { Id = 100, OwnerId = me, KingdomId = 1, Amount = 50, SpeedPoints = 10, SpeedPointsPerTurn = 10, Position = new DiscretePointDto(1, 1) },
				new PeasantDto { Id = 101, OwnerId = me, KingdomId = 1, Amount = 30, SpeedPoints = 10, SpeedPointsPerTurn = 10, Position = new DiscretePointDto(34, 34) },
			};
			world.Armies = new List<ArmyDto>
			{
				new ArmyDto { Id = 200, OwnerId = me, KingdomId = 1, Amount = 20, SpeedPoints = 10, SpeedPointsPerTurn = 10, LoadoutId = 300, Position = new DiscretePointDto(1, 1) },
			};
			world.TroopLoadout = new List<TroopLoadoutDto> { new TroopLoadoutDto { Id = 300, Name = "Spearmen", KingdomId = 1, RecruitmentPlaceId = 0 } };
			StandIn.Call(Epic.Data, "WorldLoaded", world);
			_logged = Logged().Length;
		}

		/// <summary>The orders the stand-in took since Units (the mode posts them without frames).</summary>
		internal string[] Orders()
		{
			for (int i = 0; i < 500 && Logged().Length == _logged; i++)
				Thread.Sleep(10);
			Thread.Sleep(300);
			return Logged().Skip(_logged).ToArray();
		}

		string[] Logged() =>
			Regex.Matches(_master.Log, @"^epic order (\w+) from", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

		void Pump(Func<bool> done) => Assert.True(MasterServerFixture.Until(_engine, done), _master.Log);

		static IEnumerable<Button> Buttons(Control control) =>
			control.Children.OfType<Button>().Concat(control.Children.SelectMany(Buttons));

		internal static void Click(Control control) =>
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
	}
}

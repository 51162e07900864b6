// Militari, the strategic map, against the master-server stand-in: the map screen's data model (what the
// MILITARI button's map starts on its first frame: StrategicMapDataModel.Start) and the enlisting dialog
// (StrategicMapRegimentTroopsController, opened from a region's or an army's info), the enlisting list, RETREAT and
// the treasury on map states the stand-in's catalog gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Online
{
	[Collection("Engine")]
	public class StrategicMapTests : IDisposable
	{
		// a new character starts with troops to enlist and currency; map: the catalog's "Map" section, or none
		static string Catalog(string map = null) =>
			@"{ ""Character"": { ""Points"": { ""Troops"": 500, ""Currency"": 100 } }" + (map == null ? "" : @", ""Map"": " + map) + " }";

		/// <summary>An army of clan 1 (the first made) for the catalog, the player's regiment first.</summary>
		static string Army(int id, int player, string order, int from, int to, int x = 0, int y = 0) =>
			$@"{{ ""Id"": {id}, ""InitiatingClanID"": 1, ""OurClanRegiments"": [ {{ ""PlayerId"": {player}, ""PlayerName"": ""Member"", ""Troops"": 100 }} ],
				""Order"": {{ ""Type"": ""{order}"", ""StartLocation"": {{ ""ObjectiveID"": {from}, ""X"": {x}, ""Y"": {y} }}, ""TargetLocation"": {{ ""ObjectiveID"": {to} }} }} }}";

		readonly EngineFixture _engine;
		MasterServerFixture _master;
		readonly GuiManager _gui = new GuiManager(new Window(), true);
		readonly StrategicMapDataModel _model = new StrategicMapDataModel(1);
		readonly List<string> _shown = new List<string>();

		public StrategicMapTests(EngineFixture engine)
		{
			_engine = engine;
			_master = new MasterServerFixture(Catalog());
			// the map is reached from the barracks, whose character it names
			_leave = StandIn.InBarracks();
			StandIn.OpenBarracks(engine, _master);
		}

		readonly Action _leave;

		/// <summary>A new stand-in whose catalog gives the map's states, the client signed in to it (player 1).</summary>
		void Given(string map)
		{
			_master.Dispose();
			_master = new MasterServerFixture(Catalog(map));
			StandIn.OpenBarracks(_engine, _master);
		}

		public void Dispose()
		{
			BattleEvent.BattleFrameStarted(_model.Update, false);
			if (_ui != null) { BattleEvent.BattleFrameStarted(_ui.Update, false); _ui.CleanupOnQuit(); }
			StandIn.Drop(_gui);
			_master.Dispose();
			_leave();
		}

		/// <summary>The player in a clan of its own (the clan screen's CREATE).</summary>
		int MyClan()
		{
			StandIn.Me(_master).Post("api/Battlegrounds/Clan/Create", new ClanDetailsDto { Name = "Ravens", Tag = "RVN", PreferredDataCenter = "WestEU" });
			return StandIn.Me(_master).Get<ClanMembershipStatusDto>("api/Battlegrounds/Clan/GetMembershipStatus").ClanID;
		}

		void Load()
		{
			_model.Start();
			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetStatus() != null), _master.Log);
		}

		StrategicMapRegimentTroopsController Troops() =>
			new StrategicMapRegimentTroopsController((title, text, closed) => _shown.Add(title + ": " + text), _gui, _model, troops => { }, (c, e) => { });

		void Ok(StrategicMapRegimentTroopsController troops) =>
			StandIn.Click(StandIn.Field<Control>(StandIn.Field<object>(troops, "view"), "OKButton"));

		StrategicMapUI _ui;
		StrategicMapFogOfWar _fog;

		/// <summary>MILITARI's map as its mode builds it (StrategicMapGameMode.GenerateMap's grid, terrain and fog,
		/// BattleFirstFrame's screen), then the model's first status.</summary>
		void OpenMap()
		{
			// Init's key bindings, which the map's messages read
			MappedInputConfig.LoadConfig();
			var grid = new StrategicMapHexGrid(new Vector2(-500, -500), 1000);
			_fog = new StrategicMapFogOfWar(grid, _model, new StrategicMapTerrain(new MapFile(), grid, new Vector2(-500, -500), 1000));
			_ui = new StrategicMapUI(grid, _model, _fog, false);
			Load();
		}

		[DllImport("enginestandin")] static extern void enginestandin_input(int npressed, int[] pressed, int nraised, int[] raised, float x, float y);

		/// <summary>A click on a hex: the mouse in the middle of the screen, the camera looking at the hex over a flat
		/// terrain, StrategicMapUI.Update's pick on the button's release; returns the info panel's controller (a region's,
		/// or the army's there).</summary>
		object Pick(int x, int y, string panel = "infoController")
		{
			World.Scene.CreateTerrain(new Vector2Int(1, 1), 1000, new Vector2(-500, -500));
			new TerrainTile(World.Scene.Terrain, new Vector2Int(0, 0), 257, null, new PhysicsMaterial[0]);
			var at = StandIn.Field<StrategicMapHexGrid>(_ui, "hexGrid").HexCoordsToWorldPos(x, y);
			Camera.ViewerPosition = Transform.CreateLookAt(at + new Vector3(0, -20, 30), at);
			World.View.SetCamera(Camera.ViewerPosition, 90, 1, 5000);
			enginestandin_input(0, new int[0], 1, new[] { (int)KeyCode.MouseLeft }, 960, 540);
			_ui.Update(0);
			enginestandin_input(0, new int[0], 0, new int[0], 960, 540);
			World.Scene.CreateTerrain(new Vector2Int(0, 0), 1000, new Vector2(-500, -500));
			return StandIn.Field<object>(_ui, panel);
		}

		object Pick(MapObjectiveDto region) => Pick(region.LocationX, region.LocationY);

		object Select(MapArmyDto army)
		{
			var info = StandIn.Field<object>(_ui, "armyInfoController");
			StandIn.Call(info, "Open", army.Id, Vector3.Zero);
			return info;
		}

		static Control Action(object info) => StandIn.Field<Control>(StandIn.Field<object>(info, "buttonsView"), "ActionButton3");

		/// <summary>The player's army for region 2, as CREATE ARMY asks for it.</summary>
		void MyArmy() => StandIn.Me(_master).Post("api/Battlegrounds/Map/CreateArmy?troops=100&objectiveID=2");

		[Fact]
		public void TheMapSpawnsItsObjectivesAndFindsTheClansStronghold()
		{
			MyClan();
			var spawned = new List<long>();
			var strongholdFound = false;
			_model.OnObjectiveSpawned += o => spawned.Add(o.Id);
			_model.OnClanStrongholdFound += () => strongholdFound = true;
			Load();

			Assert.Equal(_model.GetStatus().Objectives.Select(o => o.Id), spawned);
			Assert.True(strongholdFound);
			Assert.Equal(_model.GetStatus().ClanStrongholdID, _model.GetStronghold().Id);
		}

		[Fact]
		public void EnlistingForARegionGathersAnArmyAtTheStronghold()
		{
			MyClan();
			OpenMap();
			var troops = Troops();
			troops.OpenForCreateArmy(_model.GetObjective(2), _model.GetStatus().PlayerAvailableTroops, null);
			Ok(troops);

			Assert.True(MasterServerFixture.Until(_engine, () => _shown.Count > 0));
			Assert.StartsWith("INFO: ", _shown.Single());
			var army = _model.GetStatus().Armies.Single();
			Assert.Equal(2, army.Order.TargetLocation.ObjectiveID);
			Assert.Equal(_model.GetStronghold().Id, army.Order.StartLocation.ObjectiveID);
			// the client's own copy, selected before the map's next status
			Assert.False(StandIn.Field<Control>(Select(army), "buttonsView").Visible);
		}

		[Fact]
		public void JoiningAnArmyDisbandedMeanwhileShowsTheServersMessage()
		{
			var leader = StandIn.Player(_master, "Marshal");
			leader.Post("api/Battlegrounds/Clan/Create", new ClanDetailsDto { Name = "Hounds", Tag = "HND", PreferredDataCenter = "WestEU" });
			var clan = leader.Get<ClanMembershipStatusDto>("api/Battlegrounds/Clan/GetMembershipStatus").ClanID;
			leader.Post("api/Battlegrounds/Clan/SendInvites?clanID=" + clan, new[] { Engine.SteamId });
			StandIn.Me(_master).Post("api/Battlegrounds/Clan/AcceptInvite?clanID=" + clan);
			leader.Post("api/Battlegrounds/Map/CreateArmy?troops=100&objectiveID=1");
			Load();
			var army = _model.GetStatus().Armies.Single();
			var troops = Troops();
			troops.OpenForCreateRegiment(army, _model.GetStatus().PlayerAvailableTroops);

			leader.Post("api/Battlegrounds/Map/DisbandArmy?armyID=" + army.Id);
			Ok(troops);
			Assert.True(MasterServerFixture.Until(_engine, () => _shown.Count > 0));
			Assert.Equal("ERROR: " + StringLookup.GetString(StringID.CannotFindAttackArmy), _shown.Single());
		}

		[Fact]
		public void TheMapRevealsTheClansRegionsAroundItsStronghold()
		{
			MyClan();
			OpenMap();

			Assert.All(_model.GetAllObjectives(), o => Assert.True(_fog.IsRevealed(o), o.Name));
		}

		[Fact]
		public void AFogRevealAtTheMapsCornerStaysOnTheMap()
		{
			// a stronghold's reveal (its radius 50) in the map's lower left corner, then its removal
			var grid = new StrategicMapHexGrid(new Vector2(-500, -500), 1000);
			var terrain = new StrategicMapTerrain(new MapFile(), grid, new Vector2(-500, -500), 1000);
			terrain.AddFogReveal(new Vector4(-500, -500, 0, 50));
			terrain.RemoveFogReveal(new Vector4(-500, -500, 0, 50));
		}

		[Fact]
		public void ARegionsAttackButtonOpensCreateArmy()
		{
			MyClan();
			OpenMap();
			var info = Pick(_model.GetObjective(2));
			StandIn.Click(Action(info));

			var troops = StandIn.Field<StrategicMapRegimentTroopsController>(StandIn.Field<object>(info, "enlistController"), "troopsController");
			Assert.True(troops.IsVisible());
			Assert.Equal(StrategicMapRegimentTroopsController.EditMode.CreateArmy, StandIn.Field<object>(troops, "mode"));
		}

		[Fact]
		public void AddingTroopsToARegimentChangesTheArmy()
		{
			MyClan();
			MyArmy();
			Load();
			var army = _model.GetStatus().Armies.Single();
			var troops = Troops();
			troops.OpenForModifyRegiment(army, army.OurClanRegiments.Single(), _model.GetStatus().PlayerAvailableTroops);
			StandIn.Click(StandIn.Field<Control>(StandIn.Field<object>(troops, "view"), "TroopsNextButton"));
			Ok(troops);

			Assert.True(MasterServerFixture.Until(_engine, () => !troops.IsVisible()), string.Join("\n", _shown));
			Assert.Equal(110, _model.GetArmy(army.Id).TroopTotal);
			_model.RequestRefresh();
			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetArmy(army.Id).OurClanRegiments.Single().Troops == 110));
		}

		[Fact]
		public void RetreatOnAMovingArmyDisbandsIt()
		{
			Given(@"{ ""Armies"": [ " + Army(1, 1, "Moving", 101, 2, 19, 24) + " ] }");
			MyClan();
			OpenMap();
			var info = Pick(19, 24, "armyInfoController");
			Assert.Equal("RETREAT", Action(info).Text);
			StandIn.Click(Action(info));
			StandIn.Confirm(_ui);

			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetStatus().Armies.Count == 0), _master.Log);
			_model.RequestRefresh();
			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetStatus().Armies.Count == 0 && _model.GetStatus().PlayerCommittedTroops == 0));
		}

		[Fact]
		public void TheEnlistingListOfAHeldRegionJoinsAnotherMembersArmyAndDisbandsTheOwn()
		{
			// the clan holds Oakhill (2), marched on; from it march Marshal's army (player 9) and the player's, on Greyford (1), marched on too
			Given(@"{ ""Statuses"": [ { ""Id"": 2, ""OccupyingClan"": { ""Id"": 1 }, ""MarchedOn"": true }, { ""Id"": 1, ""MarchedOn"": true } ],
				""Armies"": [ " + Army(1, 9, "March", 2, 3) + ", " + Army(2, 1, "March", 2, 1) + " ] }");
			MyClan();
			OpenMap();
			var info = Pick(_model.GetObjective(2));
			Assert.Equal("ENLIST TROOPS TO DEFEND", Action(info).Text);
			StandIn.Click(Action(info));
			var enlisting = StandIn.Field<object>(info, "enlistController");
			Func<int, string, Control> row = (i, button) => StandIn.Field<Control>(StandIn.Field<List<Control>>(StandIn.Field<object>(StandIn.Field<object>(enlisting, "view"), "ArmyList"), "_controls")
				.OfType<StrategicMapEnlistingArmyItemView>().ElementAt(i), button);

			StandIn.Click(row(0, "TroopsButton"));
			var troops = StandIn.Field<StrategicMapRegimentTroopsController>(enlisting, "troopsController");
			Assert.Equal(StrategicMapRegimentTroopsController.EditMode.CreateRegiment, StandIn.Field<object>(troops, "mode"));
			Ok(troops);
			Assert.True(MasterServerFixture.Until(_engine, () => !troops.IsVisible()), _master.Log);

			StandIn.Click(row(1, "DisbandButton"));
			StandIn.Confirm(_ui);
			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetArmy(2) == null), _master.Log);
			var left = StandIn.Me(_master).Get<RaidStatusDto>("api/Battlegrounds/Map/GetRaidModeStatus").Armies.Single();
			Assert.True(left.Id == 1 && left.PlayerHasRegiment, _master.Log);
		}

		[Fact]
		public void AddToTreasuryOnTheStrongholdFillsTheClanChest()
		{
			MyClan();
			OpenMap();
			var info = Pick(_model.GetStronghold());
			Assert.Equal("ADD TO TREASURY", Action(info).Text);
			StandIn.Click(Action(info));
			var view = StandIn.Field<object>(StandIn.Field<object>(info, "contributeController"), "view");
			StandIn.Click(StandIn.Field<Control>(view, "AmountNextButton"));
			StandIn.Click(StandIn.Field<Control>(view, "ContribueButton"));

			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetStatus().ClanChestCurrency == 10), _master.Log);
			Assert.Equal(10, StandIn.Me(_master).Get<ClanMembershipStatusDto>("api/Battlegrounds/Clan/GetMembershipStatus").ChestCurrency);
		}

		[Fact]
		public void ScheduleAttackBooksTheRaidOnTheRegion()
		{
			MyClan();
			MyArmy();
			OpenMap();
			var info = Select(_model.GetStatus().Armies.Single());
			Assert.Equal("SCHEDULE ATTACK", Action(info).Text);
			StandIn.Click(Action(info));
			var create = StandIn.Field<RaidCreateAttackView>(info, "createView");
			// the dialog stands on the screen, so its SCHEDULE takes clicks
			Assert.True(create.ScreenPosition.X >= 0 && create.ScreenPosition.Y >= 0);
			Assert.True(MasterServerFixture.Until(_engine, () => create.GetTime() != ""), _master.Log);
			StandIn.Click(StandIn.Field<Control>(create, "ScheduleButton"));

			Assert.True(MasterServerFixture.Until(_engine, () => _model.GetObjective(2).Status.AttackEvent > 0), _master.Log);
			var raid = StandIn.Me(_master).Get<List<BattleSchedulerEventDto>>("api/Battlegrounds/BattleScheduler/GetEvents?dataCenterID=1").Single();
			Assert.Equal(_model.GetObjective(2).Status.AttackEvent, raid.Id);
			Assert.Equal(ServerType.Raid, raid.ServerType);
			_model.RequestRefresh();
			Assert.True(MasterServerFixture.Until(_engine, () => !_model.GetStatus().Armies.Single().PlayerCanSchedule && _model.GetObjective(2).Status.AttackEvent == raid.Id));
		}

		[Fact]
		public void TheBookedRaidsToBattleOpensTheSchedulerToJoinIt()
		{
			MyClan();
			MyArmy();
			// the army's raid, booked to start now as SCHEDULE books it
			StandIn.Me(_master).Post("api/Battlegrounds/BattleScheduler/RequestMapSlot", new BattleSchedulerRequestMapSlotDto { ObjectiveID = 2, TimeUTC = DateTime.UtcNow });
			OpenMap();
			var info = Select(_model.GetStatus().Armies.Single());
			Assert.True(MasterServerFixture.Until(_engine, () => Action(info).Text == "TO BATTLE!"), _master.Log);
			StandIn.Click(Action(info));

			// the battle scheduler opens to join it (its queue answers the Raid server, as a run shows)
			Assert.Equal(_model.GetStatus().Armies.Single().EventID, StandIn.Field<BelroTo.Mod.Systems.BattleScheduler.BattleSchedulerController>(_ui, "BattleSchedulerController").JoinEventOnOpen);
		}
	}
}

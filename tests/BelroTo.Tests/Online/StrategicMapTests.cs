// Militari, the strategic map, against the master-server stand-in: the map screen's data model (what the
// MILITARI button's map starts on its first frame: StrategicMapDataModel.Start) and the enlisting dialog
// (StrategicMapRegimentTroopsController, opened from a region's or an army's info).
using System;
using System.Collections.Generic;
using System.Linq;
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
		// a new character starts with troops to enlist
		const string Catalog = @"{ ""Character"": { ""Points"": { ""Troops"": 500 } } }";

		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly GuiManager _gui = new GuiManager(new Window(), true);
		readonly StrategicMapDataModel _model = new StrategicMapDataModel(1);
		readonly List<string> _shown = new List<string>();

		public StrategicMapTests(EngineFixture engine)
		{
			_engine = engine;
			_master = new MasterServerFixture(Catalog);
			// the map is reached from the barracks, whose character it names
			_leave = StandIn.InBarracks();
			StandIn.OpenBarracks(engine, _master);
		}

		readonly Action _leave;

		public void Dispose()
		{
			BattleEvent.BattleFrameStarted(_model.Update, false);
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
			Load();
			var troops = Troops();
			troops.OpenForCreateArmy(_model.GetObjective(2), _model.GetStatus().PlayerAvailableTroops, null);
			Ok(troops);

			Assert.True(MasterServerFixture.Until(_engine, () => _shown.Count > 0));
			Assert.StartsWith("INFO: ", _shown.Single());
			var army = _model.GetStatus().Armies.Single();
			Assert.Equal(2, army.Order.TargetLocation.ObjectiveID);
			Assert.Equal(_model.GetStronghold().Id, army.Order.StartLocation.ObjectiveID);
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
	}
}

using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class SequentialBattleTests : IClassFixture<MasterServerFixture>
	{
		readonly EngineFixture _engine;

		public SequentialBattleTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			MasterServerFixture.PointModAt(master.Address);
		}

		[Fact]
		public void DedicatedServerStartsTheBattleAtItsStartTimeAndEndsItInADrawAtItsEnd()
		{
			var init = BattlegroundsServerController.ServerInitParams;
			BattlegroundsServerController.ServerInitParams = null;
			try
			{
				using (var run = new ModeRun(_engine, "sequentialbattle", true))
				{
					// The server registers with the master server, which answers what it is to host.
					_engine.Console("addtoserverlist modesb type:SequentialBattle map:sequentialbattle");
					Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
					run.Host("sequentialbattle", "base_attackers", "area_0", "area_1", "base_defenders");
					var battle = global::BelroTo.Mod.BelroTo.SequentialBattle;
					Assert.NotNull(battle.Server);
					// The map's area_N flags became the capturable points A, B.
					Assert.Equal(new[] { "A", "B" }, battle.CapturablePointsManager.SequentialBattlePoints.Select(p => p.Name));
					// The battle waits TimeForBattleToStart (sequentialBattleNewConfig.json: 30 s).
					Assert.Equal(SequentialBattleStatus.NotStarted, battle.State.BattleStatus);
					Assert.InRange(battle.State.BattleStarts - World.Time, 28, 30);
					run.Frames(2);
					Assert.Equal(SequentialBattleStatus.NotStarted, battle.State.BattleStatus);

					battle.State.BattleStarts = (long)World.Time - 1;
					run.Frames(1);
					Assert.Equal(SequentialBattleStatus.Started, battle.State.BattleStatus);

					// At the end of its time the battle is a draw: finished with no winner.
					battle.State.BattleEnds = (long)World.Time - 1;
					run.Frames(1);
					Assert.Equal(SequentialBattleStatus.Finished, battle.State.BattleStatus);
					Assert.Null(battle.State.WinnerTeam);
				}
			}
			finally { BattlegroundsServerController.ServerInitParams = init; }
		}

		[Fact]
		public void OutsideARaidTheBasesStandOnTheBasePropsNotOnTheRaidBaseProps()
		{
			var init = BattlegroundsServerController.ServerInitParams;
			BattlegroundsServerController.ServerInitParams = null;
			try
			{
				using (var run = new ModeRun(_engine, "sequentialbattle", true))
				{
					// A map that also serves raids: its raid bases stand before the plain bases.
					_engine.Console("addtoserverlist modesb type:SequentialBattle map:sequentialbattle");
					Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
					run.Host("sequentialbattle", "raidbase_attackers", "base_attackers", "area_0", "area_1", "raidbase_defenders", "base_defenders");
					Assert.False(SequentialControllers.SequentialBattle.IsRaidMode);

					// Each team's main spawnpoint stands on its plain base prop (the Nth prop 20 * N along).
					Assert.Equal(Prop("base_attackers"), SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(1).Position.Translation);
					Assert.Equal(Prop("base_defenders"), SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(2).Position.Translation);
				}
			}
			finally { BattlegroundsServerController.ServerInitParams = init; }
		}

		[Fact]
		public void AnOwnerInsideBeforeTheFirstAttackerLeavesTheCaptureReportedForTheAttackers()
		{
			var init = BattlegroundsServerController.ServerInitParams;
			BattlegroundsServerController.ServerInitParams = null;
			try
			{
				using (var run = new ModeRun(_engine, "sequentialbattle", true))
				{
					_engine.Console("addtoserverlist modesb type:SequentialBattle map:sequentialbattle");
					Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
					run.Host("sequentialbattle", "base_attackers", "area_0", "area_1", "base_defenders");
					var battle = global::BelroTo.Mod.BelroTo.SequentialBattle;
					// A point the defenders hold, in the battle's point manager, which updates it once a second
					// (of the world's time, the clock's).
					var owner = Fighter(battle.GetTeam(2), new Vector3(0, -200, 0));
					var point = new CapturablePoint { Position = owner.Position.Translation, Radius = 10, PointsRequired = 60, Team = battle.GetTeam(2) };
					int capturingTeam = 0;
					point.CapturingStart += (sender, team) => capturingTeam = team;
					battle.CapturablePointsManager.AddPoint(point);
					Assert.True(MasterServerFixture.Until(_engine, () => point.PlayersInArea.Count == 1));

					// An attacker steps in beside the owner already there.
					Fighter(battle.GetTeam(1), new Vector3(1, -200, 0));
					Assert.True(MasterServerFixture.Until(_engine, () => point.CapturingInProcess));

					Assert.Equal(1, capturingTeam);
				}
			}
			finally { BattlegroundsServerController.ServerInitParams = init; }
		}

		static Agent Fighter(Team team, Vector3 at)
		{
			var agent = SuperKludge.SpawnFighter(new Transform(at));
			agent.CreateAndGet<HumanAgentData>().PlayerData = new BattlegroundsPlayerData(BelroTo.Sdk.Internals.Network.Network.MyPlayer) { Team = team };
			return agent;
		}

		static Vector3 Prop(string name) => World.Props.Single(p => Helper.Name(p) == name).Position.Translation;
	}
}

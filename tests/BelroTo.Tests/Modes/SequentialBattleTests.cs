using System.IO;
using System.Linq;
using System.Reflection;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Internals;
using Xunit;
using Network = BelroTo.Sdk.Internals.Network.Network;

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
			Hosted(run =>
			{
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
			}, "base_attackers", "area_0", "area_1", "base_defenders");
		}

		[Fact]
		public void OutsideARaidTheBasesStandOnTheBasePropsNotOnTheRaidBaseProps()
		{
			// A map that also serves raids: its raid bases stand before the plain bases.
			Hosted(run =>
			{
				Assert.False(SequentialControllers.SequentialBattle.IsRaidMode);

				// Each team's main spawnpoint stands on its plain base prop (the Nth prop 20 * N along).
				Assert.Equal(Prop("base_attackers"), SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(1).Position.Translation);
				Assert.Equal(Prop("base_defenders"), SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(2).Position.Translation);
			}, "raidbase_attackers", "base_attackers", "area_0", "area_1", "raidbase_defenders", "base_defenders");
		}

		[Fact]
		public void AnOwnerInsideBeforeTheFirstAttackerLeavesTheCaptureReportedForTheAttackers()
		{
			Hosted(run =>
			{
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
			}, "base_attackers", "area_0", "area_1", "base_defenders");
		}

		[Fact]
		public void TheRespawnCountdownCountsToTheSelectedSpawnpointsNextWave()
		{
			var questLog = QuestSideLog.I;
			try
			{
				using (var run = new ModeRun(_engine, "mainmenu", false))
				{
					// The map and its folder, a blank placeholder as the mod's own map file makes it.
					string file = Path.Combine("Mods", "BelroTo", "Maps", "sequentialbattle.fxmap");
					Directory.CreateDirectory(Path.ChangeExtension(file, null));
					var map = new MapFile();
					map.LoadBlank();
					map.Save(file);
					// A client: its server's "setGamemode" names the mode and its map.
					Network.Connect("127.0.0.1", 41447);
					Network.MyPlayer.UserData = null;
					var setGamemode = global::BelroTo.Mod.BelroTo.Game.NetMsg.SetGamemode;
					Set(setGamemode, "_mode", "sb");
					Set(setGamemode, "_map", "sequentialbattle");
					setGamemode.OnMessageReceived(null, NetmsgConnection.Client);
					var battle = global::BelroTo.Mod.BelroTo.SequentialBattle;

					// The server sends its attackers' main spawnpoint, its next wave 10 s away, and the player picks it.
					var add = SequentialBattleNetworkSpawnpoints.AddMainSpawnpoint;
					Set(add, "_spawnId", 201);
					Set(add, "_teamId", 1);
					Set(add, "_position", Transform.Identity);
					Set(add, "_nextWaveTime", 10);
					add.OnMessageReceived(null, NetmsgConnection.Client);
					battle.Client.SpawnId = 201;

					Assert.InRange(battle.Client.StatusChecker.GetRespawnIn(), 9, 10);
				}
			}
			finally
			{
				// The battle's HUD quest log listens to the barracks' quests until the next one replaces it.
				if (QuestSideLog.I != questLog)
				{
					BattleEvent.GameFrameStarted(QuestSideLog.I.Update, false);
					BarracksSystem.Instance.QuestManager.OnQuestsUpdated -= QuestSideLog.I.UpdateQuests;
					BarracksSystem.Instance.QuestManager.OnQuestVisibilityChanged -= QuestSideLog.I.UpdateQuests;
					QuestSideLog.I = questLog;
				}
			}
		}

		void Hosted(System.Action<ModeRun> body, params string[] props)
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
					run.Host("sequentialbattle", props);
					body(run);
				}
			}
			finally { BattlegroundsServerController.ServerInitParams = init; }
		}

		static void Set(AbstractNetmsgAction message, string element, object value)
		{
			object e = message.GetType().GetField(element, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
			e.GetType().GetProperty("Value").SetValue(e, value);
		}

		static Agent Fighter(Team team, Vector3 at)
		{
			var agent = SuperKludge.SpawnFighter(new Transform(at));
			agent.CreateAndGet<HumanAgentData>().PlayerData = new BattlegroundsPlayerData(Network.MyPlayer) { Team = team };
			return agent;
		}

		static Vector3 Prop(string name) => World.Props.Single(p => Helper.Name(p) == name).Position.Translation;
	}
}

using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Sdk.Internals;
using Xunit;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class ConquestBattleTests : IClassFixture<MasterServerFixture>
	{
		readonly EngineFixture _engine;

		public ConquestBattleTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			MasterServerFixture.PointModAt(master.Address);
		}

		[Fact]
		public void DedicatedServerStartsTheBattleAndItsBotsJoinBothTeams()
		{
			Hosted(run =>
			{
				var battle = global::BelroTo.Mod.BelroTo.ConquestBattle;
				Assert.Same(ConquestBattleServer.Self, battle.Server);
				// conquestBattleConfig.json: Blue and Red, 50 troops and 5 bots each.
				Assert.Equal(new[] { "Blue", "Red" }, battle.ConquestTeams.Select(t => t.Name));
				Assert.Equal(50, battle.GetTeam(1).Troops);

				battle.State.BattleStarts = (long)World.Time - 1;
				run.Frames(2);
				Assert.Equal(ConquestBattleStatus.Started, battle.State.BattleStatus);
				Assert.Equal(new[] { 5, 5 }, battle.Server.AiManager.Bots.GroupBy(b => b.Team.Id).OrderBy(g => g.Key).Select(g => g.Count()));
				// The first wave queues them at their team's spawnpoint; the queue spawns one every
				// third frame.
				run.Frames(30);
				Assert.Equal(10, World.Agents.Count());
			}, "flag_big_1", "flag_big_2");
		}

		[Fact]
		public void AMapWithoutFlagsStillGetsBothTeamsAndTheirMainSpawnpoints()
		{
			Hosted(run =>
			{
				// No flag_big_ props on the map.
				var battle = global::BelroTo.Mod.BelroTo.ConquestBattle;
				Assert.Equal(new[] { "Blue", "Red" }, battle.ConquestTeams.Select(t => t.Name));
				Assert.Equal(new[] { 1, 2 }, ConquestControllers.Spawnpoints.Spawnpoints.Select(p => p.Team.Id));
			});
		}

		// A team chat line from a player: the server relays it with its chat type.
		[Fact]
		public void ServerRelaysATeamChatLine()
		{
			Hosted(run =>
			{
				var chat = ConquestBattleNetworkMessages.ConquestChatMessage;
				chat.Elements[0].GetType().GetProperty("Value").SetValue(chat.Elements[0], "hold");
				chat.Elements[1].GetType().GetProperty("Value").SetValue(chat.Elements[1], ChatType.Team);
				chat.OnMessageReceived(Network.ServerPlayer, NetmsgConnection.Server);
			});
		}

		// A dedicated conquest server that registered with the master server and hosts the map, with these props.
		void Hosted(System.Action<ModeRun> body, params string[] props)
		{
			var init = BattlegroundsServerController.ServerInitParams;
			BattlegroundsServerController.ServerInitParams = null;
			try
			{
					using (var run = new ModeRun(_engine, "conquestbattle", true))
					{
						_engine.Console("addtoserverlist modesb type:SequentialBattle map:conquestbattle");
						Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
						run.Host("conquestbattle", props);
						body(run);
					}
			}
			finally { BattlegroundsServerController.ServerInitParams = init; }
		}
	}
}

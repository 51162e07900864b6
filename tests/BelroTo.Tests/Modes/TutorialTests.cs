using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class TutorialTests
	{
		readonly EngineFixture _engine;

		public TutorialTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void ServerSpawnsTheDuelBotAtItsSpawnPointAndKeepsItAlive()
		{
			using (var run = new ModeRun(_engine, "tutorial", true, "Thurant",
				"tutorial_spawn_point_players", "tutorial_spawn_point_bots", "tutorial_spawn_point_inside_range"))
			{
				var tutorial = global::BelroTo.Mod.BelroTo.Tutorial;
				// What a lesson asks the server for (TutorialStreamNetworkMessages): a sparring bot.
				tutorial.SpawnDuelBot();
				run.Frames(3);
				var bot = tutorial.OpponentBot.Agent;
				Assert.NotNull(bot);
				Assert.Same(tutorial.Teams[1], tutorial.OpponentBot.PlayerData.Team);

				// Until SetBotMortal the bot is healed back to 300 every half second.
				bot.Get<HumanAgentData>().Health = 10;
				for (double end = World.Time + 1.2; World.Time < end;) run.Frames(1);
				Assert.Equal(300, bot.Get<HumanAgentData>().Health);
				Assert.Equal(300, bot.Get<HumanAgentData>().MaxHealth);
			}
		}
	}
}

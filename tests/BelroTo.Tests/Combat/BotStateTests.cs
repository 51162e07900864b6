// The AI choosing its state from its blackboard: the duel server's duelist bots (DuelistBot, made by
// the mode's DuelAIManager), whose root state (BotState_DuelistRoot) reads the phase kept in their
// DuelistBlackboard each battle frame.
using System;
using System.Linq;
using System.Reflection;
using BelroTo.Common;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using BelroTo.Tests.Modes;
using Xunit;

namespace BelroTo.Tests.Combat
{
	[Collection("Engine")]
	public class BotStateTests : IDisposable
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;

		public BotStateTests(EngineFixture engine)
		{
			_engine = engine;
			// The program always has a mode once Init ran (the sound system's frame handler reads it): with none
			// yet, a bare one (as CombatMode leaves), which the duel replaces and ModeRun puts back.
			if (global::BelroTo.Mod.BelroTo.Game == null)
			{
				if (ManualConfig.MyConfig == null) ManualConfig.LoadConfig();
				global::BelroTo.Mod.BelroTo.Game = new Gamemode();
			}
			// The duel server's registration and heartbeat go to a master-server stand-in.
			_master = new MasterServerFixture(null);
		}

		public void Dispose()
		{
			BattlegroundsServerController.ServerInitParams = null;
			_master.Dispose();
		}

		/// <summary>A dedicated duel server as ModesServerTests starts one: `gamemode duel`, its registration
		/// (`addtoserverlist`, whose answer names its type), `host` on a map with the marker props its server
		/// looks up, then frames until its 15 bots stand around the one spawn point.</summary>
		ModeRun Duel()
		{
			var run = new ModeRun(_engine, "duel", true);
			BattlegroundsServerController.ServerInitParams = null;
			_engine.Console("addtoserverlist bots type:Duel map:duelbots");
			Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
			run.Host("duelbots", "spawn_point", "duel_world_chest_spawn", "duel_arena_chest_spawn", "arena_mode_spawn_point",
				"waves_mode_spawn_point_players", "waves_mode_spawn_point_bots", "waves_mode_exit");
			run.Frames(1);
			var bots = ((DuelGamemode)global::BelroTo.Mod.BelroTo.Game).DuelAIManager.DuelBots;
			Assert.True(MasterServerFixture.Until(_engine, () => bots.All(b => b.Agent != null)));
			return run;
		}

		[Fact]
		public void DuelBotWhosePhaseIsDuelWithBotsDuelsABotBesideIt()
		{
			using (var run = Duel())
			{
				var duel = (DuelGamemode)global::BelroTo.Mod.BelroTo.Game;
				var bots = duel.DuelAIManager.DuelBots;
				// One with another bot well within the 6 units it looks around.
				var bot = bots.First(b => bots.Any(o => o != b && (o.Position - b.Position).Length() < 5));
				Assert.Empty(duel.Duels);

				bot.DuelistBlackboard.Status = DuelistBot.Status.DuelWithBots;
				run.Frames(1);

				// Proposed, and at once accepted by the other bot.
				var proposed = Assert.Single(duel.Duels);
				Assert.Same(bot.Agent, proposed.Dueller1);
				Assert.Same(bot.TargetAgent, proposed.Dueller2);
				Assert.True(bot.DuelAccepted);
				Assert.True(bots.Single(b => b.Agent == bot.TargetAgent).DuelAccepted);
			}
		}

		[Fact]
		public void WanderingBotLooksForADuelOnceItsWanderingTimeIsOver()
		{
			using (var run = Duel())
			{
				var bot = ((DuelGamemode)global::BelroTo.Mod.BelroTo.Game).DuelAIManager.DuelBots[0];
				bot.SetBotStatus(DuelistBot.Status.Wandering);

				bot.DuelistBlackboard.WanderingTime = 0;
				run.Frames(1);

				Assert.Equal(DuelistBot.Status.LookingForDuel, bot.DuelistBlackboard.Status);
			}
		}
	}
}

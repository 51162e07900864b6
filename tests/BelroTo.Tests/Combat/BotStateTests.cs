// The AI choosing its state from its blackboard: the tutorial bot's root state reads the state the
// lesson sets in its TutorialBlackboard and runs the matching child state, driven by the AI
// manager's battle frame.
using System;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Combat
{
	[Collection("Engine")]
	public class BotStateTests : IClassFixture<CombatMode>, IDisposable
	{
		readonly EngineFixture _engine;
		readonly CombatMode _mode;

		public BotStateTests(EngineFixture engine, CombatMode mode)
		{
			_engine = engine;
			_mode = mode;
			_mode.Enter();
		}

		public void Dispose() => _mode.Leave();

		[Theory]
		[InlineData(ETutorialBotState.Moving, 10f, AgentControlFlags.MoveForward)]
		[InlineData(ETutorialBotState.Moving, 0.5f, AgentControlFlags.None)]
		[InlineData(ETutorialBotState.Idle, 10f, AgentControlFlags.None)]
		// Fighting needs a player's agent to fight; with none the bot stands still.
		[InlineData(ETutorialBotState.Fighting, 10f, AgentControlFlags.None)]
		public void TutorialBotRunsTheStateItsBlackboardNames(ETutorialBotState state, float distance, AgentControlFlags expected)
		{
			var data = _mode.Spawn(0, 0, 2, Bot.Difficulty.Normal, "tunic");
			var bot = (TutorialBot)data.PlayerData.Bot;
			data.ControlFlags = AgentControlFlags.Walk;
			bot.TargetLocation = new Vector3(0, distance, 0);

			bot.TutorialBlackboard.BotState = state;
			_engine.Frame();

			Assert.Equal(expected, data.ControlFlags);
		}
	}
}

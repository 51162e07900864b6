using BelroTo.Mod;
using BelroTo.Mod.GameModes.Tutorial;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class TutorialOldTests
	{
		readonly EngineFixture _engine;

		public TutorialOldTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void LocalServerLocksInputUntilTheLessonScreensAreDismissed()
		{
			// TutorialGameMode_Old.Start: the client hosts its own server on dutut1.
			bool locked = InputHandler.InputLocked;
			try
			{
				using (var run = new ModeRun(_engine, "tutorial_old", false, "dutut1", "spawn_point_team1"))
				{
					var tutorial = (TutorialGameMode_Old)global::BelroTo.Mod.BelroTo.Game;
					Assert.NotNull(tutorial.ClientEntity);
					InputHandler.InputLocked = false;
					for (double end = World.Time + 1.2; World.Time < end;) run.Frames(1);
					Assert.True(InputHandler.InputLocked);

					// What Space does: the welcome gives way to the first lesson's screen (input stays
					// locked), and dismissing that one hands control to the player.
					tutorial.SwitchWelcomeScreen();
					Assert.True(InputHandler.InputLocked);
					tutorial.SwitchWelcomeScreen();
					Assert.False(InputHandler.InputLocked);
				}
			}
			finally { InputHandler.InputLocked = locked; }
		}
	}
}

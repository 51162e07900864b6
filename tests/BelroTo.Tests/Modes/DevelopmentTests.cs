using BelroTo.Mod;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class DevelopmentTests
	{
		readonly EngineFixture _engine;

		public DevelopmentTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void ClientGetsTheDevelopmentToolsPanel()
		{
			using (var run = new ModesBRun(_engine, "development", false, "dev"))
			{
				var dev = global::BelroTo.Mod.BelroTo.Development;
				Assert.False(dev.GuiManager.IsControlShown("development"));

				// The mode's battle frame builds the tools' panel ([1] Hit Test Mode, [2] Construction Demo ...
				// while the game window is on top; the stand-in's window never is, so it reads "console").
				run.Frames(1);

				Assert.True(dev.GuiManager.IsControlShown("development"));
				Assert.Equal(Development.DevModeType.None, dev.DevMode);
			}
		}

		[Fact]
		public void DedicatedServerRunsTheMovieMode()
		{
			using (new ModesBRun(_engine, "development", true, "dev"))
			{
				var dev = global::BelroTo.Mod.BelroTo.Development;
				Assert.Equal(Development.DevModeType.MovieMode, dev.DevMode);
				Assert.NotNull(dev.MovieMode);
			}
		}
	}
}

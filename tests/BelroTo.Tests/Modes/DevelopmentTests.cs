using System.IO;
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
			using (var run = new ModeRun(_engine, "development", false, "dev"))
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
		public void KeyTwoStartsTheConstructionDemo()
		{
			// The engine's start (Init loads the data), the development mode on a client, then its key 2.
			var (code, output) = StartTests.Launch(Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Development"), "gm dev", "host refuge", "!wait 5", "!key Number2", "!wait 5", "exit");

			Assert.Equal(0, code);
			Assert.EndsWith("[Engine] exit", output.Trim());
		}

		[Fact]
		public void DedicatedServerRunsTheMovieMode()
		{
			using (new ModeRun(_engine, "development", true, "dev"))
			{
				var dev = global::BelroTo.Mod.BelroTo.Development;
				Assert.Equal(Development.DevModeType.MovieMode, dev.DevMode);
				Assert.NotNull(dev.MovieMode);
			}
		}
	}
}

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
		public void DedicatedServerRunsTheMovieModeWithItsTimelineStopped()
		{
			using (var run = new ModesBRun(_engine, "development", true, "dev"))
			{
				var dev = global::BelroTo.Mod.BelroTo.Development;
				Assert.Equal(Development.DevModeType.MovieMode, dev.DevMode);
				// Nothing plays until a client asks: the timeline stays at its start.
				run.Frames(3);
				Assert.Equal(0f, dev.MovieMode.CurrentTime);
			}
		}
	}
}

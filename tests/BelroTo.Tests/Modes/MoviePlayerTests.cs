using BelroTo.Mod.Movie;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class MoviePlayerTests
	{
		readonly EngineFixture _engine;

		public MoviePlayerTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void ConsoleLinesTheConsoleDoesNotKnowPlayAndStopTheMapsMovie()
		{
			using (var run = new ModeRun(_engine, "movie", true, "movie"))
			{
				var player = (MoviePlayer)global::BelroTo.Mod.BelroTo.Game;
				Assert.NotNull(player.MovieTool);
				Assert.False(player.MovieTool.Play);

				// Neither word is a console command, so the console passes both to the movie
				// player of the map loaded above.
				_engine.Console("Play");
				run.Frames(2);
				Assert.True(player.MovieTool.Play);
				_engine.Console("Stop");
				Assert.False(player.MovieTool.Play);
			}
		}
	}
}

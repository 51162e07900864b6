using BelroTo.Mod;
using BelroTo.Mod.Movie;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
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

				_engine.Console("Play");
				run.Frames(2);
				Assert.True(player.MovieTool.Play);
				_engine.Console("Stop");
				Assert.False(player.MovieTool.Play);
			}
		}

		[Fact]
		public void AnActorThatWalksItsTrailToTheEndStandsThere()
		{
			using (var run = new ModeRun(_engine, "movie", true, "movie"))
			{
				var player = (MoviePlayer)global::BelroTo.Mod.BelroTo.Game;
				// A path of two points, 20 apart, walked at 10 a second; the last point's stand animation on a channel
				// of its own.
				var walk = new MovieTrail("walk");
				walk.Add(new MoviePoint(new Vector2(0, 0)));
				walk.Add(new MoviePoint(new Vector2(20, 0)));
				MoviePointData.PointData(walk.Points[0]).Speed = 10;
				MoviePointData.PointData(walk.Points[1]).StandAnimation[0].Channel = 2;
				player.MovieTool.ActiveData.Paths.Add(walk);

				_engine.Console("Play");
				for (int i = 0; i < 80; i++) _engine.Frame(0.05f);

				// It went on past sample 18 to the path's end (its samples run to 19) and its stand animation plays.
				Assert.InRange(walk._actor.Position.Translation.X, 18.25f, 19f);
				Assert.True(walk._actor.GetActionProgress(2) > 0);
			}
		}
	}
}

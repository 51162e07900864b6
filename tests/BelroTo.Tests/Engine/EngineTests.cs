using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests
{
	[Collection("Engine")]
	public class EngineTests
	{
		readonly EngineFixture _engine;

		public EngineTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void FrameHandlerReadsTheEngineCommandLine()
		{
			EngineFixture.Configure(new[] { "--master", "http://127.0.0.1:5000", "--verbose" });
			string master = null;
			FrameEventHandler handler = time => master = Engine.GetCommandLine("--master");
			Game.FrameStarted += handler;
			try { _engine.Frame(); }
			finally { Game.FrameStarted -= handler; EngineFixture.Configure(); }
			Assert.Equal("http://127.0.0.1:5000", master);
		}
	}
}

// Lines typed on the game's console (ConsoleCommand.Engine_ConsoleCommand, as Init subscribes it to
// the engine's console), one test per command: what the console prints (the engine stand-in prints
// Game.Message on stdout) and what the command changes. Each test puts back what it changes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BelroTo.Common;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Horses;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json.Linq;
using Xunit;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Tests.Start
{
	/// <summary>
	/// xUnit runs the classes of one collection one after another, never in parallel. These tests
	/// swap process-wide state (BelroTo.Game, the current directory, the stdout descriptor) and
	/// depend on that.
	/// </summary>
	[Collection("Engine")]
	public class ConsoleCommandTests : IDisposable
	{
		/// <summary>
		/// Finds a member whatever its visibility and whether it is static; StopRestart uses it to
		/// reach the private CheckRestart.
		/// </summary>
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		const string Map = "start_blank";
		/// <summary>
		/// The folder ClientModesTests.LayOut fills; the constructor makes it the current
		/// directory, so the mod's relative paths resolve there.
		/// </summary>
		static readonly string Run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Start");

		readonly EngineFixture _engine;
		readonly string _cwd = Environment.CurrentDirectory;
		/// <summary>
		/// Read when the test object is built, before the constructor changes anything; Dispose
		/// writes both back.
		/// </summary>
		readonly Gamemode _previous = global::BelroTo.Mod.BelroTo.Game;
		readonly bool _profile = Profile.Enabled;

		public ConsoleCommandTests(EngineFixture engine)
		{
			_engine = engine;
			ClientModesTests.LayOut();
			Environment.CurrentDirectory = Run;
			EngineFixture.Configure();
			ManualConfig.LoadConfig();
			ClientModesTests.ClientSound();
			// Without this subscription, lines given to _engine.Console would reach no command.
			// Dispose removes it so a later test doesn't get every line handled twice.
			Engine.ConsoleCommand += ConsoleCommand.Engine_ConsoleCommand;
			// The mod's own messages (Gui.Message) go through Profile, which prints only when enabled.
			Profile.Enabled = true;
		}

		public void Dispose()
		{
			Engine.ConsoleCommand -= ConsoleCommand.Engine_ConsoleCommand;
			Profile.Enabled = _profile;
			Network.Stop();
			World.Clear();
			BattleEvent.CleanBattleEnd();
			BattleEvent.ResetBattleState();
			global::BelroTo.Mod.BelroTo.Game = _previous;
			// Returns the engine to its default configuration after the tests that switch it to a
			// dedicated server.
			EngineFixture.Configure();
			Environment.CurrentDirectory = _cwd;
		}

		[Fact]
		public void GamemodePrintsSwitchesAndStoresTheMode()
		{
			Gamemode.SetGamemode("mainmenu");
			// Read before any command runs, because "gamemode" also writes the new mode to
			// myConfig.cfg, as the file check below shows.
			string stored = ManualConfig.MyConfig.Gamemode;
			try
			{
				Assert.Contains("MainMenu", Printed(() => _engine.Console("gm")));

				Assert.Contains("set gamemode: MoviePlayer", Printed(() => _engine.Console("gamemode Movie")));
				Assert.IsType<global::BelroTo.Mod.Movie.MoviePlayer>(global::BelroTo.Mod.BelroTo.Game);
				Assert.Equal("Movie", (string)JObject.Parse(File.ReadAllText(Path.Combine(EngineFixture.UserDirectory, "myConfig.cfg")))["Gamemode"]);

				// A failing name changes nothing: the running mode stays MoviePlayer and the
				// stored name stays "Movie".
				Assert.Contains("failed to set gamemode: nosuchmode", Printed(() => _engine.Console("gamemode nosuchmode")));
				Assert.IsType<global::BelroTo.Mod.Movie.MoviePlayer>(global::BelroTo.Mod.BelroTo.Game);
				Assert.Equal("Movie", ManualConfig.MyConfig.Gamemode);
			}
			finally
			{
				ManualConfig.MyConfig.Gamemode = stored;
				// Saving rewrites myConfig.cfg, so later tests and launches read the original mode
				// rather than "Movie".
				ManualConfig.SaveConfig();
			}
		}

		[Fact]
		public void HostStartsAServerOnTheNamedMapAndPort()
		{
			EngineFixture.Configure(dedicated: true);
			// Kept because "host" overwrites BelroTo.Port with its second argument, 41450 here.
			int port = global::BelroTo.Mod.BelroTo.Port;
			Gamemode.SetGamemode("mainmenu");
			try
			{
				string printed = Printed(() => _engine.Console("host " + Map + " 41450"));

				Assert.Contains("Starting server", printed);
				Assert.True(Network.IsServer);
				Assert.Equal(41450, global::BelroTo.Mod.BelroTo.Port);
				// The map name and an active battle show the server reached battle start on the
				// blank map LayOut wrote.
				Assert.Equal(Map, SuperKludge.MapName);
				Assert.True(BattleEvent.IsBattleActive);
			}
			finally { global::BelroTo.Mod.BelroTo.Port = port; }
		}

		[Fact]
		public void AddToServerListRegistersTheServerWithTheMasterServer()
		{
			Gamemode.SetGamemode("mainmenu");
			string host = ManualConfig.MyConfig.Host, datacenter = ManualConfig.MyConfig.Datacenter;
			using (var master = new MasterServerFixture())
			{
				string token = My.MasterServer.AuthToken;
				try
				{
					// The line is the server key followed by key:value pairs. Token, host and
					// datacenter take effect at once, while type and map travel to the master
					// server, whose reply fills ServerInitParams later.
					_engine.Console("addtoserverlist key1 lastMap:refuge maxPlayers:12 type:Duel token:tok1 map:ttr host:host1 datacenter:dc1");
					Assert.Equal("tok1", My.MasterServer.AuthToken);
					Assert.Equal("tok1", BattlegroundsServerController.UninitAuthToken);
					Assert.Equal("host1", ManualConfig.MyConfig.Host);
					Assert.Equal("dc1", ManualConfig.MyConfig.Datacenter);

					// The master server's reply is handled at a frame's end.
					Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
					Assert.Equal(ServerType.Duel, BattlegroundsServerController.ServerInitParams.Type);
					Assert.Contains("game server key1: Duel ttr", master.Log);
				}
				finally
				{
					// These are static, so without this reset the token and init parameters would
					// carry into later tests.
					My.MasterServer.AuthToken = token;
					BattlegroundsServerController.UninitAuthToken = null;
					BattlegroundsServerController.ServerInitParams = null;
					ManualConfig.MyConfig.Host = host;
					ManualConfig.MyConfig.Datacenter = datacenter;
				}
			}
		}

		[Fact]
		public void PostBattleEndsTheBattleOnce()
		{
			EngineFixture.Configure(dedicated: true);
			// A duel server's parts as its battle start makes them.
			global::BelroTo.Mod.BelroTo.Game = new DuelGamemode();
			// Each player's DuelPlayerData comes from the factory, created on first request by
			// GetOrCreate.
			global::BelroTo.Mod.BelroTo.Game.PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<DuelPlayerData>());
			global::BelroTo.Mod.BelroTo.Game.PlayerSpawnQueue = new PlayerSpawnQueue();
			// Kept so the finally block can unhook this instance's restart check.
			var server = global::BelroTo.Mod.BelroTo.Game.BattlegroundsServerController = new BattlegroundsServerController<DuelPlayerData>();
			try
			{
				Assert.Contains("Battle finished, winning team: 0", Printed(() => _engine.Console("postbattle")));
				// Later calls do nothing.
				Assert.DoesNotContain("Battle finished", Printed(() => _engine.Console("postbattle")));
			}
			finally { StopRestart(server); }
		}

		[Fact]
		public void ItRunsTheItemBalancer()
		{
			string printed = Printed(() => _engine.Console("it help"));

			Assert.Contains("List of commands", printed);
			Assert.Contains("weapontest - test weapon", printed);
		}

		[Fact]
		public void UnknownCommandIsReportedOrGoesToTheMoviePlayer()
		{
			// Only the command word is quoted in the message; the arguments "1 2" don't appear.
			Gamemode.SetGamemode("mainmenu");
			Assert.Contains("unrecognized command: 'nosuchcommand'", Printed(() => _engine.Console("nosuchcommand 1 2")));

			// In the movie mode, an unknown line goes to the movie player, which answers instead
			// of the console's report.
			Gamemode.SetGamemode("movie");
			string printed = Printed(() => _engine.Console("nosuchcommand"));
			Assert.Contains("No movie loaded", printed);
			Assert.DoesNotContain("unrecognized command", printed);
		}

		[Fact]
		public void SpawnHorseMountsTheLocalAgentOnANewHorse()
		{
			Gamemode.SetGamemode("dev");
			_engine.Console("host " + Map);
			// The first call comes before any agent belongs to the local player, and it makes no
			// horse.
			_engine.Console("spawnhorse");
			Assert.Empty(World.Agents.Where(a => a.UserData is HorseAgentData));

			// The local player's agent, spawned as the modes spawn a player's.
			var rider = HumanAgentData.Spawn(new Transform(new Vector3(3, 4, 0)));
			// Tying the agent to Network.MyPlayer is what makes it the local agent that spawnhorse
			// looks for.
			rider.Player = Network.MyPlayer;
			_engine.Console("spawnhorse");

			// Single also proves that exactly one horse was made.
			var horse = World.Agents.Single(a => a.UserData is HorseAgentData);
			Assert.Same(rider, horse.Get<HorseAgentData>().Rider);
			Assert.Equal(MountedState.Mounting, horse.Get<HorseAgentData>().MountedState);
			Assert.Equal(new Vector3(3, 4, 0), horse.Position.Translation);
		}

		// The restart ends the program (Engine.Exit) once its time comes: unhooked before that.
		static void StopRestart(BattlegroundsServerController server)
		{
			// Delegates are equal when their target and method are equal, so this freshly built
			// delegate, bound to the same server, removes the subscribed one.
			var check = (FrameEventHandler)Delegate.CreateDelegate(typeof(FrameEventHandler), server,
				typeof(BattlegroundsServerController).GetMethod("CheckRestart", Any));
			Sdk.Internals.Game.FrameStarted -= check;
			BattleEvent.CleanBattleEnd();
		}

		/// <summary>
		/// libc calls that redirect file descriptor 1 itself. Output written straight to the
		/// descriptor is then caught, which replacing Console.Out alone would not catch.
		/// </summary>
		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int close(int fd);
		[DllImport("libc", EntryPoint = "open")] static extern int Open(string path, int flags);
		[DllImport("libc")] static extern int fflush(IntPtr stream);

		/// <summary>What the engine prints while the action runs (its stdout).</summary>
		internal static string Printed(Action action)
		{
			string file = Path.GetTempFileName();
			// Both the managed writer and every C stdio output stream (fflush with NULL) are
			// flushed, so output pending from before doesn't land in the file.
			Console.Out.Flush();
			fflush(IntPtr.Zero);
			// The dup keeps a second descriptor to the real stdout, which is needed for restoring
			// it.
			int saved = dup(1), fd = Open(file, 1 | 0x200);
			// After dup2, descriptor 1 refers to the file, so the descriptor from open can be
			// closed.
			dup2(fd, 1);
			close(fd);
			try { action(); }
			finally
			{
				// Flushing again makes the action's buffered output reach the file before stdout
				// returns. Running in finally restores stdout even when the action throws.
				Console.Out.Flush();
				fflush(IntPtr.Zero);
				dup2(saved, 1);
				close(saved);
			}
			// The file is read only after descriptor 1 points back at stdout.
			string text = File.ReadAllText(file);
			File.Delete(file);
			return text;
		}
	}
}

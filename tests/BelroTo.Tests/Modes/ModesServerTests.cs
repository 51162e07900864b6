// The game modes' server sides as a dedicated server starts them: `gamemode NAME`, its registration
// with the master-server stand-in (`addtoserverlist`, whose answer names the server's type), then
// `host MAP` on the blank placeholder map, and frames. Each test observes one of the mode's rules
// and puts the previous mode back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelroTo.Common;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Horses;
using BelroTo.Sdk.Internals;
using Xunit;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class ModesServerTests : IDisposable
	{
		// The dedicated servers' placeholder map as the launcher writes it (stubs/engine/maps.txt).
		const string Map = "ttr";
		static readonly string Run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Modes");

		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;
		readonly string _cwd = Environment.CurrentDirectory;
		readonly Gamemode _previous = global::BelroTo.Mod.BelroTo.Game;
		readonly string _configuredMode;

		public ModesServerTests(EngineFixture engine)
		{
			_engine = engine;
			LayOut();
			// A stand-in per test: no reply of one mode's server reaches the next one.
			_master = new MasterServerFixture(null);
			Environment.CurrentDirectory = Run;
			EngineFixture.Configure(dedicated: true);
			Engine.ConsoleCommand += ConsoleCommand.Engine_ConsoleCommand;
			_configuredMode = ManualConfig.MyConfig.Gamemode;
		}

		public void Dispose()
		{
			Engine.ConsoleCommand -= ConsoleCommand.Engine_ConsoleCommand;
			Network.Stop();
			World.Clear();
			BattleEvent.CleanBattleEnd();
			global::BelroTo.Mod.BelroTo.Game = _previous;
			BattlegroundsServerController.ServerInitParams = null;
			EngineFixture.Configure();
			Environment.CurrentDirectory = _cwd;
			_master.Dispose();
			// A battle's start loads its map's settings over the user's; `gamemode` stores the mode in the user's.
			ManualConfig.LoadConfig();
			ManualConfig.MyConfig.Gamemode = _configuredMode;
			ManualConfig.SaveConfig();
		}

		/// <summary>`gamemode NAME`; a battlegrounds server registers with the master server (its answer names
		/// the server's type); `host MAP`, then frames.</summary>
		T Host<T>(string mode, ServerType type, int frames = 10) where T : Gamemode
		{
			_engine.Console("gamemode " + mode);
			BattlegroundsServerController.ServerInitParams = null;
			if (type != ServerType.Uninit)
			{
				_engine.Console($"addtoserverlist modes type:{type} map:{Map}");
				Assert.True(MasterServerFixture.Until(_engine, () => BattlegroundsServerController.ServerInitParams != null));
				Assert.Equal(type, BattlegroundsServerController.ServerInitParams.Type);
			}
			_engine.Console("host " + Map);
			Frames(frames);
			return Assert.IsType<T>(global::BelroTo.Mod.BelroTo.Game);
		}

		void Frames(int n)
		{
			for (int i = 0; i < n; i++) _engine.Frame();
		}

		[Fact]
		public void ArenaServerSpawnsItsBots()
		{
			var arena = Host<ArenaGamemode>("arena", ServerType.Arena, 10);
			Assert.NotNull(arena.ArenaServerController);
			// No players: the bots fill up to one chest's seven fighters.
			Assert.Equal(7, arena.ArenaServerController.DesiredBotCount);
			// Its manager's next spawn, as it comes after 8 to 16 s.
			arena.ArenaAIManager.SpawnArenaBot(Bot.Difficulty.Normal);
			var bot = arena.ArenaAIManager.ArenaBots.Single();
			// Through the spawn queue: one fighter every third frame.
			Frames(3);
			Assert.True(bot.Agent.Valid);
			Assert.Equal(ArenaGamemode.TeamType.arena_participants, (ArenaGamemode.TeamType)bot.PlayerData.Team.Id);
		}

		[Fact]
		public void DeathmatchKillScoresTheKillerAndCostsTheVictim()
		{
			var deathmatch = Host<Deathmatch>("deathmatch", ServerType.Uninit);
			// The menu's "Add bot" twice; the bots drop in after 100 frames.
			deathmatch.LogicAgentAi.BotNumber = 2;
			Frames(102);
			var bots = deathmatch.LogicAgentAi.BotPlayers;
			Assert.All(bots, b => Assert.True(b.Agent.Valid));
			Agent victim = bots[0].Agent, killer = bots[1].Agent;

			deathmatch.AgentHit(victim, killer, 30, false);
			deathmatch.AgentHit(victim, killer, 100, true);

			// A hit is worth a tenth of its damage, a kill 10.
			Assert.Equal(-13, victim.GetPlayerData<PlayerData>().Score);
			Assert.Equal(13, killer.GetPlayerData<PlayerData>().Score);
			Assert.Equal(1, killer.GetPlayerData<PlayerData>().Kills);
			Assert.Equal(1, victim.GetPlayerData<PlayerData>().Deaths);
		}

		[Fact]
		public void DeathmatchFramesGoOnWhileABotStandsOffTheTerrain()
		{
			var deathmatch = Host<Deathmatch>("deathmatch", ServerType.Uninit);
			deathmatch.LogicAgentAi.BotNumber = 2;
			Frames(102);
			var bots = deathmatch.LogicAgentAi.BotPlayers;
			Agent away = bots[0].Agent, near = bots[1].Agent;

			// The blank map's terrain is 1000 wide: the agent cell grid has no tile out here.
			away.Position = new Transform(new Vector3(5000, 5000, 0));
			Frames(2);

			var found = deathmatch.LogicAgentCellGrid.AgentsInRange(near.Position.Translation, 10).ToList();
			Assert.Contains(near, found);
			Assert.DoesNotContain(away, found);
		}

		[Fact]
		public void DuelServerReplacesADeadBotWithOneOfItsKind()
		{
			var duel = Host<DuelGamemode>("duel", ServerType.Duel, 4);
			var bots = duel.DuelAIManager.DuelBots;
			// Three bots for each of the five weapon types (one spawn point: no extra ones).
			Assert.Equal(15, bots.Count);
			var first = bots[0];
			Assert.True(first.Agent.Valid);

			first.Agent.Die();
			Frames(1);

			Assert.Equal(15, bots.Count);
			Assert.DoesNotContain(first, bots);
			Assert.Equal(first.WeaponType, bots.Last().WeaponType);
		}

		[Fact]
		public void DuelArenaTakesAPlayerWhoAsksTwiceOnce()
		{
			// Init's sound step (the sound rules: a death plays one), unless an earlier test made it.
			Start.ClientModesTests.ClientSound();
			var duel = Host<DuelGamemode>("duel", ServerType.Duel, 4);
			// A player's fighter in the duels (the engine's own player).
			var data = new DuelPlayerData(Network.MyPlayer);
			Network.MyPlayer.UserData = data;
			var fighter = HumanAgentData.Spawn(new Transform(Vector3.Zero));
			fighter.Get<HumanAgentData>().PlayerData = data;
			fighter.Player = Network.MyPlayer;

			// Its join request (Interact at the arena's entrance), sent again before the server's answer came.
			DuelArenaNetworkMessages.PlayerRequestJoinArena.OnMessageReceived(Network.MyPlayer, NetmsgConnection.Server);
			DuelArenaNetworkMessages.PlayerRequestJoinArena.OnMessageReceived(Network.MyPlayer, NetmsgConnection.Server);

			Assert.Equal(new[] { Network.MyPlayer }, duel.DuelArenaServerController.PlayersInMode);
			Assert.Equal(DuelPlayerData.MiniGameType.Arena, data.CurrentMiniGame);
		}

		[Fact]
		public void DuelWavesWaitForAPlayerAndSendAWavesBotsOneByOne()
		{
			var duel = Host<DuelGamemode>("duel", ServerType.Duel, 1);
			var waves = duel.DuelWavesServerController;
			for (int i = 0; i < 25; i++) _engine.Frame(1f);
			// Nobody alive in the waves (no player joins in the stand-in): no wave is prepared.
			Assert.False(waves.Initialised);
			Assert.Equal(0, waves.WaveNumber);

			// What wave 2's start asks of the bots with one player alive: two very easy ones.
			// The first comes at once, the next 0.5 to 2 s later (before the first yell, 5 s on).
			duel.DuelAIManager.SetNewWave(2, Bot.Difficulty.Very_Easy);
			_engine.Frame(0.5f);
			Assert.Single(duel.DuelAIManager.WaveBots);
			for (int i = 0; i < 5; i++) _engine.Frame(0.5f);

			Assert.Equal(2, duel.DuelAIManager.WaveBots.Count);
			Assert.All(duel.DuelAIManager.WaveBots, b => Assert.Equal(Bot.Difficulty.Very_Easy, b.SelectedDifficulty));
			Assert.All(duel.DuelAIManager.WaveBots, b => Assert.Equal(3, b.PlayerData.Team.Id));
		}

		[Fact]
		public void WavesCastleFallsAfterTwoBossBreachesAndTheWavesStartOver()
		{
			var waves = Host<WavesGamemode>("waves", ServerType.Waves);
			var server = waves.WavesServerController;
			Assert.Equal(10, server.CastleHp);

			server.OnBotBreachedCastle(WavesClass.Boss);
			Assert.Equal(5, server.CastleHp);
			server.OnBotBreachedCastle(WavesClass.Boss);

			Assert.Equal(10, server.CastleHp);
			Assert.Equal(0, server.WaveNumber);
			Assert.False(server.Initialised);
		}

		[Fact]
		public void WavesFirstWaveSendsTwoPeasantsPerPlayer()
		{
			var waves = Host<WavesGamemode>("waves", ServerType.Waves);
			// What wave 1's start asks of the bots with one player alive (the stand-in has none).
			waves.WavesAIManager.SetNewWave(0, 1);
			_engine.Frame(0.5f);
			Assert.Single(waves.WavesAIManager.WaveBots);
			// The next 0.5 to 2 s later; none after the wave's two.
			for (int i = 0; i < 8; i++) _engine.Frame(0.5f);

			var bots = waves.WavesAIManager.WaveBots;
			Assert.Equal(2, bots.Count);
			Assert.All(bots, b => Assert.Equal(WavesClass.Peasant, b.WavesDuelBlackboard.Class));
			Assert.All(bots, b => Assert.True(b.Agent.Valid));
		}

		[Fact]
		public void LobbyServerSpawnsItsDuelBots()
		{
			var lobby = Host<LobbyGamemode>("lobby", ServerType.Lobby, 4);
			var bots = lobby.LobbyAIManager.DuelBots;
			Assert.Equal(15, bots.Count);
			Assert.True(bots[0].Agent.Valid);
			Assert.Equal(1, bots[0].PlayerData.Team.Id);
		}

		[Fact]
		public void LobbyWorldChestKeepsItsOpenerOutOfDuelsWhileOpening()
		{
			var lobby = Host<LobbyGamemode>("lobby", ServerType.Lobby, 4);
			// The map's world chest spawn gets its chest on the first frames.
			var chest = ((LobbyChestManager)lobby.ChestManager).WorldChests.Single();
			var opener = lobby.LobbyAIManager.DuelBots[0];

			// What the manager's OpenChest does for the player who asked to open it.
			chest.StartChestOpening(opener.Agent);

			Assert.Equal(LobbyHostility.Busy, ((LobbyPlayerData)opener.PlayerData).Hostility);

			// Killed before the chest opens (the engine raises Died): a Duelist again.
			opener.Agent.Die();
			typeof(Agent).GetMethod("OnDied", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(opener.Agent, null);
			Assert.Equal(LobbyHostility.Duelist, ((LobbyPlayerData)opener.PlayerData).Hostility);
		}

		[Fact]
		public void RaidStartsWhenItsPreparationTimeIsOver()
		{
			var raid = Host<RaidGamemode>("raid", ServerType.Raid, 2);
			var server = raid.Server;
			// The attackers hold their base from the first frame.
			Assert.Contains(1, server.AdjacencyMap.AttackersCapturedPoints);
			Assert.Equal(RaidServerState.Preparing, server._status);

			// The 120 s of preparation, gone.
			server.ServerStartTime -= RaidServerController.RAID_GRACE_TIME + 1;
			Frames(1);

			Assert.Equal(RaidServerState.InProgress, server._status);
		}

		[Fact]
		public void SkirmishRoundWonCountsForTheWinningTeam()
		{
			var skirmish = Host<Skirmish>("skirmish", ServerType.Skirmish);
			var round = skirmish.Server.Round;
			// Both teams have players: the server starts the round.
			round.StartRound();
			Assert.Equal(SkirmishRoundStatus.Preparing, round.Status);

			round.TeamWin(1);

			Assert.Equal(SkirmishRoundStatus.WaitingForRound, round.Status);
			Assert.Equal(1, skirmish.GetTeam(1).WinCount);
			Assert.Equal(0, skirmish.GetTeam(2).WinCount);
		}

		[Fact]
		public void SkirmishHitBesideAHorseEarnsTheAttackerItsXp()
		{
			var skirmish = Host<Skirmish>("skirmish", ServerType.Skirmish);
			// Two players' fighters of the two teams (the engine's own player, signed in as character N), and a
			// horse (an agent without human data) beside the victim.
			Agent Fighter(int team, Vector3 at)
			{
				var agent = SuperKludge.SpawnFighter(new Transform(at));
				agent.CreateAndGet<HumanAgentData>().PlayerData = new BattlegroundsPlayerData(Network.MyPlayer) { Team = skirmish.Teams[team], SteamId = team, CharacterId = team };
				return agent;
			}
			var attacker = Fighter(1, new Vector3(1, 0, 0));
			attacker.Player = Network.MyPlayer;
			var victim = Fighter(2, Vector3.Zero);
			HorseAgentData.SpawnHorse(new Transform(new Vector3(0, 2, 0)));
			// A frame: the agents' cell grid takes them in.
			Frames(1);

			// A hit of 15 or more also rewards the victim's enemies around it.
			skirmish.AgentHit(victim, attacker, 20, false);

			// The attacker earns half the damage.
			Assert.Equal(10, ((BattlegroundsPlayerData)attacker.Get<HumanAgentData>().PlayerData).XpGained);
		}

		// The run folder as the launcher lays it out: the repository's data and map folders, and the blank placeholder
		// map made by the mod's own map file with the props stubs/engine/maps.txt names.
		static void LayOut()
		{
			string mod = Path.Combine(Run, "Mods", "BelroTo");
			foreach (var folder in new[] { "Data", "Maps" })
			{
				string from = Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", folder);
				foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
				{
					string target = Path.Combine(mod, folder, file.Substring(from.Length + 1));
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(file, target, true);
				}
			}
			// The stand-in knows a blueprint by its GUID, and lists it in its folder, once it was looked up by its
			// path; the map's loader keeps the folder's list from its first use (maybe an earlier test's).
			string[] props = File.ReadAllLines(Path.Combine(EngineFixture.Repository(), "stubs", "engine", "maps.txt"))
				.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).First(w => w.Length > 0 && w[0] == Map).Skip(1).ToArray();
			var xMisc = (HashSet<Guid>)typeof(PropChunker).GetField("_xMiscBlueprints", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			foreach (var path in props) xMisc.Add(Assets.Get<Blueprint>(path).Guid);
			string map = Path.Combine(mod, "Maps", Map + ".fxmap");
			Directory.CreateDirectory(Path.ChangeExtension(map, null));
			if (File.Exists(map)) return;
			var blank = new MapFile();
			blank.LoadBlank();
			for (int i = 0; i < props.Length; i++)
				blank.Props.Add(new MapProp { Blueprint = Assets.Get<Blueprint>(props[i]).Guid, Transform = Transform.Identity.ReplaceTranslation(new Vector3(20f * i, 0f, 0f)) });
			blank.Save(map);
		}
	}

	// In the engine's collection: not beside its tests, whose waits are timed.
	[Collection("Engine")]
	public class DeathmatchMenuTests
	{
		[Fact]
		public void MainMenuDeathmatchButtonStartsTheLocalServer()
		{
			// The engine's start (the stand-in's launcher) to the main menu, then its "Deathmatch Mode" button (top
			// left; the screen is 1920x1080, y up): three frames of the loading screen, then the server on one of
			// the mode's maps.
			var (_, output) = StartTests.Launch(Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Modes.Launch"), "!wait 200", "!click 282 1050", "!wait 10", "exit");

			Assert.Contains("[Message] Switching gamemode to Deathmatch", output);
			Assert.Contains("[Message] Starting server", output);
			Assert.DoesNotContain("[Fatal]", output);
		}
	}
}

// The server side of a battle as the network modes build it (DuelGamemode's Battle_Started: weapon
// data, items, combat, the sound system's messages, an AI manager) on a dedicated server that hosts,
// with the data files of the repository. Bots are made and their agents spawned through
// HumanAgentData.Spawn, as the modes spawn their bots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;

namespace BelroTo.Tests.Combat
{
	public sealed class CombatMode : IDisposable
	{
		static readonly string Run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Combat");
		readonly Gamemode _previous = BelroTo.Mod.BelroTo.Game;
		readonly List<HumanAgentData> _spawned = new List<HumanAgentData>();
		string _cwd;

		public CombatMode()
		{
			string data = Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", "Data");
			foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
			{
				var target = Path.Combine(Run, "Mods", "BelroTo", "Data", file.Substring(data.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			Enter();
			try
			{
				// Init's steps before a mode: config, then the sounds, loaded once per process and
				// as a client (see the note in tests of the modes), whichever test runs first.
				ManualConfig.LoadConfig();
				EngineFixture.Configure();
				Start.ClientModesTests.ClientSound();
				// A dedicated server that hosts its session, as BelroTo.StartMultiplayerServer does.
				EngineFixture.Configure(dedicated: true);
				Sdk.Internals.Network.Network.Host(7777);
				Gamemode.SwitchGamemode(typeof(Development), true);
				var game = BelroTo.Mod.BelroTo.Game;
				game.LogicWeaponData = new WeaponData();
				game.LogicItems = new Items();
				game.LogicCombat = new Mod.Combat();
				game.SoundSystem = new SoundSystem();
				game.AiManager = new TutorialAiManager();
			}
			finally { Leave(); }
		}

		/// <summary>Data paths are relative to the current directory: the run folder while a test runs.</summary>
		public void Enter() { _cwd = Environment.CurrentDirectory; Environment.CurrentDirectory = Run; }

		public void Leave()
		{
			foreach (var data in _spawned) data.Remove();
			_spawned.Clear();
			Environment.CurrentDirectory = _cwd;
		}

		public readonly Team[] Teams = { new Team(0, "unassigned", false), new Team(1, "Team 1"), new Team(2, "Team 2") };

		/// <summary>
		/// A bot of the given team standing at (x, y) facing +Y, spawned as TutorialPlayerData.SpawnAgent
		/// spawns one, with this equipment (null gives the random armour pieces).
		/// </summary>
		internal HumanAgentData Spawn(float x, float y, int team, Bot.Difficulty difficulty, params string[] equipment)
		{
			var bot = new TutorialBot(WeaponType.Undefined, difficulty, null);
			bot.CreatePlayerData<TutorialPlayerData>(Teams[team]);
			var agent = HumanAgentData.Spawn(new Transform(new Vector3(x, y, 0)), -1, equipment?.ToList());
			agent.Get<HumanAgentData>().PlayerData = bot.PlayerData;
			bot.PlayerData.Agent = agent;
			_spawned.Add(agent.Get<HumanAgentData>());
			return agent.Get<HumanAgentData>();
		}

		public void Dispose()
		{
			BattleEvent.CleanBattleEnd();
			// The program always has a mode once Init ran (frame handlers such as the sound system's
			// read it): with none before, a bare one that any switch replaces.
			BelroTo.Mod.BelroTo.Game = _previous ?? new Gamemode();
			Sdk.Internals.Network.Network.Stop();
			EngineFixture.Configure();
		}
	}
}

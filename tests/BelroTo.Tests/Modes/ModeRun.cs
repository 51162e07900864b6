// A mode started as the engine starts it: a run folder with the mod's data and a blank placeholder
// map (the mod's own MapFile.LoadBlank, with the marker props the mode looks up by name), then
// `gamemode NAME` and `host MAP` typed on the console. Disposing puts back what the start changed.
using System;
using System.IO;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests.Modes
{
	internal sealed class ModeRun : IDisposable
	{
		readonly EngineFixture _engine;
		readonly string _cwd = Environment.CurrentDirectory;
		readonly Gamemode _game = global::BelroTo.Mod.BelroTo.Game;
		readonly MyConfig _config = ManualConfig.MyConfig;

		/// <summary>
		/// Lays out the run folder and switches to the mode; with a map, hosts it (the battle starts).
		/// Each prop name becomes a marker prop (blueprint /mod/x-misc/NAME), the Nth 20 units along x.
		/// </summary>
		public ModeRun(EngineFixture engine, string mode, bool dedicated, string map = null, params string[] props)
		{
			_engine = engine;
			string run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.ModeRun");
			CopyTree(Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", "Data"), Path.Combine(run, "Mods", "BelroTo", "Data"));
			CopyTree(Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", "Maps"), Path.Combine(run, "Mods", "BelroTo", "Maps"));
			Environment.CurrentDirectory = run;
			ManualConfig.LoadConfig();
			MappedInputConfig.LoadConfig();
			VoiceCommandsInputConfig.LoadConfig();
			EmoteCommandInputConfig.LoadConfig();
			// Init's sound step, once per process (a second one would add the sounds again), as a
			// client's (with its sound device), so that client modes of later tests have one.
			EngineFixture.Configure();
			Start.ClientModesTests.ClientSound();

			EngineFixture.Configure(dedicated: dedicated);
			Engine.ConsoleCommand += ConsoleCommand.Engine_ConsoleCommand;
			try
			{
				// A fresh mode (gamemode keeps a running mode of the same kind, maybe an earlier test's).
				global::BelroTo.Mod.BelroTo.Game = null;
				engine.Console("gamemode " + mode);
				if (map != null) Host(map, props);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>`host MAP` on a blank placeholder map holding the named marker props: the battle starts.</summary>
		public void Host(string map, params string[] props)
		{
			BlankMap(map, props);
			_engine.Console("host " + map);
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++) _engine.Frame();
		}

		public void Dispose()
		{
			Engine.ConsoleCommand -= ConsoleCommand.Engine_ConsoleCommand;
			BattleEvent.CleanBattleEnd();
			BattleEvent.ResetBattleState();
			BelroTo.Sdk.Internals.Network.Network.Stop();
			World.Clear();
			global::BelroTo.Mod.BelroTo.Game = _game;
			ManualConfig.MyConfig = _config;
			EngineFixture.Configure();
			Environment.CurrentDirectory = _cwd;
		}

		static void BlankMap(string name, string[] props)
		{
			string file = Path.Combine("Mods", "BelroTo", "Maps", name + ".fxmap");
			Directory.CreateDirectory(Path.ChangeExtension(file, null));
			var map = new MapFile();
			map.LoadBlank();
			for (int i = 0; i < props.Length; i++)
			{
				var prop = new MapProp
				{
					Blueprint = Assets.Get<Blueprint>("/mod/x-misc/" + props[i]).Guid,
					Transform = Transform.Identity.TranslateX(20f * (i + 1)),
				};
				// A prop with metadata is spawned on its own (the stand-in's asset folders list no markers).
				prop.Metadata["name"] = props[i];
				map.Props.Add(prop);
			}
			map.Save(file);
		}

		static void CopyTree(string from, string to)
		{
			if (!Directory.Exists(from)) return;
			foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(to, file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
		}
	}
}

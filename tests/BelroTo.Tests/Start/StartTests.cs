using System;
using System.IO;
using System.Runtime.CompilerServices;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests
{
	[Collection("Engine")]
	public class StartTests
	{
		readonly EngineFixture _engine;

		public StartTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void ConfigFilesAreWrittenWithDefaultsAndReadBack()
		{
			string[] files = { "myConfig.cfg", "keyBindings.json", "voiceCommandsKeyBindings.json", "emoteCommandsKeyBindings.json" };
			foreach (var file in files) File.Delete(Path.Combine(EngineFixture.UserDirectory, file));

			// Init's first steps, in its order.
			ManualConfig.LoadConfig();
			MappedInputConfig.LoadConfig();
			VoiceCommandsInputConfig.LoadConfig();
			EmoteCommandInputConfig.LoadConfig();
			foreach (var file in files) Assert.True(File.Exists(Path.Combine(EngineFixture.UserDirectory, file)), file);
			Assert.False(ManualConfig.MyConfig.DisableChat);

			string config = Path.Combine(EngineFixture.UserDirectory, "myConfig.cfg");
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"DisableChat\": false", "\"DisableChat\": true"));
			ManualConfig.LoadConfig();
			Assert.True(ManualConfig.MyConfig.DisableChat);
		}

		[Fact]
		public void TypedGamemodeLineSwitchesTheGamemode()
		{
			// Init's steps before the console: config and sounds (a gamemode starts its ambience). The
			// sound data is read from Mods/BelroTo/Data under the current directory: the repository's.
			string cwd = Environment.CurrentDirectory, data = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Run", "Mods", "BelroTo", "Data", "Sounds");
			Directory.CreateDirectory(data);
			foreach (var file in Directory.GetFiles(Path.Combine(Repository(), "003_BelroToMod", "Data", "Sounds")))
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)), true);
			ManualConfig.LoadConfig();
			Environment.CurrentDirectory = Path.Combine(data, "..", "..", "..", "..");
			Engine.ConsoleCommand += ConsoleCommand.Engine_ConsoleCommand;
			try
			{
				SoundSystem.Initialize();
				_engine.Console("gamemode development");
			}
			finally { Engine.ConsoleCommand -= ConsoleCommand.Engine_ConsoleCommand; Environment.CurrentDirectory = cwd; }
			Assert.Equal("Development", Gamemode.GetGamemode());
			Assert.Equal("development", ManualConfig.MyConfig.Gamemode);
		}

		static string Repository([CallerFilePath] string path = null) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", ".."));
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BelroTo.Mod;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json.Linq;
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
			// With the files gone, each LoadConfig takes its missing-file path, and the check
			// below shows each one wrote its file with defaults.
			foreach (var file in files) File.Delete(Path.Combine(EngineFixture.UserDirectory, file));

			// Init's first steps, in its order.
			ManualConfig.LoadConfig();
			MappedInputConfig.LoadConfig();
			VoiceCommandsInputConfig.LoadConfig();
			EmoteCommandInputConfig.LoadConfig();
			// The file name is the failure message, so a failure names the missing file.
			foreach (var file in files) Assert.True(File.Exists(Path.Combine(EngineFixture.UserDirectory, file)), file);
			Assert.False(ManualConfig.MyConfig.DisableChat);

			string config = Path.Combine(EngineFixture.UserDirectory, "myConfig.cfg");
			// The Replace matches the pair as the saved file spells it (key, colon, space, value).
			// The reload then shows that LoadConfig takes its value from the file.
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"DisableChat\": false", "\"DisableChat\": true"));
			ManualConfig.LoadConfig();
			Assert.True(ManualConfig.MyConfig.DisableChat);
			// Back to false on disk, so later tests start from the default.
			ManualConfig.MyConfig.DisableChat = false;
			ManualConfig.SaveConfig();
		}

		[Fact]
		public void GameSettingsCheckboxAndApplySaveTheSetting()
		{
			ManualConfig.LoadConfig();
			bool stored = ManualConfig.MyConfig.DisableChat;
			// Starting from false both in memory and in the file makes one click turn the setting
			// on.
			ManualConfig.MyConfig.DisableChat = false;
			ManualConfig.SaveConfig();
			try
			{
				// Options -> Game: the screen as the main menu builds it; its first row is "Disable in-game chat".
				var screen = new GameSettingsScreen(My.MainMenu);
				// Descendants yields each child before the child's own children, so First is the
				// topmost checkbox in that order.
				Click(Descendants(screen).OfType<CheckBox>().First());
				Assert.True(ManualConfig.MyConfig.DisableChat);
				// The click changes only the in-memory config; the file still holds false until
				// Apply saves it.
				Assert.False((bool)Setting("DisableChat"));

				Click((Control)typeof(BaseOptionsScreen).GetField("_apply", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen));
				Assert.True((bool)Setting("DisableChat"));
			}
			finally
			{
				ManualConfig.MyConfig.DisableChat = stored;
				ManualConfig.SaveConfig();
			}
		}

		[Fact]
		public void OptionsBackAndApplyStandFiftyFromTheTop()
		{
			// Options -> Game as the main menu shows it (docked in the screen with its margins): Back and Apply are at
			// Position y 50, anchored to the top, so their tops stand 50 below the screen's top (the engine counts y up).
			var gui = new GuiManager(World.Window, true);
			var screen = new GameSettingsScreen(My.MainMenu) { Visible = true };
			gui.Children.Add(screen);
			try
			{
				// One frame lays out the docked screen, so ScreenPosition and Height hold their
				// computed values.
				_engine.Frame();
				foreach (var name in new[] { "_back", "_apply" })
				{
					var button = (Control)typeof(BaseOptionsScreen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
					// With y counting up, a control's top is ScreenPosition.Y plus Height. For a
					// screen at Y 20 with Height 1000, whose top is at 1020, each button's top
					// must be at 970.
					Assert.Equal(screen.ControlContainer.ScreenPosition.Y + screen.Height - 50, button.ControlContainer.ScreenPosition.Y + button.Height);
				}
			}
			finally
			{
				gui.Children.Remove(screen);
			}
		}

		[Fact]
		public void EmoteBindingsApplySavesTheEmoteKeys()
		{
			EmoteCommandInputConfig.LoadConfig();
			var stored = EmoteCommandInputConfig.Bindings[EmoteCommandsAction.Wave];
			try
			{
				// Options -> Emote bindings: Wave bound to F6 (as the screen's key capture stores it), then Apply.
				var screen = new EmoteCommandsBindings(My.MainMenu);
				// Written straight into the static bindings, the same place the screen's key
				// capture puts a new key.
				EmoteCommandInputConfig.Bindings[EmoteCommandsAction.Wave] = KeyCode.F6;
				Click((Control)typeof(BaseOptionsScreen).GetField("_apply", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen));
				// The JSON holds the key as its integer value under the action's name, so both
				// sides are compared as ints.
				Assert.Equal((int)KeyCode.F6, (int)JObject.Parse(File.ReadAllText(Path.Combine(EngineFixture.UserDirectory, "emoteCommandsKeyBindings.json")))["Wave"]);
			}
			finally
			{
				EmoteCommandInputConfig.Bindings[EmoteCommandsAction.Wave] = stored;
				EmoteCommandInputConfig.SaveConfig();
			}
		}

		/// <summary>
		/// OnClick isn't public, so reflection calls it the way a real click would, without going
		/// through the input.
		/// </summary>
		static void Click(Control control) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);

		static IEnumerable<Control> Descendants(Control control) => control.Children.SelectMany(c => new[] { c }.Concat(Descendants(c)));

		/// <summary>
		/// Reads the value saved in myConfig.cfg, not the in-memory config.
		/// </summary>
		static JToken Setting(string name) => JObject.Parse(File.ReadAllText(Path.Combine(EngineFixture.UserDirectory, "myConfig.cfg")))[name];

		[Fact]
		public void StartShowsTheMainMenuAndItsExitEndsTheProgram()
		{
			// The engine's start (the stand-in's launcher): Init, the main-menu map's frames, then the menu
			// strip's Exit (Play, Options, Credits, Exit from the top; the screen is 1920x1080, y up).
			string run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Launch");
			// Removing User makes this a first start, so the log files found afterwards were made
			// by this run.
			if (Directory.Exists(Path.Combine(run, "User"))) Directory.Delete(Path.Combine(run, "User"), true);
			// The lines go to stdin in order. The lines starting with "!" drive the launcher with
			// a wait, a click at x 340, y 560, then another wait.
			var (code, output) = Launch(run, "!wait 200", "!click 340 560", "!wait 60");

			Assert.Equal(0, code);
			Assert.Contains("[Message] Switching gamemode to MainMenu", output);
			// Trim drops trailing whitespace, so EndsWith checks the last printed line.
			Assert.EndsWith("[Engine] exit", output.Trim());
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(run, "User", "Logs"), "epic_client_*"));
		}

		[Fact]
		public void TypedExitEndsTheProgram()
		{
			// The lines after "exit" are still written; output that still ends with the exit line
			// shows none of them ran.
			var (code, output) = Launch(Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Launch"), "exit", "!wait 600", "gm");

			Assert.Equal(0, code);
			Assert.EndsWith("[Engine] exit", output.Trim());
		}

		[Fact]
		public void HiddenWindowClientStartsToTheMainMenu()
		{
			// The leading space matters because Launch appends args right after the --bin
			// argument's closing quote.
			var (code, output) = Launch(Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Launch"), " -- --hidden", new[] { "!wait 5", "exit" });

			Assert.Equal(0, code);
			Assert.Contains("[Message] Switching gamemode to MainMenu", output);
			Assert.EndsWith("[Engine] exit", output.Trim());
		}

		internal static (int, string) Launch(string run, params string[] lines) => Launch(run, "", lines);

		/// <summary>Runs the built launcher with the mod built beside the tests, the lines on its stdin.</summary>
		internal static (int, string) Launch(string run, string args, string[] lines)
		{
			string launcher = null;
			// Walks up from the tests' output folder and checks two launcher locations in each
			// folder, so the nearest build is found first.
			for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null && launcher == null; dir = dir.Parent)
				foreach (var candidate in new[] { Path.Combine(dir.FullName, "Launcher", "debug", "Launcher.exe"), Path.Combine(dir.FullName, "stubs", "engine", "bin", "Launcher.exe") })
					if (launcher == null && File.Exists(candidate)) launcher = candidate;
			// If no build is found, it falls back to the repository's stub path.
			launcher = launcher ?? Path.Combine(EngineFixture.Repository(), "stubs", "engine", "bin", "Launcher.exe");
			var process = new Process
			{
				StartInfo = new ProcessStartInfo("mono", $"\"{launcher}\" --run \"{run}\" --bin \"{AppDomain.CurrentDomain.BaseDirectory}\"{args}")
				{
					UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = EngineFixture.Repository()
				}
			};
			process.Start();
			foreach (var line in lines) process.StandardInput.WriteLine(line);
			// Closing stdin tells the child there are no more lines.
			process.StandardInput.Close();
			// ReadToEnd returns once the child closes stdout. Reading before waiting keeps the
			// child from blocking on a full pipe.
			string output = process.StandardOutput.ReadToEnd();
			// A child still running after 30 seconds is killed, and its exit code is read
			// afterwards.
			if (!process.WaitForExit(30000)) process.Kill();
			return (process.ExitCode, output);
		}
	}
}

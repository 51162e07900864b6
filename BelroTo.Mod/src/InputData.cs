/*
 * Maps emote actions to key codes and answers key queries for those actions.
 * EmoteCommandInputHandler looks each action up in EmoteCommandInputConfig.Bindings and passes the
 * KeyCode it finds to InputHandler. An action with no binding returns false. The bindings are
 * stored as JSON in the user data folder. LoadConfig or ResetDefault must run before any query,
 * because Bindings is null until one of them assigns it and every lookup would throw.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal static class EmoteCommandInputHandler
	{
		public static bool KeyClicked(EmoteCommandsAction key, bool ignoreLockedInput = false)
		{
			if (EmoteCommandInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyClicked(keyCode, ignoreLockedInput);

			return false;
		}

		public static bool KeyDown(EmoteCommandsAction key, bool ignoreLockedInput = false)
		{
			if (EmoteCommandInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyDown(keyCode, ignoreLockedInput);

			return false;
		}

		public static bool KeyRaised(EmoteCommandsAction key, bool ignoreLockedInput = false)
		{
			if (EmoteCommandInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyRaised(keyCode, ignoreLockedInput);

			return false;
		}

		/// <summary>
		/// Checks the actions in order and returns true at the first bound one that was clicked.
		/// Unbound actions are skipped, and an empty array gives false.
		/// </summary>
		public static bool AnyKeyClicked(bool ignoreLockedInput = false, params EmoteCommandsAction[] keys)
		{
			foreach (EmoteCommandsAction key in keys)
			{
				if (EmoteCommandInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
					if (InputHandler.KeyClicked(keyCode, ignoreLockedInput))
						return true;
			}
			return false;
		}

		public static bool AnyKeyDown(bool ignoreLockedInput = false, params EmoteCommandsAction[] keys)
		{
			foreach (EmoteCommandsAction key in keys)
			{
				if (EmoteCommandInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
					if (InputHandler.KeyDown(keyCode, ignoreLockedInput))
						return true;
			}
			return false;
		}
	}

	internal static class EmoteCommandInputConfig
	{
		/// <summary>
		/// Only LoadConfig or ResetDefault fills this. Code may change it afterwards and then call
		/// SaveConfig to keep the change.
		/// </summary>
		public static Dictionary<EmoteCommandsAction, KeyCode> Bindings;

		private static Dictionary<EmoteCommandsAction, KeyCode> DefaultBindings = new Dictionary<EmoteCommandsAction, KeyCode>()
		{
			{ EmoteCommandsAction.Bow, KeyCode.Key1 },
			{ EmoteCommandsAction.Clap, KeyCode.Key2 },
			{ EmoteCommandsAction.Wave, KeyCode.Key3 },
			{ EmoteCommandsAction.Salute, KeyCode.Key6 },
			{ EmoteCommandsAction.Stop, KeyCode.Key7 },
			{ EmoteCommandsAction.No, KeyCode.Key4 },
			{ EmoteCommandsAction.OnMe, KeyCode.Key5 },

			{ EmoteCommandsAction.Shortcut_Key, KeyCode.KeyRightControl },
			{ EmoteCommandsAction.Open_Emotes_Menu, KeyCode.KeyB },
		};

		/// <summary>
		/// Seven actions: the emotes that have a default number key. Shortcut_Key and
		/// Open_Emotes_Menu are left out.
		/// </summary>
		public static List<EmoteCommandsAction> FastCommands = new List<EmoteCommandsAction>()
		{
			EmoteCommandsAction.Bow,
			EmoteCommandsAction.Clap,
			EmoteCommandsAction.Wave,
			EmoteCommandsAction.No,
			EmoteCommandsAction.OnMe,
			EmoteCommandsAction.Salute,
			EmoteCommandsAction.Stop
		};

		public static void LoadConfig()
		{
			string path = BelroTo.GetUserDataPath("emoteCommandsKeyBindings.json");
			// With no file yet, the defaults are written out, so the next load finds a file.
			if (!File.Exists(path))
			{
				ResetDefault();
				return;
			}

			JObject config = JObject.Parse(File.ReadAllText(path));
			Bindings = new Dictionary<EmoteCommandsAction, KeyCode>();
			foreach (var pair in config)
			{
				// JSON names that match no action are dropped. Each value must be an integer, or
				// Value<int> throws.
				if (Enum.TryParse(pair.Key, out EmoteCommandsAction mappedKey))
				{
					Bindings.Add(mappedKey, (KeyCode)pair.Value.Value<int>());
				}
			}
			// Any action missing from the file takes its default. An action with no default stays
			// unbound. These filled-in defaults stay in memory only and are not saved here.
			foreach (var val in Enum.GetValues(typeof(EmoteCommandsAction)).Cast<EmoteCommandsAction>())
			{
				if (!Bindings.ContainsKey(val))
				{
					if (DefaultBindings.TryGetValue(val, out KeyCode defaultKey))
						Bindings[val] = defaultKey;
				}
			}
		}

		public static void SaveConfig()
		{
			// Newtonsoft writes the enum keys by name and the KeyCode values as integers, which is
			// the form LoadConfig reads back.
			File.WriteAllText(BelroTo.GetUserDataPath("emoteCommandsKeyBindings.json"), JsonConvert.SerializeObject(Bindings, Formatting.Indented));
		}

		public static void ResetDefault()
		{
			// A copy of the defaults, so changing Bindings afterwards leaves DefaultBindings as it
			// is.
			Bindings = new Dictionary<EmoteCommandsAction, KeyCode>(DefaultBindings);
			SaveConfig();
		}
	}
}

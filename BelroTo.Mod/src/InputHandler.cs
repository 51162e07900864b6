/*
 * Keeps the general key bindings and answers key queries by action. MappedInputHandler resolves
 * each MappedInputKey through MappedInputConfig.Bindings and hands the KeyCode to InputHandler, so
 * an unbound action always reads as not pressed. MappedInputConfig loads the bindings from
 * keyBindings.json and fills gaps from its defaults. When that file is absent, it writes the
 * defaults out instead. LoadConfig or ResetDefault has to run before any query, since Bindings is
 * null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal static class MappedInputHandler
	{
		public static bool KeyClicked(MappedInputKey key, bool ignoreLockedInput = false)
		{
			if (MappedInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyClicked(keyCode, ignoreLockedInput);

			return false;
		}

		public static bool KeyDown(MappedInputKey key, bool ignoreLockedInput = false)
		{
			if (MappedInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyDown(keyCode, ignoreLockedInput);

			return false;
		}

		public static bool KeyRaised(MappedInputKey key, bool ignoreLockedInput = false)
		{
			if (MappedInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyRaised(keyCode, ignoreLockedInput);

			return false;
		}

		/// <summary>
		/// Stops at the first bound action that was clicked, so later actions are not queried.
		/// Unbound actions are skipped, and an empty array returns false.
		/// </summary>
		public static bool AnyKeyClicked(bool ignoreLockedInput = false, params MappedInputKey[] keys)
		{
			foreach (MappedInputKey key in keys)
			{
				if (MappedInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
					if (InputHandler.KeyClicked(keyCode, ignoreLockedInput))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Same short-circuit as AnyKeyClicked, but true as soon as one bound action's key is held
		/// down.
		/// </summary>
		public static bool AnyKeyDown(bool ignoreLockedInput = false, params MappedInputKey[] keys)
		{
			foreach (MappedInputKey key in keys)
			{
				if (MappedInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
					if (InputHandler.KeyDown(keyCode, ignoreLockedInput))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Movement, the two mouse actions, Kick and Bash. AnyActionKeyClicked checks only these.
		/// </summary>
		private static MappedInputKey[] ActionKeys = new MappedInputKey[]
		{
			MappedInputKey.Move_Forward,
			MappedInputKey.Move_Back,
			MappedInputKey.Move_Left,
			MappedInputKey.Move_Right,
			MappedInputKey.Primary_Action,
			MappedInputKey.Secondary_Action,
			MappedInputKey.Kick,
			MappedInputKey.Bash
		};

		public static bool AnyActionKeyClicked(bool ignoreLockedInput = false)
		{
			// Returns false while input is locked or the window is not on top, even when
			// ignoreLockedInput is true. The flag only reaches the per-key checks after this test
			// passes.
			if (InputHandler.InputLocked || !World.Window.OnTop)
				return false;

			return AnyKeyClicked(ignoreLockedInput, ActionKeys);
		}
	}

	internal static class MappedInputConfig
	{
		public static Dictionary<MappedInputKey, KeyCode> Bindings;
		/// <summary>
		/// Used whole by ResetDefault and per action by LoadConfig for actions the file omits. The
		/// arrow types share the number keys 1 to 4 that the emote defaults also use.
		/// </summary>
		private static Dictionary<MappedInputKey, KeyCode> DefaultBindings = new Dictionary<MappedInputKey, KeyCode>()
		{
			{ MappedInputKey.Move_Forward, KeyCode.KeyW },
			{ MappedInputKey.Move_Back, KeyCode.KeyS },
			{ MappedInputKey.Move_Right, KeyCode.KeyD },
			{ MappedInputKey.Move_Left, KeyCode.KeyA },

			{ MappedInputKey.Jump, KeyCode.Space },
			{ MappedInputKey.Walk, KeyCode.Slash },
			{ MappedInputKey.Free_Camera, KeyCode.MouseMiddleButton },
			{ MappedInputKey.Stance_Lock, KeyCode.KeyLeftControl },
			{ MappedInputKey.Primary_Action, KeyCode.MouseLeftButton },
			{ MappedInputKey.Secondary_Action, KeyCode.MouseRightButton },

			{ MappedInputKey.Scoreboard, KeyCode.Tab },
			{ MappedInputKey.Sprint, KeyCode.KeyShiftLeft },
			{ MappedInputKey.Bash, KeyCode.KeyQ },
			{ MappedInputKey.Kick, KeyCode.KeyE },

			{ MappedInputKey.Global_Chat, KeyCode.KeyReturn },
			{ MappedInputKey.Team_Chat, KeyCode.KeyT },
			{ MappedInputKey.Yell, KeyCode.KeyY },
			{ MappedInputKey.Auto_Run, KeyCode.KeyZ },
			{ MappedInputKey.Map, KeyCode.KeyM },

			{ MappedInputKey.Arrow_Type_1, KeyCode.Key1 },
			{ MappedInputKey.Arrow_Type_2, KeyCode.Key2 },
			{ MappedInputKey.Arrow_Type_3, KeyCode.Key3 },
			{ MappedInputKey.Arrow_Type_4, KeyCode.Key4 },

			{ MappedInputKey.Interact, KeyCode.KeyF },
			{ MappedInputKey.Call_To_Action, KeyCode.KeyG },
			{ MappedInputKey.Expand_Quests, KeyCode.KeyLeftAlt },
			{ MappedInputKey.Expand_Kill_Feed, KeyCode.KeyL },
			{ MappedInputKey.Reveal_Flags, KeyCode.KeyH },
		};

		public static void LoadConfig()
		{
			string path = BelroTo.GetUserDataPath("keyBindings.json");
			if (!File.Exists(path))
			{
				ResetDefault();
				return;
			}

			JObject config = JObject.Parse(File.ReadAllText(path));
			Bindings = new Dictionary<MappedInputKey, KeyCode>();
			foreach (var pair in config)
			{
				// Names that match no MappedInputKey are dropped. Values must be integers, or
				// Value<int> throws.
				if (Enum.TryParse(pair.Key, out MappedInputKey mappedKey))
				{
					Bindings.Add(mappedKey, (KeyCode)pair.Value.Value<int>());
				}
			}
			// Each action the file leaves out takes its default if it has one. The result stays in
			// memory until SaveConfig runs.
			foreach (var val in Enum.GetValues(typeof(MappedInputKey)).Cast<MappedInputKey>())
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
			File.WriteAllText(BelroTo.GetUserDataPath("keyBindings.json"), JsonConvert.SerializeObject(Bindings, Formatting.Indented));
		}

		public static void ResetDefault()
		{
			// Bindings is set to a copy of the defaults dictionary, so later changes to Bindings
			// leave the defaults as they are.
			Bindings = new Dictionary<MappedInputKey, KeyCode>(DefaultBindings);
			SaveConfig();
		}

		/// <summary>
		/// For an unbound key, TryGetValue sets result to default(KeyCode), so that value is
		/// returned rather than KeyNumLock.
		/// </summary>
		public static KeyCode GetMappedKeyCode(MappedInputKey key)
		{
			KeyCode result = KeyCode.KeyNumLock;
			Bindings.TryGetValue(key, out result);
			return result;
		}
	}
}

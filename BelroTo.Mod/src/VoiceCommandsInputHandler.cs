/*
 * Answers key queries for voice command actions. Each method looks the action up in
 * VoiceCommandsInputConfig.Bindings and passes the KeyCode to InputHandler. An action with no
 * binding returns false without reaching InputHandler.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal static class VoiceCommandsInputHandler
	{
		public static bool KeyClicked(VoiceCommandsAction key, bool ignoreLockedInput = false)
		{
			if (VoiceCommandsInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyClicked(keyCode, ignoreLockedInput);

			return false;
		}

		public static bool KeyDown(VoiceCommandsAction key, bool ignoreLockedInput = false)
		{
			if (VoiceCommandsInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyDown(keyCode, ignoreLockedInput);

			return false;
		}

		public static bool KeyRaised(VoiceCommandsAction key, bool ignoreLockedInput = false)
		{
			if (VoiceCommandsInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
				return InputHandler.KeyRaised(keyCode, ignoreLockedInput);

			return false;
		}

		/// <summary>
		/// Walks the actions in order and stops at the first bound one that was clicked, so later
		/// actions are not queried. An empty array returns false.
		/// </summary>
		public static bool AnyKeyClicked(bool ignoreLockedInput = false, params VoiceCommandsAction[] keys)
		{
			foreach (VoiceCommandsAction key in keys)
			{
				if (VoiceCommandsInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
					if (InputHandler.KeyClicked(keyCode, ignoreLockedInput))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Like AnyKeyClicked, but true when any bound action's key is held down.
		/// </summary>
		public static bool AnyKeyDown(bool ignoreLockedInput = false, params VoiceCommandsAction[] keys)
		{
			foreach (VoiceCommandsAction key in keys)
			{
				if (VoiceCommandsInputConfig.Bindings.TryGetValue(key, out KeyCode keyCode))
					if (InputHandler.KeyDown(keyCode, ignoreLockedInput))
						return true;
			}
			return false;
		}
	}
}

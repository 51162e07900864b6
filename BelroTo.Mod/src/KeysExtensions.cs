/*
 * Turns action and key enum values into display text. Actions swap underscores for spaces, so
 * Move_Forward becomes "Move Forward". Keys use fixed text for the mouse buttons and Alt keys;
 * otherwise every "Key" is removed, so KeyW becomes "W" and Key1 becomes "1".
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal static class KeysExtensions
	{
		public static string PrettyName(this MappedInputKey key)
		{
			return key.ToString().Replace('_', ' ');
		}
		public static string PrettyName(this KeyCode key)
		{
			if (key == KeyCode.MouseLeftButton)
				return "Left mouse button";
			if (key == KeyCode.MouseMiddleButton)
				return "Middle mouse button";
			if (key == KeyCode.MouseRightButton)
				return "Right mouse button";
			if (key == KeyCode.KeyLeftAlt)
				return "Left-Alt";
			if (key == KeyCode.KeyRightAlt)
				return "Right-Alt";

			return key.ToString().Replace("Key", "");
		}
		
		public static string PrettyName(this VoiceCommandsAction key)
		{
			return key.ToString().Replace('_', ' ');
		}
		public static string PrettyName(this EmoteCommandsAction key)
		{
			return key.ToString().Replace('_', ' ');
		}
	}
}

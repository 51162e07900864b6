using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// The running game instance: on-screen messages, build information, user directory and the
	/// frame events raised by the engine.
	/// </summary>
	public static class Game
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Message(string text, uint color);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_IsDedicatedServer();

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern string INTL_GetUserDirectoryPath();

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern string INTL_GetReleaseVersion();

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern BuildType INTL_GetBuildType();

		public static event FrameEventHandler FrameStarted;
		public static event FrameEventHandler FrameEnded;
		public static event VoidEventHandler Exiting;

		private static void OnFrameStarted(float time)
		{
			FrameStarted?.Invoke(time);
		}

		private static void OnFrameEnded(float time)
		{
			FrameEnded?.Invoke(time);
		}

		private static void OnExiting()
		{
			Exiting?.Invoke();
		}

		/// <summary>
		/// Shows a line of text on screen (and in the console); color is 0xAARRGGBB.
		/// </summary>
		public static void Message(string text, uint color = 0xFFFFFFFF)
		{
			INTL_Message(text, color);
		}

		/// <summary>
		/// Shows the value's text (its ToString).
		/// </summary>
		public static void Message(object value, uint color = 0xFFFFFFFF)
		{
			Message(value?.ToString(), color);
		}

		public static bool IsDedicatedServer => INTL_IsDedicatedServer();

		public static string UserDirectoryPath => INTL_GetUserDirectoryPath();

		public static string ReleaseVersion => INTL_GetReleaseVersion();

		public static BuildType BuildType => INTL_GetBuildType();
	}
}

using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// This class provides access to utility and state properties of the game engine.
	/// </summary>
	public static class Engine
	{
		public static event UnhandledExceptionEventHandler UnhandledException;
		public static event ConsoleCommandEventHandler ConsoleCommand;
		public static event ConsoleAutocompleteEventHandler ConsoleAutocomplete;
		
		static Engine()
		{
			// The static constructor enables profiling for this assembly before any Engine member
			// is first used.
			Profiling.SetEnabled(Assembly.GetExecutingAssembly(), true);
		}
		
		/// <summary>
		/// Handlers set handled through ref. With no subscriber this returns false, meaning the
		/// exception stays unhandled.
		/// </summary>
		static bool OnUnhandledException(Exception e)
		{
			bool handled = false;
			// Copying to a local keeps a concurrent unsubscribe from nulling the event between the
			// check and the call.
			var handler = UnhandledException;
			if (handler != null)
				handler(e, ref handled);
			return handled;
		}

		static void OnConsoleCommand(string text)
		{
			var handler = ConsoleCommand;
			if (handler != null)
				handler(text);
		}

		/// <summary>
		/// Handlers may rewrite text through ref. In a multicast, each handler sees the previous
		/// one's result. With no handler, the input is returned unchanged.
		/// </summary>
		static string OnConsoleAutocomplete(string text)
		{
			var handler = ConsoleAutocomplete;
			if (handler != null)
				handler(ref text);
			return text;
		}


		/// <summary>
		/// Writes a line of text to the log with a given type and the current time.
		/// </summary>
		/// <param name="type">The type of the log entry.</param>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">Objects to format.</param>
		public static void Log(LogType type, string format, params object[] args)
		{
			// Formatting happens here, so literal braces in format must be doubled or
			// string.Format throws.
			INTL_Log(type, string.Format(format, args));
		}

		/// <summary>
		/// Triggers a fatal exception that can be caught by a handler registered to
		/// <see cref="Engine.UnhandledException"/>.
		/// </summary>
		/// <param name="name">The name of the exception type.</param>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">Objects to format.</param>
		public static void Fatal(string name, string format, params object[] args)
		{
			// The message is formatted before crossing into the engine, under the same brace rules
			// as Log.
			INTL_Fatal(name, string.Format(format, args));
		}

		/// <summary>
		/// Writes a line of developer text to the log; the text is not formatted.
		/// </summary>
		public static void Debug(string text)
		{
			INTL_Log(LogType.Dev, text);
		}

		/// <summary>
		/// Abort execution at the current position as quickly as possible with a
		/// consistent state.
		/// </summary>
		public static void Exit()
		{
			INTL_Exit();
		}

		/// <summary>
		/// Get the game's entire command line or a specific value for a given key.
		/// </summary>
		/// <param name="key">The key (including the leading '-') to retrieve. If null, the whole command line will be retrieved.</param>
		/// <returns>The value for the given key, or <see langword="null"/> if either no command line was given or the
		/// key not found.</returns>
		public static string GetCommandLine(string key = null)
		{
			return INTL_GetCommandLine(key);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Log(LogType type, string text);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Fatal(string name, string text);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Exit();
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern double INTL_GetAppTime();
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern string INTL_GetCommandLine(string key);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern string INTL_GetSteamName();
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern ulong INTL_GetSteamId();
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern double INTL_GetLogicPerformance();
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern double INTL_GetRenderPerformance();

		/// <summary>
		/// Gets the current application time timer.
		/// </summary>
		public static double Time { get { return INTL_GetAppTime(); } }

		/// <summary>
		/// Gets the user name of the currently logged in Steam client, or a default value if
		/// not running with Steam.
		/// </summary>
		public static string SteamName { get { return INTL_GetSteamName(); } }

		/// <summary>
		/// Gets the ID of the currently logged in Steam client, or a default ID if not running
		/// with Steam.
		/// </summary>
		public static ulong SteamId { get { return INTL_GetSteamId(); } }

		/// <summary>
		/// Gets the logic performance rating.
		/// </summary>
		public static double LogicPerformance { get { return INTL_GetLogicPerformance(); } }

		/// <summary>
		/// Gets the render performance rating.
		/// </summary>
		public static double RenderPerformance { get { return INTL_GetRenderPerformance(); } }

	}
}

// Binds the stand-in for the native game engine (stubs/engine, libenginestandin.so) into the test
// process, so tests can run INTL_-backed SDK code, and raises the engine's frames and console lines.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests
{
	public sealed class EngineFixture
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		[DllImport("enginestandin")] static extern void enginestandin_configure(int argc, string[] argv, string userDir, int dedicated, string version);
		[DllImport("enginestandin")] static extern int enginestandin_bind(string assemblyName);
		[DllImport("enginestandin")] static extern int enginestandin_objects(uint[] handles, int max);
		[DllImport("enginestandin")] static extern void enginestandin_frame(float dt);
		[DllImport("libdl.so.2")] static extern IntPtr dlopen(string path, int flags);

		static bool _bound;

		public EngineFixture() { Bind(); }

		public static string UserDirectory => Path.Combine(Path.GetTempPath(), "BelroTo.Tests.User");

		/// <summary>The repository's root (its data, maps and stand-ins).</summary>
		internal static string Repository([CallerFilePath] string path = null) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", ".."));

		// Runs when the test assembly loads: the calls must be bound before any method that uses
		// them is compiled, whichever test runs first. The runner may run a shadow copy of the
		// tests, so the library is loaded from the build folder before a call to it is compiled.
		[ModuleInitializer]
		internal static void Bind()
		{
			if (_bound) return;
			_bound = true;
			dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libenginestandin.so"), 2);
			BindLoaded();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void BindLoaded()
		{
			Configure();
			enginestandin_bind(typeof(ScriptingObject).Assembly.GetName().Name);
		}

		/// <summary>The engine's command line (what Engine.GetCommandLine reads) and its dedicated-server switch.</summary>
		public static void Configure(string[] commandLine = null, bool dedicated = false)
		{
			Directory.CreateDirectory(UserDirectory);
			commandLine = commandLine ?? new string[0];
			enginestandin_configure(commandLine.Length, commandLine, UserDirectory, dedicated ? 1 : 0, null);
		}

		/// <summary>One engine frame: Game and World frame starts, live widgets' frames, World and Game frame ends, then the animations' step.</summary>
		public void Frame(float dt = 1f / 60f)
		{
			Raise(typeof(Game), "OnFrameStarted", null, dt);
			Raise(typeof(World), "OnFrameStarted", null, dt);
			var handles = new uint[65536];
			int n = enginestandin_objects(handles, handles.Length);
			for (int i = 0; i < n; i++)
				if (GCHandle.FromIntPtr((IntPtr)handles[i]).Target is Widget widget)
					Raise(typeof(Widget), "OnFrame", widget, dt);
			Raise(typeof(World), "OnFrameEnded", null, dt);
			Raise(typeof(Game), "OnFrameEnded", null, dt);
			enginestandin_frame(dt);
		}

		/// <summary>A line typed on the engine's console.</summary>
		public void Console(string line) => Raise(typeof(Sdk.Internals.Engine), "OnConsoleCommand", null, line);

		static void Raise(Type type, string name, object target, params object[] args)
		{
			try { type.GetMethod(name, Any).Invoke(target, args); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}
	}

	[CollectionDefinition("Engine")]
	public sealed class EngineCollection : ICollectionFixture<EngineFixture> { }
}

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	sealed class ModuleInitializerAttribute : Attribute { }
}

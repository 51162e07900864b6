// Stands in for the native game engine's start and main loop: lays out the run folder, binds the
// SDK's INTL_ calls (libenginestandin.so), calls BelroTo.Mod.BelroTo.Init() by name, then runs
// frames at a fixed step and hands each stdin line to the console. It renders nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace BelroTo.EngineStandin
{
	static class Launcher
	{
		const string Usage = "usage: mono Launcher.exe [--run DIR] [--bin DIR]... [--dedicated] [--] [engine command line]\n"
			+ "stdin: console lines; '!key NAME' presses a key for one frame, '!click X Y' moves the pointer there and clicks, '!wait N' runs N frames.";
		const float Step = 1f / 60f;
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		[DllImport("enginestandin")] static extern void enginestandin_configure(int argc, string[] argv, string userDir, int dedicated, string version);
		[DllImport("enginestandin")] static extern int enginestandin_bind(string assemblyName);
		[DllImport("enginestandin")] static extern int enginestandin_objects(uint[] handles, int max);
		[DllImport("enginestandin")] static extern uint enginestandin_focus();
		[DllImport("enginestandin")] static extern uint enginestandin_parent(uint widget);
		[DllImport("enginestandin")] static extern uint enginestandin_hit(float x, float y, int topWindow, uint below);
		[DllImport("libc")] static extern void _exit(int status);
		[DllImport("enginestandin")] static extern void enginestandin_frame(float dt);
		[DllImport("enginestandin")] static extern void enginestandin_input(int npressed, int[] pressed, int nraised, int[] raised, float x, float y);

		static readonly uint[] _handles = new uint[65536];
		static Assembly _sdk;
		static Type _keyCode, _widget;
		static FieldInfo _keyDown;
		static MethodInfo _gameStarted, _gameEnded, _worldStarted, _worldEnded, _console, _unhandled, _widgetFrame;

		static int Main(string[] args)
		{
			string run = "run", here = Path.GetDirectoryName(typeof(Launcher).Assembly.Location);
			var bins = new List<string>();
			bool dedicated = false;
			int i = 0;
			for (; i < args.Length; i++)
			{
				if (args[i] == "--run" && i + 1 < args.Length) run = args[++i];
				else if (args[i] == "--bin" && i + 1 < args.Length) bins.Add(Path.GetFullPath(args[++i]));
				else if (args[i] == "--dedicated") dedicated = true;
				else if (args[i] == "--help") { Console.WriteLine(Usage); return 0; }
				else { if (args[i] == "--") i++; break; }
			}
			string[] engineArgs = args.Skip(i).ToArray();

			string root = Root(here) ?? Root(Environment.CurrentDirectory);
			if (root != null)
				foreach (var project in new[] { "BelroTo.Common", "BelroTo.Sdk", "BelroTo.Mod", "BelroTo.EpicClient" })
					foreach (var config in new[] { "Release", "Debug" })
						bins.Add(Path.Combine(root, project, "bin", config));

			// The run folder as the mod expects it: Mods/BelroTo/{Bin,Data,Maps} and a user directory.
			run = Path.GetFullPath(run);
			string mod = Path.Combine(run, "Mods", "BelroTo"), bin = Path.Combine(mod, "Bin"), user = Path.Combine(run, "User");
			foreach (var dir in new[] { bin, Path.Combine(mod, "Data"), Path.Combine(mod, "Maps"), user }) Directory.CreateDirectory(dir);
			foreach (var dir in bins.Where(Directory.Exists))
				foreach (var dll in Directory.GetFiles(dir, "*.dll")) CopyIfNewer(dll, Path.Combine(bin, Path.GetFileName(dll)));
			if (root != null)
			{
				CopyTree(Path.Combine(root, "BelroTo.Mod", "Data"), Path.Combine(mod, "Data"));
				CopyTree(Path.Combine(root, "BelroTo.Mod", "Maps"), Path.Combine(mod, "Maps"));
			}

			string sdkPath = Path.Combine(bin, "BelroTo.Sdk.dll"), modPath = Path.Combine(bin, "BelroTo.Mod.dll");
			if (!File.Exists(sdkPath)) return Fail("BelroTo.Sdk.dll not found (build it first, or give --bin DIR)");
			if (!File.Exists(modPath)) return Fail("BelroTo.Mod.dll not found (build it first, or give --bin DIR)");
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
			{
				string path = Path.Combine(bin, new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(path) ? Assembly.LoadFrom(path) : null;
			};

			// Bind before any code that calls an INTL_ method is compiled.
			_sdk = Assembly.LoadFrom(sdkPath);
			enginestandin_configure(engineArgs.Length, engineArgs, user, dedicated ? 1 : 0, null);
			if (enginestandin_bind("BelroTo.Sdk") < 0) return Fail("BelroTo.Sdk could not be bound");
			Environment.CurrentDirectory = run;
			_maps = root == null ? null : Path.Combine(root, "stubs", "engine", "maps.txt");
			return Run(Assembly.LoadFrom(modPath));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static int Run(Assembly mod)
		{
			Type game = _sdk.GetType("BelroTo.Sdk.Internals.Game"), world = _sdk.GetType("BelroTo.Sdk.Internals.World"),
				engine = _sdk.GetType("BelroTo.Sdk.Internals.Engine", true);
			_keyCode = _sdk.GetType("BelroTo.Sdk.Internals.KeyCode");
			_widget = _sdk.GetType("BelroTo.Sdk.Internals.Widget");
			_gameStarted = game?.GetMethod("OnFrameStarted", Any);
			_gameEnded = game?.GetMethod("OnFrameEnded", Any);
			_worldStarted = world?.GetMethod("OnFrameStarted", Any);
			_worldEnded = world?.GetMethod("OnFrameEnded", Any);
			_console = engine.GetMethod("OnConsoleCommand", Any);
			_unhandled = engine.GetMethod("OnUnhandledException", Any);
			_widgetFrame = _widget?.GetMethod("OnFrame", Any);
			_keyDown = _widget?.GetField("KeyDown", Any);

			// The main menu's map is not authored: a blank one, made and written by the mod's own map file,
			// and its folder (the mod writes the map's config.cfg there).
			// The barracks stands its character on the menu map's spawn_point prop (a blueprint the library holds).
			BlankMap(mod, "MainMenu_2017", 0, "/mod/x-misc/spawn_point");
			// The modes' maps likewise: stubs/engine/maps.txt names each (a line: NAME [terrain:SIZE] [blueprint path ...])
			// with the props the modes look up by name (their spawn points; none: a spawn_point).
			if (File.Exists(_maps ?? ""))
				foreach (var words in File.ReadAllLines(_maps).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0 && !w[0].StartsWith("#")))
				{
					string[] props = words.Skip(1).Where(w => !w.StartsWith("terrain:")).ToArray();
					float size = words.Where(w => w.StartsWith("terrain:")).Select(w => float.Parse(w.Substring(8))).FirstOrDefault();
					BlankMap(mod, words[0], size, props.Length > 0 ? props : new[] { "/mod/x-misc/spawn_point" });
				}
			Type entry = mod.GetType("BelroTo.Mod.BelroTo");
			MethodInfo init = entry?.GetMethod("Init", Any);
			if (init == null) return Fail("BelroTo.Mod.BelroTo.Init() not found in BelroTo.Mod.dll");
			Call(init, null);

			var lines = new BlockingCollection<string>();
			new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();

			var clock = Stopwatch.StartNew();
			long frame = 0;
			int wait = 0;
			int[] pressed = new int[0], raised = new int[0];
			uint keyTarget = 0;
			float mouseX = 0, mouseY = 0;
			var over = new List<object>();
			while (true)
			{
				// Input for this frame: a key or click lasts one frame and is released on the next.
				int[] released = pressed;
				pressed = new int[0];
				uint target = keyTarget;
				keyTarget = 0;
				string line = null;
				if (wait > 0) wait--;
				else if (lines.IsCompleted && released.Length == 0) break;
				else lines.TryTake(out line);
				string[] words = line != null && line.StartsWith("!") ? line.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : null;
				if (words != null && words.Length == 2 && words[0] == "key")
				{
					pressed = new[] { Key(words[1]) };
					keyTarget = enginestandin_focus();
					if (keyTarget == 0) keyTarget = enginestandin_hit(0, 0, 1, 0);
				}
				else if (words != null && words.Length == 3 && words[0] == "click")
				{
					mouseX = float.Parse(words[1]);
					mouseY = float.Parse(words[2]);
					pressed = new[] { Key("MouseLeft") };
					// A click passes through widgets none of whose holders listens to keys (a text shown over the
					// screen) to the widgets under them.
					uint top = keyTarget = enginestandin_hit(mouseX, mouseY, 0, 0);
					while (keyTarget != 0 && !Listens(keyTarget)) keyTarget = enginestandin_hit(mouseX, mouseY, 0, keyTarget);
					if (keyTarget == 0) keyTarget = top;
					over = Hover(over, keyTarget);
				}
				else if (words != null && words.Length == 2 && words[0] == "wait") wait = int.Parse(words[1]);
				else if (words != null) Console.WriteLine("[Launcher] unknown input line: " + line);
				enginestandin_input(pressed.Length, pressed, released.Length, released, mouseX, mouseY);
				foreach (int key in released) Raise(target, "OnKeyUp", key);
				foreach (int key in pressed) keyTarget = Raise(keyTarget, "OnKeyDown", key);
				if (line != null && words == null) Call(_console, null, line);

				Frame(Step);
				frame++;
				int sleep = (int)(frame * Step * 1000 - clock.ElapsedMilliseconds);
				if (sleep > 0) Thread.Sleep(sleep);
			}
			// As on Engine.Exit: the process ends at once, the mod's background threads still waiting.
			Call(game?.GetMethod("OnExiting", Any), null);
			Console.Out.Flush();
			_exit(0);
			return 0;
		}

		static string _maps;

		// A blank map made and written by the mod's own map file, its folder (the mod writes the map's config.cfg
		// there), and one prop per blueprint, the Nth at x = 20 * N; a terrain size (not 0) makes its terrain that wide
		// round the origin in place of the blank map's 1000. The stand-in answers a blueprint's GUID with the blueprint
		// once its path was looked up: each start looks them up.
		static void BlankMap(Assembly mod, string name, float size, params string[] blueprints)
		{
			string path = Path.Combine("Mods", "BelroTo", "Maps", name + ".fxmap");
			Directory.CreateDirectory(Path.ChangeExtension(path, null));
			Type transform = _sdk.GetType("BelroTo.Sdk.Internals.Transform"), vector = _sdk.GetType("BelroTo.Sdk.Internals.Vector3");
			MethodInfo get = _sdk.GetType("BelroTo.Sdk.Internals.Assets").GetMethod("Get", new[] { typeof(string) })
				.MakeGenericMethod(_sdk.GetType("BelroTo.Sdk.Internals.Blueprint"));
			object[] guids = blueprints.Select(b => { object bp = get.Invoke(null, new object[] { b }); return bp.GetType().GetProperty("Guid").GetValue(bp); }).ToArray();
			if (File.Exists(path)) return;
			object map = Activator.CreateInstance(mod.GetType("BelroTo.Mod.MapFile", true));
			Call(map.GetType().GetMethod("LoadBlank"), map);
			if (size != 0)
			{
				object terrain = map.GetType().GetProperty("Terrain").GetValue(map);
				terrain.GetType().GetProperty("Size").SetValue(terrain, size);
				terrain.GetType().GetProperty("Offset").SetValue(terrain, Activator.CreateInstance(_sdk.GetType("BelroTo.Sdk.Internals.Vector2"), -size / 2));
			}
			for (int i = 0; i < guids.Length; i++)
			{
				object prop = Activator.CreateInstance(mod.GetType("BelroTo.Mod.MapProp", true));
				prop.GetType().GetProperty("Blueprint").SetValue(prop, guids[i]);
				object place = transform.GetField("Identity").GetValue(null);
				place = transform.GetMethod("ReplaceTranslation", new[] { vector }).Invoke(place, new[] { Activator.CreateInstance(vector, 20f * i, 0f, 0f) });
				prop.GetType().GetProperty("Transform").SetValue(prop, place);
				((System.Collections.IList)map.GetType().GetProperty("Props").GetValue(map)).Add(prop);
			}
			Call(map.GetType().GetMethod("Save"), map, path);
		}

		static void Frame(float dt)
		{
			Call(_gameStarted, null, dt);
			Call(_worldStarted, null, dt);
			int n = enginestandin_objects(_handles, _handles.Length);
			for (int i = 0; i < n; i++)
			{
				object widget = Handle(_handles[i]);
				if (_widget != null && _widget.IsInstanceOfType(widget)) Call(_widgetFrame, widget, dt);
			}
			Call(_worldEnded, null, dt);
			Call(_gameEnded, null, dt);
			enginestandin_frame(dt);
		}

		// The pointer moved onto a widget: the widgets it left get MouseLeave, the widget and its holders MouseEnter.
		static List<object> Hover(List<object> was, uint widget)
		{
			var now = new List<object>();
			for (uint w = widget; w != 0; w = enginestandin_parent(w)) now.Add(Handle(w));
			foreach (object w in was.Except(now)) Call(_widget.GetMethod("OnMouseLeave", Any), w);
			foreach (object w in now.Except(was)) Call(_widget.GetMethod("OnMouseEnter", Any), w);
			return now;
		}

		// A key goes to the widget, then to its holders until one handles it; returns the one that did.
		static uint Raise(uint widget, string name, int key)
		{
			for (uint w = widget; w != 0; w = enginestandin_parent(w))
				if (Call(_widget.GetMethod(name, Any), Handle(w), Enum.ToObject(_keyCode, key)) is bool handled && handled) return w;
			return widget;
		}

		static bool Listens(uint widget)
		{
			for (uint w = widget; w != 0; w = enginestandin_parent(w))
				if (_keyDown.GetValue(Handle(w)) != null) return true;
			return false;
		}

		static int Key(string name) => Convert.ToInt32(Enum.Parse(_keyCode, name, true));

		static object Handle(uint handle) => handle == 0 ? null : GCHandle.FromIntPtr((IntPtr)handle).Target;

		// As the engine does: an exception out of managed code goes to Engine.OnUnhandledException,
		// and ends the program when no handler takes it.
		static object Call(MethodInfo method, object target, params object[] args)
		{
			if (method == null) return null;
			try { return method.Invoke(target, args); }
			catch (TargetInvocationException e)
			{
				if (_unhandled != null && (bool)_unhandled.Invoke(null, new object[] { e.InnerException })) return null;
				Console.WriteLine("[Fatal] unhandled exception: " + e.InnerException);
				Environment.Exit(1);
				return null;
			}
		}

		// The repository holding the launcher or the current directory: where the built assemblies are.
		static string Root(string dir)
		{
			while (dir != null && !File.Exists(Path.Combine(dir, "Directory.Build.props"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		static int Fail(string message)
		{
			Console.Error.WriteLine("Launcher: " + message);
			return 2;
		}

		static void CopyIfNewer(string from, string to)
		{
			if (!File.Exists(to) || File.GetLastWriteTimeUtc(from) > File.GetLastWriteTimeUtc(to)) File.Copy(from, to, true);
		}

		static void CopyTree(string from, string to)
		{
			if (!Directory.Exists(from)) return;
			foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(to, file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				CopyIfNewer(file, target);
			}
		}
	}
}

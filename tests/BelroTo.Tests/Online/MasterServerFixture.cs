// Starts the built master-server stand-in (stubs/MasterServer) under mono on a free loopback port,
// points the mod at it the way its own "--master" option does, and stops it at the end.
// Use as IClassFixture<MasterServerFixture> on a [Collection("Engine")] class, or make one per test
// (new MasterServerFixture(catalog), disposed at the test's end) for a stand-in with fresh state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using Xunit;

namespace BelroTo.Tests
{
	public class MasterServerFixture : IDisposable
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		readonly Process _process;
		readonly string _catalog;
		readonly List<string> _log = new List<string>();

		public string Address { get; }

		/// <summary>What the stand-in printed so far (one entry per line).</summary>
		public string Log { get { lock (_log) return string.Join("\n", _log); } }

		public MasterServerFixture() : this(null) { }

		/// <summary>catalog: the stand-in's --catalog (JSON shaped like the barracks' initial data: the
		/// catalogue and each new character's start), or null for the one built beside it.</summary>
		internal MasterServerFixture(string catalog)
		{
			string args = "";
			if (catalog != null)
			{
				_catalog = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.catalog." + Guid.NewGuid().ToString("N") + ".json");
				File.WriteAllText(_catalog, catalog);
				args = $" --catalog \"{_catalog}\"";
			}

			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Address = "http://127.0.0.1:" + port;

			var listening = new ManualResetEventSlim();
			_process = new Process
			{
				StartInfo = new ProcessStartInfo("mono", $"\"{Executable()}\" --port {port}{args}")
				{
					UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
				}
			};
			DataReceivedEventHandler read = (s, e) =>
			{
				if (e.Data == null) return;
				lock (_log) _log.Add(e.Data);
				if (e.Data.StartsWith("listening")) listening.Set();
			};
			_process.OutputDataReceived += read;
			_process.ErrorDataReceived += read;
			_process.EnableRaisingEvents = true;
			_process.Exited += (s, e) => listening.Set();
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			if (!listening.Wait(TimeSpan.FromSeconds(20)) || _process.HasExited)
			{
				Dispose();
				throw new InvalidOperationException("master-server stand-in did not start:\n" + Log);
			}
			PointModAt(Address);
		}

		/// <summary>The built stand-in: beside this test build (same artifacts folder) or in the repository's bin/Debug.</summary>
		static string Executable([CallerFilePath] string source = null)
		{
			for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
				foreach (var candidate in new[] { Path.Combine(dir.FullName, "MasterServer", "debug", "MasterServer.exe"),
					Path.Combine(dir.FullName, "stubs", "MasterServer", "bin", "Debug", "MasterServer.exe") })
					if (File.Exists(candidate)) return candidate;
			var repo = Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "stubs", "MasterServer", "bin", "Debug", "MasterServer.exe");
			if (File.Exists(repo)) return Path.GetFullPath(repo);
			throw new FileNotFoundException("build the master-server stand-in first (dotnet build BelroTo.sln)", "MasterServer.exe");
		}

		/// <summary>The first time, the engine's command line gets "--master ADDRESS" and the mod's master-server
		/// client is made as at a start with that option (its constructor reads it). The mod keeps that one client
		/// (the barracks' models hold it), so later it gets a new connection to the address, made as its
		/// constructor makes it. Sign-in is reset.</summary>
		public static void PointModAt(string address)
		{
			if (ManualConfig.MyConfig == null) ManualConfig.LoadConfig();
			if (typeof(My).GetField("_masterServer", Any).GetValue(null) == null)
			{
				EngineFixture.Configure(new[] { "--master", address });
				_ = My.MasterServer;
				EngineFixture.Configure();
			}
			else
			{
				ManualConfig.MyConfig.MasterAddress = address;
				// new HttpClient(new HttpClientHandler { UseProxy = false }) { BaseAddress, Timeout } (System.Net.Http, which
				// this project doesn't reference)
				var field = typeof(Mod.Utils.MasterServer).GetField("_httpClient", Any);
				var handler = Activator.CreateInstance(field.FieldType.Assembly.GetType("System.Net.Http.HttpClientHandler"));
				handler.GetType().GetProperty("UseProxy").SetValue(handler, false);
				var client = Activator.CreateInstance(field.FieldType, handler);
				field.FieldType.GetProperty("BaseAddress").SetValue(client, new Uri(address));
				field.FieldType.GetProperty("Timeout").SetValue(client, TimeSpan.FromSeconds(30));
				field.SetValue(My.MasterServer, client);
			}
			SetStatus(AuthenticationStatus.NotAuthenticated);
		}

		internal static void SetStatus(AuthenticationStatus status) =>
			typeof(AccountSystem).GetProperty(nameof(AccountSystem.AuthenticationStatus)).SetValue(AccountSystem.Instance, status);

		/// <summary>Signs in as the client does (AccountSystem.Authenticate with the Steam stand-in); the replies are
		/// handled at frame ends, so frames run until the status settles.</summary>
		internal static AuthenticationStatus SignIn(EngineFixture engine)
		{
			AccountSystem.Instance.Authenticate();
			Until(engine, () => !AccountSystem.Instance.IsAuthenticating);
			return AccountSystem.Instance.AuthenticationStatus;
		}

		/// <summary>Runs engine frames until the condition holds (or a few seconds pass); returns the condition.</summary>
		public static bool Until(EngineFixture engine, Func<bool> done, int milliseconds = 5000)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				if (watch.ElapsedMilliseconds > milliseconds) return false;
				engine.Frame();
				Thread.Sleep(5);
			}
			return true;
		}

		public void Dispose()
		{
			try
			{
				_process.StandardInput.Close(); // the stand-in stops at the end of its input
				if (!_process.WaitForExit(5000)) _process.Kill();
			}
			catch (InvalidOperationException) { }
			_process.Dispose();
			if (_catalog != null) File.Delete(_catalog);
			DropPendingReplies();
		}

		/// <summary>Replies still on their way would be handled in a later test's frames: the mod's client
		/// sends what it has queued (to nothing, now) and the handlers of what came back are dropped.</summary>
		static void DropPendingReplies()
		{
			var client = typeof(My).GetField("_masterServer", Any).GetValue(null);
			if (client == null) return;
			var queued = (System.Collections.ICollection)client.GetType().GetField("_queuedTasks", Any).GetValue(client);
			var watch = Stopwatch.StartNew();
			while (queued.Count > 0 && watch.ElapsedMilliseconds < 2000) Thread.Sleep(10);
			Thread.Sleep(100);
			var replies = client.GetType().GetField("_callbacks", Any).GetValue(client);
			var tryDequeue = replies.GetType().GetMethod("TryDequeue");
			var args = new object[1];
			while ((bool)tryDequeue.Invoke(replies, args)) { }
		}
	}
}

// Stands in for the game's online backend (the master server that BelroTo.Mod's Utils/MasterServer.cs
// calls): an HTTP server on 127.0.0.1 that answers the client's and the game servers' endpoints with
// BelroTo.Common's DTOs, kept in memory for the run. It rebuilds no game rules.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using BelroTo.Common.Battlegrounds.Dto;
using Newtonsoft.Json;

namespace MasterServer
{
	/// <summary>An incoming call: path (Id = the segment a "/{id}" route takes), query, body, caller.</summary>
	class Req
	{
		public string Verb, Path, Id, Body, RawQuery;
		public NameValueCollection Query;
		public Player Player;

		public string Q(string name) => Query[name];
		public long QL(string name, long def = -1) => long.TryParse(Query[name], out var v) ? v : def;
		public bool QB(string name) => string.Equals(Query[name], "true", StringComparison.OrdinalIgnoreCase);
		public T BodyAs<T>() => string.IsNullOrWhiteSpace(Body) ? default(T) : JsonConvert.DeserializeObject<T>(Body);
	}

	class Resp
	{
		public int Status = 200;
		public string Text = "", ContentType = "application/json";
		/// <summary>Sent as the X-AUTH-TOKEN header when set (a game server's token).</summary>
		public string Token;
	}

	static class Server
	{
		public static int Port = 5080;
		public static string GameServer = "127.0.0.1:41447";
		static readonly Dictionary<string, Func<Req, Resp>> Routes = new Dictionary<string, Func<Req, Resp>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Registers a handler; a route ending in "/{id}" takes one more path segment as Req.Id.
		/// auth: the caller must be a signed-in player (X-AUTH-TOKEN from Authenticate).</summary>
		public static void On(string verb, string path, Func<Req, object> handler, bool auth = true)
		{
			Routes[verb + " " + path] = r =>
			{
				if (auth && r.Player == null)
					return Fail(401, "AuthError");
				var result = handler(r);
				return result as Resp ?? new Resp { Text = JsonConvert.SerializeObject(result) };
			};
		}

		public static Resp Text(string s) => new Resp { Text = s ?? "", ContentType = "text/plain" };
		public static Resp Fail(int status, string s) => new Resp { Status = status, Text = s, ContentType = "text/plain" };
		public static StringDto Msg(BelroTo.Common.StringID id, params object[] p) =>
			new StringDto { Id = id, Params = p.Select(x => Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture)).ToList() };

		static int Main(string[] args)
		{
			// The catalog shipped beside the stand-in (built into its folder) is the default when present.
			string catalog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.json");
			if (!File.Exists(catalog)) catalog = null;
			for (int i = 0; i < args.Length; i++)
			{
				var next = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--port": Port = int.Parse(next); i++; break;
					case "--game-server": GameServer = next; i++; break;
					case "--catalog": catalog = next; i++; break;
					default:
						Console.WriteLine("usage: MasterServer.exe [--port N (5080)] [--game-server host:port (127.0.0.1:41447)] [--catalog file.json]");
						return 2;
				}
			}
			Store.Load(catalog);
			Account.Register();
			Barracks.Register();
			Characters.Register();
			Matchmaking.Register();
			Clans.Register();
			Scheduler.Register();
			Maps.Register();
			GameServers.Register();

			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
			listener.Start();
			Console.WriteLine($"listening on http://127.0.0.1:{Port}/");
			new Thread(() => Serve(listener)) { IsBackground = true }.Start();

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
			stop.WaitOne();
			listener.Close();
			Console.WriteLine("stopped");
			return 0;
		}

		static void Serve(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; }
				Handle(ctx); // one at a time: the store needs no locks
			}
		}

		static void Handle(HttpListenerContext ctx)
		{
			var http = ctx.Request;
			Resp resp;
			try
			{
				var path = http.Url.AbsolutePath.Trim('/');
				var req = new Req
				{
					Verb = http.HttpMethod.ToUpperInvariant(),
					Path = path,
					Body = new StreamReader(http.InputStream, Encoding.UTF8).ReadToEnd(),
					Query = http.QueryString,
					RawQuery = http.Url.Query,
					Player = Store.ByToken(http.Headers["X-AUTH-TOKEN"])
				};
				var cut = path.LastIndexOf('/');
				if (!Routes.TryGetValue(req.Verb + " " + path, out var route)
					&& cut > 0 && Routes.TryGetValue(req.Verb + " " + path.Substring(0, cut) + "/{id}", out route))
					req.Id = Uri.UnescapeDataString(path.Substring(cut + 1));
				if (route == null)
					Console.WriteLine($"404 {req.Verb} /{path}{req.RawQuery}");
				resp = route?.Invoke(req) ?? Fail(404, "Not found");
			}
			catch (Exception ex)
			{
				Console.WriteLine($"500 {http.HttpMethod} {http.Url.PathAndQuery}: {ex.Message}");
				resp = Fail(500, ex.Message);
			}
			try
			{
				var bytes = Encoding.UTF8.GetBytes(resp.Text);
				ctx.Response.StatusCode = resp.Status;
				ctx.Response.ContentType = resp.ContentType + "; charset=utf-8";
				if (resp.Token != null) ctx.Response.AddHeader("X-AUTH-TOKEN", resp.Token);
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception) { }
		}
	}
}

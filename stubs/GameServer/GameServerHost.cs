// Stand-in for the game's server: an HTTP server on 127.0.0.1 only, serving the server status file, the asset files and the game functions.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// The server's URL layout:
	/// /status/&lt;file&gt;   the server status file (GoWServerManager's format), naming this server for the
	///                      game functions and the assets;
	/// /assets/...          the asset files the game downloads (AssetFiles);
	/// /call_function       POST, the game functions (GameFunctions);
	/// /console/call_function  the same, as the consoles' server (their status files name it), which has none of the players;
	/// /help/&lt;id&gt;        the help pages the game's web view opens;
	/// /analytics/...       POST, the analytics collector the game's events are sent to.
	/// Requests are answered one at a time, in the order they arrive, each connection closed after its answer:
	/// the listener resets a kept-alive connection after 15 s idle, racing the client's reuse of it.
	/// </summary>
	public class GameServerHost
	{
		private HttpListener Listener;
		private Thread ListenThread;
		private AssetFiles Assets;
		private GameFunctions Functions;
		private ChatServer Chat;

		public int Port { get; private set; }

		/// <summary>
		/// The base address the server answers at.
		/// </summary>
		public string Url
		{
			get { return string.Format("http://{0}:{1}/", IPAddress.Loopback, Port); }
		}

		/// <summary>
		/// Where the server's own data files (World.json, the language file, the settings handed out at
		/// login) are read from: the data folder beside the server's assembly.
		/// </summary>
		public static string ContentFolder
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(GameServerHost).Assembly.Location), "data"); }
		}

		/// <summary>
		/// Starts listening on 127.0.0.1 at the given port (0 picks a free one) and keeps the per-user
		/// records in dataDir. Returns the port listened on.
		/// </summary>
		public int Start(int port, string dataDir)
		{
			if (Listener != null)
				throw new InvalidOperationException("The server is already running.");

			Directory.CreateDirectory(dataDir);
			Assets = new AssetFiles(ContentFolder);
			UserStore users = new UserStore(dataDir);
			Chat = new ChatServer(users, dataDir);
			Functions = new GameFunctions(new GameData(ContentFolder), users) { ChatHost = IPAddress.Loopback.ToString(), ChatPort = Chat.Start() };

			int listenPort = (port == 0) ? FindFreePort() : port;
			Listener = new HttpListener();
			Port = listenPort;
			Functions.WebUrl = Url;
			Listener.Prefixes.Add(Url);
			Listener.Start();

			ListenThread = new Thread(Listen);
			ListenThread.IsBackground = true;
			ListenThread.Name = "GameServer";
			ListenThread.Start();
			return Port;
		}

		/// <summary>The master password that copy_account asks for (none: accounts can't be copied); set after Start.</summary>
		public string MasterPassword
		{
			get { return Functions.MasterPassword; }
			set { Functions.MasterPassword = value; }
		}

		public void Stop()
		{
			if (Listener == null)
				return;

			Listener.Stop();
			Listener.Close();
			Chat.Stop();
			ListenThread.Join();
			Listener = null;
			ListenThread = null;
		}

		private static int FindFreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = Listener.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (InvalidOperationException)
				{
					return;
				}

				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Log(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " failed: " + e);
					TryRespond(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes("Server error"));
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			string line = request.HttpMethod + " " + request.Url.PathAndQuery;

			if (path.StartsWith("/status/", StringComparison.Ordinal))
			{
				Log(line);
				Respond(context.Response, 200, "application/json", StatusFile(request.Url));
			}
			else if (path.StartsWith("/assets/", StringComparison.Ordinal))
			{
				string file = Uri.UnescapeDataString(path.Substring("/assets/".Length));
				string text = Assets.Get(file);
				Log(line + (text == null ? " -> 404" : string.Empty));
				if (text == null)
					Respond(context.Response, 404, "text/plain", "Not found");
				else
					Respond(context.Response, 200, "application/json", text);
			}
			else if ((path == "/call_function" || path == "/console/call_function") && request.HttpMethod == "POST")
			{
				string body = ReadBody(request);
				JObject call = ParseObject(body);
				if (call != null)
					call["ConsoleServer"] = path != "/call_function";
				string functionName = (call == null) ? null : (string)call["functionName"];
				string username = (call == null) ? null : (string)call["username"];
				Log(line + " " + functionName + (string.IsNullOrEmpty(username) ? string.Empty : " (" + username + ")"));
				JObject reply = (call == null)
					? new JObject(new JProperty("error", "<recoverable_error>The request is not a JSON object."))
					: Functions.Call(call, Log);
				Respond(context.Response, 200, "application/json", reply.ToString(Formatting.None));
			}
			else if (path.StartsWith("/web_alerts/", StringComparison.Ordinal) && path.Split('/').Length == 4)
			{
				// The web alerts page a browser opens at a link of open_web_alert: /web_alerts/USER/TOKEN.
				string[] parts = path.Split('/');
				bool optedIn = Functions.OptInBrowser(Uri.UnescapeDataString(parts[2]), parts[3]);
				Log(line + (optedIn ? " -> opted in" : " -> 404"));
				Respond(context.Response, optedIn ? 200 : 404, "text/plain", optedIn ? "This browser now receives the hero's alerts." : "Not found");
			}
			else if (path.StartsWith("/help/", StringComparison.Ordinal) && Array.IndexOf(HelpPages, path.Substring("/help/".Length)) >= 0)
			{
				Log(line);
				Respond(context.Response, 200, "text/html", "<html><head><title>" + path.Substring("/help/".Length) + "</title></head><body></body></html>");
			}
			else if (path.StartsWith("/analytics/", StringComparison.Ordinal) && request.HttpMethod == "POST")
			{
				JObject events = ParseObject(ReadBody(request));
				Log(line + " " + AnalyticsEventNames(events));
				Respond(context.Response, 200, "application/json", "{}");
			}
			else
			{
				Log(line + " -> 404");
				Respond(context.Response, 404, "text/plain", "Not found");
			}
		}

		/// <summary>The help pages the game's help buttons open by id (GoWApplication.GetExternalLink), each a blank page.</summary>
		private static readonly string[] HelpPages =
		{
			"alerts", "arena", "bounty", "chests", "class_event", "dailytasks", "delve", "dungeon", "faction_event", "faction_overview",
			"guild_wars", "hero", "hero_level", "hero_masteries", "invasion", "kingdom", "kingdom_overview", "pets", "photo_mode",
			"raidboss", "soulforge", "total_renown_rewards", "tower_of_doom", "treasure_hoard", "troop_menu", "troop_traits",
			"troop_upgrade", "vault",
		};

		/// <summary>
		/// The status file names this server, as the request reached it, for the game functions, the
		/// assets and the help pages, and reports no notices.
		/// </summary>
		private static string StatusFile(Uri requestUrl)
		{
			string baseUrl = requestUrl.GetLeftPart(UriPartial.Authority) + "/";
			JObject links = new JObject();
			foreach (string page in HelpPages)
				links[page] = baseUrl + "help/" + page;
			JObject status = new JObject(
				new JProperty("ServerConfig", new JObject(
					new JProperty("ParseURL", baseUrl + (requestUrl.AbsolutePath.Contains("_ps4_") || requestUrl.AbsolutePath.Contains("_xb1_") ? "console/" : string.Empty)),
					new JProperty("AssetsURLs", new JArray(baseUrl + "assets/")),
					new JProperty("ExternalLinks", links))),
				new JProperty("ServerStatus", new JArray()));
			return status.ToString(Formatting.None);
		}

		/// <summary>
		/// A single event carries eventName; a bulk send carries eventList.
		/// </summary>
		private static string AnalyticsEventNames(JObject events)
		{
			if (events == null)
				return "(unreadable)";
			JArray list = events["eventList"] as JArray;
			if (list == null)
				return (string)events["eventName"] ?? string.Empty;

			StringBuilder names = new StringBuilder();
			foreach (JToken entry in list)
			{
				JObject item = entry as JObject;
				if (names.Length > 0)
					names.Append(',');
				names.Append(item == null ? "?" : (string)item["eventName"]);
			}
			return "[" + names + "]";
		}

		private static string ReadBody(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private static JObject ParseObject(string text)
		{
			try
			{
				return JToken.Parse(text) as JObject;
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static void Respond(HttpListenerResponse response, int status, string contentType, string text)
		{
			TryRespond(response, status, contentType, Encoding.UTF8.GetBytes(text));
		}

		private static void TryRespond(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			try
			{
				response.StatusCode = status;
				response.KeepAlive = false;
				response.ContentType = contentType + "; charset=utf-8";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
				response.OutputStream.Close();
			}
			catch (HttpListenerException)
			{
				// The client has gone.
			}
			catch (IOException)
			{
				// The client has gone.
			}
			catch (ObjectDisposedException)
			{
				// The server has stopped.
			}
		}

		private static readonly object LogLock = new object();

		private static void Log(string message)
		{
			lock (LogLock)
			{
				Console.Out.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
				Console.Out.Flush();
			}
		}
	}
}

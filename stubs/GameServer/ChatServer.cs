// Stand-in for the game's chat server: a TCP server on 127.0.0.1 speaking the Sfs2X stand-in's framing (a JSON object behind a 4-byte big-endian length), with login, the global and guild rooms, and public messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X;

namespace GameServer
{
	/// <summary>
	/// A user signs in with the chat token login_user handed to the hero (ChatToken) and joins the
	/// global room the login asks for (GlobalChatRoomId, three digits) and the hero's guild room (its
	/// GuildId). Each room keeps its latest messages in the data folder (chat/ROOM.json), handed over as
	/// roomHistory on joining; sendMessage passes a message to everyone in the room with the sender's
	/// name, level, portrait and title from the record.
	/// </summary>
	public class ChatServer
	{
		private const int HistoryLength = 50;
		private const int NotRecognized = 2;

		private readonly UserStore Users;
		private readonly string Folder;
		private readonly object Lock = new object();
		private readonly Dictionary<string, List<Client>> Rooms = new Dictionary<string, List<Client>>();
		private TcpListener Listener;

		public int Port { get; private set; }

		private class Client
		{
			public TcpClient Socket;
			public Stream Stream;
			public string UserId;
			public readonly List<string> Rooms = new List<string>();
		}

		public ChatServer(UserStore users, string dataDir)
		{
			Users = users;
			Folder = Path.Combine(dataDir, "chat");
			Directory.CreateDirectory(Folder);
		}

		/// <summary>Listens on 127.0.0.1 at a free port; returns it.</summary>
		public int Start()
		{
			Listener = new TcpListener(IPAddress.Loopback, 0);
			Listener.Start();
			Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true, Name = "ChatServer" }.Start();
			return Port;
		}

		public void Stop()
		{
			Listener?.Stop();
			Listener = null;
		}

		private void Accept()
		{
			TcpListener listener = Listener;
			while (true)
			{
				TcpClient socket;
				try
				{
					socket = listener.AcceptTcpClient();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				Client client = new Client { Socket = socket, Stream = socket.GetStream() };
				new Thread(() => Serve(client)) { IsBackground = true, Name = "ChatClient" }.Start();
			}
		}

		private void Serve(Client client)
		{
			try
			{
				byte[] frame;
				while ((frame = Wire.ReadFrame(client.Stream)) != null)
					Handle(client, JObject.Parse(Encoding.UTF8.GetString(frame)));
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is JsonException)
			{
			}
			lock (Lock)
			{
				foreach (string room in client.Rooms)
					Rooms[room].Remove(client);
			}
			client.Socket.Close();
		}

		private void Handle(Client client, JObject request)
		{
			JObject data = request["params"] as JObject ?? new JObject();
			if ((string)request["request"] == "login")
			{
				Login(client, (string)request["userName"], data);
				return;
			}
			if (client.UserId == null)
				return;
			switch ((string)request["cmd"])
			{
				case "sendMessage":
					SendMessage(client, data);
					break;
				case "refresh":
					JoinRooms(client, data);
					Send(client, new JObject(new JProperty("event", "extensionResponse"), new JProperty("cmd", "refresh"), new JProperty("params", new JObject())));
					break;
				case "forceSaveHistory":
					Send(client, new JObject(new JProperty("event", "extensionResponse"), new JProperty("cmd", "forceSaveHistory"), new JProperty("params", new JObject())));
					break;
			}
		}

		private void Login(Client client, string userId, JObject data)
		{
			UserRecord record = Users.Find(userId);
			string token = record?.Hero?["ChatToken"]?.ToString();
			if (string.IsNullOrEmpty(token) || token != (string)data["ChatToken"])
			{
				Send(client, new JObject(new JProperty("event", "loginError"), new JProperty("errorCode", NotRecognized), new JProperty("errorParams", new JArray(userId))));
				return;
			}
			client.UserId = userId;
			Send(client, new JObject(new JProperty("event", "login"), new JProperty("user", userId)));
			JoinRooms(client, data);
		}

		/// <summary>
		/// Joins the rooms the request asks for that the client is not in yet.
		/// </summary>
		private void JoinRooms(Client client, JObject data)
		{
			List<string> rooms = new List<string>();
			if ((bool?)data["JoinGlobalChat"] == true)
				rooms.Add(((int?)data["GlobalChatRoomId"] ?? 0).ToString("000"));
			string guildId = (string)Users.Find(client.UserId)?.Hero?["GuildId"];
			if ((bool?)data["JoinGuildChat"] == true && !string.IsNullOrEmpty(guildId) && guildId != "none")
				rooms.Add(guildId);

			foreach (string room in rooms)
			{
				JArray history;
				lock (Lock)
				{
					if (client.Rooms.Contains(room))
						continue;
					if (!Rooms.ContainsKey(room))
						Rooms[room] = new List<Client>();
					Rooms[room].Add(client);
					client.Rooms.Add(room);
					history = History(room);
				}
				Send(client, new JObject(new JProperty("event", "roomJoin"), new JProperty("room", room)));
				Send(client, new JObject(new JProperty("event", "extensionResponse"), new JProperty("cmd", "roomHistory"), new JProperty("room", room),
					new JProperty("params", new JObject(new JProperty("MessageArray", history)))));
			}
		}

		/// <summary>
		/// A message to a room the client is in: kept in the room's history and passed to everyone in it.
		/// </summary>
		private void SendMessage(Client client, JObject data)
		{
			string room = (string)data["RoomId"];
			UserRecord record = Users.Find(client.UserId);
			JObject hero = record.Hero;
			List<Client> members;
			JObject message;
			lock (Lock)
			{
				if (room == null || !client.Rooms.Contains(room))
					return;
				JArray history = History(room);
				message = new JObject(
					new JProperty("MessageId", history.Count == 0 ? 1 : (int)history[history.Count - 1]["MessageId"] + 1),
					new JProperty("UserId", client.UserId),
					new JProperty("Name", (string)hero["Name"] ?? string.Empty),
					new JProperty("Level", (int?)hero["Level"] ?? 1),
					new JProperty("PortraitId", (int?)hero["PortraitId"] ?? 0),
					new JProperty("TitleId", (int?)hero["TitleId"] ?? -1),
					new JProperty("FlairId", (int?)hero["FlairId"] ?? -1),
					new JProperty("IsDev", false),
					new JProperty("PlatformUserId", string.Empty),
					new JProperty("DateMs", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
					new JProperty("Type", (int?)data["Type"] ?? 0),
					new JProperty("Body", (string)data["Message"] ?? string.Empty),
					new JProperty("ParameterArray", data["ParameterArray"] as JArray ?? new JArray()));
				history.Add(message);
				while (history.Count > HistoryLength)
					history.RemoveAt(0);
				File.WriteAllText(HistoryFile(room), history.ToString());
				members = new List<Client>(Rooms[room]);
			}

			JObject passed = (JObject)message.DeepClone();
			passed.Remove("Body");
			JObject evt = new JObject(new JProperty("event", "publicMessage"), new JProperty("room", room), new JProperty("message", message["Body"]), new JProperty("data", passed));
			foreach (Client member in members)
				Send(member, evt);
		}

		private string HistoryFile(string room)
		{
			return Path.Combine(Folder, room + ".json");
		}

		private JArray History(string room)
		{
			string file = HistoryFile(room);
			return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
		}

		private static void Send(Client client, JObject evt)
		{
			try
			{
				lock (client)
					Wire.WriteFrame(client.Stream, Encoding.UTF8.GetBytes(evt.ToString(Formatting.None)));
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
			}
		}
	}
}

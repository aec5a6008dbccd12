// Stand-in for the SmartFoxServer 2X client (connects over TCP to the given host and port, sends requests, reports connection, login and server events), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    /// <summary>
    /// The connection runs on its own thread. With ThreadSafeMode on, its events wait in a queue
    /// until ProcessEvents hands them to the listeners; with it off, they are handed over on that
    /// thread as they happen.
    /// </summary>
    public class SmartFox
    {
        private readonly object sync = new object();
        private readonly Queue<BaseEvent> pendingEvents = new Queue<BaseEvent>();
        private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        private ConfigData config;
        private TcpClient socket;
        private NetworkStream stream;
        private User mySelf;
        private volatile bool connecting;
        private volatile bool connected;

        /// <summary>
        /// Bumped on each connect and disconnect, so a thread left over from an older connection
        /// changes nothing.
        /// </summary>
        private int generation;

        public SmartFox() : this(false)
        {
        }

        public SmartFox(bool debug)
        {
            Debug = debug;
            ThreadSafeMode = true;
            Logger = new Logger();
        }

        public bool ThreadSafeMode { get; set; }

        /// <summary>
        /// When set, every frame sent and received is logged.
        /// </summary>
        public bool Debug { get; set; }

        public Logger Logger { get; private set; }

        public bool IsConnecting
        {
            get { return connecting; }
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        /// <summary>
        /// The logged-in user, or null before login and after the connection closes.
        /// </summary>
        public User MySelf
        {
            get
            {
                lock (sync)
                {
                    return mySelf;
                }
            }
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            lock (sync)
            {
                List<EventListenerDelegate> list;
                if (!listeners.TryGetValue(eventType, out list))
                {
                    list = new List<EventListenerDelegate>();
                    listeners[eventType] = list;
                }
                list.Add(listener);
            }
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            lock (sync)
            {
                List<EventListenerDelegate> list;
                if (listeners.TryGetValue(eventType, out list))
                {
                    list.Remove(listener);
                }
            }
        }

        /// <summary>
        /// Starts connecting and returns at once: IsConnecting stays true until the attempt ends,
        /// then IsConnected tells whether it succeeded.
        /// </summary>
        public void Connect(ConfigData cfg)
        {
            int attempt;
            lock (sync)
            {
                if (connected || connecting)
                {
                    Logger.Info("Connect ignored: already connected or connecting");
                    return;
                }
                // Only Host, Port and Zone are read from cfg. Its Debug field is ignored, so frame
                // logging follows the Debug property alone, unlike the real client, which applies
                // the ConfigData's Debug setting.
                config = cfg;
                connecting = true;
                attempt = ++generation;
            }

            // No event reports how the attempt ended, so callers have to poll IsConnecting and
            // IsConnected. The real client raises a CONNECTION event with a "success" parameter
            // once the attempt is over.
            Thread thread = new Thread(() => RunConnection(cfg.Host, cfg.Port, attempt));
            thread.IsBackground = true;
            thread.Name = "SmartFox connection";
            thread.Start();
        }

        /// <summary>
        /// Closes the connection. Closing a live one raises CONNECTION_LOST with reason "manual".
        /// </summary>
        public void Disconnect()
        {
            bool wasConnected;
            lock (sync)
            {
                ++generation;
                wasConnected = connected;
                connected = false;
                connecting = false;
                mySelf = null;
                CloseSocket();
            }

            if (wasConnected)
            {
                Raise(SFSEvent.CONNECTION_LOST, "reason", "manual");
            }
        }

        /// <summary>
        /// A request made while not connected is dropped.
        /// </summary>
        public void Send(IRequest request)
        {
            byte[] json = Encode(request);

            lock (sync)
            {
                if (!connected || stream == null)
                {
                    Logger.Info("Request dropped: not connected");
                    return;
                }

                if (Debug)
                {
                    Logger.Info("Send " + Wire.Describe(json));
                }

                try
                {
                    Wire.WriteFrame(stream, json);
                }
                catch (Exception e)
                {
                    // The reading thread sees the broken connection and reports it.
                    Logger.Info("Send failed: " + e.Message);
                }
            }
        }

        public void ProcessEvents()
        {
            List<BaseEvent> events;
            lock (sync)
            {
                events = new List<BaseEvent>(pendingEvents);
                pendingEvents.Clear();
            }

            for (int i = 0; i < events.Count; ++i)
            {
                Dispatch(events[i]);
            }
        }

        private byte[] Encode(IRequest request)
        {
            LoginRequest login = request as LoginRequest;
            if (login != null)
            {
                string zone = string.IsNullOrEmpty(login.ZoneName) && config != null ? config.Zone : login.ZoneName;
                return Wire.Encode(writer =>
                {
                    writer.WriteString("request", "login");
                    writer.WriteString("zone", zone);
                    writer.WriteString("userName", login.UserName);
                    writer.WriteString("password", login.Password);
                    Wire.WriteObject(writer, "params", login.Parameters);
                });
            }

            ExtensionRequest extension = request as ExtensionRequest;
            if (extension != null)
            {
                return Wire.Encode(writer =>
                {
                    writer.WriteString("request", "extension");
                    writer.WriteString("cmd", extension.Command);
                    Wire.WriteObject(writer, "params", extension.Parameters);
                });
            }

            throw new ArgumentException("Unsupported request " + (request == null ? "null" : request.GetType().Name));
        }

        private void RunConnection(string host, int port, int attempt)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (Exception e)
            {
                client.Dispose();
                bool current;
                lock (sync)
                {
                    current = attempt == generation;
                    if (current)
                    {
                        connecting = false;
                    }
                }

                if (current)
                {
                    Logger.Info("Connection to " + host + ":" + port + " failed: " + e.Message);
                }
                return;
            }

            NetworkStream clientStream;
            lock (sync)
            {
                if (attempt != generation)
                {
                    client.Dispose();
                    return;
                }
                socket = client;
                stream = clientStream = client.GetStream();
                rooms.Clear();
                // Connected is set before connecting is cleared, so a poller never sees the
                // attempt as over and failed while it is succeeding.
                connected = true;
                connecting = false;
            }

            Logger.Info("Connected to " + host + ":" + port);

            string reason = "unknown";
            try
            {
                byte[] frame;
                while ((frame = Wire.ReadFrame(clientStream)) != null)
                {
                    if (!Receive(frame, attempt))
                    {
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                reason = e.Message;
            }

            bool lost;
            lock (sync)
            {
                lost = attempt == generation;
                if (lost)
                {
                    connected = false;
                    mySelf = null;
                    CloseSocket();
                }
            }

            if (lost)
            {
                Logger.Info("Connection lost: " + reason);
                // The reason is always "unknown" here, even though the exception's message is
                // logged. Together with Disconnect's "manual", these are the only two reasons this
                // stub gives. The real client can also report "idle", "kick" and "ban".
                Raise(SFSEvent.CONNECTION_LOST, "reason", "unknown");
            }
        }

        /// <summary>
        /// Turns one frame from the server into an event. Returns false once this connection has
        /// been replaced or closed.
        /// </summary>
        private bool Receive(byte[] frame, int attempt)
        {
            if (Debug)
            {
                Logger.Info("Received " + Wire.Describe(frame));
            }

            using (JsonDocument document = JsonDocument.Parse(frame))
            {
                JsonElement root = document.RootElement;
                string eventName = Wire.GetString(root, "event");

                lock (sync)
                {
                    if (attempt != generation)
                    {
                        return false;
                    }
                }

                switch (eventName)
                {
                    case "login":
                        {
                            User user = new User(Wire.GetString(root, "user"));
                            lock (sync)
                            {
                                mySelf = user;
                            }
                            // The LOGIN event carries only "user". The real client also passes a
                            // "data" object sent by the server.
                            Raise(SFSEvent.LOGIN, "user", user);
                        }
                        break;
                    case "loginError":
                        {
                            int code = 0;
                            JsonElement codeElement;
                            if (root.TryGetProperty("errorCode", out codeElement) && codeElement.ValueKind == JsonValueKind.Number)
                            {
                                code = codeElement.GetInt32();
                            }

                            List<string> errorParams = new List<string>();
                            JsonElement paramsElement;
                            if (root.TryGetProperty("errorParams", out paramsElement) && paramsElement.ValueKind == JsonValueKind.Array)
                            {
                                foreach (JsonElement item in paramsElement.EnumerateArray())
                                {
                                    errorParams.Add(item.ValueKind == JsonValueKind.String ? item.GetString() : item.ToString());
                                }
                            }

                            Raise(SFSEvent.LOGIN_ERROR,
                                "errorCode", (short)code,
                                "errorMessage", SFSErrorCodes.GetErrorMessage(code, errorParams.ToArray()));
                        }
                        break;
                    case "roomJoin":
                        Raise(SFSEvent.ROOM_JOIN, "room", GetRoom(Wire.GetString(root, "room")));
                        break;
                    case "publicMessage":
                        Raise(SFSEvent.PUBLIC_MESSAGE,
                            "room", GetRoom(Wire.GetString(root, "room")),
                            "message", Wire.GetString(root, "message"),
                            "data", Wire.GetObject(root, "data"));
                        break;
                    case "extensionResponse":
                        Raise(SFSEvent.EXTENSION_RESPONSE,
                            "cmd", Wire.GetString(root, "cmd"),
                            "params", Wire.GetObject(root, "params") ?? new SFSObject(),
                            "room", GetRoom(Wire.GetString(root, "room")));
                        break;
                    default:
                        Logger.Info("Unknown event from server: " + eventName);
                        break;
                }
            }
            return true;
        }

        private Room GetRoom(string name)
        {
            if (name == null)
            {
                return null;
            }

            lock (sync)
            {
                Room room;
                if (!rooms.TryGetValue(name, out room))
                {
                    room = new Room(name);
                    rooms[name] = room;
                }
                return room;
            }
        }

        private void CloseSocket()
        {
            if (socket != null)
            {
                socket.Dispose();
            }
            socket = null;
            stream = null;
        }

        private void Raise(string type, params object[] namesAndValues)
        {
            Hashtable parameters = new Hashtable();
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                parameters[namesAndValues[i]] = namesAndValues[i + 1];
            }

            SFSEvent evt = new SFSEvent(type, parameters);
            if (ThreadSafeMode)
            {
                lock (sync)
                {
                    pendingEvents.Enqueue(evt);
                }
            }
            else
            {
                Dispatch(evt);
            }
        }

        private void Dispatch(BaseEvent evt)
        {
            EventListenerDelegate[] targets;
            lock (sync)
            {
                List<EventListenerDelegate> list;
                if (!listeners.TryGetValue(evt.Type, out list) || list.Count == 0)
                {
                    return;
                }
                targets = list.ToArray();
            }

            for (int i = 0; i < targets.Length; ++i)
            {
                targets[i](evt);
            }
        }
    }
}

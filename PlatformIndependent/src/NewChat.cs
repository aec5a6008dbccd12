/*
 * Keeps a chat session with a SmartFox server running, driven by the caller invoking Update
 * regularly. Public requests such as UpdateSettings, SendMessage and ServerForceSaveHistory become
 * Action objects in a FIFO queue. Update runs them one at a time as CurrentAction: it starts each
 * with OnBegin and ticks it with OnUpdate, and an action finishes by clearing CurrentAction
 * itself. When an action times out or the connection drops, QueueReconnect empties the queue and
 * keeps the newest settings. It then either queues a randomized wait and a fresh settings update,
 * or disables chat. SmartFox event handlers fill RoomList with rooms and messages and call the
 * registered listeners.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;

public partial class NewChat
{
    /// <summary>
    /// Global and GlobalChat share value 0. Count only closes the list, and Action_SendMessage
    /// rejects it along with any value other than Global, Guild and All.
    /// </summary>
    public enum ChatType
    {
        Global = 0,
        GlobalChat = Global,
        Guild,
        All,
        Count,
    }

    /// <summary>
    /// These values are sent to and read from the server as plain ints. Incoming ints are cast
    /// without checking, so a Message can carry a value not listed here.
    /// </summary>
    public enum MessageType
    {
        Normal = 0,
        UltraRare = 3,
        Legendary = 4,
        Mythic = 5,
        Guild_1 = 10,
        Guild_2 = 11,
        Guild_3 = 12,
        Guild_4 = 13,
        Guild_5 = 14,
        Special = 20,
        Announcement = 30,
        Dev = 50,
        Title = 55,
        System = 99,
    }
    
    /// <summary>
    /// The value GetErrorCode reports. QueueReconnect sets OFFLINE when it gives up, and
    /// Action_Login's error handler sets the other failure codes.
    /// </summary>
    public enum ErrorCode : int
    {
        ERROR_CODE_NONE = 0,
        ERROR_CODE_OFFLINE,
        ERROR_CODE_BAD_TOKEN,
        ERROR_CODE_BAD_ZONE,
        ERROR_CODE_BAD_LOGIN,
        ERROR_CODE_BANNED,
    }

    /// <summary>
    /// Compared against the login error code the server returns. Only BAD_ZONE, USER_NOT_RECOGNIZED
    /// and USER_BANNED are checked. USER_BANNED also gets a "{0}" message template in
    /// Action_Connect.
    /// </summary>
    public enum SmartFoxErrorCodeEnum : int
    {
        ERROR_0 = 0,
        ERROR_BAD_ZONE = 1,
        ERROR_USER_NOT_RECOGNIZED = 2,
        ERROR_3 = 3,
        ERROR_USER_BANNED = 4,
        ERROR_5 = 5,
        ERROR_6 = 6,
        ERROR_7 = 7,
        ERROR_8 = 8,
        ERROR_9 = 9,
        ERROR_10 = 10,
        ERROR_11 = 11,
        ERROR_ROOM_ALREADY_EXISTS = 12,
        ERROR_13 = 13,
        ERROR_14 = 14,
        ERROR_15 = 15,
        ERROR_16 = 16,
        ERROR_17 = 17,
        ERROR_18 = 18,
        ERROR_19 = 19,
        ERROR_20 = 20,
        ERROR_21 = 21,
        ERROR_ROOM_DOES_NOT_EXIST = 22,
        ERROR_23 = 23,
        ERROR_24 = 24,
        ERROR_25 = 25,
        ERROR_26 = 26,
        ERROR_27 = 27,
        ERROR_28 = 28,
        ERROR_29 = 29,
        ERROR_30 = 30,
        ERROR_31 = 31,
        ERROR_32 = 32,
        ERROR_33 = 33,
        ERROR_34 = 34,
        ERROR_35 = 35,
        ERROR_36 = 36,
        ERROR_37 = 37,
        ERROR_38 = 38,
        ERROR_39 = 39,
        ERROR_40 = 40,
        ERROR_41 = 41,
        ERROR_42 = 42,
    }

    /// <summary>
    /// Used for the first retry after a working session drops, but only when the configured delay
    /// plus variance exceeds 10. The wait is then 5 s plus a random 0 to 4 s.
    /// </summary>
    private const uint INITIAL_RECONNECT_DELAY = 5;
    private const uint INITIAL_RECONNECT_VARIANCE = 5;

    /// <summary>
    /// ReconnectDelay and ReconnectVariance are in seconds. They are validated as non-negative in
    /// the constructor before the cast to uint.
    /// </summary>
    private uint ReconnectDelay;
    private uint ReconnectVariance;
    /// <summary>
    /// QueueReconnect gives up once NumRetry exceeds MaxRetry + 1. NumRetry grows by one per
    /// connect attempt and resets to 0 when a connection succeeds.
    /// </summary>
    private int MaxRetry;
    private uint KeepAlivePingTime;
    /// <summary>
    /// Unix seconds after which the next idle Update queues a keep-alive ping.
    /// </summary>
    private uint NextKeepAliveDate;
    private int NumRetry;
    private ErrorCode LastErrorCode;
    /// <summary>
    /// Seconds that Action_Connect and Action_Login may each run before Update treats them as
    /// expired.
    /// </summary>
    private uint LoginTimeout = 20;
    private uint ChatBanExpires;
    /// <summary>
    /// Stays true until the first Update that sees a logged-in user. While it is true, any failure
    /// disables chat instead of retrying.
    /// </summary>
    private bool InitialConnect = true;
    private string ChatBanReason = string.Empty;
    private Settings CurrentSettings;
    /// <summary>
    /// Pending actions. Most are appended at the end, but Action_UpdateSettings inserts its
    /// follow-up actions at the front.
    /// </summary>
    private List<Action> ActionList;
    private List<Room> RoomList = new List<Room>();
    private List<Action<Message, Room>> MessageReceivedListenerList = new List<Action<Message, Room>>();
    private List<Action<Room>> RoomJoinListenerList = new List<Action<Room>>();
    private List<Action<Room>> RoomLeaveListenerList = new List<Action<Room>>();
    private List<Action<Room>> RoomLoadListenerList = new List<Action<Room>>();

    /// <summary>
    /// Negative delays are rejected because they are stored as uint. Cleanup starts the instance
    /// with no client, no user and no rooms.
    /// </summary>
    public NewChat(int reconnectDelay = 120, int reconnectVariance = 120, int maxRetry = 5)
    {
        if (reconnectDelay < 0)
        {
            throw new Exception("Bad reconnectDelay " + reconnectDelay);
        }

        if (reconnectVariance < 0)
        {
            throw new Exception("Bad reconnectVariance " + reconnectVariance);
        }

        ReconnectDelay = (uint)reconnectDelay;
        ReconnectVariance = (uint)reconnectVariance;
        MaxRetry = maxRetry;
        NumRetry = 0;
        LastErrorCode = ErrorCode.ERROR_CODE_NONE;
        ActionList = new List<Action>();
        Cleanup();
    }

    ~NewChat()
    {
        Cleanup();
    }

    /// <summary>
    /// Disconnect is followed by ProcessEvents so the queued disconnect events are dispatched
    /// before the client is dropped. Clearing UserId makes GetConnected false. Rooms are cleared
    /// without firing leave events. ActionList and CurrentAction are left as they are.
    /// </summary>
    public void Cleanup()
    {
        if (SmartFoxClient != null)
        {
            SmartFoxClient.Disconnect();
            SmartFoxClient.ProcessEvents();
        }
        SmartFoxClient = null;
        UserId = null;
        RoomList.Clear();
        LastErrorCode = ErrorCode.ERROR_CODE_NONE;
    }

    public SmartFox SmartFoxClient { get; private set; }
    public Action CurrentAction { get; private set; }
    public string UserId { get; private set; }

    /// <summary>
    /// Interval in seconds between keep-alive pings. Zero is rejected.
    /// </summary>
    public void SetKeepAlivePingTime(int keepAlivePingTime)
    {
        if (keepAlivePingTime <= 0)
        {
            throw new Exception("Bad keepAlivePingTime " + keepAlivePingTime);
        }

        KeepAlivePingTime = (uint)keepAlivePingTime;
    }

    public void SetLoginTimeout(int loginTimeout)
    {
        if (loginTimeout <= 0)
        {
            throw new Exception("Bad loginTimeout " + loginTimeout);
        }

        LoginTimeout = (uint)loginTimeout;
    }

    /// <summary>
    /// Reflects only the settings already applied by Action_UpdateSettings, not any still queued.
    /// </summary>
    public bool GetEnabled()
    {
        if (CurrentSettings != null)
        {
            return CurrentSettings.Enabled;
        }
        return false;
    }

    /// <summary>
    /// True while not logged in and a connect, login or settings action is either running or
    /// waiting in the queue. A queued settings update counts even when it would disable chat.
    /// </summary>
    public bool GetConnecting()
    {
        if (GetConnected())
        {
            return false;
        }

        if (CurrentAction is Action_Connect ||
            CurrentAction is Action_UpdateSettings ||
            CurrentAction is Action_Login)
        {
            return true;
        }

        for (int i = 0; i < ActionList.Count; ++i)
        {
            Action action = ActionList[i];

            if (action is Action_Connect ||
                action is Action_UpdateSettings ||
                action is Action_Login)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// UserId is filled by Update from the client's logged-in user, so this turns true only after a
    /// successful login.
    /// </summary>
    public bool GetConnected()
    {
        return UserId != null;
    }

    public int GetNumRetry()
    {
        return NumRetry;
    }

    public ErrorCode GetErrorCode()
    {
        return LastErrorCode;
    }

    public string GetChatBanReason()
    {
        return ChatBanReason;
    }

    public uint GetChatBanExpires()
    {
        return ChatBanExpires;
    }

    /// <summary>
    /// Global rooms are recognized by a 3-character RoomId, the same rule as Room.GetChatType. A
    /// room counts only after its history has arrived. The first match is returned.
    /// </summary>
    public Room GetGlobalRoom()
    {
        for (int i = 0; i < RoomList.Count; ++i)
        {
            Room room = RoomList[i];
            if (room.RoomId.Length == 3 &&
                room.HistoryLoaded == true)
            {
                return room;
            }
        }
        return null;
    }

    /// <summary>
    /// Guild rooms are those with RoomIds longer than 3 characters. IDs shorter than 3 match
    /// neither this nor GetGlobalRoom.
    /// </summary>
    public Room GetGuildRoom()
    {
        for (int i = 0; i < RoomList.Count; ++i)
        {
            Room room = RoomList[i];
            if (room.RoomId.Length > 3 &&
                room.HistoryLoaded == true)
            {
                return room;
            }
        }

        return null;
    }

    /// <summary>
    /// Events are processed first, so SmartFox handlers can finish the current action before the
    /// queue advances in the same call.
    /// </summary>
    public void Update()
    {
        if (SmartFoxClient != null)
        {
            SmartFoxClient.ProcessEvents();
        }

        // Starts the next queued action only when none is running. OnBegin may finish the action
        // at once by clearing CurrentAction.
        if (CurrentAction == null &&
            ActionList.Count > 0)
        {
            CurrentAction = ActionList[0];
            ActionList.RemoveAt(0);
            CurrentAction.OnBegin();
        }

        if (CurrentAction != null)
        {
            CurrentAction.OnUpdate();
        }

        // A timed-out action is dropped and handled as a connection failure.
        if (CurrentAction != null &&
            CurrentAction.GetExpired() == true)
        {
            CurrentAction = null;
            QueueReconnect();
        }

        // Detects a dropped session: nothing is running or queued, a user was logged in as of the
        // last call, but the socket is down. Cleanup then drops the client and QueueReconnect
        // schedules a new attempt.
        if (CurrentAction == null &&
            ActionList.Count == 0 &&
            SmartFoxClient != null &&
            UserId != null &&
            SmartFoxClient.IsConnected == false)
        {
            Cleanup();
            QueueReconnect();
        }

        // Refreshed on every call, so UserId becomes null as soon as Cleanup removes the client.
        if (SmartFoxClient != null &&
            SmartFoxClient.MySelf != null)
        {
            UserId = SmartFoxClient.MySelf.Name;
        }
        else
        {
            UserId = null;
        }

        uint now = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);

        if (GetConnected())
        {
            // The first successful login ends the initial phase. From then on, failures go through
            // the retry path instead of disabling chat.
            InitialConnect = false;

            // A ping is queued only when the queue is idle, so it never delays other work. If the
            // queue is busy, the date is not advanced and the ping is retried on the next idle
            // call.
            if (NextKeepAliveDate < now)
            {
                if (CurrentAction == null &&
                    ActionList.Count == 0)
                {
                    NextKeepAliveDate = now + KeepAlivePingTime;
                    QueueAction(new Action_KeepAlive(this));
                }
            }
        }
    }

    /// <summary>
    /// The values are copied into a new Settings object and queued. They take effect only when
    /// Action_UpdateSettings reaches the front, which decides between a full reconnect and a
    /// refresh.
    /// </summary>
    public void UpdateSettings(bool enabled, string host, int port, string zone, string userId, string chatToken, string platformUserId, int globalChatRoomId, bool ignoreGlobalSoftLimit, bool joinGlobalChat, bool joinGuildChat)
    {
        Settings settings = new Settings();
        settings.Enabled = enabled;
        settings.Host = host;
        settings.Port = port;
        settings.Zone = zone;
		settings.UserId = userId;
        settings.ChatToken = chatToken;
        settings.PlatformUserId = platformUserId;
        settings.GlobalChatRoomId = globalChatRoomId;
        settings.IgnoreGlobalSoftLimit = ignoreGlobalSoftLimit;
        settings.JoinGlobalChat = joinGlobalChat;
        settings.JoinGuildChat = joinGuildChat;

        Action_UpdateSettings action = new Action_UpdateSettings(this, settings);
        QueueAction(action);
    }

    /// <summary>
    /// The target room is looked up when the action runs, not now. If no room with loaded history
    /// exists, nothing is sent. The constructor throws on an invalid sendTo.
    /// </summary>
    public void SendMessage(string message, ChatType sendTo, string[] parameterArray, MessageType messageType)
    {
        Action_SendMessage action = new Action_SendMessage(this, message, sendTo, parameterArray, messageType);
        QueueAction(action);
    }

    /// <summary>
    /// Drops the running wait and every queued wait, so the next Update moves straight to the
    /// queued settings update. Setting InitialConnect makes a failure of that attempt disable chat
    /// rather than schedule another wait.
    /// </summary>
    public void SkipWait()
    {
        if (CurrentAction != null &&
            CurrentAction is Action_Wait)
        {
            CurrentAction = null;
        }

        int i = 0;
        while (i < ActionList.Count)
        {
            if (ActionList[i] is Action_Wait)
            {
                ActionList.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        InitialConnect = true;
    }

    public void ServerForceSaveHistory()
    {
        Action_ServerForceSaveHistory action = new Action_ServerForceSaveHistory(this);
        QueueAction(action);
    }

    /// <summary>
    /// Null and duplicate listeners are ignored. Listeners are called in the order they were added.
    /// </summary>
    public void AddMessageReceivedListener(Action<Message, Room> listener)
    {
        if (listener != null &&
            MessageReceivedListenerList.Contains(listener) == false)
        {
            MessageReceivedListenerList.Add(listener);
        }
    }

    public void RemoveMessageReceivedListener(Action<Message, Room> listener)
    {
        MessageReceivedListenerList.Remove(listener);
    }

    /// <summary>
    /// Called while Update is running, from the SmartFox handlers that ProcessEvents dispatches.
    /// </summary>
    private void FireMessageReceivedEvent(Message message, Room room)
    {
        for (int i = 0; i < MessageReceivedListenerList.Count; ++i)
        {
            MessageReceivedListenerList[i](message, room);
        }
    }

    public void AddRoomJoinListener(Action<Room> listener)
    {
        if (listener != null &&
            RoomJoinListenerList.Contains(listener) == false)
        {
            RoomJoinListenerList.Add(listener);
        }
    }

    public void RemoveRoomJoinListener(Action<Room> listener)
    {
        RoomJoinListenerList.Remove(listener);
    }

    private void FireRoomJoinEvent(Room room)
    {
        for (int i = 0; i < RoomJoinListenerList.Count; ++i)
        {
            RoomJoinListenerList[i](room);
        }
    }

    public void AddRoomLeaveListener(Action<Room> listener)
    {
        if (listener != null &&
            RoomLeaveListenerList.Contains(listener) == false)
        {
            RoomLeaveListenerList.Add(listener);
        }
    }

    public void RemoveRoomLeaveListener(Action<Room> listener)
    {
        RoomLeaveListenerList.Remove(listener);
    }

    private void FireRoomLeaveEvent(Room room)
    {
        for (int i = 0; i < RoomLeaveListenerList.Count; ++i)
        {
            RoomLeaveListenerList[i](room);
        }
    }

    public void AddRoomLoadListener(Action<Room> listener)
    {
        if (listener != null &&
            RoomLoadListenerList.Contains(listener) == false)
        {
            RoomLoadListenerList.Add(listener);
        }
    }

    public void RemoveRoomLoadListener(Action<Room> listener)
    {
        RoomLoadListenerList.Remove(listener);
    }

    private void FireRoomLoadEvent(Room room)
    {
        for (int i = 0; i < RoomLoadListenerList.Count; ++i)
        {
            RoomLoadListenerList[i](room);
        }
    }

    /// <summary>
    /// If nothing is running, Update is called at once, so the new action may begin inside this
    /// call. Update re-enters here when it queues a keep-alive or a reconnect.
    /// </summary>
    private void QueueAction(Action action)
    {
        ActionList.Add(action);
        if (CurrentAction == null)
        {
            Update();
        }
    }

    /// <summary>
    /// Empties the queue and returns the settings from the last queued Action_UpdateSettings, or
    /// the applied settings if none is queued. For example, a queue of Wait, UpdateSettings(A),
    /// SendMessage, UpdateSettings(B) returns B, and the message is discarded. It throws when
    /// neither source has settings.
    /// </summary>
    private Settings DestroyQueue()
    {
        Settings settings = CurrentSettings;
        while (ActionList.Count > 0)
        {
            Action action = ActionList[0];
            ActionList.RemoveAt(0);
            if (action is Action_UpdateSettings)
            {
                Action_UpdateSettings updateAction = (Action_UpdateSettings)action;
                settings = updateAction.Settings;
            }
        }

        if (settings == null)
        {
            throw new Exception("Bad settings?");
        }

        return settings;
    }

    /// <summary>
    /// With the defaults (delay 120, variance 120, maxRetry 5), a drop after a working session
    /// waits 5 to 9 s. A failed connect attempt leaves NumRetry at 1 or more, so it waits 120 to
    /// 239 s. Once the seventh consecutive failed attempt leaves NumRetry at 7, which is more than
    /// 6, chat is disabled instead.
    /// </summary>
    private void QueueReconnect()
    {
        if (InitialConnect == true ||
            NumRetry > MaxRetry + 1)
        {
            QueueDisable();
            // This is set after QueueDisable on purpose. The disabling update may run immediately
            // and call Cleanup, which resets the error code.
            LastErrorCode = ErrorCode.ERROR_CODE_OFFLINE;
        }
        else
        {
            // The surviving settings are requeued unchanged. Because Cleanup has just removed the
            // client, Action_UpdateSettings will choose a full reconnect once the wait ends.
            Settings settings = DestroyQueue();
            Cleanup();

            if (NumRetry == 0 &&
                10 < ReconnectDelay + ReconnectVariance)
            {
                QueueAction(new Action_Wait(this, INITIAL_RECONNECT_DELAY, INITIAL_RECONNECT_VARIANCE));
            }
            else
            {
                QueueAction(new Action_Wait(this, ReconnectDelay, ReconnectVariance));
            }

            UpdateSettings(
                settings.Enabled,
                settings.Host,
                settings.Port,
                settings.Zone,
                settings.UserId,
                settings.ChatToken,
                settings.PlatformUserId,
                settings.GlobalChatRoomId,
                settings.IgnoreGlobalSoftLimit,
                settings.JoinGlobalChat,
                settings.JoinGuildChat);
        }
    }

    /// <summary>
    /// Requeues the newest settings with Enabled false. Action_UpdateSettings then calls Cleanup,
    /// and a later enable starts a new initial phase.
    /// </summary>
    private void QueueDisable()
    {
        InitialConnect = true;

        Settings settings = DestroyQueue();
        UpdateSettings(
            false,
            settings.Host,
            settings.Port,
            settings.Zone,
            settings.UserId,
            settings.ChatToken,
            settings.PlatformUserId,
            settings.GlobalChatRoomId,
            settings.IgnoreGlobalSoftLimit,
            settings.JoinGlobalChat,
            settings.JoinGuildChat);
    }

    /// <summary>
    /// Linear search by RoomId. A new room starts with HistoryLoaded false, so lookups and leave
    /// events ignore it until its history arrives.
    /// </summary>
    private Room GetOrCreateRoom(string roomId)
    {
        int i;
        for (i = 0; i < RoomList.Count; ++i)
        {
            Room room = RoomList[i];
            if (room.RoomId == roomId)
            {
                return room;
            }
        }

        Room newRoom = new Room(roomId);
        RoomList.Add(newRoom);
        return newRoom;
    }

    /// <summary>
    /// Live messages without a data object are ignored. Each field is optional, and a missing key
    /// keeps the Message default. Old is false to tell these apart from history. The message is
    /// stored and reported even if the room's history has not arrived yet.
    /// </summary>
    private void OnPublicMessage(BaseEvent evt)
    {
        Sfs2X.Entities.Room room = (Sfs2X.Entities.Room)evt.Params["room"];
        string message = (string)evt.Params["message"];
        SFSObject dataObj = (SFSObject)evt.Params["data"];

        if (dataObj != null)
        {
            Room roomInfo = GetOrCreateRoom(room.Name);

            Message info = new Message();
            info.Old = false;

            if (dataObj.ContainsKey("UserId"))
            {
                info.UserId = dataObj.GetUtfString("UserId");
            }

            if (dataObj.ContainsKey("MessageId"))
            {
                info.MessageId = dataObj.GetInt("MessageId");
            }

            if (dataObj.ContainsKey("Name"))
            {
                info.Name = dataObj.GetUtfString("Name");
            }

            if (dataObj.ContainsKey("Level"))
            {
                info.Level = dataObj.GetInt("Level");
            }
            
            if (dataObj.ContainsKey("PortraitId"))
            {
                info.PortraitId = dataObj.GetInt("PortraitId");
            }

            if (dataObj.ContainsKey("TitleId"))
            {
                info.TitleId = dataObj.GetInt("TitleId");
            }

            if (dataObj.ContainsKey("FlairId"))
            {
                info.FlairId = dataObj.GetInt("FlairId");
            }

            if (dataObj.ContainsKey("IsDev"))
            {
                info.IsDev = dataObj.GetBool("IsDev");
            }

            if (dataObj.ContainsKey("PlatformUserId"))
            {
                info.PlatformUserId = dataObj.GetUtfString("PlatformUserId");
            }

            if (dataObj.ContainsKey("DateMs"))
            {
                info.DateMs = dataObj.GetLong("DateMs");
            }

            if (dataObj.ContainsKey("Type"))
            {
                info.Type = (MessageType)dataObj.GetInt("Type");
            }

            info.Body = message;
            
            if (dataObj.ContainsKey("ParameterArray"))
            {
                info.ParameterArray = dataObj.GetUtfStringArray("ParameterArray");
            }

            roomInfo.MessageList.Add(info);
            FireMessageReceivedEvent(info, roomInfo);
        }
    }

    /// <summary>
    /// Only registers the room. Listeners hear about the join later, when its history response
    /// arrives.
    /// </summary>
    private void OnRoomJoin(BaseEvent evt)
    {
        Sfs2X.Entities.Room room = (Sfs2X.Entities.Room)evt.Params["room"];
        Room temp = GetOrCreateRoom(room.Name);
    }

    /// <summary>
    /// Responses to refresh and forceSaveHistory match neither case here. They are handled by the
    /// listeners that those actions attach themselves.
    /// </summary>
    private void OnExtensionResponse(BaseEvent evt)
    {
        string cmd = evt.Params["cmd"].ToString();

        switch (cmd)
        {
            // The join event fires before the history is replayed, so listeners see the room
            // before its old messages. Every history field is read without a presence check,
            // unlike the live path. RoomLoad fires after the last history message.
            case "roomHistory":
                {
                    Sfs2X.Entities.Room room = (Sfs2X.Entities.Room)evt.Params["room"];
                    ISFSObject dataObj = (ISFSObject)evt.Params["params"];

                    ISFSArray messageArray = dataObj.GetSFSArray("MessageArray");

                    Room roomInfo = GetOrCreateRoom(room.Name);
                    roomInfo.HistoryLoaded = true;
                    FireRoomJoinEvent(roomInfo);

                    for (int i = 0; i < messageArray.Size(); ++i)
                    {
                        ISFSObject messageObj = messageArray.GetSFSObject(i);

                        Message info = new Message();
                        info.Old = true;
                        info.MessageId = messageObj.GetInt("MessageId");
                        info.UserId = messageObj.GetUtfString("UserId");
                        info.Name = messageObj.GetUtfString("Name");
                        info.Level = messageObj.GetInt("Level");
                        info.PortraitId = messageObj.GetInt("PortraitId");
                        info.TitleId = messageObj.GetInt("TitleId");
                        info.FlairId = messageObj.GetInt("FlairId");
                        info.IsDev = messageObj.GetBool("IsDev");
                        info.PlatformUserId = messageObj.GetUtfString("PlatformUserId");
                        info.DateMs = messageObj.GetLong("DateMs");
                        info.Type = (MessageType)messageObj.GetInt("Type");
                        info.Body = messageObj.GetUtfString("Body");
                        info.ParameterArray = messageObj.GetUtfStringArray("ParameterArray");

                        roomInfo.MessageList.Add(info);
                        FireMessageReceivedEvent(info, roomInfo);
                    }

                    FireRoomLoadEvent(roomInfo);
                }
                break;
            // Leave fires only for rooms whose history had loaded, which mirrors the join event
            // firing only on history load.
            case "roomLeave":
                {
                    ISFSObject dataObj = (ISFSObject)evt.Params["params"];
                    string roomId = dataObj.GetUtfString("RoomId");

                    for (int i = 0; i < RoomList.Count; ++i)
                    {
                        Room room = RoomList[i];
                        if (room.RoomId == roomId)
                        {
                            if (room.HistoryLoaded == true)
                            {
                                FireRoomLeaveEvent(room);
                            }

                            RoomList.RemoveAt(i);
                            break;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// After this, the next idle Update sees the socket down and queues a reconnect.
    /// </summary>
    private void OnConnectionLost(BaseEvent evt)
    {
        for (int i = 0; i < RoomList.Count; ++i)
        {
            Room room = RoomList[i];
            if (room.HistoryLoaded == true)
            {
                FireRoomLeaveEvent(room);
            }
        }

        RoomList.Clear();
    }
}

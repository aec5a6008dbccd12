/*
 * Runs the game's chat as a single Unity component wrapping one NewChat client. Awake creates that
 * client and registers the message, room-join and room-load callbacks; Update pumps the client and
 * then runs queued main-thread actions; OnDestroy tears everything down. NewUpdateSettings builds
 * connection settings from Features, the environment and the web URL, and pushes them to the
 * client. Incoming messages are localized, filtered for blocked users, appended to the global or
 * guild log, and then handed to registered listeners. Log length is capped by a limit derived from
 * graphics quality, which is recomputed when quality changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using Dalnorex.Utility;


public class Chat : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy. The static members dereference it, so they
    /// require a live instance.
    /// </summary>
    public static Chat Inst = null;
    public static NewChat NewChatInst = null;
    /// <summary>
    /// Used when no room override is set, and for languages with no room of their own.
    /// </summary>
    private const int DEFAULT_GLOBAL_CHAT_ROOM_ID = 1;
    /// <summary>
    /// Set through Set_GlobalRoomId as a string and parsed to an int in NewUpdateSettings.
    /// </summary>
    private string GlobalRoomId;
    private Features ChatFeatures;
    private bool JoinGlobalChat = true;
    private bool JoinGuildChat = true;
    /// <summary>
    /// Actions queued here run inside the next Update call, on Unity's main thread.
    /// </summary>
    private Queue<System.Action> MainThreadActions = new Queue<System.Action>();
    /// <summary>
    /// Both logs are trimmed to ChatMessageLimit entries.
    /// </summary>
    private AdvancedQueue<NewChat.Message> globalChatLog = new AdvancedQueue<NewChat.Message>();
    private AdvancedQueue<NewChat.Message> guildChatLog = new AdvancedQueue<NewChat.Message>();

    public bool Connected
    {
        get
        {
            return NewChatInst.GetConnected();
        }
    }

    public AdvancedQueue<NewChat.Message> GlobalChatLog
    {
        get
        {
            return globalChatLog;
        }
    }

    public AdvancedQueue<NewChat.Message> GuildChatLog
    {
        get
        {
            return guildChatLog;
        }
    }

    public bool ConnectedToGlobalRoom
    {
        get
        {
            return (NewChatInst.GetGlobalRoom() != null);
        }
    }

    public bool ConnectedToGuildRoom
    {
        get
        {
            return (NewChatInst.GetGuildRoom() != null);
        }
    }

    public bool Connecting
    {
        get
        {
            return NewChatInst.GetConnecting();
        }
    }

    public int ChatMessageLimit { get; protected set; }

    /// <summary>
    /// Add ignores null and duplicate listeners, so each listener fires at most once per message.
    /// </summary>
    List<Action<NewChat.Message, NewChat.Room>> MessageReceivedListenerList = new List<Action<NewChat.Message, NewChat.Room>>();

    #region Static functions
    public static void NewUpdateSettings(bool ignoreGlobalSoftLimit = false)
    {
        // Chat connects only if the local save allows it, some chat kind is enabled, and the user
        // is not in the battle tutorial.
        bool enabled = GWLocalSave.ConnectToChat && (ChatEnabled || GlobalChatEnabled) && !GWGameState.Inst.UserData.IsBattleTutorial();
        
        Inst.ChatFeatures = GWGameState.Inst.Features;
        Inst.UpdateChatMessageLimit();        

        string serverAddr;
        int port = Inst.ChatFeatures.Global_Chat_Port;

        // The server address depends on the environment: localhost for Local, the production IP
        // for Production, and the dev IP for all others.
        if (GoWApplication.EnvironmentID == GoWApplication.eEnvironment.Local)
        {
            serverAddr = "localhost";
        }
        else if (GoWApplication.EnvironmentID == GoWApplication.eEnvironment.Production)
        {
            serverAddr = Inst.ChatFeatures.Global_Chat_IP;
        }
        else
        {
            serverAddr = Inst.ChatFeatures.Global_Chat_IP_Dev;
        }

        string tcpIpAddress;
        {
            // special case for tcp

            string webUrl = GoWApplication.PARSE_WEB_URL;
            // The TCP host is taken from the web URL: the scheme is stripped, then anything from
            // the first ':' and then from the first '/' is dropped. Any scheme other than http or
            // https throws.
            if (webUrl.StartsWith("https://"))
            {
                webUrl = webUrl.Substring(8);
            }
            else if (webUrl.StartsWith("http://"))
            {
                webUrl = webUrl.Substring(7);
            }
            else
            {
                throw new Exception("unknown url: " + webUrl);
            }
            if (webUrl.Contains(":"))
            {
                webUrl = webUrl.Split(':')[0];
            }
            if (webUrl.Contains("/"))
            {
                webUrl = webUrl.Split('/')[0];
            }

            tcpIpAddress = webUrl;
        }

        string userId = GWGameState.Inst.UserData.Id;
        string authToken = GWGameState.Inst.UserData.ChatToken;
        // START ChatNotification
        int globalRoomId = DEFAULT_GLOBAL_CHAT_ROOM_ID;
        // If the override does not parse, TryParse sets globalRoomId to 0, not to the default
        // room.
        if (!string.IsNullOrEmpty(Inst.GlobalRoomId) )
        {
            int.TryParse(Inst.GlobalRoomId, out globalRoomId);            
        }
        // END ChatNotification

        string voidString = string.Empty;

        NewChatInst.SetKeepAlivePingTime(Inst.ChatFeatures.Global_Chat_Ping_Time);

        NewChatInst.SetLoginTimeout(Inst.ChatFeatures.Global_Chat_Login_Timeout);

        NewChatInst.UpdateSettings(
          enabled,
		  serverAddr,
          port,
          tcpIpAddress,
		  userId,
          authToken,
		  voidString,
          globalRoomId,
		  ignoreGlobalSoftLimit,
          Inst.JoinGlobalChat,
          Inst.JoinGuildChat
        );
    }   

    public static bool ChatEnabled
    {
        get
        {
            // UserHasCommunicationPrivileges always returns true, so this reduces to global or
            // guild chat being enabled.
            return (GlobalChatEnabled || GuildChatEnabled) && UserHasCommunicationPrivileges;
        }
    }

    public static bool GlobalChatEnabled
    {
        get
        {
            return (GWGameState.Inst.Features != null && GWGameState.Inst.Features.Global_Chat);
        }
    }

    public static bool GuildChatEnabled
    {
        get
        {
            // Guild chat additionally needs the user to be in a guild.
            return (GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.IsInGuild
                && GWGameState.Inst.Features != null && GWGameState.Inst.Features.Guild_Chat);
        }
    }

    public static bool UserHasCommunicationPrivileges
    {
        get
        {
            return true;
        }
    }

    public static string GetGlobalRoomIdForCurrentLanguage() { return GetGlobalRoomIdForLanguage(LocalizationMgr.Inst.Language); }
    /// <summary>
    /// Maps languages to room ids, and formats the result with "000" so it is at least three
    /// digits. For example, the default becomes "001" and German becomes "100"; NewUpdateSettings
    /// parses these back to 1 and 100.
    /// </summary>
    public static string GetGlobalRoomIdForLanguage(LocalizationMgr.Languages language)
    {
        int globalRoomId = Chat.DEFAULT_GLOBAL_CHAT_ROOM_ID;
        switch (language)
        {
            case LocalizationMgr.Languages.German:      globalRoomId = 100; break;
            case LocalizationMgr.Languages.Spanish:     globalRoomId = 200; break;
            case LocalizationMgr.Languages.French:      globalRoomId = 300; break;
            case LocalizationMgr.Languages.Italian:     globalRoomId = 400; break;
            case LocalizationMgr.Languages.Russian:     globalRoomId = 500; break;
            case LocalizationMgr.Languages.Chinese:     globalRoomId = 600; break;
            case LocalizationMgr.Languages.Japanese:    globalRoomId = 700; break;
            case LocalizationMgr.Languages.Korean:      globalRoomId = 800; break;
            default:                                        break;
        }
        return globalRoomId.ToString("000");
    }

    public static Color GetFontColorForMessageType(NewChat.MessageType msgType)
    {
        // Message types not matched below keep this amber default.
        Color color = new Color32(236, 169, 16, 255);

        // START RaretUltraMessage
        if (msgType == NewChat.MessageType.UltraRare)
        {
            // UltraRare messages reuse the Epic rarity colour.
            color = GWTroopDataMgr.Inst.RarityColors[(int)TroopRarity.Epic];
        }
        else if (msgType == NewChat.MessageType.Legendary)
        {
            color = GWTroopDataMgr.Inst.RarityColors[(int)TroopRarity.Legendary];
        }
        else if (msgType == NewChat.MessageType.Mythic)
        {
            color = GWTroopDataMgr.Inst.RarityColors[(int)TroopRarity.Mythic];
        }
        // END RaretUltraMessage
        else if (msgType == NewChat.MessageType.Special)
        {
            color = new Color(0.4f, 1, 0, 1);
        }
        else if (msgType == NewChat.MessageType.Announcement)
        {
            color = new Color(0.44f, 0.93f, 1f, 1f);
        }
        else if (msgType == NewChat.MessageType.System)
        {
            color = new Color(0.87f, 0.87f, 0.87f, 1f);
        }
        else if (msgType == NewChat.MessageType.Guild_1 || msgType == NewChat.MessageType.Guild_2 || msgType == NewChat.MessageType.Guild_3)
        {
            color = new Color(0.82f, 1f, 0.62f, 1f);
        }
        else if (msgType == NewChat.MessageType.Guild_4)
        {
            color = new Color(0.35f, 1f, 0.34f, 1f);
        }
        else if (msgType == NewChat.MessageType.Guild_5)
        {
            color = new Color(1f, 0.99f, 0.39f, 1f);
        }
        else if (msgType == NewChat.MessageType.Dev)
        {
            color = new Color32(231, 5, 243, 255);
        }
        else if (msgType == NewChat.MessageType.Title)
        {
            color = new Color(0.38f, 0.38f, 0.38f, 1f);
        }

        return color;
    }

    /// <summary>
    /// For message types listed in Global_Chat_Apply_Chance_On_Types, a roll in 0..100 drops the
    /// message when it is at or below Global_Chat_Message_Chance. With a chance of 30, a roll of 25
    /// is dropped and a roll of 70 is sent.
    /// </summary>
    public static void SendMessage(string message, NewChat.ChatType sendTo, string[] parameterArray, NewChat.MessageType messageType)
    {
        // START RareUltraMsg
        if (Array.FindIndex(GWGameState.Inst.Features.Global_Chat_Apply_Chance_On_Types, el => el == (int)messageType) >= 0)
        {
            float chance = UnityEngine.Random.value * 100;
            if (chance <= GWGameState.Inst.Features.Global_Chat_Message_Chance)
            {
                return;
            }
        }
        // END RareUltraMsg

        NewChatInst.SendMessage(message, sendTo, parameterArray, messageType);
    }

    public void Set_GlobalRoomId(string roomId)
    {
        GlobalRoomId = roomId;
    }

    public void Set_JoinGlobalChat(bool joinGlobalChat)
    {
        JoinGlobalChat = joinGlobalChat;
    }

    public void Set_JoinGuildChat(bool joinGuildChat)
    {
        JoinGuildChat = joinGuildChat;
    }

    public bool Get_JoinGlobalChat()
    {
        return JoinGlobalChat;
    }

    public bool Get_JoinGuildChat()
    {
        return JoinGuildChat;
    }

    /// <summary>
    /// StopAllCoroutines is deferred through MainThreadActions rather than called directly.
    /// </summary>
    private void DoLogoutCallback()
    {
        MainThreadActions.Enqueue(delegate()
        {
            StopAllCoroutines();
        });
	}
    #endregion

    #region Unity Callbacks

    public void Awake()
    {
        // A second Chat component destroys its own GameObject, so only the first instance
        // survives.
        if (Chat.Inst != null)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }

        Chat.Inst = this;
        // The NewChat callbacks are registered before any Update runs, so the client's first
        // events already reach this component.
        NewChatInst = new NewChat(10*12, 10*12, 5);
        NewChatInst.AddMessageReceivedListener(NewChat_OnMessageReceived);
        NewChatInst.AddRoomJoinListener(NewChat_OnRoomJoin);
        NewChatInst.AddRoomLoadListener(NewChat_OnRoomLoad);

        UpdateChatMessageLimit();
        // Recomputes the log limit whenever the quality level changes.
        HelperFunctions.OnQualityChanged += OnQualitySettingsChanged;
    }

    public void Update()
    {
        NewChatInst.Update();

        // Queued actions run in the order they were queued.
        while (MainThreadActions.Count > 0)
        {
            if (MainThreadActions.Peek() != null)
            {
                MainThreadActions.Dequeue()();
            }
        }
    }

    private void OnDestroy()
    {
        // A duplicate destroyed in Awake reaches here too, and must not tear down the live
        // instance's client.
        if (Chat.Inst != this)
        {
            return;
        }

        DoLogoutCallback();
        HelperFunctions.OnQualityChanged -= OnQualitySettingsChanged;
        Chat.Inst = null;

        NewChatInst.Cleanup();
        NewChatInst = null;
    }

    /// <summary>
    /// A locally built system message goes through the same path as network messages, so it is
    /// localized, logged and broadcast to listeners.
    /// </summary>
    private void PushSystemMessageToChatRoom(NewChat.Room room, string msg)
    {
        var systemMsg = new NewChat.Message(msg, HelperFunctions.GetCurrentUTCTimeAsEpoch(), NewChat.MessageType.System, string.Empty, string.Empty, string.Empty, string.Empty, -1, 0, -1, -1);
        NewChat_OnMessageReceived(systemMsg, room);
    }

    private void PushMessageToChatRoom(NewChat.Room room, NewChat.Message msg)
    {
        // Messages for a null room, or for a room that is neither the current global nor the
        // current guild room, are dropped.
        if (room != null && NewChatInst.GetGlobalRoom() == room)
        {
            PushMessageToChatLog(ref globalChatLog, msg, room);
        }
        else if (room != null && NewChatInst.GetGuildRoom() == room)
        {
            PushMessageToChatLog(ref guildChatLog, msg, room);
        }
    }

    private void PushMessageToChatLog(ref AdvancedQueue<NewChat.Message> chatLog, NewChat.Message message, NewChat.Room room)
    {
        // skip blocked users
        if(GWGameState.Inst.UserData.IsUserBlocked(message.UserId))
        {
            return;
        }
       
        RemoveMessagesFromChatLog(ref chatLog);
        chatLog.Enqueue(message);
        FireMessageReceivedEvent(message, room);
    }

    protected void RemoveMessagesFromChatLog(ref AdvancedQueue<NewChat.Message> chatLog)
    {
        if (null == chatLog) { return; }

        // Using >= frees one slot before the append. With a limit of 50 and 50 entries, the log
        // drops to 49 and the new message brings it back to 50. When called from
        // UpdateChatMessageLimit, a log ends at most one entry below the limit.
        while (chatLog.Count >= ChatMessageLimit)
        {
            chatLog.Dequeue();
        }
    }

    public void AddMessageReceivedListener(Action<NewChat.Message, NewChat.Room> listener)
    {
        if (null != listener && !MessageReceivedListenerList.Contains(listener))
        {
            MessageReceivedListenerList.Add(listener);
        }
    }

    public void RemoveMessageReceivedListener(Action<NewChat.Message, NewChat.Room> listener)
    {
        MessageReceivedListenerList.Remove(listener);
    }

    private void FireMessageReceivedEvent(NewChat.Message message, NewChat.Room room)
    {
        // Listeners fire in registration order, and only for messages that were actually logged.
        for (int i = 0; i < MessageReceivedListenerList.Count; ++i)
        {
            MessageReceivedListenerList[i](message, room);
        }
    }

    #endregion

    #region NewChat Callbacks
    private void NewChat_OnMessageReceived(NewChat.Message message, NewChat.Room room)
    {
        AddLocalizationToMessage(message);        
        PushMessageToChatRoom(room, message);
    }

    /// <summary>
    /// Clearing on join keeps an earlier room's history out of the new room's log.
    /// </summary>
    private void NewChat_OnRoomJoin(NewChat.Room room)
    {
        if (room == NewChatInst.GetGlobalRoom())
        {
            Inst.GlobalChatLog.Clear();
        }
        else if (room == NewChatInst.GetGuildRoom())
        {
            Inst.GuildChatLog.Clear();
        }
    }

    private void NewChat_OnRoomLoad(NewChat.Room room)
    {
        if (room == NewChatInst.GetGlobalRoom())
        {
            // Joining the global room posts a localized system line that includes the room id.
            PushSystemMessageToChatRoom(room, LocalizationMgr.GetText("[JOINED_ROOM]", room.RoomId));
        }
        else if (room == NewChatInst.GetGuildRoom())
        {
            string guildAnnouncement = string.Empty;
            if (GWGameState.Inst.GuildData != null && GWGameState.Inst.GuildData.Announcement != null)
                guildAnnouncement = GWGameState.Inst.GuildData.Announcement;

            string txt = LocalizationMgr.GetText("[ANNOUNCEMENT]") + ": " + guildAnnouncement;
            
            // The guild announcement is posted as a message marked Old, with an empty body after
            // the label when the guild has none.
            var msg = new NewChat.Message(txt, HelperFunctions.GetCurrentUTCTimeAsEpoch(), NewChat.MessageType.Announcement, string.Empty, string.Empty, string.Empty, string.Empty, -1, 0, -1, -1);
            msg.Old = true;
            NewChat_OnMessageReceived(msg, room);
        }
    }
    #endregion

    private void AddLocalizationToMessage(NewChat.Message message)
    {
        // Only bodies starting with "[" are treated as localization keys; other messages pass
        // through unchanged.
        if (null == message || string.IsNullOrEmpty(message.Body) || !message.Body.StartsWith("["))
        {
            return;
        }
        
        // paramArray is the message's own array when present, so localized parameters replace the
        // originals in place.
        string [] paramArray = message.ParameterArray != null ? message.ParameterArray : new string[0];        

        for (int i = 0; i < paramArray.Length; ++i)
        {
            if (string.IsNullOrEmpty(paramArray[i]) || !paramArray[i].StartsWith("["))
                continue;

            paramArray[i] = LocalizationMgr.GetText(paramArray[i]);
        }
        
        message.Body = LocalizationMgr.GetText(message.Body, paramArray);
    }

    /// <summary>
    /// Returns the DateMs of the chosen log's Last entry, or 0 for an empty log or an unknown chat
    /// type.
    /// </summary>
    public long GetLatestMessageTime(NewChat.ChatType chatType)
    {
        switch (chatType)
        {
            case NewChat.ChatType.Global:
                if (null == GlobalChatLog || GlobalChatLog.Count == 0)
                {
                    return 0;
                }
                return GlobalChatLog.Last.DateMs;

            case NewChat.ChatType.Guild:
                if (null == GuildChatLog || GuildChatLog.Count == 0)
                {
                    return 0;
                }
                return GuildChatLog.Last.DateMs;
        }
        return 0;
    }

    // BEGIN dynamic chat setting
    // Tell the chat client the dynamic settings have changed; it should recalculate
    public void OnQualitySettingsChanged(float newQualityPercent)
    {
        UpdateChatMessageLimit();
    }
    // END dynamic chat settings

    protected void UpdateChatMessageLimit()
    {
        // The limit is set before both logs are trimmed, and listeners are then told the new
        // value.
        ChatMessageLimit = CaluclateChatMessageLimit();
        RemoveMessagesFromChatLog(ref globalChatLog);
        RemoveMessagesFromChatLog(ref guildChatLog);

        if (null != OnChatMessageLimitChanged)
        {
            OnChatMessageLimitChanged(ChatMessageLimit);
        }
    }

    /// <summary>
    /// Called with the new limit after both logs have been trimmed to it.
    /// </summary>
    public Action<int> OnChatMessageLimitChanged;

    /// <summary>
    /// Returns 50 without Features. Otherwise it maps the quality percentage onto the limit table
    /// by rounding, using a table of {200} when none is provided. With {50, 100, 200}, quality 0.5
    /// gives index 1 (limit 100) and quality 0.8 gives index 2 (limit 200).
    /// </summary>
    protected int CaluclateChatMessageLimit()
    {
        Features features = GWGameState.Inst.Features;
        if (null == features)
        {
            return 50;
        }

        float percentQuality = 0.50f;
        percentQuality = HelperFunctions.GetCurrentQualityPercent();

        int[] chatMessageLimits = features.ChatMessageLimits;
        if (chatMessageLimits == null || chatMessageLimits.Length == 0)
        {
            chatMessageLimits = new int[] { 200 };
        }

        int index = Mathf.RoundToInt(percentQuality * (chatMessageLimits.Length - 1));
        // The clamp keeps out-of-range quality values inside the table.
        return chatMessageLimits[Mathf.Clamp(index, 0, chatMessageLimits.Length - 1)];
    }
}

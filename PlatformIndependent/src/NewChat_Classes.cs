/*
 * Defines the queued actions that NewChat runs one at a time, plus the Settings, Message and Room
 * data types. Each action's OnBegin can start a timeout stored as Unix seconds, which Update
 * checks through GetExpired. An action ends by setting Chat.CurrentAction to null, which it does
 * at once in OnBegin, when a condition polled in OnUpdate holds, or from a SmartFox event handler.
 * Action_UpdateSettings puts Connect and Login, or Refresh, at the front of the queue so they run
 * before anything already waiting. The nested classes work directly on NewChat's private state.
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
    /// A Timeout of 0 leaves Expires at 0, which GetExpired treats as never expiring.
    /// </summary>
    public class Action
    {
        public NewChat Chat;
        public uint Timeout;
        public uint Expires;

        public Action(NewChat chat, uint timeout)
        {
            Chat = chat;
            Timeout = timeout;
            Expires = 0;
        }

        /// <summary>
        /// The comparison is strict. An action started at t=1000 with Timeout 30 gets Expires 1030
        /// and counts as expired from second 1031.
        /// </summary>
        public bool GetExpired()
        {
            if (Expires != 0)
            {
                if (Expires < (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Subclasses call this first so the timeout is measured from the moment the action starts.
        /// </summary>
        public virtual void OnBegin()
        {
            Expires = 0;
            if (Timeout > 0)
            {
                Expires = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds) + Timeout;
            }
        }

        public virtual void OnUpdate()
        {
        }
    }

    public class Action_Connect : Action
    {
        public Action_Connect(NewChat chat) : base(chat, chat.LoginTimeout)
        {
        }

        /// <summary>
        /// Each attempt builds a new client. ThreadSafeMode holds events until Update calls
        /// ProcessEvents, so handlers run on the caller's thread. The attempt is counted toward the
        /// retry limit here.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();

            Chat.SmartFoxClient = new SmartFox(false);
            Chat.SmartFoxClient.ThreadSafeMode = true;
            Chat.SmartFoxClient.Debug = false;
            
            Chat.SmartFoxClient.Logger.EnableConsoleTrace = false;
            // Makes the banned-login error message the server's raw parameter text, which
            // Action_Login parses as JSON.
            SFSErrorCodes.SetErrorMessage((int)SmartFoxErrorCodeEnum.ERROR_USER_BANNED, "{0}");

            ConfigData cd = new ConfigData();
            cd.Port = Chat.CurrentSettings.Port;
            cd.Host = Chat.CurrentSettings.Host;
            cd.Zone = Chat.CurrentSettings.Zone;
            cd.Debug = false;
            Chat.SmartFoxClient.Connect(cd);
            Chat.NumRetry++;
        }

        /// <summary>
        /// Polls until the attempt settles. Failure goes to the reconnect path. Success resets the
        /// retry count and attaches the handlers that fill rooms and messages.
        /// </summary>
        public override void OnUpdate()
        {
            if (Chat.SmartFoxClient.IsConnecting == false)
            {
                if (Chat.SmartFoxClient.IsConnected == false)
                {
                    Chat.CurrentAction = null;
                    Chat.QueueReconnect();
                }
                else
                {
                    Chat.NumRetry = 0;
					Chat.SmartFoxClient.AddEventListener(SFSEvent.PUBLIC_MESSAGE, Chat.OnPublicMessage);
                    Chat.SmartFoxClient.AddEventListener(SFSEvent.ROOM_JOIN, Chat.OnRoomJoin);
                    Chat.SmartFoxClient.AddEventListener(SFSEvent.EXTENSION_RESPONSE, Chat.OnExtensionResponse);
                    Chat.SmartFoxClient.AddEventListener(SFSEvent.CONNECTION_LOST, Chat.OnConnectionLost);
                }

                Chat.CurrentAction = null;
            }
        }
    }

    /// <summary>
    /// Sends the ping and finishes in OnBegin without waiting for a reply.
    /// </summary>
    public class Action_KeepAlive : Action
    {
        public Action_KeepAlive(NewChat chat) : base(chat, 30)
        {
        }

        public override void OnBegin()
        {
            base.OnBegin();
            SFSObject dataObj = new SFSObject();
            Chat.SmartFoxClient.Send(new ExtensionRequest("keepAlive", dataObj));
            Chat.CurrentAction = null;
        }
    }
    
    /// <summary>
    /// Sends the login with the token and room preferences in the parameter object. It ends on
    /// LOGIN or LOGIN_ERROR. If neither arrives within LoginTimeout, Update treats the expiry as a
    /// connection failure. Both handlers remove the two listeners so this instance receives no
    /// further events.
    /// </summary>
    protected class Action_Login : Action
    {
        public Action_Login(NewChat chat) : base(chat, chat.LoginTimeout)
        {
        }

        public override void OnBegin()
        {
            base.OnBegin();
            Chat.SmartFoxClient.AddEventListener(SFSEvent.LOGIN, OnLogin);
            Chat.SmartFoxClient.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);

            SFSObject dataObj = new SFSObject();
            dataObj.PutUtfString("ChatToken", Chat.CurrentSettings.ChatToken);
            dataObj.PutUtfString("PlatformUserId", Chat.CurrentSettings.PlatformUserId);

            dataObj.PutInt("GlobalChatRoomId", Chat.CurrentSettings.GlobalChatRoomId);
            dataObj.PutBool("IgnoreGlobalSoftLimit", Chat.CurrentSettings.IgnoreGlobalSoftLimit);
            dataObj.PutBool("JoinGlobalChat", Chat.CurrentSettings.JoinGlobalChat);
            dataObj.PutBool("JoinGuildChat", Chat.CurrentSettings.JoinGuildChat);

            Chat.SmartFoxClient.Send(new Sfs2X.Requests.LoginRequest(
                Chat.CurrentSettings.UserId,
                "IT'S A SECRET TO EVERYBODY",
                Chat.CurrentSettings.Zone,
                dataObj));
        }

        public override void OnUpdate()
        {
        }
        
        /// <summary>
        /// Update picks up the logged-in user on its next pass and sets UserId.
        /// </summary>
        private void OnLogin(BaseEvent evt)
        {
            Chat.SmartFoxClient.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
            Chat.SmartFoxClient.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);

            User user = (User)evt.Params["user"];
            Chat.CurrentAction = null;
        }

        /// <summary>
        /// A rejected login disables chat instead of retrying. Codes are compared by their string
        /// forms. For a ban, the message is JSON carrying ChatBanReason and ChatBanExpires.
        /// </summary>
        private void OnLoginError(BaseEvent evt)
        {
            Chat.SmartFoxClient.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
            Chat.SmartFoxClient.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            Chat.CurrentAction = null;
            Chat.QueueDisable();

            if (evt.Params["errorCode"].ToString() == ((int)SmartFoxErrorCodeEnum.ERROR_USER_NOT_RECOGNIZED).ToString())
            {
                Chat.LastErrorCode = ErrorCode.ERROR_CODE_BAD_TOKEN;
            }
            else if (evt.Params["errorCode"].ToString() == ((int)SmartFoxErrorCodeEnum.ERROR_BAD_ZONE).ToString())
            {
                Chat.LastErrorCode = ErrorCode.ERROR_CODE_BAD_ZONE;
            }
            else if (evt.Params["errorCode"].ToString() == ((int)SmartFoxErrorCodeEnum.ERROR_USER_BANNED).ToString())
            {
                string errorMessage = evt.Params["errorMessage"].ToString();
                JObject o = JObject.Parse(errorMessage);
                Chat.ChatBanReason = o["ChatBanReason"].ToString();
                Chat.ChatBanExpires = (uint)o["ChatBanExpires"];
                Chat.LastErrorCode = ErrorCode.ERROR_CODE_BANNED;
            }
            else
            {
                Chat.LastErrorCode = ErrorCode.ERROR_CODE_BAD_LOGIN;
            }
        }
    }

    /// <summary>
    /// Resends the room preferences over the existing session. Only the reply with cmd "refresh"
    /// ends the action; other extension responses leave it waiting until it finishes or times out.
    /// </summary>
    public class Action_Refresh : Action
    {
        public Action_Refresh(NewChat chat) : base(chat, 30)
        {
        }

        public override void OnBegin()
        {
            base.OnBegin();
            Chat.SmartFoxClient.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnSuccess);

            SFSObject dataObj = new SFSObject();
            dataObj.PutInt("GlobalChatRoomId", Chat.CurrentSettings.GlobalChatRoomId);
            dataObj.PutBool("IgnoreGlobalSoftLimit", Chat.CurrentSettings.IgnoreGlobalSoftLimit);
            dataObj.PutBool("JoinGlobalChat", Chat.CurrentSettings.JoinGlobalChat);
            dataObj.PutBool("JoinGuildChat", Chat.CurrentSettings.JoinGuildChat);
            
            Chat.SmartFoxClient.Send(new ExtensionRequest("refresh", dataObj));
        }

        public override void OnUpdate()
        {
        }

        private void OnSuccess(BaseEvent evt)
        {
            string cmd = evt.Params["cmd"].ToString();
            if (cmd == "refresh")
            {
                Chat.SmartFoxClient.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnSuccess);
                Chat.CurrentAction = null;
            }
        }
    }

    public class Action_SendMessage : Action
    {
        private string Message;
        private ChatType SendTo;
        private string[] ParameterArray;
        private MessageType Type;

        /// <summary>
        /// A null parameter array becomes an empty one, so the request always carries an array.
        /// </summary>
        public Action_SendMessage(NewChat chat, string message, ChatType sendTo, string[] parameterArray, MessageType type) : base(chat, 30)
        {
            if (sendTo != ChatType.Global &&
                sendTo != ChatType.Guild &&
                sendTo != ChatType.All)
            {
                throw new Exception("bad sendTo type");
            }

            Message = message;
            SendTo = sendTo;
            ParameterArray = parameterArray;
            if (ParameterArray == null)
            {
                ParameterArray = new string[0];
            }
            Type = type;
        }

        /// <summary>
        /// With All, the message is sent twice, once to each loaded room. A room that is not loaded
        /// is skipped without any error.
        /// </summary>
        public override void OnBegin()
        {
            Room room;

            if (SendTo == ChatType.Global ||
                SendTo == ChatType.All)
            {
                room = Chat.GetGlobalRoom();
                if (room != null)
                {
                    Send(room.RoomId);
                }
            }

            if (SendTo == ChatType.Guild ||
                SendTo == ChatType.All)
            {
                room = Chat.GetGuildRoom();
                if (room != null)
                {
                    Send(room.RoomId);
                }
            }

            Chat.CurrentAction = null;
        }

        private void Send(string roomId)
        {
            SFSObject dataObj = new SFSObject();
            dataObj.PutInt("Type", (int)Type);
            dataObj.PutUtfString("RoomId", roomId);
            dataObj.PutUtfString("Message", Message);
            dataObj.PutUtfStringArray("ParameterArray", ParameterArray);
            Chat.SmartFoxClient.Send(new ExtensionRequest("sendMessage", dataObj));
        }
    }
    
    /// <summary>
    /// Ends only when the reply with cmd "forceSaveHistory" arrives, or when the 30-second timeout
    /// expires.
    /// </summary>
    public class Action_ServerForceSaveHistory : Action
    {
        public Action_ServerForceSaveHistory(NewChat chat) : base(chat, 30)
        {
        }

        public override void OnBegin()
        {
            base.OnBegin();
            Chat.SmartFoxClient.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnSuccess);

            SFSObject dataObj = new SFSObject();
            Chat.SmartFoxClient.Send(new ExtensionRequest("forceSaveHistory", dataObj));
        }

        private void OnSuccess(BaseEvent evt)
        {
            string cmd = evt.Params["cmd"].ToString();
            if (cmd == "forceSaveHistory")
            {
                Chat.SmartFoxClient.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnSuccess);
                Chat.CurrentAction = null;
            }
        }
    }
    
    public class Action_UpdateSettings : Action
    {
        public Settings Settings;

        public Action_UpdateSettings(NewChat chat, Settings settings) : base(chat, 30)
        {
            if (settings == null)
            {
                throw new Exception("unexpected null settings");
            }
            Settings = settings;
        }

        /// <summary>
        /// A reconnect is needed when there are no applied settings, no client, or a change in
        /// Enabled, Host, Port, Zone or UserId. Any other change goes through Refresh. Login is
        /// inserted first and Connect second, so Connect ends up first in the queue.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();

            if (Settings.Enabled == true)
            {
                bool reconnect = false;

                if (Chat.CurrentSettings == null ||
                    Chat.SmartFoxClient == null ||
                    Chat.CurrentSettings.Enabled != Settings.Enabled ||
                    Chat.CurrentSettings.Host != Settings.Host ||
                    Chat.CurrentSettings.Port != Settings.Port ||
                    Chat.CurrentSettings.Zone != Settings.Zone ||
                    Chat.CurrentSettings.UserId != Settings.UserId)
                {
                    reconnect = true;
                }

                Chat.CurrentSettings = Settings;

                if (reconnect == true)
                {
                    Chat.ActionList.Insert(0, new Action_Login(Chat));
                    Chat.ActionList.Insert(0, new Action_Connect(Chat));
                }
                else
                {
                    Chat.ActionList.Insert(0, new Action_Refresh(Chat));
                }
            }
            else
            {
                // Disabling drops the connection and rooms without firing leave events, and resets
                // the error code.
                Chat.Cleanup();
                Chat.CurrentSettings = Settings;
            }

            Chat.CurrentAction = null;
        }
    }

    public class Action_Wait : Action
    {
        public uint Wait;
        public uint StartDate;

        /// <summary>
        /// Timeout is 0, so a wait never expires and ends only in OnUpdate or through SkipWait.
        /// Random.Next(variance) yields 0 to variance-1: a wait of 120 with variance 120 lasts 120
        /// to 239 s, and a variance of 0 adds nothing.
        /// </summary>
        public Action_Wait(NewChat chat, uint wait, uint variance) : base(chat, 0)
        {
            System.Random r = new System.Random();
            Wait = wait + (uint)r.Next((int)variance);
        }

        public override void OnBegin()
        {
            base.OnBegin();
            StartDate = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        public override void OnUpdate()
        {
            if (StartDate + Wait <= (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds))
            {
                Chat.CurrentAction = null;
            }
        }
    }
    
    /// <summary>
    /// Host, Port, Zone and UserId decide whether a change needs a reconnect. The room-preference
    /// fields are resent on Login and Refresh.
    /// </summary>
    public class Settings
    {
        public bool Enabled;
        public string Host;
        public int Port;
        public string Zone;
        public string UserId;
        public string ChatToken;
        public string PlatformUserId;

        public int GlobalChatRoomId;
        public bool IgnoreGlobalSoftLimit;
        public bool JoinGlobalChat;
        public bool JoinGuildChat;
    }

    /// <summary>
    /// Filled field by field by NewChat for server messages, or built through the second
    /// constructor for local ones.
    /// </summary>
    public class Message
    {
        public bool Old;
        public int MessageId;
        public string UserId;
        public string Name;
        public int Level;
        public int PortraitId;
        public int TitleId;
        public int FlairId;
        public bool IsDev;
        public string PlatformUserId;
        public long DateMs;
        public MessageType Type;
        public string Body;

        public bool IsTimeMessage;
        public string[] ParameterArray = new string[] { };
        public string NameCode = "DO_NOT_USE_KTHX";
        public string PrefixName = string.Empty;
        public string SuffixName = string.Empty;

        public Message() { }

        public Message(string message, long utcTime, MessageType messageType, string userName = "", string displayName = "",
            string suffixName = "", string prefixName = "", int titleId = -1, int portraitId = 0, int userLevel = -1, int flairId = -1)
        {
            Body = message;
            DateMs = utcTime;
            Type = messageType;
            Name = displayName;
            Level = userLevel;

            // Guild_4 and Guild_5 wrap the display name in one or two asterisks on both sides.
            switch (Type)
            {
                case MessageType.Guild_4:
                    SuffixName = "*";
                    PrefixName = SuffixName;
                    break;
                case MessageType.Guild_5:
                    SuffixName = "**";
                    PrefixName = SuffixName;
                    break;
                case MessageType.Normal:
                    if (IsDev)
                    {
                        Type = MessageType.Dev;
                        SuffixName = " [Dev]";
                    }
                    break;
                default: break;
            }
        }

        public bool IsSystemMessage()
        {
            return Type == MessageType.System;
        }

        /// <summary>
        /// Time markers are System messages flagged with IsTimeMessage, and CanAppendMessageData
        /// never merges them.
        /// </summary>
        public static Message CreateTimeMessage(long UTCTime)
        {
            return new Message(string.Empty, UTCTime, MessageType.System, string.Empty, string.Empty, string.Empty, string.Empty, -1, 0, -1, -1)
            {
                IsTimeMessage = true
            };
        }

        public bool IsAnnouncementMessage()
        {
            switch (Type)
            {
                case MessageType.UltraRare:
                case MessageType.Legendary:
                case MessageType.Mythic:
                case MessageType.Announcement:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true only when both messages are ordinary, non-time messages with the same
        /// UserId. For example, two Normal messages from one user give true, while a Legendary
        /// message on either side, or a null argument, gives false.
        /// </summary>
        public bool CanAppendMessageData(Message msgData)
        {
            if (msgData == null ||
                IsSystemMessage() || 
                msgData.IsSystemMessage() ||
                IsAnnouncementMessage() ||
                msgData.IsAnnouncementMessage() ||
                IsTimeMessage ||
                msgData.IsTimeMessage ||
                msgData.UserId != UserId)
            {
                return false;
            }

            return true;
        }
    }
    
    /// <summary>
    /// A 3-character RoomId means global, and any other length means guild. NewChat's room lookups
    /// also require HistoryLoaded, which is set when the server's history response arrives.
    /// </summary>
    public class Room
    {
        public string RoomId;
        public bool HistoryLoaded;
        /// <summary>
        /// Holds history messages first and then live ones. Nothing in the code shown ever removes
        /// entries.
        /// </summary>
        public List<Message> MessageList = new List<Message>();

        public Room(string roomId)
        {
            RoomId = roomId;
        }

        public ChatType GetChatType()
        {
            if (RoomId.Length == 3)
            {
                return ChatType.Global;
            }
            return ChatType.Guild;
        }
    }
}

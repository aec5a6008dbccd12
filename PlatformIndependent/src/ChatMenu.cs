using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat overlay on the chat menu system. Once pushed it stays there and is shown and hidden
/// (OnActivated, OnDeactivated) instead of being popped. It listens to the chat connection, keeps
/// the unread state of each channel and the chat text size, and passes them on to the menus inside
/// it (IChatMenuChild) and to the detailed chat menu while that is open.
/// </summary>
public class ChatMenu : GWMenu
{
    /// <summary>
    /// A chat room the player is in.
    /// </summary>
    public class ChatRoomInfo
    {
        public NewChat.ChatType ChatType;
        public string RoomId;

        public ChatRoomInfo(NewChat.ChatType chatType, string roomId)
        {
            ChatType = chatType;
            RoomId = roomId;
        }
    }

    public enum DisconnectReason
    {
        Unknown,
        LeftChat,
    }

    public static ChatMenu Inst { get; private set; }

    /// <summary>
    /// Whether the chat is shown and takes input.
    /// </summary>
    public static bool IsChatActive { get; private set; }

    public LiteChatMenu LiteChat;
    public DetailedChatMenu DetailedChatMenuPrefab;

    public ChatDisplayWindow.WindowType ActiveChatMenuType { get; set; }

    public int TextFontSize { get; private set; }

    protected IChatMenuChild[] ChatMenuChildren = new IChatMenuChild[0];
    protected DetailedChatMenu OpenDetailedChatMenu;

    private readonly bool[] UnreadChatTypes = new bool[(int)NewChat.ChatType.Count];
    private Coroutine HideCoroutine;
    private bool TemporarilyHidden;
    private float AlphaBeforeTemporaryHide = 1f;

    #region Disconnect
    /// <summary>
    /// The answer to the leave-chat dialog: 1 (leave) stops connecting to chat and closes it.
    /// </summary>
    public static void DisconnectFromChatResult(int result)
    {
        if (result != 1)
        {
            return;
        }

        GWLocalSave.ConnectToChat = false;
        Chat.NewUpdateSettings(false);
        DisconnectFromChatResult(DisconnectReason.LeftChat);
    }

    /// <summary>
    /// Closes the chat menu; the next LaunchChatMenu pushes a new one.
    /// </summary>
    public static void DisconnectFromChatResult(DisconnectReason reason)
    {
        ChatMenu chatMenu = Inst;
        if (chatMenu == null)
        {
            return;
        }

        if (IsChatActive)
        {
            chatMenu.OnDeactivated();
        }
        if (chatMenu.MenuSystem != null)
        {
            chatMenu.MenuSystem.RemoveMenu(chatMenu);
        }
    }
    #endregion

    #region GWMenu
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        if (LiteChat == null)
        {
            LiteChat = GetComponentInChildren<LiteChatMenu>(true);
        }
        ChatMenuChildren = GetComponentsInChildren<IChatMenuChild>(true);

        TextFontSize = GetClosestAvailableTextSize(GWGameState.Inst.ChatFontSize);
    }

    public override void OnPush()
    {
        base.OnPush();
        Inst = this;

        Chat.Inst.AddMessageReceivedListener(OnMessageReceived);
        Chat.NewChatInst.AddRoomJoinListener(OnRoomJoined);
        Chat.NewChatInst.AddRoomLeaveListener(OnRoomLeft);

        OnActivated();
    }

    public override void OnPop()
    {
        base.OnPop();

        if (Chat.Inst != null)
        {
            Chat.Inst.RemoveMessageReceivedListener(OnMessageReceived);
        }
        if (Chat.NewChatInst != null)
        {
            Chat.NewChatInst.RemoveRoomJoinListener(OnRoomJoined);
            Chat.NewChatInst.RemoveRoomLeaveListener(OnRoomLeft);
        }

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].OnPopped();
        }

        IsChatActive = false;
        if (Inst == this)
        {
            Inst = null;
        }
        if (GWMenuSuperSystem.Inst.ChatMenu == this)
        {
            GWMenuSuperSystem.Inst.ChatMenu = null;
        }
    }

    /// <summary>
    /// A hidden chat lets every event pass. Otherwise the children get the event first, and back
    /// hides the chat.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (!IsChatActive)
        {
            return false;
        }
        if (InputBlocked)
        {
            return true;
        }

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            if (ChatMenuChildren[i].OnControllerEvent(controllerEvent))
            {
                return true;
            }
        }

        if (controllerEvent.IsBackButton)
        {
            if (controllerEvent.IsPressedEvent)
            {
                SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
                OnDeactivated();
            }
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
    #endregion

    #region Show / hide
    public void OnActivated()
    {
        if (HideCoroutine != null)
        {
            GWGameState.Inst.StopCoroutine(HideCoroutine);
            HideCoroutine = null;
        }

        IsChatActive = true;
        UpdateChatRoomData();

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].OnActivated();
        }
    }

    /// <summary>
    /// Hides the chat; the children are told OnMenuHidden once their hiding has finished.
    /// </summary>
    public void OnDeactivated()
    {
        IsChatActive = false;

        List<Coroutine> hiding = new List<Coroutine>(ChatMenuChildren.Length);
        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            Coroutine coroutine = ChatMenuChildren[i].OnDeactivated();
            if (coroutine != null)
            {
                hiding.Add(coroutine);
            }
        }

        if (HideCoroutine != null)
        {
            GWGameState.Inst.StopCoroutine(HideCoroutine);
        }
        HideCoroutine = GWGameState.Inst.StartCoroutine(OnMenuHiddenAsync(hiding));
    }

    private IEnumerator OnMenuHiddenAsync(List<Coroutine> hiding)
    {
        for (int i = 0; i < hiding.Count; i++)
        {
            yield return hiding[i];
        }

        HideCoroutine = null;
        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].OnMenuHidden();
        }
    }

    /// <summary>
    /// Fades the lite chat out for a moment, e.g. while a screenshot is shown.
    /// </summary>
    public void TemporarilyHideLiteChat(float duration)
    {
        if (LiteChat == null || TemporarilyHidden)
        {
            return;
        }

        TemporarilyHidden = true;
        AlphaBeforeTemporaryHide = LiteChat.MenuWidget.alpha;
        LiteChat.SetMenuAlpha(0f, duration);
    }

    /// <summary>
    /// Fades the lite chat back to where it was before TemporarilyHideLiteChat.
    /// </summary>
    public void ShowFromTemporaryHide(float duration)
    {
        if (LiteChat == null || !TemporarilyHidden)
        {
            return;
        }

        TemporarilyHidden = false;
        LiteChat.SetMenuAlpha(AlphaBeforeTemporaryHide, duration);
    }

    /// <summary>
    /// Opens the detailed chat menu (settings, emojis, portraits, titles) over the chat.
    /// </summary>
    public Coroutine LaunchDetailedChatMenu()
    {
        return MenuSystem.PushMenu(DetailedChatMenuPrefab, (GWMenu menu) =>
        {
            OpenDetailedChatMenu = menu as DetailedChatMenu;
            if (OpenDetailedChatMenu != null)
            {
                OpenDetailedChatMenu.BaseChatMenu = this;
            }
        });
    }

    /// <summary>
    /// Called by the detailed chat menu as it closes.
    /// </summary>
    public void OnDetailedChatMenuClosed(DetailedChatMenu detailedChatMenu)
    {
        if (OpenDetailedChatMenu == detailedChatMenu)
        {
            OpenDetailedChatMenu = null;
        }
    }
    #endregion

    #region Unread messages
    public bool HasUnreadChatMessages()
    {
        for (int i = 0; i < UnreadChatTypes.Length; i++)
        {
            if (UnreadChatTypes[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Marks a channel as read; ChatType.All marks every channel.
    /// </summary>
    public void OnChatLogRead(NewChat.ChatType chatType)
    {
        if (chatType == NewChat.ChatType.All)
        {
            for (int i = 0; i < UnreadChatTypes.Length; i++)
            {
                UnreadChatTypes[i] = false;
            }
        }
        else if (chatType >= NewChat.ChatType.Global && chatType < NewChat.ChatType.Count)
        {
            UnreadChatTypes[(int)chatType] = false;
        }

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].ChatLogRead(chatType);
        }
    }

    public bool NewMessageNotificationsEnabled(NewChat.ChatType chatType)
    {
        switch (chatType)
        {
            case NewChat.ChatType.Global:
                return GWGameState.Inst.ShowNewGlobalChatNotificationIcon;
            case NewChat.ChatType.Guild:
                return GWGameState.Inst.ShowNewGuildChatNotificationIcon;
        }
        return false;
    }

    /// <summary>
    /// Every message goes to the children. One from another player makes its channel unread; while
    /// the chat is shown the children are told, and the one showing that channel marks it read.
    /// </summary>
    private void OnMessageReceived(NewChat.Message message, NewChat.Room room)
    {
        if (message == null || room == null)
        {
            return;
        }

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].OnMessageReceived(message, room);
        }

        if (message.Old || message.IsTimeMessage || message.IsSystemMessage() ||
            (GWGameState.Inst.UserData != null && message.UserId == GWGameState.Inst.UserData.Id))
        {
            return;
        }

        NewChat.ChatType chatType = room.GetChatType();
        UnreadChatTypes[(int)chatType] = true;
        if (IsChatActive)
        {
            for (int i = 0; i < ChatMenuChildren.Length; i++)
            {
                ChatMenuChildren[i].NewInactiveChatTypeMessageAvailable(chatType);
            }
        }
    }
    #endregion

    #region Rooms
    private void OnRoomJoined(NewChat.Room room)
    {
        OnChatChannelChanged(room.GetChatType(), room.RoomId);
    }

    /// <summary>
    /// Leaving a room leaves its channel with no room id.
    /// </summary>
    private void OnRoomLeft(NewChat.Room room)
    {
        OnChatChannelChanged(room.GetChatType(), string.Empty);
    }

    private void OnChatChannelChanged(NewChat.ChatType chatType, string roomId)
    {
        UpdateChatRoomData();
        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            if (chatType == NewChat.ChatType.Global)
            {
                ChatMenuChildren[i].OnGlobalChatChannelChanged(roomId);
            }
            else
            {
                ChatMenuChildren[i].OnGuildChatChannelChanged(roomId);
            }
        }

        if (OpenDetailedChatMenu != null)
        {
            OpenDetailedChatMenu.OnChatChannelChanged(chatType, roomId);
        }
    }

    private void UpdateChatRoomData()
    {
        List<ChatRoomInfo> rooms = new List<ChatRoomInfo>(2);
        NewChat.Room globalRoom = Chat.NewChatInst.GetGlobalRoom();
        if (globalRoom != null)
        {
            rooms.Add(new ChatRoomInfo(NewChat.ChatType.Global, globalRoom.RoomId));
        }
        NewChat.Room guildRoom = Chat.NewChatInst.GetGuildRoom();
        if (guildRoom != null)
        {
            rooms.Add(new ChatRoomInfo(NewChat.ChatType.Guild, guildRoom.RoomId));
        }

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].SetChatRoomData(rooms);
        }
    }
    #endregion

    #region Text size
    /// <summary>
    /// Snaps the size to the nearest size the features allow, writes that back through the ref,
    /// applies it to the children and returns it.
    /// </summary>
    public int SetTextSize(ref int textSize)
    {
        textSize = GetClosestAvailableTextSize(textSize);
        TextFontSize = textSize;

        for (int i = 0; i < ChatMenuChildren.Length; i++)
        {
            ChatMenuChildren[i].OnTextSizeChanged(textSize);
        }
        return textSize;
    }

    private static int GetClosestAvailableTextSize(int textSize)
    {
        int[] availableSizes = GWGameState.Inst.Features.GetChatFontSizesAvailable();
        int index = HelperFunctions.ClosestIndex(ref availableSizes, textSize);
        return availableSizes[Mathf.Clamp(index, 0, availableSizes.Length - 1)];
    }
    #endregion
}

using UnityEngine;

/// <summary>
/// The chat's full menu, pushed over the chat: a side column of tabs (settings, emoji packs,
/// portraits, titles) beside the active tab's panel. On closing it tells every tab the menu is
/// hidden and saves the hero when a tab changed something that belongs to it.
/// </summary>
public class DetailedChatMenu : GWTabPanelMenu
{
    /// <summary>
    /// Tab order must match the order of TabButtons, since the index is cast straight to TabType.
    /// </summary>
    public enum TabType
    {
        Settings,
        EmojiPacks,
        Portraits,
        Titles,

        Count,
    }

    public ChatMenu BaseChatMenu;

    /// <summary>
    /// Shows the global chat room the player is in.
    /// </summary>
    public UILabel GlobalChatRoomName;

    public TabType InitialTab;
    public TabType ActiveTab { get; private set; }

    public override int ActiveTabIndex { get { return (int)ActiveTab; } set { ActiveTab = (TabType)value; } }
    public override int InitialTabIndex { get { return (int)InitialTab; } set { InitialTab = (TabType)value; } }

    public override void OnPush()
    {
        NewChat.Room globalRoom = Chat.NewChatInst != null ? Chat.NewChatInst.GetGlobalRoom() : null;
        GlobalChatRoomName.text = globalRoom != null ? globalRoom.RoomId : string.Empty;

        base.OnPush();
    }

    /// <summary>
    /// Every tab is asked whether it needs saving, not only until the first one says yes, since
    /// each one resets its record of what it showed when asked.
    /// </summary>
    public override void OnPop()
    {
        base.OnPop();

        bool saveRequired = false;
        for (int i = 0; i < TabButtons.Count; i++)
        {
            DetailedChatMenuTabPanel panel = TabButtons[i] != null ? TabButtons[i].ActivatedPanel as DetailedChatMenuTabPanel : null;
            if (panel == null)
            {
                continue;
            }

            if (panel.SaveRequired())
            {
                saveRequired = true;
            }
            panel.OnMenuHidden();
        }

        if (saveRequired)
        {
            GWSaveHeroLoader.DoRequest();
        }

        if (BaseChatMenu != null)
        {
            BaseChatMenu.OnDetailedChatMenuClosed(this);
        }
    }

    public void OnChatChannelChanged(NewChat.ChatType chatType, string roomId)
    {
        if (chatType == NewChat.ChatType.Global)
        {
            GlobalChatRoomName.text = roomId;
        }

        for (int i = 0; i < TabButtons.Count; i++)
        {
            DetailedChatMenuTabPanel panel = TabButtons[i] != null ? TabButtons[i].ActivatedPanel as DetailedChatMenuTabPanel : null;
            if (panel != null)
            {
                panel.OnChatChannelChanged(chatType, roomId);
            }
        }
    }

    /// <summary>
    /// Points d-pad right from every tab button at the given element of the active panel.
    /// </summary>
    public void SetSideMenuLinkRightElements(GWMenuElement element)
    {
        for (int i = 0; i < TabButtons.Count; i++)
        {
            if (TabButtons[i] != null)
            {
                TabButtons[i].LinkRight = element;
            }
        }
    }
}

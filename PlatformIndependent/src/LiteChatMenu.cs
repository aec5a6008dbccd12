using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Compact chat overlay driven by ChatMenu: it owns window move/resize, preset sizes, the
/// global/guild channel switch and the unread markers.
/// </summary>
public class LiteChatMenu : GWMenu, IChatMenuChild
{
    private GameController _PrimaryController;
    public GameController PrimaryController
    {
        get
        {
            // Resolved lazily on first use, so GameInput does not have to exist when this menu is
            // constructed.
            if (_PrimaryController == null)
            {
                _PrimaryController = GameInput.Inst.PrimaryController;
            }
            return _PrimaryController;
        }
    }
    public DropDownOptionsMenu DropDownMenuPrefab;
    public UIWidget MenuWidget;
    public ChatDisplayWindow ChatWindow;
    public ChatMenu BaseChatMenu;
    public GameObject HamburgerMenuGroup;
    public GWMenuElement InitialHamburgerSelectedElement;
    public bool HamburgerMenuActive { get; private set; }
    public bool ToggledHamburgerMenuActive { get { return !HamburgerMenuActive; } }

    public GWButton SwitchChatWindowBtn;
    public UIDragResize ChatWindowResizer;
    public BoxCollider MovementCollider;
    public UISprite ChatBackgroundSprite;
    public UIWidget ChatBounds;

    public UILabel ChatTitleLabel;
    public UIWidget ChangeChannelShortcutBtnCallout;
    public UISprite[] NewInactiveChatMessagesSprites;

    public GWButton ResizeMenuButton;

    protected List<DropDownOptionsMenu.Option> DropDownMenuOptions;
    /// <summary>
    /// Default presets, replaced in Init by the feature config; each value is a 0..1 fraction
    /// between the resizer's min and max size, not of the screen.
    /// </summary>
    protected float[] WindowSizesRelativeToFullScreen = new float[] { 0.0f, 0.33f, 0.66f, 1.0f };
    protected string[] WindowSizeNames = new string[] { "[SMALL]", "[MEDIUM]", "[LARGE]", "[FULL_SCREEN]" };

    public GameObject[] HideOnCloseGameObjectItems;
    public UIWidget ResizeWidget;
    protected ControlSchemeButton[] HideOnCloseControlSchemeItems = null;
    protected ControllerIcon[] HideOnCloseControllerButtonItems = null;
    /// <summary>
    /// Also reused by SaveChatSettings as the smallest position change, in local units, worth
    /// saving.
    /// </summary>
    public const float BottomAnchorHiddenAbsolutePosition = 10;
    protected float BottomAnchorCachedAbsolutePosition = 0;
    private Vector2 InitialChatPosition;
    private Vector2 InitialChatSize;

    private float timeToMaxSpeed = 0.30f;
    private float currentMovementTime = 0.0f;
    private bool overrideRightStickMovement = false;
    private const float minMovementSpeed = 400;
    private const float maxMovementSpeed = 1200;
    private bool HasBeenPushed;

    private NewChat.ChatType ActiveChatType = NewChat.ChatType.All;

    void Update()
    {
        UpdateChatPosition();
    }

    public override void Init(GWMenuElement parent)
    {
        // Initialises against the base chat menu's parent, not the passed parent, so this child
        // shares the parent of the menu that hosts it.
        base.Init(BaseChatMenu.Parent);

        EventDelegate.Add(ChatWindowResizer.onResizeStart, () =>
        {
            OnWindowResizeStart();
        });

        ChatWindow.Init(this);
        WindowSizesRelativeToFullScreen = GWGameState.Inst.Features.ChatWindowSizePercents;
        // Falls back to a single 100% preset so the size drop-down and closest-index lookups
        // always have at least one entry.
        if (WindowSizesRelativeToFullScreen == null || WindowSizesRelativeToFullScreen.Length <= 0)
        {
            WindowSizesRelativeToFullScreen = new float[] { 1 };
        }
        if(ResizeWidget != null)
        {
            // Caches the designer-set bottom anchor offset so EnableItemsToHide can restore it
            // after switching to the hidden offset.
            BottomAnchorCachedAbsolutePosition = ResizeWidget.bottomAnchor.absolute;
        }
    }
    /// <summary>
    /// ChatType.Count means "no channel requested": the current channel is kept unless nothing has
    /// been built yet (ActiveChatType still All).
    /// </summary>
    public Coroutine OnActivated(NewChat.ChatType showChat = NewChat.ChatType.Count)
    {
        // First activation restores the cached size and position; later activations keep whatever
        // the player left.
        if (!HasBeenPushed)
        {
            OnPushed();
        }

        SetCollidersEnabled(enabled: true);

        GWLocalSave.ActiveChatWindowType = (int)ChatWindow.ChatDisplayType;
        BaseChatMenu.ActiveChatMenuType = ChatWindow.ChatDisplayType;

        // Rebuild when no channel has been chosen yet, or when a different channel is explicitly
        // requested.
        if (ActiveChatType == NewChat.ChatType.All || ((showChat != NewChat.ChatType.Count) && (ActiveChatType != showChat)))
        {
            BuildChatLog(showChat, fadeOutDuration: 0f, fadeInDuration: 0.15f);
        }

        if (BaseChatMenu.HasUnreadChatMessages())
        {
            SetUnreadChatNotificationAlpha(1f, 0f);
        }

        EnableItemsToHide(visible: true);
        return SetMenuAlpha(1f, 0.15f);
    }

    /// <summary>
    /// Colliders go off first so nothing stays hovered during the fade; settings are saved on every
    /// close.
    /// </summary>
    public Coroutine OnDeactivated()
    {
        SetCollidersEnabled(enabled: false);
        SetSubmenuActive(false);
        SaveChatSettings();
        return SetMenuAlpha(0f, 0.15f);
    }
    public void OnMenuHidden()
    {
        EnableItemsToHide(visible: false);
        ChatWindow.ScrollToBottomEntry(BaseChatMenu.ActiveChatMenuType == ChatDisplayWindow.WindowType.Mini);
    }
    /// <summary>
    /// Component lists are built once from HideOnCloseGameObjectItems and cached, so items added to
    /// that array later are not picked up.
    /// </summary>
    protected void EnableItemsToHide(bool visible)
    {
        if(HideOnCloseControlSchemeItems == null)
        {
            List<ControlSchemeButton> tempControllerScheme = new List<ControlSchemeButton>();
            for (int i = 0; i < HideOnCloseGameObjectItems.Length; ++i)
            {
                ControlSchemeButton button = HideOnCloseGameObjectItems[i].GetComponent<ControlSchemeButton>();
                if (button != null)
                {
                    tempControllerScheme.Add(button);
                }
            }
            HideOnCloseControlSchemeItems = tempControllerScheme.ToArray();
        }
        if (HideOnCloseControllerButtonItems == null)
        {
            List<ControllerIcon> tempControllerScheme = new List<ControllerIcon>();
            for (int i = 0; i < HideOnCloseGameObjectItems.Length; ++i)
            {
                ControllerIcon button = HideOnCloseGameObjectItems[i].GetComponent<ControllerIcon>();
                if (button != null)
                {
                    tempControllerScheme.Add(button);
                }
            }
            HideOnCloseControllerButtonItems = tempControllerScheme.ToArray();
        }


        // Objects are activated before their icons refresh when showing, and deactivated only
        // after the refresh when hiding, so each refresh runs on active objects.
        if (visible)
        {
            for (int i = 0; i < HideOnCloseGameObjectItems.Length; ++i)
            {
                HideOnCloseGameObjectItems[i].SetActive(visible);
            }
        }
        for (int i = 0; i < HideOnCloseControlSchemeItems.Length; ++i)
        {
            HideOnCloseControlSchemeItems[i].UpdateControlSchemeButton(!visible);
        }
        for (int i = 0; i < HideOnCloseControllerButtonItems.Length; ++i)
        {
            HideOnCloseControllerButtonItems[i].UpdateControllerIconDisplay(!visible);
        }
        if (!visible)
        {
            for (int i = 0; i < HideOnCloseGameObjectItems.Length; ++i)
            {
                HideOnCloseGameObjectItems[i].SetActive(visible);
            }
        }
        if (ResizeWidget != null)
        {
            ResizeWidget.bottomAnchor.Set(0f, visible ? BottomAnchorCachedAbsolutePosition : BottomAnchorHiddenAbsolutePosition);
        }
    }
    public void OnPushed()
    {
        OnPush();

        // A cached size smaller than the resizer's minimum (for example a never-saved zero vector)
        // falls back to the resizer's maximum.
        InitialChatSize = GWGameState.Inst.ChatCachedSize;
        Vector2 usedSize = InitialChatSize;
        if(usedSize.x < ChatWindowResizer.minWidth || usedSize.y < ChatWindowResizer.minHeight)
        {
            usedSize = new Vector2(ChatWindowResizer.maxWidth, ChatWindowResizer.maxHeight);
        }

        InitialChatPosition = GWGameState.Inst.ChatCachedPosition;
        // A zero cached position means nothing was saved, so the prefab's position is kept.
        if (InitialChatPosition != Vector2.zero)
        {
            transform.localPosition = InitialChatPosition;
        }

        Vector2 parentWindowSize = ChatWindow.ChatMenuPanel.GetWindowSize();

        // Max size is the parent window less 10 units, e.g. 1920x1080 gives 1910x1070; the initial
        // size is then capped to it.
        ChatWindowResizer.maxWidth = (int)parentWindowSize.x - 10;
        ChatWindowResizer.maxHeight = (int)parentWindowSize.y - 10;
        
        Vector2 initialSize = new Vector2(usedSize.x < ChatWindowResizer.maxWidth ? (int)usedSize.x : ChatWindowResizer.maxWidth,
                                            (usedSize.y < ChatWindowResizer.maxHeight ? (int)usedSize.y : ChatWindowResizer.maxHeight));
        // The background is resized about a fixed top-left corner: growing 100 wide moves its
        // centre 50 right, growing 100 tall moves it 50 down.
        float deltaWidth = (initialSize.x - ChatBackgroundSprite.width) * 0.5f;
        float deltaHeight = (ChatBackgroundSprite.height - initialSize.y) * 0.5f;
        ChatBackgroundSprite.width = (int)initialSize.x;
        ChatBackgroundSprite.height = (int)initialSize.y;
        ChatBackgroundSprite.transform.localPosition += new Vector3(deltaWidth, deltaHeight);
        // Deferred to end of frame so NGUI has applied the new sprite size before the log and
        // collider are laid out again.
        HelperFunctions.DoActionAtEndOfFrame(ChatWindowResized);
        HasBeenPushed = true;
    }
    public void OnPopped()
    {
        OnPop();
    }
    public void OnGlobalChatChannelChanged(string newRoomId)
    {
        if (GWGameState.Inst == null)
            return;
        UpdateSwitchChatWindowBtnDisabledStatus();
    }
    public void OnGuildChatChannelChanged(string newRoomId)
    {
        // Losing the guild room while it is shown falls back to global, or closes chat if there is
        // no global room either.
        if (GetActiveChatType() == NewChat.ChatType.Guild && !Chat.Inst.ConnectedToGuildRoom)
        {
            if (!Chat.Inst.ConnectedToGlobalRoom)
            {
                //Leave the chat menu.
                CloseMenu();
            }
            else
            {
                BuildChatLog(NewChat.ChatType.Global);
            }
        }
        UpdateSwitchChatWindowBtnDisabledStatus();
    }

    public void OnMessageReceived(NewChat.Message message, NewChat.Room room)
    {
        NewChat.ChatType type = room.GetChatType();
        // Messages for the channel not shown are dropped here; unread markers for them come
        // through NewInactiveChatTypeMessageAvailable.
        if (type != GetActiveChatType())
            return;

        ChatWindow.NewMessageReceived(message);
    }
    /// <summary>
    /// Any running fade is stopped first so two fades never fight over MenuWidget.alpha; the
    /// coroutine runs on GWGameState so it survives this object being disabled.
    /// </summary>
    public Coroutine SetMenuAlpha(float alpha, float duration)
    {
        MonoBehaviour surrogate = GWGameState.Inst;
        if (SettingMenuAlphaCoroutine != null)
        {
            surrogate.StopCoroutine(SettingMenuAlphaCoroutine);
            SettingMenuAlphaCoroutine = null;
        }
        return SettingMenuAlphaCoroutine = HelperFunctions.FadeWidget(MenuWidget, MenuWidget.alpha, alpha, duration, -1, null, null, surrogate);
    }
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
        if (active)
        {
            SelectedElement = InitialSelectedElement;
        }
	}
    public void SetChatRoomData(List<ChatMenu.ChatRoomInfo> availableChatRooms)
    {
        UpdateSwitchChatWindowBtnDisabledStatus(availableChatRooms == null || availableChatRooms.Count == 0);
    }
    public void OnTextSizeChanged(int newTextSize)
    {
        ChatWindow.SetTextSize(newTextSize);
    }

    #region Virtual Overrides
    public NewChat.ChatType GetActiveChatType() { return ActiveChatType; }
    public override GWMenuElement SelectedElement { get { return BaseChatMenu.SelectedElement; } set { BaseChatMenu.SelectedElement = value; } }
    /// <summary>
    /// Order matters: the chat window gets first claim, then North toggles the hamburger, Back only
    /// closes it, and RightBumper switches channel only while the hamburger is closed.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
            return true;

        if (ChatWindow.OnControllerEvent(controllerEvent))
            return true;

        if (controllerEvent.Button == GameController.Buttons.North)
        {
            SetSubmenuActive(!HamburgerMenuActive);
            return true;
        }
        else if (controllerEvent.IsBackButton && HamburgerMenuActive)
        {
            SetSubmenuActive(false);
            return true;
        }
        if (!HamburgerMenuActive && controllerEvent.Button == GameController.Buttons.RightBumper && !SwitchChatWindowBtn.Disabled)
        {
            ToggleChatType();
            return true;
        }
        return false;
    }
    public void NewInactiveChatTypeMessageAvailable(NewChat.ChatType forChatType)
    {
        // Messages for the visible channel, or for a channel with notifications turned off, are
        // marked read at once and show no marker.
        if (GetActiveChatType() == forChatType || !BaseChatMenu.NewMessageNotificationsEnabled(forChatType))
        {
            BaseChatMenu.OnChatLogRead(forChatType);
            return;
        }
        SetUnreadChatNotificationAlpha(1);
    }
    public void ChatLogRead(NewChat.ChatType readChatType)
    {
        // The marker stays lit while any channel still has unread messages.
        if (BaseChatMenu.HasUnreadChatMessages())
            return;
        SetUnreadChatNotificationAlpha(0);
    }
    #endregion Virtual Overrides

    private GWMenuElement PreviousSelectedElement = null;
    public void SetSubmenuActive(bool active)
    {
        HamburgerMenuActive = active;
        HamburgerMenuGroup.SetActive(active);
        // Closing when nothing was saved leaves the selection as it is.
        if (PreviousSelectedElement == null && !active)
            return;

        if (active)
        {
            PreviousSelectedElement = SelectedElement;
            SelectedElement = InitialHamburgerSelectedElement;
        }
        else
        {
            SelectedElement = PreviousSelectedElement;
        }
    }
    protected int GetClosestWindowSizeIndex(Vector2 currentSize)
    {
        return GetClosestWindowSizeIndex(currentSize.x, currentSize.y);
    }
    protected int GetClosestWindowSizeIndex(float width, float height)
    {
        // Maps the size to 0..1 between the resizer's min and max on each axis and averages them,
        // e.g. x 0.5 and y 0.3 give 0.4 to match against the presets.
        float xPercent = (width - ChatWindowResizer.minWidth) / (ChatWindowResizer.maxWidth - ChatWindowResizer.minWidth);
        float yPercent = (height - ChatWindowResizer.minHeight) / (ChatWindowResizer.maxHeight - ChatWindowResizer.minHeight);
        return HelperFunctions.ClosestIndex(ref WindowSizesRelativeToFullScreen, (xPercent + yPercent) * 0.5f);
    }
    public void ToggleChatType()
    {
        // Any channel other than Global switches to Global; BuildChatLog falls back if the target
        // room is not connected.
        NewChat.ChatType newChatType = (ActiveChatType == NewChat.ChatType.Global) ? NewChat.ChatType.Guild : NewChat.ChatType.Global;
        BuildChatLog(newChatType, fadeInDuration: 0.15f);
        SetSubmenuActive(false);
    }
    #region UI Callback Functions
    private void SetUnreadChatNotificationAlpha(float alpha, float duration = 0.1f)
    {
        for (int i = 0; i < NewInactiveChatMessagesSprites.Length; ++i)
        {
            HelperFunctions.FadeWidget(NewInactiveChatMessagesSprites[i], NewInactiveChatMessagesSprites[i].alpha, alpha, duration);
        }
    }
    private BoxCollider[] _Colliders;
    private BoxCollider[] GetMenuColliders()
    {
        if (_Colliders == null)
        {
            _Colliders = GetComponentsInChildren<BoxCollider>(true);
        }
        // The own-collider list is cached, but the message colliders are read again on each call
        // because log entries change.
        return _Colliders.Concat(ChatWindow.MessageColliders).ToArray();
    }
    private void SetCollidersEnabled(bool enabled)
    {
        // Grab *ALL* of our colliders and disable them so nothing is hovered by mouse/left stick.  This includes our own colliders, and colliders for menus we create/delegate to (e.g. ChatLogMessage)
        BoxCollider[] info = GetMenuColliders();
        for (int i = 0; i < info.Length; ++i)
        {
            info[i].enabled = enabled;
        }
    }
    private void UpdateSwitchChatWindowBtnDisabledStatus(bool shouldDisable = false)
    {
        if (Chat.Inst == null)
            return;
        // Switching is disabled when no rooms are available or the other channel's room is not
        // connected; the shortcut callout is hidden to match.
        SwitchChatWindowBtn.Disabled = shouldDisable || (ActiveChatType == NewChat.ChatType.Global && !Chat.Inst.ConnectedToGuildRoom) || (ActiveChatType == NewChat.ChatType.Guild && !Chat.Inst.ConnectedToGlobalRoom);
        ChangeChannelShortcutBtnCallout.alpha = SwitchChatWindowBtn.Disabled ? 0 : 1;
    }

    public void OnResizeButtonPressed()
    {
        Vector3 v = HelperFunctions.GetDropMenuPosition(ResizeMenuButton, MenuSystem, false);
        int initialSelectionIndex = GetClosestWindowSizeIndex(ChatBackgroundSprite.width, ChatBackgroundSprite.height);
        if (DropDownMenuOptions == null)
        {
            DropDownMenuOptions = new List<DropDownOptionsMenu.Option>(WindowSizesRelativeToFullScreen.Length);
            string[] nameList;
            // The named presets are used only when their count matches the configured sizes;
            // otherwise each option is labelled with its percentage, e.g. 0.33 becomes "33%".
            if (WindowSizesRelativeToFullScreen.Length == WindowSizeNames.Length)
            {
                nameList = WindowSizeNames;
            }
            else
            {
                nameList = new string[WindowSizesRelativeToFullScreen.Length];
                for (int i = 0; i < WindowSizesRelativeToFullScreen.Length; ++i)
                {
                    nameList[i] = HelperFunctions.LocalizeInt(Mathf.RoundToInt(WindowSizesRelativeToFullScreen[i]*100)) + "%";
                }
            }
            for (int i = 0; i < nameList.Length; ++i)
            {
                // Copied into a local so each option's closure keeps its own percentage rather
                // than the loop's.
                float usePercent = WindowSizesRelativeToFullScreen[i];
                DropDownMenuOptions.Add(new DropDownOptionsMenu.Option(nameList[i], () =>
                {
                    DropDownOptionsMenu menu = MenuSystem.FindMenuByType<DropDownOptionsMenu>();
                    if (menu != null && menu.Transitioning)
                        return;
                    menu.Duration *= 0;
                    SetNewWindowSizeFromPercent(usePercent);
					menu.CloseMenu();
                }));
            }
        }

        // Options are built once and reused; the highlighted entry is the preset nearest the
        // current size.
        MenuSystem.PushMenu(DropDownMenuPrefab, setInUse: false, asAnimatedMenu: false, initData: new DropDownOptionsMenu.InitData(DropDownMenuOptions, v, ResizeMenuButton.Background.width, initialSelectionIndex, 0, 0));
    }
    protected void SetNewWindowSizeFromPercent(float menuSizePercent)
    {
        OnWindowResizeStart();
        float minWidth = ChatBackgroundSprite.minWidth;
        float minHeight = ChatBackgroundSprite.minHeight;
        // The percentage interpolates between the resizer's min and max, so 0 gives the minimum
        // size, not an empty window.
        float width = Mathf.Lerp(ChatWindowResizer.minWidth, ChatWindowResizer.maxWidth, menuSizePercent);
        float height = Mathf.Lerp(ChatWindowResizer.minHeight, ChatWindowResizer.maxHeight, menuSizePercent);
        // Same fixed top-left resize as in OnPushed.
        float deltaWidth = (width - ChatBackgroundSprite.width) * 0.5f;
        float deltaHeight = (ChatBackgroundSprite.height - height) * 0.5f;
        ChatBackgroundSprite.width = (int)width;
        ChatBackgroundSprite.height = (int)height;
        ChatBackgroundSprite.cachedTransform.localPosition += new Vector3(deltaWidth, deltaHeight);
        // Waits one frame so the new sprite size has been applied before the layout is refreshed.
        HelperFunctions.DoActionAfterCertainAmountOfFrames(ChatWindowResized, 1);
    }
    #endregion UI Callback Functions
    /// <summary>
    /// Sizing data is cleared and message anchors switch to per-frame updates so entries follow the
    /// window while it is being resized.
    /// </summary>
    public void OnWindowResizeStart()
    {
        ChatWindow.ChatLogWindow.ItemSizer.ClearSizingList();
        UpdateMessageAnchors(UIRect.AnchorUpdate.OnUpdate);
    }
    private void UpdateMessageAnchors(UIRect.AnchorUpdate anchorType)
    {
        List<GWMenuChild> entries = ChatWindow.ChatLogWindow.ListEntries;
        if (entries != null)
        {
            for (int i = 0; i < entries.Count; ++i)
            {
                ChatLogMessage message = entries[i] as ChatLogMessage;
                if (message == null)
                    continue;
                message.UpdateAnchors(anchorType);
            }
        }
    }
    public void OnWindowSizeChange()
    {
        HelperFunctions.DoActionAtEndOfFrame(ChatWindowResized);
    }
    public void ChatWindowResized()
    {
        UIPanel panel = ChatWindow.ChatLogWindow.ScrollView.GetComponent<UIPanel>();
        // Places the entry parent at the scroll panel's visible origin, including clip offset and
        // base clip y, so the log lines up with the resized clip region.
        Vector3 chatWindowPosition = panel.transform.localPosition + (Vector3)panel.clipOffset + new Vector3(0, panel.baseClipRegion.y, 0) + ChatWindow.ChatLogWindow.ItemSizer.transform.localPosition;
        ChatWindow.ChatLogWindow.EntryParent.transform.localPosition = chatWindowPosition;
        // Re-measured a frame later, after anchors settle; anchors then return to OnEnable so they
        // stop updating each frame.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            ChatWindow.ChatLogWindow.ItemSizer.ForceRefresh();
            ChatWindow.ChatLogWindow.UpdateBounds();
            UpdateMessageAnchors(UIRect.AnchorUpdate.OnEnable);
        });

        // The drag collider spans the background's width and follows its x centre, so the whole
        // top edge stays draggable after a resize.
        MovementCollider.size = new Vector3(ChatBackgroundSprite.width, MovementCollider.size.y);
        MovementCollider.center = new Vector3(ChatBackgroundSprite.transform.localPosition.x, MovementCollider.center.y);
        transform.localPosition = ClampChatPositionToScreenBounds(transform.localPosition);
    }

    private Vector3 ClampChatPositionToScreenBounds(Vector3 newPosition)
    {
        Vector2 parentWindowSize = ChatWindow.ChatMenuPanel.GetWindowSize();

        //The Chat Windows Orgin is actually its center - this must account for shifting the origin of the chat window with the transform
        Vector3 chatCenter = -ChatBounds.transform.localPosition;
        // Distances from the origin to each edge of ChatBounds, e.g. width 400 with centre offset
        // x 50 gives 250 to the left and 150 to the right.
        float leftLength = ChatBounds.width / 2 + chatCenter.x;
        float rightLength = ChatBounds.width - leftLength;
        float topLength = ChatBounds.height / 2 - chatCenter.y;
        float bottomLength = ChatBounds.height - topLength;
        float windowHalfWidth = parentWindowSize.x / 2;
        float windowHalfHeight = parentWindowSize.y / 2;

        // When the window is larger than the parent, the top and left limits are loosened so the
        // top-left edges stay on screen and the overflow hangs off the bottom and right.
        if (ChatBounds.height > parentWindowSize.y)
        {
            float heightDifference = ChatBounds.height - parentWindowSize.y;
            topLength -= heightDifference;
        }
        if (ChatBounds.width > parentWindowSize.x)
        {
            float widthDifference = ChatBounds.width - parentWindowSize.x;
            leftLength -= widthDifference;
        }
        float clampedX = Mathf.Clamp(newPosition.x, -windowHalfWidth + leftLength, windowHalfWidth - rightLength);
        float clampedY = Mathf.Clamp(newPosition.y, -windowHalfHeight + bottomLength, windowHalfHeight - topLength);

        return new Vector3(clampedX, clampedY);
    }
    private void SaveChatSettings()
    {
        bool shouldSave = false;
        Vector2 newPosition = transform.localPosition;
        // Position is saved only after moving more than 10 units, but any change in size is saved.
        if (Vector2.Distance(InitialChatPosition, newPosition) > LiteChatMenu.BottomAnchorHiddenAbsolutePosition)
        {
            InitialChatPosition = newPosition;
            GWGameState.Inst.ChatCachedPosition = newPosition;
            shouldSave = true;
        }
        Vector2 newSize = new Vector2(ChatBackgroundSprite.width, ChatBackgroundSprite.height);
        if (Vector2.Distance(InitialChatSize, newSize) > 0)
        {
            InitialChatSize = newSize;
            GWGameState.Inst.ChatCachedSize = newSize;
            shouldSave = true;
        }
        if (shouldSave)
        {
            GWLocalSave.Inst.SaveSettings();
        }
    }

    private void BuildChatLog(NewChat.ChatType chatType, float fadeOutDuration = 0.15f, float fadeInDuration = 0.15f)
    {
        // Unknown types, and channels whose room is not connected, become All, which then picks
        // global first, then guild.
        switch(chatType)
        {
            case NewChat.ChatType.Global:
                if (!Chat.Inst.ConnectedToGlobalRoom)
                {
                    chatType = NewChat.ChatType.All;
                }
                break;
            case NewChat.ChatType.Guild:
                if (!Chat.Inst.ConnectedToGuildRoom)
                {
                    chatType = NewChat.ChatType.All;
                }
                break;
            default:
                chatType = NewChat.ChatType.All;
                break;
        }
        if(chatType == NewChat.ChatType.All)
        {
            if (Chat.Inst.ConnectedToGlobalRoom)
            {
                chatType = NewChat.ChatType.Global;
            }
            else if (Chat.Inst.ConnectedToGuildRoom)
            {
                chatType = NewChat.ChatType.Guild;
            }
            else
            {
                // With no room connected, chat is closed through the disconnect path and the
                // active channel is left unchanged.
                ChatMenu.DisconnectFromChatResult(ChatMenu.DisconnectReason.Unknown);
                //Not conected to chat rooms at all; close the chat
                return;
            }
        }
        ActiveChatType = chatType;
        ChatWindow.BuildChatLog(ActiveChatType == NewChat.ChatType.Global ? Chat.Inst.GlobalChatLog : Chat.Inst.GuildChatLog, ActiveChatType, fadeOutDuration, fadeInDuration);
        NewChat.ChatType switchToChatType = (chatType == NewChat.ChatType.Global ? NewChat.ChatType.Guild : NewChat.ChatType.Global);

        ChatTitleLabel.TextId(chatType == NewChat.ChatType.Global ? "[GLOBAL_CHAT]" : GWGameState.Inst.UserData.GuildName);
        // The button names the other channel as a text id, e.g. Guild gives "[GUILD_CHAT]".
        SwitchChatWindowBtn.Label.TextId("[" + switchToChatType.ToString().ToUpperInvariant() + "_CHAT]");

        UpdateSwitchChatWindowBtnDisabledStatus();
        BaseChatMenu.OnChatLogRead(chatType);
    }
    protected Coroutine SettingMenuAlphaCoroutine;

    void UpdateChatPosition()
    {
        // Moves only while chat is open, accepts input, and is the top menu.
        if (!ChatMenu.IsChatActive || BaseChatMenu.InputBlocked || MenuSystem.GetTopMenu() != BaseChatMenu)
            return;

        bool usingController = PrimaryController.CurrentInputType == GameController.InputType.Controller;
        Vector2 rightStick = PrimaryController.RightStick;
        // A stick inside the 0.05 deadzone resets the acceleration time, so each new push starts
        // again from minimum speed.
        if (usingController && !overrideRightStickMovement && Mathf.Abs(rightStick.x) < 0.05f && Mathf.Abs(rightStick.y) < 0.05f)
        {
            currentMovementTime = 0;
            return;
        }

        Vector2 newPosition = transform.localPosition;
        float newX = newPosition.x;
        float newY = newPosition.y;

        if (usingController)
        {
            currentMovementTime += Time.deltaTime;
            // Speed rises from 400 to 1200 as elapsed time times 0.3 goes from 0 to 1, so full
            // speed comes after about 3.3 s of holding.
            float movementSpeed = Mathf.Lerp(minMovementSpeed, maxMovementSpeed, currentMovementTime * timeToMaxSpeed);
            float xDirection = (Mathf.Abs(rightStick.x) > 0.05f) ? -rightStick.x : 0.0f;
            float yDirection = (Mathf.Abs(rightStick.y) > 0.05f) ? -rightStick.y : 0.0f;
            newX = newPosition.x - xDirection * movementSpeed * Time.deltaTime;
            newY = newPosition.y - yDirection * movementSpeed * Time.deltaTime;
        }
        // Clamped every frame, including without a controller, so the window cannot leave the
        // screen.
        newPosition = ClampChatPositionToScreenBounds(new Vector3(newX, newY));
        transform.localPosition = newPosition;
    }
}

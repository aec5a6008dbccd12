/*
 * A scrolling chat log that turns chat messages into on-screen entries and keeps their number
 * under a limit. Entries come from one pool per kind (regular, time header, system, announcement,
 * appended) and go back to that pool when trimmed or cleared, so instances are reused rather than
 * rebuilt. PopulateMessageWindow rebuilds the whole log from history and inserts time headers,
 * while NewMessageReceived adds one message at a time. Both go through GetNewChatMessage and
 * RemoveEntriesAboveLimit. The limit and the left gap follow Chat and GameController events
 * subscribed in Awake and released in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChatScrollingList : GWButtonScrollingList
{
	const float ControllerRepeatDelay = 0.5f;
	const float ControllerRepeatingDelay = 0.15f;
	/// <summary>
	/// Appending is allowed only while the previous entry's AppendedMessageIndex plus one is below
	/// this, so a previous index of 3 allows one more appended entry and an index of 4 starts a new
	/// one.
	/// </summary>
	const int MAX_APPENDED_MESSAGES = 5;
	
	public ChatLogMessage ChatLogMessagePrefab;
	public ChatLogMessage ChatLogTimeMessagePrefab;
	public ChatLogMessage ChatLogSystemMessagePrefab;
    public ChatLogMessage ChatLogAnnouncementMessagePrefab;
    public ChatLogMessage ChatLogAppendedMessagePrefab;
    public ChatMenu ChatMenuParent;

	/// <summary>
	/// Pools of inactive entries, one per kind, so a popped instance always matches the prefab kind
	/// it was created from.
	/// </summary>
	protected Stack<ChatLogMessage> chatLogMessageStack;
	protected Stack<ChatLogMessage> chatLogTimeMessageStack;
	protected Stack<ChatLogMessage> chatLogSystemMessageStack;
	protected Stack<ChatLogMessage> chatLogAnnouncementMessageStack;
	protected Stack<ChatLogMessage> chatLogAppendedMessageStack;
	/// <summary>
	/// Trimming keeps at most this many entries, with one more allowed briefly while a message is
	/// being added.
	/// </summary>
	public int MessageLimit { get; private set; }
	/// <summary>
	/// Parent for pooled, inactive entries, so they stay out of the visible entry list but under
	/// the scroll view.
	/// </summary>
	protected GameObject chatLogMessageHolder;
	protected int TextSize = 28;

    public bool TryAppendSimilarMessages;
    public bool AnchorChatEntriesToWindow;
    public bool ChangeGapOnControlSchemeChange;

    /// <summary>
    /// Every collider of every instantiated entry, including inactive children; destroyed entries
    /// take theirs out again.
    /// </summary>
    protected List<BoxCollider> _MessageColliders = new List<BoxCollider>();
    public List<BoxCollider> MessageColliders
    {
        get { return _MessageColliders; }
    }
    public UIDragScrollView _DragScrollView;
    public UIDragScrollView DragScrollView
    {
        get
        {
            if (_DragScrollView == null)
            {
                _DragScrollView = GetComponent<UIDragScrollView>();
            }
            return _DragScrollView;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        chatLogMessageStack = new Stack<ChatLogMessage>();
        chatLogTimeMessageStack = new Stack<ChatLogMessage>();
        chatLogSystemMessageStack = new Stack<ChatLogMessage>();
        chatLogAnnouncementMessageStack = new Stack<ChatLogMessage>();
        chatLogAppendedMessageStack = new Stack<ChatLogMessage>();

        chatLogMessageHolder = new GameObject("ChatMessageHolder");
        chatLogMessageHolder.transform.parent = ScrollView.transform;

		// The saved font size is snapped to the nearest size the features allow; the clamp keeps
		// the index inside the array if ClosestIndex returns an out-of-range value.
		TextSize = GWGameState.Inst.ChatFontSize;
		int[] fontSizesAvailable = GWGameState.Inst.Features.GetChatFontSizesAvailable();
		var fontSizeIndex = HelperFunctions.ClosestIndex(ref fontSizesAvailable, TextSize);
		TextSize = fontSizesAvailable[Mathf.Clamp(fontSizeIndex, 0, fontSizesAvailable.Length - 1)];

        SetMessageLimit();
        Chat chatInst = Chat.Inst;
        if (chatInst != null)
        {
            chatInst.OnChatMessageLimitChanged += this.SetMessageLimit;
        }
        GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
        // Applies the gap for the current input type at once, since the event only fires on later
        // changes.
        OnControlSchemeChanged(GameController.PrimaryController.CurrentInputType);
    }

    void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
        Chat chatInst = Chat.Inst;
        if (chatInst != null)
        {
            chatInst.OnChatMessageLimitChanged -= this.SetMessageLimit;
        }
    }

    /// <summary>
    /// With no Chat instance the limit becomes 0, which the overload turns into 50.
    /// </summary>
    public void SetMessageLimit()
    {
        int newMessageLimit = 0;
        Chat chatInst = Chat.Inst;
        if (chatInst != null)
        {
            newMessageLimit = chatInst.ChatMessageLimit;
        }
        SetMessageLimit(newMessageLimit);
    }

	public void SetMessageLimit(int newMessageLimit)
	{
		// 0 and lower means unlimited in extension code.
		if (newMessageLimit <= 0)
		{
			newMessageLimit = 50; // Will use last 50 messages for init if unlimited (there will be no way for player to remember)
		}
		MessageLimit = newMessageLimit;
		// Trims right away, with a scroll view refresh, so lowering the limit shrinks the shown
		// log without waiting for a new message.
		RemoveEntriesAboveLimit();
	}

	public void SetTextSize(int newTextSize)
	{
		TextSize = newTextSize;

		for (int i = 0; i < Entries.Count; i++)
		{
			ChatLogMessage messageInternal = Entries[i] != null ? Entries[i].GetComponent<ChatLogMessage>() : null;
			if (messageInternal != null)
			{
				messageInternal.SetFontSize(TextSize);
			}
		}
		// The sizer refresh waits for the end of the frame so the labels have taken their new font
		// size before being measured.
		HelperFunctions.DoActionAtEndOfFrame(ItemSizer.ForceRefresh);
	}

	/// <summary>
	/// Chat entries go back to their pools; any other entry type has no pool and is destroyed.
	/// </summary>
	public override void ClearEntries()
	{
		for (int i = 0; i < Entries.Count; i++)
		{
			ChatLogMessage message = Entries[i] as ChatLogMessage;
			if (message != null)
			{
				ReturnChatMessage(message);
			}
			else
			{
				Destroy(Entries[i].gameObject);
			}
		}
		Entries.Clear();
	}

	/// <summary>
	/// An appended entry overrides the message kind, and the checks run time, then announcement,
	/// then system, so a message matching more than one goes to the first match.
	/// </summary>
	protected Stack<ChatLogMessage> GetAppropriateChatLogStack(NewChat.Message chatMessage, bool isAppendedMsg = false)
	{
        if (isAppendedMsg)
        {
            return chatLogAppendedMessageStack;
        }

		if (chatMessage.IsTimeMessage)
		{
			return chatLogTimeMessageStack;
		}
		else if (chatMessage.IsAnnouncementMessage())
		{
			return chatLogAnnouncementMessageStack;
		}
		else if (chatMessage.IsSystemMessage())
		{
			return chatLogSystemMessageStack;
		}
		else
		{
			return chatLogMessageStack;
		}
	}

	/// <summary>
	/// A missing specialised prefab falls back to the regular one, but the pool is still chosen by
	/// message kind, so such an instance is pooled with that kind.
	/// </summary>
	protected ChatLogMessage GetAppropriateChatLogMessagePrefab(NewChat.Message chatMsg, bool isAppendedMsg = false)
	{
        if (isAppendedMsg)
        {
            return ChatLogAppendedMessagePrefab;
        }

		if (chatMsg.IsTimeMessage && ChatLogTimeMessagePrefab != null)
		{
			return ChatLogTimeMessagePrefab;
		}
        else if (chatMsg.IsAnnouncementMessage() && ChatLogAnnouncementMessagePrefab != null)
        {
            return ChatLogAnnouncementMessagePrefab;
        }
		else if (chatMsg.IsSystemMessage() && ChatLogSystemMessagePrefab != null)
		{
			return ChatLogSystemMessagePrefab;
		}
		else
		{
			return ChatLogMessagePrefab;
		}
	}

	protected ChatLogMessage GetNewChatMessage(NewChat.Message chatMsg, ChatLogMessage lastChatLog = null)
	{
        // An entry is appended only when the option is on, a previous entry exists, the message
        // accepts that entry's data, and the run is still under MAX_APPENDED_MESSAGES.
        bool isAppendedMsg = TryAppendSimilarMessages &&
                             lastChatLog != null &&
                             chatMsg.CanAppendMessageData(lastChatLog.MessageData) && 
                             lastChatLog.AppendedMessageIndex + 1 < MAX_APPENDED_MESSAGES;

        Stack<ChatLogMessage> chatLogStack = GetAppropriateChatLogStack(chatMsg, isAppendedMsg);
		if (chatLogStack.Count > 0)
		{
			var chatMsgInstance = chatLogStack.Pop();
			chatMsgInstance.gameObject.SetActive(true);
			return chatMsgInstance;
		}
		else
		{
			// Only fresh instances get the drag view and have their colliders registered; pooled
			// ones already did this when created.
			var chatMsgInstance = Instantiate(GetAppropriateChatLogMessagePrefab(chatMsg, isAppendedMsg));
            chatMsgInstance.ParentDragScrollView = DragScrollView;
			chatMsgInstance.Init(ChatMenuParent);
            BoxCollider[] boxColliders = chatMsgInstance.GetComponentsInChildren<BoxCollider>(true);
            if (boxColliders != null && boxColliders.Length > 0)
            {
                MessageColliders.AddRange(boxColliders);
            }
			return chatMsgInstance;
		}
	}

	protected void ReturnChatMessage(ChatLogMessage chatMessage)
	{
		chatMessage.transform.parent = chatLogMessageHolder.transform;
		chatMessage.gameObject.SetActive(false);

		// The pool is picked before ClearData because the choice reads MessageData and
		// IsAppendedMessage, which clearing may reset.
		Stack<ChatLogMessage> chatLogStack = GetAppropriateChatLogStack(chatMessage.MessageData, chatMessage.IsAppendedMessage);
		chatMessage.ClearData();
		chatLogStack.Push(chatMessage);
	}

	/// <summary>
	/// Runs as a coroutine: after clearing old entries it waits one frame so destroyed and pooled
	/// items are gone before the sizer list is emptied.
	/// </summary>
	public IEnumerator PopulateMessageWindow(NewChat.Message[] chatHistory)
	{
		if (Entries.Count > 0)
		{
			ClearEntries();
			yield return HelperFunctions.waitForEndOfFrame;
			ItemSizer.ClearSizingList();
		}

        bool groupingInitialised = false;
        DateTime currentTime = GWGameState.Inst.ServerTime;
        DateTime lastGroupedTime = new DateTime();
        ChatLogMessage lastChatLogEntry = null;
        for (int i = 0; i < chatHistory.Length; i++)
        {
            NewChat.Message message = chatHistory[i];
            // System messages never get a time header. The first other message always gets one,
            // and later ones get one only when ShouldTimeBeGrouped says they fall outside the last
            // header's group.
            if (!message.IsSystemMessage())
            {
                DateTime lastTimeMessageTime = TimeUtil.EpochToDateTime(message.DateMs, true);

                if (!groupingInitialised || !HelperFunctions.ShouldTimeBeGrouped(ref currentTime, ref lastGroupedTime, ref lastTimeMessageTime))
                {
                    groupingInitialised = true;
                    // lastGroupedTime moves only when a header is inserted, so grouping is
                    // measured from the header, not from the previous message.
                    lastGroupedTime = lastTimeMessageTime;
                    // Selection and sizer refresh are turned off for each message here; the final
                    // ShowEntry scrolls once after the loop.
                    lastChatLogEntry = NewMessageReceived(CreateTimeMessage(message.DateMs), false, false, lastChatLogEntry);
                }
            }

            lastChatLogEntry = NewMessageReceived(message, false, false, lastChatLogEntry);
        }

        ShowEntry(Entries != null && Entries.Count > 0 ? Entries.Count : 0);
    }

	public ChatLogMessage NewMessageReceived(NewChat.Message newMessage, bool updateSelection = true, bool forceRefreshItemSizer = true, ChatLogMessage lastLogEntry = null)
	{
		ChatLogMessage logInstance = null;
		if (newMessage != null)
		{
			// Trimming runs before adding, so right after this call the count can be MessageLimit
			// plus one; the next message trims it back.
			RemoveEntriesAboveLimit(false);
			logInstance = GetNewChatMessage(newMessage, lastLogEntry);
            if (lastLogEntry == null)
            {
                // Without a given previous entry, the current last entry is used for background
                // and appended-index continuity.
                lastLogEntry = Entries.Count > 0 ? Entries[Entries.Count - 1] as ChatLogMessage : null;
            }
			logInstance.Init(ChatMenuParent);
			logInstance.SetFontSize(TextSize);

			// An appended entry copies the previous background and other entries flip it, so after
			// a light entry a new message is dark but an appended one stays light. Without a
			// previous entry the background is not light and the appended index is -1.
			logInstance.SetMessageData(newMessage,
										lastLogEntry != null && (logInstance.IsAppendedMessage ? lastLogEntry.HasLightBackground : !lastLogEntry.HasLightBackground),
										lastLogEntry != null ? lastLogEntry.AppendedMessageIndex + 1 : -1, 
                                        AnchorChatEntriesToWindow ? EntryParent.transform : null,
                                        AnchorChatEntriesToWindow ? transform : null);

			AddNewEntry(logInstance, false, true, true);

			if (updateSelection && GameInput.Inst.PrimaryController.CurrentInputType == GameController.InputType.MouseAndKeyboard)
			{
				ShowEntry(Entries.Count - 1);
			}

			if (forceRefreshItemSizer)
			{
                HelperFunctions.DoActionAtEndOfFrame(ItemSizer.ForceRefresh);
			}

			// Clicks on the entry are enabled only while the chat is active.
			logInstance.Collider.enabled = ChatMenu.IsChatActive;
		}
		return logInstance;
	}

	protected void RemoveEntriesAboveLimit(bool updateScrollView = true)
	{
		bool entryRemoved = false;
		// A count of exactly limit plus one is the normal state after adding one message, and that
		// removed entry is pooled. Larger excess means the limit was lowered, and those entries
		// are destroyed. For example, with 50 entries and a new limit of 20, 29 are destroyed,
		// then 1 is pooled.
		int allowedEmergencyReserveLimit = MessageLimit + 1;
		for (int numEntries = GetEntryCount(); numEntries > MessageLimit; numEntries = GetEntryCount())
		{
			// Means the limit was changed, and we're working through it gradually (and not getting new messages):
			// Don't reuse them in case we increase our limit again
			bool reuseEntry = numEntries <= allowedEmergencyReserveLimit;
			GWMenuChild entry = RetrieveEntryAndRemove(0);
			ChatLogMessage entryAsLog = entry as ChatLogMessage;
			if (reuseEntry && entryAsLog != null)
			{
				ReturnChatMessage(entryAsLog);
			}
			else if (entry != null)
			{
                BoxCollider[] boxColliders = entry.GetComponentsInChildren<BoxCollider>(true);
                if (boxColliders != null && boxColliders.Length > 0)
                {
                    for (int i = 0; i < boxColliders.Length; ++i)
                    {
                        MessageColliders.Remove(boxColliders[i]);
                    }
                }
				Destroy(entry.gameObject);
			}
			entryRemoved = true;
		}

		if (updateScrollView && entryRemoved && OnActivateCoroutine == null)
		{
			// The coroutine runs on GWGameState so it can wait while this object is inactive, and
			// only one runs at a time.
			OnActivateCoroutine = GWGameState.Inst.StartCoroutine(RefreshOnActivate());
		}
	}

	protected Coroutine OnActivateCoroutine;
	
	/// <summary>
	/// Polls every quarter second until the log is active in the hierarchy, then resizes, updates
	/// bounds and scrolls to the newest entry.
	/// </summary>
	protected IEnumerator RefreshOnActivate()
	{
		GameObject thisGameObject = gameObject;
        ItemSizer.ClearSizingList();
		while (thisGameObject != null && !thisGameObject.activeInHierarchy)
		{
			yield return HelperFunctions.WaitQuarterSecond;
		}
		ItemSizer.ForceRefresh();
		UpdateBounds();
		ShowEntry(Entries.Count - 1);
		
		OnActivateCoroutine = null;
	}

	public NewChat.Message CreateTimeMessage(long overrideTime = 0)
	{
		GWGameState gs = GWGameState.Inst;
		// Zero or negative means "now", taken from the server clock.
		if (overrideTime <= 0)
		{
			overrideTime = gs.CurrentServerTime;
		}
		NewChat.Message timeMessage = NewChat.Message.CreateTimeMessage(overrideTime);
		return timeMessage;
	}

	/// <summary>
	/// Scans from the newest entry backwards for a time header and returns its timestamp, or 0 when
	/// none exists.
	/// </summary>
	public long GetLatestTimeMessageTime()
	{
		for (int i = Entries.Count - 1; i >= 0; --i)
		{
			ChatLogMessage msgLog = Entries[i] as ChatLogMessage;
			if (msgLog != null && msgLog.MessageData != null && msgLog.MessageData.IsTimeMessage)
			{
				return msgLog.MessageData.DateMs;
			}
		}
		return 0;
	}

	/// <summary>
	/// Only chat entries report a height, taken from their widget; null or other entry types count
	/// as 0.
	/// </summary>
	protected float GetEntryHeight(GWMenuChild entry)
	{
		if (entry == null)
		{
			return 0;
		}
		else
		{
			ChatLogMessage messageLog = entry as ChatLogMessage;
			if (messageLog != null)
			{
				return messageLog.Widget.height;
			}
			return 0;
		}
	}

    protected void OnControlSchemeChanged(GameController.InputType newInputType)
    {
        if (!ChangeGapOnControlSchemeChange)
        {
            return;
        }
        UIWidget parentWidget = EntryParent.GetComponent<UIWidget>();
        if (parentWidget != null && parentWidget.leftAnchor != null)
        {
            // The left anchor offset is 40 for mouse and keyboard and 10 for any other input type.
            parentWidget.leftAnchor.absolute = newInputType == GameController.InputType.MouseAndKeyboard ? 40 : 10;
        }
    }

    protected void UpdateAnchors()
    {
        // The sizer refresh is delayed by one frame so anchor changes are applied before sizes are
        // measured.
        HelperFunctions.DoActionAfterCertainAmountOfFrames(ItemSizer.ForceRefresh, 1);
    }
}

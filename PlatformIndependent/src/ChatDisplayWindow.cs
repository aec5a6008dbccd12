using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The message log of a chat menu: it rebuilds the log for a channel, adds new messages with a time
/// separator when a new time group starts, and scrolls it with the d-pad.
/// </summary>
public class ChatDisplayWindow : MonoBehaviour
{
    public enum WindowType
    {
        Mini,
    }

    public WindowType ChatDisplayType;

    public ChatScrollingList ChatLogWindow;

    /// <summary>
    /// The panel the chat menu sits in; its size bounds the window.
    /// </summary>
    public UIPanel ChatMenuPanel;

    /// <summary>
    /// The widget faded out and in while the log is rebuilt.
    /// </summary>
    public UIWidget ChatLogWidget;

    protected LiteChatMenu ParentMenu;
    protected Coroutine BuildChatLogCoroutine;

    public List<BoxCollider> MessageColliders
    {
        get { return ChatLogWindow.MessageColliders; }
    }

    public void Init(LiteChatMenu parentMenu)
    {
        ParentMenu = parentMenu;
        if (ChatLogWindow.ChatMenuParent == null)
        {
            ChatLogWindow.ChatMenuParent = parentMenu.BaseChatMenu;
        }
    }

    /// <summary>
    /// Replaces the log with the given channel's messages. A rebuild still running is stopped first.
    /// </summary>
    public void BuildChatLog(AdvancedQueue<NewChat.Message> chatLog, NewChat.ChatType chatType, float fadeOutDuration, float fadeInDuration)
    {
        MonoBehaviour surrogate = GWGameState.Inst;
        if (BuildChatLogCoroutine != null)
        {
            surrogate.StopCoroutine(BuildChatLogCoroutine);
        }

        NewChat.Message[] messages = chatLog != null ? chatLog.ToArray() : new NewChat.Message[0];
        BuildChatLogCoroutine = surrogate.StartCoroutine(BuildChatLogAsync(messages, fadeOutDuration, fadeInDuration));
    }

    private IEnumerator BuildChatLogAsync(NewChat.Message[] messages, float fadeOutDuration, float fadeInDuration)
    {
        if (ChatLogWidget != null && fadeOutDuration > 0f)
        {
            yield return HelperFunctions.FadeWidget(ChatLogWidget, ChatLogWidget.alpha, 0f, fadeOutDuration);
        }

        yield return GWGameState.Inst.StartCoroutine(ChatLogWindow.PopulateMessageWindow(messages));

        if (ChatLogWidget != null)
        {
            yield return HelperFunctions.FadeWidget(ChatLogWidget, ChatLogWidget.alpha, 1f, fadeInDuration);
        }

        BuildChatLogCoroutine = null;
    }

    /// <summary>
    /// Adds a message at the bottom. Like the rebuilt log, a time separator goes before it when its
    /// time falls outside the last time group; system messages never start one.
    /// </summary>
    public void NewMessageReceived(NewChat.Message message)
    {
        if (message == null)
        {
            return;
        }

        if (!message.IsSystemMessage() && !message.IsTimeMessage)
        {
            long lastTimeMessageTime = ChatLogWindow.GetLatestTimeMessageTime();
            DateTime currentTime = GWGameState.Inst.ServerTime;
            DateTime lastGroupedTime = TimeUtil.EpochToDateTime(lastTimeMessageTime, true);
            DateTime messageTime = TimeUtil.EpochToDateTime(message.DateMs, true);
            if (lastTimeMessageTime <= 0 || !HelperFunctions.ShouldTimeBeGrouped(ref currentTime, ref lastGroupedTime, ref messageTime))
            {
                ChatLogWindow.NewMessageReceived(ChatLogWindow.CreateTimeMessage(message.DateMs));
            }
        }

        ChatLogWindow.NewMessageReceived(message);
    }

    /// <summary>
    /// With now set the log scrolls to its newest entry; otherwise that entry only becomes the one
    /// the log keeps on screen from then on.
    /// </summary>
    public void ScrollToBottomEntry(bool now)
    {
        int lastIndex = ChatLogWindow.EntryCount - 1;
        if (lastIndex < 0)
        {
            return;
        }

        if (now)
        {
            ChatLogWindow.ShowEntry(lastIndex);
        }
        else
        {
            ChatLogWindow.SetShownEntryIndex(lastIndex);
        }
    }

    public void SetTextSize(int newTextSize)
    {
        ChatLogWindow.SetTextSize(newTextSize);
    }

    /// <summary>
    /// D-pad up and down scroll the log one entry, unless the menu's hamburger options are open.
    /// </summary>
    public bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (!controllerEvent.IsPressedEvent || (ParentMenu != null && ParentMenu.HamburgerMenuActive))
        {
            return false;
        }

        if (controllerEvent.Button != GameController.Buttons.DPadUp && controllerEvent.Button != GameController.Buttons.DPadDown)
        {
            return false;
        }

        int entryCount = ChatLogWindow.EntryCount;
        if (entryCount <= 0)
        {
            return false;
        }

        float step = 1f / entryCount;
        ChatLogWindow.UpdateBounds();
        ChatLogWindow.UpdateScrollList(controllerEvent.Button == GameController.Buttons.DPadUp ? -step : step);
        return true;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A menu shown inside the chat menu. ChatMenu shows and hides it, and passes on the chat events:
/// messages, channel changes, unread state and text size.
/// </summary>
public interface IChatMenuChild
{
    /// <summary>
    /// Shows the child; ChatType.Count keeps the channel it shows.
    /// </summary>
    Coroutine OnActivated(NewChat.ChatType showChat = NewChat.ChatType.Count);

    Coroutine OnDeactivated();

    /// <summary>
    /// Called once the hiding started by OnDeactivated has finished.
    /// </summary>
    void OnMenuHidden();

    void OnPopped();

    void OnGlobalChatChannelChanged(string newRoomId);

    void OnGuildChatChannelChanged(string newRoomId);

    void OnMessageReceived(NewChat.Message message, NewChat.Room room);

    void NewInactiveChatTypeMessageAvailable(NewChat.ChatType forChatType);

    void ChatLogRead(NewChat.ChatType readChatType);

    void OnTextSizeChanged(int newTextSize);

    void SetChatRoomData(List<ChatMenu.ChatRoomInfo> availableChatRooms);

    bool OnControllerEvent(ControllerEvent controllerEvent);
}

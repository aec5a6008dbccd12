/*
 * Holds a chat user's id and display name, and defines a draggable list button that shows one such
 * user and runs a stored action when it is clicked. SetInfoData fills the button after it is
 * created.
 */
using System;
using UnityEngine;

public struct ChatUserInfo
{
	public string UserId;
	public string Name;

	public ChatUserInfo(string userId, string name)
	{
		UserId = userId;
		Name = name;
	}

	public bool DoesOtherMatch(ChatUserInfo other)
	{
		return DoesOtherMatch(other.UserId);
	}

	public bool DoesOtherMatch(string userId)
	{
		return UserId == userId;
	}
}

public class BlockUserListItem : GWButtonDraggable
{
	public ChatUserInfo ChatUserData;

	protected Action Callback;

	private void Awake()
	{
		// Callback is read at click time, so a later SetInfoData swaps the action without
		// rebinding, and a click before any SetInfoData does nothing.
		EventDelegate.Set(OnClick, () =>
		{
			if (Callback != null)
			{
				Callback();
			}
		});
	}

	public void SetInfoData(ChatUserInfo data, Action onSelect, Color backgroundColor)
	{
		ChatUserData = data;
		Label.TextId(ChatUserData.Name);
		Callback = onSelect;

		if (Background != null)
		{
			Background.color = backgroundColor;
		}
	}
}

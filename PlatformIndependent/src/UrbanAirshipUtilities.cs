using UrbanAirship;
using UnityEngine;
using System;
using System.Collections.Generic;

public class UrbanAirshipUtilities : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it becomes true only once a component of this type exists. Nothing shown
	/// here resets it to false.
	/// </summary>
	public static bool supported = false;

	public string addTagOnStart;

	public delegate void Delegate(string channelId);
	public static Delegate ChannelUpdatedDelegate;

	void Awake()
	{
		supported = true;
	}

	/// <summary>
	/// Handlers are attached in Start and detached in OnDestroy, so no push, channel or deep link
	/// events reach this component before Start.
	/// </summary>
	void Start()
	{
		if (!String.IsNullOrEmpty(addTagOnStart))
		{
			UAirship.Shared.AddTag(addTagOnStart);
		}

		UAirship.Shared.OnPushReceived += OnPushReceived;
		UAirship.Shared.OnChannelUpdated += OnChannelUpdated;
		UAirship.Shared.OnDeepLinkReceived += OnDeepLinkReceived;
	}

	void OnDestroy()
	{
		UAirship.Shared.OnPushReceived -= OnPushReceived;
		UAirship.Shared.OnChannelUpdated -= OnChannelUpdated;
		UAirship.Shared.OnDeepLinkReceived -= OnDeepLinkReceived;
	}

	void OnPushReceived(PushMessage message)
	{
		// Urban Airship already displays an alert for foreground pushes.
		// You can update custom UI with the message alert.
		Debug.Log("Received push! " + message.Alert);

		if (message.Extras != null)
		{
			// Print out custom notification extras.
			foreach (KeyValuePair<string, string> extra in message.Extras)
			{
				Debug.Log(String.Format("Extras Key = {0}, Value = {1}", extra.Key, extra.Value));
			}
		}
	}

	void OnChannelUpdated(string channelId)
	{
		Debug.Log("[UrbanAirshipUtilities] Channel updated: " + channelId);

		// Static, so a single handler serves every instance. Null means nobody is listening.
		if (ChannelUpdatedDelegate != null)
		{
			ChannelUpdatedDelegate(channelId);
		}
	}

	void OnDeepLinkReceived(string deeplink)
	{
		Debug.Log("[UrbanAirshipUtilities]Received deep link: " + deeplink);
		DeepLinkMgr.ProcessDeepLink(deeplink);
	}

	public static string GetChannelId()
	{
		Debug.Log("[UrbanAirshipUtilities] GetChannelId " + UAirship.Shared.ChannelId);
		return UAirship.Shared.ChannelId;
	}

	public static void ToggleNotifications(bool enabled)
	{
		UAirship.Shared.UserNotificationsEnabled = enabled;
		Debug.Log("[UrbanAirshipUtilities] ToggleNotifications ChannelId: " + UAirship.Shared.ChannelId);
		Debug.Log("[UrbanAirshipUtilities] UserNotificationsEnabled: " + enabled);
	}

	public static bool AreNotificationsEnabled()
	{
		return UAirship.Shared.UserNotificationsEnabled;
	}

	// idea for simplifying user notifications... by user having all tags we could have a
	// notification setting that is server sided and define tags in the notification message
	// sent from urban airship when we want to send that message... this would make it so the
	// users only have/choose their master notifications setting.
	public static void ToggleTag(string tag, bool enabled)
	{
		if (enabled)
			UAirship.Shared.AddTag(tag);
		else
			UAirship.Shared.RemoveTag(tag);

		// The tag is also mirrored into the named-user tag group. This step is skipped when
		// EditNamedUserTagGroups returns null.
		TagGroupEditor tagGroup = UAirship.Shared.EditNamedUserTagGroups();
		if (tagGroup != null)
		{
			if (enabled)
				tagGroup.AddTag("gemsofwar", tag);
			else
				tagGroup.RemoveTag("gemsofwar", tag);
		}
	}

	/// <summary>
	/// Each tag in allTags is switched on only if it also appears in tagsToAdd, and off otherwise.
	/// Entries only in tagsToAdd are ignored. Example: allTags [a, b] with tagsToAdd [b, c] removes
	/// a and adds b.
	/// </summary>
	public static void EnableNotificationTags(string[] allTags, string[] tagsToAdd)
	{
		bool addTag = false;
		for (int i = 0; i < allTags.Length; ++i)
		{
			addTag = false;
			for (int j = 0; j < tagsToAdd.Length; ++j)
			{
				if (tagsToAdd[j] == allTags[i])
				{
					addTag = true;
				}
			}
			ToggleTag(allTags[i], addTag);
		}
	}

	public static void AssociateNamedUser(string userId)
	{
		Debug.Log("[UrbanAirshipUtilities] AssociateNamedUser " + userId);
		UAirship.Shared.NamedUserId = userId;
	}

	public static void SendEvent(string name)
	{
		Debug.Log("[UrbanAirshipUtilities] SendEvent " + name);
		UrbanAirship.CustomEvent ce = new UrbanAirship.CustomEvent();
		ce.EventName = name;
		UAirship.Shared.AddCustomEvent(ce);
	}
}

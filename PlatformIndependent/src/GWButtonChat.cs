using UnityEngine;
using PlatformIndependent;

public class GWButtonChat : GWButton
{
	public UISprite NotificationIcon;

	private string _UserId;
	private string UserId
	{
		get
		{
			if(string.IsNullOrEmpty(_UserId))
			{
				_UserId = GWGameState.Inst.UserData.Id;
			}
			return _UserId;
		}
	}
	private Chat chatInst;

	private bool DidSearchForObjectPerPlatform = false;
	private DisplayObjectPerPlatform _ObjectPerPlatform;
	private DisplayObjectPerPlatform ObjectPerPlatform
	{
		get
		{
			if(!DidSearchForObjectPerPlatform)
			{
				_ObjectPerPlatform = GetComponent<DisplayObjectPerPlatform>();
				DidSearchForObjectPerPlatform = true;
			}
			return _ObjectPerPlatform;
		}
	}

	private GameObject _cachedGameObject;
	public GameObject cachedGameObject
	{
		get
		{
			if(_cachedGameObject == null)
			{
				_cachedGameObject = gameObject;
			}
			return _cachedGameObject;
		}
	}

	public void Awake()
	{
		chatInst = Chat.Inst;
		chatInst.AddMessageReceivedListener(NewChatMessageReceived);
	}

	private void OnDestroy()
	{
		chatInst.RemoveMessageReceivedListener(NewChatMessageReceived);
	}

	void OnEnable()
	{
		ShouldEnableChatButton();

		if (NotificationIcon == null)
		{
			return;
		}
		NotificationIcon.alpha = (ChatMenu.Inst != null && ChatMenu.Inst.HasUnreadChatMessages()) ? 1.0f : 0.0f;
	}
	
	public void ShouldEnableChatButton(bool allowTurnOn = false)
	{
		// Doing it this way so that you can send allowTurnOn = true, and also turn the button off if needed.
		if(!cachedGameObject.activeSelf && allowTurnOn == false)
		{
			return;
		}
		if(ObjectPerPlatform != null && !ObjectPerPlatform.ShouldTargetBeDisplayed())
		{
			return;
		}
		GWUserData userData = GWGameState.Inst != null ? GWGameState.Inst.UserData : null;
		if(userData == null)
		{
			return;
		}
		bool enableButton = userData.IsSecondMapQuestComplete();
		cachedGameObject.SetActive(enableButton);
	}

	public void NewChatMessageReceived(NewChat.Message chatMessage, NewChat.Room room)
	{
		// If we're already in the chat menu or we have no notification icon, no need to do anything
		if (GWMenuSuperSystem.Inst.IsChatMenuActive ||
			NotificationIcon == null ||
			chatMessage == null)
		{
			return;
		}

		// Ignore certain rooms based on user settings
		if (!GWGameState.Inst.ShowNewGlobalChatNotificationIcon && room == Chat.NewChatInst.GetGlobalRoom())
		{
			return;
		}
		if (!GWGameState.Inst.ShowNewGuildChatNotificationIcon && room == Chat.NewChatInst.GetGuildRoom())
		{
			return;
		}

		// Check to see if the message was from this user, is a time or system message, or is old (Old is if message is history of where you last left off)
		if (chatMessage.UserId == UserId ||
			chatMessage.IsTimeMessage ||
			chatMessage.IsSystemMessage() ||
			chatMessage.Old)
		{
			return;
		}

		HelperFunctions.FadeWidget(NotificationIcon, NotificationIcon.alpha, 1.0f, 0.1f);
	}

	public void OnAllChatLogsRead()
	{
		if (NotificationIcon == null)
		{
			return;
		}
		HelperFunctions.FadeWidget(NotificationIcon, NotificationIcon.alpha, 0.0f, 0.1f);
	}
}

/*
 * Drives the chat settings tab: text size, inactive-window opacity, global channel and connection,
 * notification toggles, and the list of blocked users with an unblock confirmation. Init builds
 * the font-size dropdown options once. Activate reads the current values from the game state,
 * subscribes to user-data changes and rebuilds the blocked list. Deactivate unsubscribes and, when
 * IsSaveRequired finds a changed value, writes it back and saves the settings. Controller links
 * between the blocked entries and the notification toggles are rewritten whenever the list changes
 * and whenever the player moves left or right.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DetailedChatMenuTabPanelSettings : DetailedChatMenuTabPanel
{
	public GWButton TextSizeBtn;
	public GWButtonScrollingList BlockScrollList;
	public UIDragScrollView BlockDragScrollView;
	public BlockUserListItem BlockUserItemPrefab;
	public UILabel NoBlockedUsersLabel;
	public DropDownOptionsMenu DropDownMenuPrefab;
	public GWToggledSlider OpacitySlider;
	public GWButton ChangeChannelBtn;
	public GWButton LeaveGlobalChatBtn;
	public GWToggle ShowMessagePreviewsToggle;
	public GWToggle GlobalChatNotificationToggle;
	public GWToggle GuildChatNotificationToggle;

	/// <summary>
	/// These localization ids label the text size button. They are kept only when their count
	/// equals the number of available font sizes; otherwise Init replaces them with generated pixel
	/// labels.
	/// </summary>
	public string[] TextSizeDropDownOptions = new string[] { "[SMALL]", "[MEDIUM]", "[LARGE]" };

	private float InitialChatOpacity;
	/// <summary>
	/// Overwritten in Activate from the game state. IsSaveRequired compares the chat menu's current
	/// size against this value.
	/// </summary>
	private int InitialFontSize = 38;
	private int[] AvailableFontSizes;
	private List<DropDownOptionsMenu.Option> DropDownMenuOptions = new List<DropDownOptionsMenu.Option>();
	/// <summary>
	/// Snapshot of the side-menu links taken before any blocked entries are added, so each
	/// RefreshBlockList starts from the same base instead of piling up entries.
	/// </summary>
	private GWMenuElement[] InitialLeftLinkToSideMenuElements;
	/// <summary>
	/// The three toggles to the right of the blocked list, used by controller navigation to relink
	/// left and right.
	/// </summary>
	private GWToggle[] NotificationToggleGroup;

	/// <summary>
	/// Fallback selection after an unblock when no list entry is left.
	/// </summary>
	private GWMenuElement InitialSelectedElementCache;

	public override void Init(GWMenuElement parent)
	{
		if (IsInitialized)
		{
			return;
		}
		base.Init(parent);

		AvailableFontSizes = GWGameState.Inst.Features.GetChatFontSizesAvailable();

		// Filled only while empty, so options are never added twice; each option captures its
		// index into AvailableFontSizes.
		if (DropDownMenuOptions.Count == 0)
		{
			string[] fontSizeNames = new string[AvailableFontSizes.Length];
			// Example: three sizes and three ids keep the ids, while four sizes replace them with
			// the localized number plus "px" for each size.
			if (TextSizeDropDownOptions != null && TextSizeDropDownOptions.Length == fontSizeNames.Length)
			{
				fontSizeNames = TextSizeDropDownOptions;
			}
			else
			{
				for (int iSize = 0; iSize < fontSizeNames.Length; ++iSize)
				{
					fontSizeNames[iSize] = HelperFunctions.LocalizeInt(AvailableFontSizes[iSize]) + "px";
				}
				TextSizeDropDownOptions = fontSizeNames;
			}

			for (int iSize = 0; iSize < AvailableFontSizes.Length; ++iSize)
			{
				AddTextSizeIndexOption(fontSizeNames[iSize], iSize, AvailableFontSizes[iSize]);
			}
		}

		// Cloned here because RefreshBlockList overwrites LeftLinkToSideMenuElements on every
		// call.
		InitialLeftLinkToSideMenuElements = (GWMenuElement[])LeftLinkToSideMenuElements.Clone();

		NotificationToggleGroup = new GWToggle[]
		{
			ShowMessagePreviewsToggle,
			GlobalChatNotificationToggle,
			GuildChatNotificationToggle,
		};

		InitialSelectedElementCache = InitialSelection;
	}

	public override void Activate()
	{
		base.Activate();

		InitialFontSize = GWGameState.Inst.ChatFontSize;

		int textFontSize = DetailedChatMenuParent.BaseChatMenu.SetTextSize(ref InitialFontSize);
		// The applied size is matched to the nearest available size, and the index is clamped so
		// it stays valid for TextSizeDropDownOptions even if the two arrays differ in length.
		int fontSizeDropDownIndex = HelperFunctions.ClosestIndex(ref AvailableFontSizes, textFontSize);
		fontSizeDropDownIndex = Mathf.Clamp(fontSizeDropDownIndex, 0, TextSizeDropDownOptions.Length - 1);
		TextSizeBtn.Label.fontSize = textFontSize;
		TextSizeBtn.Label.TextId(TextSizeDropDownOptions[fontSizeDropDownIndex]);

		InitialChatOpacity = GWGameState.Inst.ChatInactiveFadeAmount;
		OpacitySlider.SliderValue = InitialChatOpacity;

		ChangeChannelBtn.Label.TextId(DetailedChatMenuParent.GlobalChatRoomName.text);
		LeaveGlobalChatBtn.Label.TextId(Chat.Inst.ConnectedToGlobalRoom ? "[LEAVE_GLOBAL_CHAT]" : "[REJOIN_GLOBAL_CHAT]");

		ShowMessagePreviewsToggle.Toggled = GWGameState.Inst.ShowWorldMapChatPopups;
		GlobalChatNotificationToggle.Toggled = GWGameState.Inst.ShowNewGlobalChatNotificationIcon;
		GuildChatNotificationToggle.Toggled = GWGameState.Inst.ShowNewGuildChatNotificationIcon;

		// Subscribed here and removed in Deactivate, so the block list refreshes only while the
		// tab is active; the direct call fills it for the current data.
		GWGameState.Inst.OnUserDataChanged += RefreshData;
		RefreshData();
	}

	public override void Deactivate()
	{
		GWGameState.Inst.OnUserDataChanged -= RefreshData;

		base.Deactivate();

		// IsSaveRequired also copies changed values into the game state, so it has to run before
		// the save so that the save includes them.
		if (IsSaveRequired())
		{
			GWLocalSave.Inst.SaveSettings();
		}
	}

	public void ShowTextSizeOptions()
	{
		Vector3 pos = HelperFunctions.GetDropMenuPosition(TextSizeBtn, GWMenuSuperSystem.Inst.ChatMenuSystem, false);
		// Preselects the option whose size is closest to the chat menu's current size.
		int selectedIndex = HelperFunctions.ClosestIndex(ref AvailableFontSizes, DetailedChatMenuParent.BaseChatMenu.TextFontSize);
		ParentTabPanelMenu.MenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, new DropDownOptionsMenu.InitData(DropDownMenuOptions, pos, TextSizeBtn.Background.width, selectedIndex));
	}

	public void ShowChangeGlobalChannelDialog()
	{
		MessageDialog.LayoutData layoutData = new MessageDialog.LayoutData();
		layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
		// The input accepts integers only, at most three characters; the answer goes to
		// ChangeChannelDialogResults.
		layoutData.InputFieldLength = 175;
		layoutData.InputValidationType = UIInput.Validation.Integer;
		layoutData.InputFieldCharacterLimit = 3;
		MessageDialog.ShowMessage("[CHANGE_CHANNEL]", "[CHANGE_CHANNEL_HELP]", "[CANCEL]", "[GO]", null, layoutData, ChangeChannelDialogResults, ParentTabPanelMenu.MenuSystem);
	}

	public void OnGlobalChatConnectionBtn()
	{
		string titleId;
		string messageId;
		string leftButtonId;
		string rightButtonId;

		MessageDialog.Delegate messageDialogDelegate;
		GWMenuSystem menuSystem;

		// With the guild room also connected, the player is asked about leaving global only.
		// Without it, the full chat disconnect confirmation is shown instead.
		if (Chat.Inst.ConnectedToGlobalRoom)
		{
			if (Chat.Inst.ConnectedToGuildRoom)
			{
				titleId = "[LEAVE_GLOBAL_CHAT]";
				messageId = "[LEAVE_GLOBAL_CHAT_CONFIRM]";
				leftButtonId = "[STAY]";
				rightButtonId = "[LEAVE]";
				messageDialogDelegate = GlobalChatConnectionBtnResult;
				menuSystem = ParentTabPanelMenu.MenuSystem;
				MessageDialog.ShowMessage(titleId, messageId, leftButtonId, rightButtonId, messageDialogDelegate, null, null, menuSystem);
			}
			else
			{
				DisconnectFromChat();
				return;
			}
		}
		else
		{
			rightButtonId = "[CONNECT_TO_CHAT]";
			leftButtonId = "[CONNECT_TO_CHAT_CONFIRM]";
			messageId = "[NO]";
			titleId = "[YES]";
			messageDialogDelegate = GlobalChatConnectionBtnResult;
			menuSystem = ParentTabPanelMenu.MenuSystem;
			MessageDialog.ShowMessage(rightButtonId, leftButtonId, messageId, titleId, messageDialogDelegate, null, null, menuSystem);
		}
	}

	public void DisconnectFromChat()
	{
		string titleId;
		string messageId;
		string leftButtonId;
		string rightButtonId;

		MessageDialog.Delegate messageDialogDelegate;
		GWMenuSystem menuSystem;

		titleId = "[LEAVE_CHAT]";
		messageId = "[LEAVE_CHAT_CONFIRM]";
		leftButtonId = "[STAY]";
		rightButtonId = "[LEAVE]";
		// The result goes to ChatMenu's handler, not to this panel's.
		messageDialogDelegate = ChatMenu.DisconnectFromChatResult;
		menuSystem = ParentTabPanelMenu.MenuSystem;
		MessageDialog.ShowMessage(titleId, messageId, leftButtonId, rightButtonId, messageDialogDelegate, null, null, menuSystem);
	}

	public void RefreshData()
	{
		RefreshBlockList();
	}

	public override void OnChatChannelChanged(NewChat.ChatType chatType, string roomId)
	{
		if (chatType == NewChat.ChatType.GlobalChat)
		{
			ChangeChannelBtn.Label.TextId(roomId);
		}

		// The leave label shows only when connected to global and the room id is non-empty and not
		// "none" in any letter case; for example, "NONE" shows the rejoin label.
		LeaveGlobalChatBtn.Label.TextId(Chat.Inst != null && Chat.Inst.ConnectedToGlobalRoom && !string.IsNullOrEmpty(roomId) && roomId.ToLowerInvariant() != "none" ? "[LEAVE_GLOBAL_CHAT]" : "[REJOIN_GLOBAL_CHAT]");
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While the opacity slider is selected, confirm switches its editing mode. While it is
		// editing, left and right are consumed here and not passed on to base navigation.
		if (ParentTabPanelMenu.SelectedElement == OpacitySlider)
		{
			if (controllerEvent.IsConfirmButton)
			{
				OpacitySlider.Activated = !OpacitySlider.Activated;
				return true;
			}

			if (OpacitySlider.Activated)
			{
				if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight)
				{
					return true;
				}
			}
		}

		// Moving left from a notification toggle points every blocked entry's right link at that
		// toggle, so moving right returns to it.
		if (controllerEvent.Button == GameController.Buttons.DPadLeft)
		{ // Left
			int entryLen = BlockScrollList.EntryCount;
			if (entryLen > 0)
			{
				bool found = false;
				GWToggle toggle = ParentTabPanelMenu.SelectedElement as GWToggle;
				if (toggle != null)
				{
					for (int i = 0; i < NotificationToggleGroup.Length; ++i)
					{
						if (toggle == NotificationToggleGroup[i])
						{
							found = true;
							break;
						}
					}
				}

				if (found)
				{
					List<GWMenuChild> blockEntries = BlockScrollList.ListEntries;
					for (int i = 0; i < blockEntries.Count; ++i)
					{
						GWMenuChild child = blockEntries[i];
						if (child == null)
						{
							continue;
						}
						child.LinkRight = toggle;
					}
				}
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadRight)
		{ // Right
			// Moving right from a blocked entry makes all three toggles link left back to that
			// entry.
			int entryLen = BlockScrollList.EntryCount;
			if (entryLen > 0)
			{
				BlockUserListItem item = ParentTabPanelMenu.SelectedElement as BlockUserListItem;
				if (item != null)
				{
					for (int i = 0; i < NotificationToggleGroup.Length; ++i)
					{
						NotificationToggleGroup[i].LinkLeft = item;
					}
				}
			}
		}

		return base.OnControllerEvent(controllerEvent);
	}

	protected void RefreshBlockList()
	{
		ChatUserInfo[] userIds = GWGameState.Inst.UserData.ChatBlockList;
		// A null block list counts as empty, so every existing entry is removed.
		if (userIds == null)
		{
			userIds = new ChatUserInfo[0];
		}

		List<GWMenuChild> listEntries = BlockScrollList.ListEntries;

		int newUserCount = userIds.Length;
		int oldUserCount = listEntries.Count;

		// Walks the larger of the new and old counts: existing entries are reused, missing ones
		// are created, and extras are removed. Example: with 2 users and 4 entries, indices 0 and
		// 1 are reused and indices 2 and 3 each remove one entry from the end.
		int len = Mathf.Max(newUserCount, oldUserCount);

		GameObject itemSizerGO = BlockScrollList.ItemSizer.gameObject;

		// NOTE: Must use a new List object to store these elements since they will be used later
		//       in a different frame and they may get changed at that time too.
		List<GWMenuElement> newLeftLinkToSideMenuElements = new List<GWMenuElement>(InitialLeftLinkToSideMenuElements);

		BlockUserListItem secondRowItem = null;

		for (int i = 0; i < len; ++i)
		{
			if (i >= newUserCount)
			{
				// Removes from the end, leaving the entries below newUserCount in place.
				GWMenuChild temp = BlockScrollList.RetrieveEntryAndRemove(listEntries.Count - 1);
				if (temp != null)
				{
					Destroy(temp.gameObject);
				}
			}
			else
			{
				if (i >= listEntries.Count)
				{
					BlockUserListItem item = itemSizerGO.InstantiateChild<BlockUserListItem>(BlockUserItemPrefab, null);
					item.ParentDragScrollView = BlockDragScrollView;
					BlockScrollList.AddNewEntry(item, true, true, true);
					item.Init(Parent);
				}

				GWMenuChild entry = BlockScrollList.GetEntry(i);
				BlockUserListItem blockItem = entry as BlockUserListItem;
				if (blockItem == null)
				{
					continue;
				}

				// Rows alternate colors, with even rows dark and odd rows light.
				Color bgColor = i % 2 == 0 ? ChatLogMessage.DarkBackgroundColor : ChatLogMessage.LightBackgroundColor;
				ChatUserInfo chatUserData = userIds[i];

				// The lambda reads blockItem.ChatUserData at click time, so a reused item unblocks
				// whoever it shows at that moment.
				blockItem.SetInfoData(chatUserData, () => OnUnblockButtonPressed(blockItem.ChatUserData), bgColor);

				blockItem.LinkControllerButtons(GlobalChatNotificationToggle, GameController.Buttons.DPadRight);
				blockItem.LinkControllerButtons(GuildChatNotificationToggle, GameController.Buttons.DPadRight);
				blockItem.LinkControllerButtons(ShowMessagePreviewsToggle, GameController.Buttons.DPadRight);

				// The first row links up to the channel button at the end of the frame. It is also
				// kept in secondRowItem as the target for moving down from the last row.
				if (i == 0)
				{
					HelperFunctions.DoActionAtEndOfFrame(() => blockItem.LinkControllerButtons(ChangeChannelBtn, GameController.Buttons.DPadUp));
					secondRowItem = blockItem;
				}

				// The last row links down to the first row, so with a single user that entry links
				// to itself.
				if (i == newUserCount - 1)
				{
					blockItem.LinkControllerButtons(secondRowItem, GameController.Buttons.DPadDown);
				}

				newLeftLinkToSideMenuElements.Add(blockItem);
			}
		}

		// With no blocked users, the toggles join the side-menu links in place of the entries.
		if (newUserCount <= 0)
		{
			newLeftLinkToSideMenuElements.Add(ShowMessagePreviewsToggle);
			newLeftLinkToSideMenuElements.Add(GlobalChatNotificationToggle);
			newLeftLinkToSideMenuElements.Add(GuildChatNotificationToggle);
		}

		NoBlockedUsersLabel.gameObject.SetActive(newUserCount <= 0);

		// Note: This needs to be called once here, in case we removed old items.
		//       Also, it needs to be done at the end of a frame so all the destroys can process.
		BlockScrollList.ItemSizer.ClearSizingList();
		HelperFunctions.DoActionAfterCertainAmountOfFrames(() =>
		{
			BlockScrollList.ItemSizer.ForceRefresh();
			BlockScrollList.UpdateBounds();
		}, 1);

		// A fresh array is assigned on each call, so arrays handed out earlier are left unchanged.
		LeftLinkToSideMenuElements = newLeftLinkToSideMenuElements.ToArray();
	}

	private void AddTextSizeIndexOption(string name, int index, int fontSize)
	{
		// Each call captures its own index, so every option sets its own size.
		DropDownMenuOptions.Add(new DropDownOptionsMenu.Option(name, () => SetChatTextSize(index), fontSize: fontSize));
	}

	private void SetChatTextSize(int textSizeIndex)
	{
		// Closes the dropdown first, then clamps the index and applies the size.
		GWMenuSuperSystem.Inst.ChatMenuSystem.PopActiveMenu(true);

		textSizeIndex = Mathf.Clamp(textSizeIndex, 0, TextSizeDropDownOptions.Length - 1);

		// The array element is passed by ref, so any write SetTextSize makes to it lands in
		// AvailableFontSizes.
		int fontSize = DetailedChatMenuParent.BaseChatMenu.SetTextSize(ref AvailableFontSizes[textSizeIndex]);
		TextSizeBtn.Label.fontSize = fontSize;
		TextSizeBtn.Label.TextId(TextSizeDropDownOptions[textSizeIndex]);
	}

	private bool IsSaveRequired()
	{
		// Compares each setting with its Activate-time value or the game state, copies any changed
		// ones into the game state, and returns true if at least one changed.
		bool isSaveRequired = false;

		// Font size
		if (InitialFontSize != DetailedChatMenuParent.BaseChatMenu.TextFontSize)
		{
			GWGameState.Inst.ChatFontSize = DetailedChatMenuParent.BaseChatMenu.TextFontSize;
			isSaveRequired = true;
		}

		// Window opacity
		if (!HelperFunctions.FloatsEqualWithTolerance(OpacitySlider.SliderValue, InitialChatOpacity))
		{
			GWGameState.Inst.ChatInactiveFadeAmount = OpacitySlider.SliderValue;
			isSaveRequired = true;
		}

		// Show World Map Chat Popups
		if (ShowMessagePreviewsToggle.Toggled != GWGameState.Inst.ShowWorldMapChatPopups)
		{
			GWGameState.Inst.ShowWorldMapChatPopups = ShowMessagePreviewsToggle.Toggled;
			isSaveRequired = true;
		}

		// Show New Global Chat Notification
		if (GlobalChatNotificationToggle.Toggled != GWGameState.Inst.ShowNewGlobalChatNotificationIcon)
		{
			GWGameState.Inst.ShowNewGlobalChatNotificationIcon = GlobalChatNotificationToggle.Toggled;
			isSaveRequired = true;
		}

		// Show New Guild Chat Notification
		if (GuildChatNotificationToggle.Toggled != GWGameState.Inst.ShowNewGuildChatNotificationIcon)
		{
			GWGameState.Inst.ShowNewGuildChatNotificationIcon = GuildChatNotificationToggle.Toggled;
			isSaveRequired = true;
		}

		return isSaveRequired;
	}

	private void GlobalChatConnectionBtnResult(int result)
	{
		// Only result 1 changes the connection: it leaves global if connected, otherwise rejoins
		// using the room id for the current language. The chat menu is reactivated for every
		// result.
		if (result == 1)
		{
			if (Chat.Inst.ConnectedToGlobalRoom)
			{
				Chat.Inst.Set_JoinGlobalChat(false);
			}
			else
			{
				Chat.Inst.Set_GlobalRoomId(Chat.GetGlobalRoomIdForCurrentLanguage());
				Chat.Inst.Set_JoinGlobalChat(true);
			}
			Chat.NewUpdateSettings(false);
		}

		DetailedChatMenuParent.BaseChatMenu.OnActivated();
	}

	private void ChangeChannelDialogResults(int result, string input)
	{
		if (result != 1)
		{
			return;
		}

		DetailedChatMenuParent.BaseChatMenu.OnActivated();

		// Numeric input is zero-padded to three digits, so "7" becomes "007"; non-numeric input is
		// kept as typed.
		int inputAsInt = 0;
		if (int.TryParse(input, out inputAsInt))
		{
			input = inputAsInt.ToString("000");
		}

		if (result == 1)
		{
			NewChat.Room globalRoom = Chat.NewChatInst.GetGlobalRoom();
			// The channel is switched only when no global room exists or its id differs from the
			// padded input.
			if (globalRoom == null || globalRoom.RoomId != input)
			{
				Chat.Inst.Set_GlobalRoomId(input);
				Chat.Inst.Set_JoinGlobalChat(true);
				Chat.NewUpdateSettings(true);
				ChangeChannelBtn.Label.TextId(input);
			}
		}
	}

	public void OnUnblockButtonPressed(ChatUserInfo chatUserInfo)
	{
		string title_LocId = "[UNBLOCK_PLAYER]";
		// The user's name is inserted into the confirmation text, and only result 1 starts the
		// unblock.
		string desc_LocId = LocalizationMgr.GetText("[UNBLOCK_PLAYER_CONFIRMATION_MESSAGE]", chatUserInfo.Name);
		string leftBtn_LocId = "[NO_THANKS]";
		string rightBtn_LocId = "[CONFIRM]";
		MessageDialog.ShowMessage(title_LocId, desc_LocId, leftBtn_LocId, rightBtn_LocId,
			results =>
			{
				if (results == 1)
				{
					UnblockUser(chatUserInfo);
				}
			}, null, null, Menu.MenuSystem);
	}

	public Coroutine UnblockUser(ChatUserInfo chatUserInfo)
	{
		// Runs on GWGameState.Inst rather than on this component.
		return GWGameState.Inst.StartCoroutine(UnblockUserCoroutine(chatUserInfo));
	}

	protected IEnumerator UnblockUserCoroutine(ChatUserInfo chatUserInfo)
	{
		// Waits for the unblock request under a loading screen. The success dialog appears, and is
		// waited on, only if the user is no longer blocked.
		yield return Menu.DoWithLoadingScreen(GWGameState.Inst.UserData.UnblockUser(chatUserInfo.UserId));

		if (!GWGameState.Inst.UserData.IsUserBlocked(chatUserInfo.UserId))
		{
			string title_LocId = "[PLAYER_UNBLOCKED]";
			string desc_LocId = LocalizationMgr.GetText("[UNBLOCK_PLAYER_POST_MESSAGE]", chatUserInfo.Name);
			string leftBtn_LocId = "[OK]";
			string rightBtn_LocId = null;
			yield return MessageDialog.ShowMessage(title_LocId, desc_LocId, leftBtn_LocId, rightBtn_LocId, delegate { }, null, null, Menu.MenuSystem);
		}

		// Reselects the previously selected entry if it is still listed, otherwise the last
		// non-null entry, otherwise the cached initial selection.
		BlockUserListItem selectedItem = ParentTabPanelMenu.SelectedElement as BlockUserListItem;
		GWMenuElement newSelectedElement = null;
		int blockCount = BlockScrollList.EntryCount;
		if (blockCount > 0)
		{
			for (int i = 0; i < blockCount; i++)
			{
				GWMenuChild child = BlockScrollList.GetEntry(i);
				if (child == null)
				{
					continue;
				}

				newSelectedElement = child;
				if (selectedItem == child)
				{
					break;
				}
			}
		}
		if (newSelectedElement == null)
		{
			newSelectedElement = InitialSelectedElementCache;
		}
		ParentTabPanelMenu.SelectedElement = newSelectedElement;

		DetailedChatMenuParent.SetSideMenuLinkRightElements(newSelectedElement);
	}
}

using UnityEngine;

/// <summary>
/// Base tile for chat cosmetics. It shows exactly one of these states: owned, task progress, gem
/// price, or unlock-from-event. On click it either starts a purchase or runs the owner's callback.
/// </summary>
public abstract class SocialItemDisplay : GWButtonDraggable
{
	protected Color32 StandardColor = new Color32(41, 43, 44, 255);
	protected Color32 TaskColor = new Color32(0, 51, 60, 255);
	protected Color32 PurchasableColor = new Color32(9, 60, 6, 255);

	public abstract RewardType SocialItemType { get; }
	public abstract string SocialItemTypeString { get; }

    protected bool _IsOwned = false;
    public bool IsOwned { get { return _IsOwned; } protected set { _IsOwned = value; } }

	protected bool _CanPurchase;
	protected int _PurchaseCost = -1;
    public bool CanPurchase { get; protected set; }

	public int PurchaseCost { get { return _PurchaseCost; } protected set { _PurchaseCost = value; } }
	public TaskProgress TaskProgress { get; protected set; }

	// Scene information for visual information
	public GameObject OwnedGroup;
	public GameObject UnownedGroup;

	public UISprite TaskIcon;
	public UILabel ProgressLabel;
	public UISlider ProgressScrollBar;
	public UILabel UnlockText;

	public UISprite EquippedSprite;

	public UITexture CostIcon;
	public UILabel CostLabel;

	protected System.Action OnClickCallback;

	// Overload the button to asign a mission.
	public void InitData(TaskProgress taskProgress, bool isEquipped, System.Action callback = null)
	{
		// Save the callback
		OnClickCallback = callback;

		// Set the general visuals
		if (Label != null)
		{
			Label.TextId(GetName());
		}

		// Generate task prgoress and event mass shinanigans :) -- now Refresh does this. :)
		RefreshData(taskProgress, isEquipped);

		// Clicking an unowned item with no gem price does nothing. Owned items only invoke the
		// callback.
		EventDelegate.Add(OnClick, delegate ()
		{
			if (!IsOwned)
			{
				if (CanPurchase)
				{
					OnPurchaseClicked();
				}
			}
			else if (OnClickCallback != null)
			{
				OnClickCallback();
			}
		});
	}

	// Make the functions to refresh and rebuild the display data.
	protected void UpdateTaskProgress(TaskProgress taskProgress)
	{
		TaskProgress = taskProgress;

		// Set the general visuals
		Background.color = StandardColor;
		// The purchase state is cleared on every refresh so a stale price can't stay clickable.
		CanPurchase = false;

		IsOwned = IsThisSocialItemUnlocked();

		OwnedGroup.SetActive(IsOwned);
		UnownedGroup.SetActive(!IsOwned);

		// Check and see if there is a task for this and set if it is.
		string unlockString = (IsOwned) ? "[UNLOCKED]" : "[UNLOCK_FROM_EVENT]";
		bool hasTaskForThis = TaskProgress != null && TaskProgress.UserTask != null;

		// Reset the purcahse cost to something negative until I change it by calling IsSocialItemPurchaseable().
		PurchaseCost = -1;
		// The task branch never sets a price. As a result, an item with a task can't also be
		// bought.
		if (!IsOwned && hasTaskForThis)
		{
			UserTask userTask = TaskProgress.UserTask;

			// If this social item isn't owned yet.
			unlockString = string.Format("[TASK_{0}]", userTask.Id.ToUpperInvariant());

			// Get the task icon and mark it active.
			TaskIcon.spriteName = userTask.Icon;
			TaskIcon.cachedGameObject.SetActive(true);

			// Get the progress from the task value and the condition value.
			int curValue = TaskProgress.IntValue0;
			// Max(1) avoids division by zero when the task target is 0. For example, current 3
			// against target 0 gives a value of 3 / 1 = 3.
			int maxValue = Mathf.Max(1, TaskProgress.UserTask.IntValueX);

			// Set the task values.
			ProgressLabel.TextId(TaskProcessor.FormatProgress(curValue, maxValue));
			ProgressScrollBar.value = (float)curValue / (float)maxValue;

			Background.color = TaskColor;
		}
		else
		{
			// No need to show a progress bar if there is no other work to do.
			ProgressScrollBar.gameObject.SetActive(false);

			// If this hasn't been obtained for whatever reason attach it to an IAP if it is.
			bool unlockIsIAP = !IsOwned && CanPurchaseSocialItem();
			if (unlockIsIAP)
			{
				// If it isn't owned and there isn't a task, see if we can purchase via IAP.
				PurchaseCost = GWGameState.Inst.EconomyModel.GetSocialItemCost(SocialItemTypeString);
			} 
		}

		// Only a positive cost makes the item purchasable. A cost of 0 or -1 leaves it unbuyable.
		if (PurchaseCost > 0)
		{
			CanPurchase = true;
			CostLabel.text = HelperFunctions.LocalizeInt(PurchaseCost);
			IconTextureHelper.SetTextureFromType(RewardType.Gems, 0, CostIcon, null);

			unlockString = "[PURCHASE]";
			Background.color = PurchasableColor;

			// Replaces the task icon with the gem icon for priced items.
			TaskIcon.spriteName = "task_gems";
		}

		CostLabel.cachedGameObject.SetActive(CanPurchase);
		UnlockText.TextId(unlockString);
	}

	public virtual void RefreshData(TaskProgress taskProgress, bool isEquipped)
	{
		// Equipped state is set first. UpdateTaskProgress then decides the owned and purchasable
		// visuals.
		UpdateEquippedStatus(isEquipped);
		UpdateTaskProgress(taskProgress);
	}

	public virtual void UpdateEquippedStatus(bool isEquipped)
	{
		if (EquippedSprite != null)
		{
			EquippedSprite.cachedGameObject.SetActive(isEquipped);
		}
	}

	protected virtual void OnPurchaseClicked()
	{
		string gemsLocalized = LocalizationMgr.Inst.GetEntry("[GEMS]");
		// Gems are checked again at click time, because the balance may have changed since the
		// tile was built.
		if (GWGameState.Inst.UserData.Gems < PurchaseCost)
		{
			string localizedMoreData = LocalizationMgr.GetText("[NOT_ENOUGH_RESOURCES]", gemsLocalized);
			MessageDialog.ShowMessage("[CANNOT_PURCAHSE]", localizedMoreData, "[OK]", "[GET_MORE_GEMS]", delegate (int result) {
				// Result 1 is the second button, "[GET_MORE_GEMS]". It closes chat and opens the
				// gem tab.
				if (result == 1)
				{
					CloseChatMenu();
					GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
				}
			}, null, null, Menu.MenuSystem);
		}
		else
		{
			// Otherwise confirm purchase~!
			string localizedMoreData = LocalizationMgr.GetText("[SHOP_PURCHASE_IN_GAME_CURRENCY]", GetName(), HelperFunctions.LocalizeInt(PurchaseCost), gemsLocalized);
			MessageDialog.ShowMessage("[PURCHASE]", localizedMoreData, "[NO_THANKS]", "[CONFIRM]", delegate (int results) {
				// Result 1 is "[CONFIRM]". The coroutine runs on GWGameState so it keeps going
				// after the chat menu is closed.
				if (results == 1)
				{
					GWGameState.Inst.StartCoroutine(PurchaseSocialItem());
				}
			}, null, null, Menu.MenuSystem);
		}


	}

	protected System.Collections.IEnumerator PurchaseSocialItem()
	{
		// Don't bother waiting to purchase this.
		CloseChatMenu();

		// Make the singleton for you!
		GWChatPurchaseLoader chatPurchaseLoader = GWChatPurchaseLoader.Inst;

		// The loader is a shared instance, so its type and id must be set right before each Load.
		chatPurchaseLoader.SocialType = SocialItemTypeString;
		chatPurchaseLoader.SocialId = GetId();

		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(chatPurchaseLoader.Load());

		// You have purchased this.
		bool menuClosed = false;
		// Rewards take priority over bare unlock data. With neither, the method goes straight to
		// relaunching chat.
		if (chatPurchaseLoader.SimpleRewards != null && chatPurchaseLoader.SimpleRewards.Length > 0)
		{
			GWGameState.Inst.PushUnlockData(chatPurchaseLoader.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(chatPurchaseLoader.SimpleRewards, markAsSeen : false, markBuildingSlotsAsFree : true, onLoadedCallback : null, onClosedCallback : delegate()
			{
				menuClosed = true;
			});
		}
		else if (chatPurchaseLoader.UnlockData != null && chatPurchaseLoader.UnlockData.Length > 0)
		{
			GWGameState.Inst.PushUnlockData(chatPurchaseLoader.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(null, markAsSeen : false, markBuildingSlotsAsFree : true, onLoadedCallback : null, onClosedCallback : delegate ()
			{
				menuClosed = true;
			});
		}
		else
		{
			menuClosed = true;
		}

		// Waits until the unlock screen's close callback fires before relaunching chat.
		while (!menuClosed)
		{
			yield return null;
		}

		// Re-launch the window. As this one closed.
		GWMenuSuperSystem.Inst.LaunchChatMenu();
	}

	protected void CloseChatMenu()
	{
		// To make things nicer close our chat menu when we create the new one.
		if (ChatMenu.IsChatActive && GWMenuSuperSystem.Inst.ChatMenu != null)
		{
			GWMenuSuperSystem.Inst.ChatMenu.OnDeactivated();
		}
	}

	protected abstract bool IsThisSocialItemUnlocked();
	protected abstract bool CanPurchaseSocialItem();
	protected abstract string GetName();
	protected abstract int GetId();
}

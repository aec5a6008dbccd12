/*
 * Shows a chest-opening screen for one kingdom and key type, offering buttons that spend keys for
 * chaos shards. Awake builds the buttons, then InitialiseMenuData stores the kingdom and key type
 * and fills the subtitle. OpenChestsAsync sends the open request behind a loading screen and
 * announces rare troops in chat. It then plays the reveal with a skip button showing and hands the
 * rewards to the unlock dialogs. OpeningChests stays true throughout the reveal, so the back
 * button skips animations instead of leaving the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChaosPortalMenu : ChestsMenu
{
	public	UITexture	PortalIcon;
	public	UITexture	TreasureIcon;
	public	UILabel		Subtitle;
	
	/// <summary>
	/// Vertical spacing between open buttons: the button at index i sits at y = buttonGap * i.
	/// </summary>
	public float		buttonGap;
	
	private float		_OpenNumber = 0f;
	public	float		OpenNumber
	{
		get
		{
			return _OpenNumber;
		}
		// The button is refreshed before the value is stored. Only the first open button is
		// affected, and the reward is value * 200 truncated, so 0.5 gives 100 shards.
		set
		{
			UpdateOpenButton(OpenButtons[0], (int)KeyType, 0, (int)(value * 200));
			
			_OpenNumber = value;
		}
	}
	
	public override bool InputBlocked
	{
		get
		{
			return base.InputBlocked;
		}
	}
	
	/// <summary>
	/// Creates one button per entry of MAX_CHESTS_OPEN_PER_BUTTON after the leading 0, which gives
	/// two buttons for {0, 1, 10}. They are stacked upward and chained for D-pad navigation.
	/// </summary>
	public override void Awake()
	{
		// number of interactible objects we will create
		int numButtons = MAX_CHESTS_OPEN_PER_BUTTON.Length - 1; // (1, 10)
		int index = 0;
		OpeningChests = false;
		
		// the array of buttons which we return to the user
		OpenButtons = new OpenChestButton[numButtons];
		
		GWMenuElement	lastOpenButton = null;
		
		// create open chest buttons (1 and 10)
		for (int i=1; i < MAX_CHESTS_OPEN_PER_BUTTON.Length; i++)
		{
			// Slot 0 of the max table is only a lower bound, so button index i - 1 takes max i.
			index = i - 1;
			
			// Instantiate button
			OpenButtons[index] = OpenChestButtonParent.InstantiateChild<OpenChestButton>(OpenChestButtonPrefab, "Chest Button " + MAX_CHESTS_OPEN_PER_BUTTON[i]);
			OpenButtons[index].transform.localPosition = new Vector3(0, buttonGap * index, 0);
			
			// Link up Controller input
			HelperFunctions.LinkControllerButtons(OpenButtons[index], lastOpenButton, GameController.Buttons.DPadUp);
			// Each button is passed to the link helper along with the one created before it. The
			// first iteration passes null because no earlier button exists.
			lastOpenButton = OpenButtons[index];
		}
		
		// Pairs the first button with the last so navigation can cycle between the ends of the
		// stack.
		HelperFunctions.LinkControllerButtons(OpenButtons[0], OpenButtons[OpenButtons.Length - 1], GameController.Buttons.DPadUp);
		InitialSelectedElement = OpenButtons[0];
	}
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData initData = menuData as InitData;
		// Without InitData the menu keeps whatever KingdomId and KeyType it already had, and the
		// subtitle is left unchanged.
		if(initData == null)
		{
			Debug.LogError("Failed to initialize Keys menu! No menu data" , null);
			return;
		}
		
		KingdomId = initData.KingdomId;
		
		// we have our kingdom data, so set the key type
		KeyType = initData.KeyType;
		
		// References to the menus' key type are in a seperate scope
		// (due to how SetKeyType gets called through the "Change Keytype" IEnumerator)
		// We need to fill that data here.
		SetKeyType(KeyType, KingdomId, false);
		
		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomId);
		
		// An unknown kingdom id shows a room error text rather than a name.
		if(kingdomData != null)
		{
			Subtitle.TextId(LocalizationMgr.GetText(kingdomData.Name));
		}
		else
		{
			Subtitle.TextId("[CHANGE_ROOM_ERROR]");
		}
		
	}
	
	public override void OnPush()
	{
		base.OnPush();
		// The skip button appears only during a reveal. ShowSkipButton turns it on and off later.
		SkipChestOpeningButton.gameObject.SetActive(false);
	}
	
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		
		// Load the chaos portals texture
		PortalIcon.SetTextureName(HelperFunctions.MENU_ICONS_FILE_PATH, "icon_chaosportal");
		
		// The fit callback is passed to SetTextureName, so the icon is fitted using the texture's
		// own size once it is set.
		TreasureIcon.SetTextureName(HelperFunctions.MENU_ICONS_FILE_PATH, "faction_treasures", false, true, default(Rect),
									delegate() {
										// Fit the texture
										TreasureIcon.FitInWidget(HelperFunctions.MENU_ICONS_FILE_PATH,
																 "faction_treasures",
																 GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
																 GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true);
									});
	}
	

	
	
	/// <summary> A list of max chests to open, in increasing order. Each one starts a new button. </summary>
	private static int[] MAX_CHESTS_OPEN_PER_BUTTON = {0, 1, 10};
	
	/// <summary> 
	/// Updates a chest button's # chests it generates and cost.
	/// </summary>
	protected override void UpdateOpenButton(OpenChestButton openButton, int keyTypeIndex, int previousMax, int currentMax)
	{
		// previousMax and keyTypeIndex are not used. Each button gives exactly currentMax shards
		// and costs ChestData.Cost keys per shard. For example, a cost of 3 with a max of 10 gives
		// 10 shards for 30 keys.
		int amountToGive 		= 0;
		
		int necessaryKeys		= 0;
		
		RewardType chaosPortalRewardType = RewardType.ChaosShards;
		
		amountToGive 		= currentMax;
		
		necessaryKeys 		= ChestData.Cost * amountToGive;
		
		openButton.SetData(amountToGive, chaosPortalRewardType, (int)KeyType, necessaryKeys);
	}
	
	override protected IEnumerator OpenChestsAsync(int quantity, bool usedCurrencyToOpen)
	{
		// Set before any yield, so controller input during the request and the reveal is routed to
		// the skip behaviour.
		OpeningChests = true;
		
		// Play chest sound
		SoundManager.Inst.PlayByPath("Sounds/FX/OpenChest.mp3");
		
		// Reset the chaos portals position
		PortalIcon.transform.localPosition = Vector3.zero;
		
		int keyTypeNumber = (int)KeyType;
		
		ChestPanel.FadeChestInfo(0, 0.25f);
		
		yield return DoWithLoadingScreen(GWOpenKeysLoader.DoRequest((int)keyTypeNumber, quantity, factionId: KingdomId));
		
		// The key counts are refreshed after the request so the buttons reflect any changed
		// totals.
		ChestPanel.StopJigglingChests();
		
		// if user leveled up opening chests, let's be sure to display the proper amounts
		SetKeyType(KeyType, KingdomId, false);
		
		#region Chest Unlock Atrocity (legacy code)
		// The unlock data is copied to an array here because the game-state list is cleared at the
		// end of this coroutine.
		UnlockData[] tempUnlocks =
			GWGameState.Inst.UnlockData != null ?
				GWGameState.Inst.UnlockData.ToArray() : null;
		
		GWOpenKeysLoader keysLoader             = GWLoaderMgr.Inst.GetLoader(typeof(GWOpenKeysLoader)) as GWOpenKeysLoader;
		// Null if the loader is missing or returned no result. In that case the path falls back to
		// the unlock data.
		SimpleReward[]   newSimpleRewardsReceived = keysLoader != null && keysLoader.LoadResult != null && keysLoader.LoadResult.result != null ?
			keysLoader.LoadResult.result.SimpleRewardArray :
			null;

		#endregion
		
		if(newSimpleRewardsReceived != null)
		{
			RecordChestOpening( KeyType, quantity, usedCurrencyToOpen, newSimpleRewardsReceived, tempUnlocks, "Faction" );
			
			#region Unlock chat commands
			GWTroopData troopData = null;
			string heroName = GWGameState.Inst.UserData.Name;
			int troopRarityIndex = 0;
			
			foreach (SimpleReward simpleReward in newSimpleRewardsReceived)
			{
				if(simpleReward.AsRewardTypeContainer.RewardType == RewardType.Troop)
				{
					if(simpleReward.AsRewardTypeContainer.Id > 0)
					{
						// Troop ids listed in the treasure hoard table are excluded from chat
						// announcements.
						if (!GWGameState.Inst.EconomyModel.TreasureHoardTreasureData.ContainsKey(simpleReward.AsRewardTypeContainer.Id))
						{
							troopData = GWTroopDataMgr.Inst.GetTroopData(simpleReward.AsRewardTypeContainer.Id);
							
							// Rarity 4 uses the normal found message, and 5 or higher uses the
							// mythic one. The same index is cast directly to the chat message
							// type.
							troopRarityIndex = troopData.GetRarityIndex();
							// 4 - Legendary
							if (troopRarityIndex == 4)
							{
								Chat.SendMessage("[CHAT_FOUND_TROOP]",
									NewChat.ChatType.All,
									new string[] { heroName, troopData.Name },
									(NewChat.MessageType)troopRarityIndex);
							}
							else if (5 <= troopRarityIndex)// 5 6 Mythic Ultimate
							{
								Chat.SendMessage("[CHAT_FOUND_TROOP_MYTHIC]",
									NewChat.ChatType.All,
									new string[] { heroName, troopData.Name },
									(NewChat.MessageType)troopRarityIndex);
							}
						}
					}
				}
			}
			#endregion
			
			// Show the stop chest animation button
			ShowSkipButton(true);
			
			#region Show the items that we received
			// The coroutine waits here until the panel finishes or the back button skips it.
			yield return ChestPanel.ShowChestUnlocks( newSimpleRewardsReceived );
			#endregion
		
			// Hide the skip button
			ShowSkipButton(false);
			
			#region Mass dialog for all items at once to get the boolean
			GWMenuSuperSystem.Inst.ShowAllUnlocks( newSimpleRewardsReceived, true, true );
			#endregion
			
		}
		else if(tempUnlocks != null && tempUnlocks.Length > 0)
		{
			// This branch runs when the server returned no simple rewards but unlock data exists.
			// If neither exists, nothing is shown and the menu only resets.
			RecordChestOpening( KeyType, quantity, usedCurrencyToOpen, null, tempUnlocks, "Faction" );
			
			#region Unlock chat commands
			GWTroopData troopData = null;
			string heroName = GWGameState.Inst.UserData.Name;
			int troopRarityIndex = 0;
						
			foreach (UnlockData simpleReward in tempUnlocks)
			{
				if(simpleReward.TroopId > 0)
				{
					if (!GWGameState.Inst.EconomyModel.TreasureHoardTreasureData.ContainsKey(simpleReward.TroopId))
					{
						troopData = GWTroopDataMgr.Inst.GetTroopData(simpleReward.TroopId);
						
						troopRarityIndex = troopData.GetRarityIndex();
						// 4 - Legendary
						if (troopRarityIndex == 4)
						{
							Chat.SendMessage("[CHAT_FOUND_TROOP]",
								NewChat.ChatType.All,
								new string[] { heroName, troopData.Name },
								(NewChat.MessageType)troopRarityIndex);
						}
						else if (5 <= troopRarityIndex)// 5 6 Mythic Ultimate
						{
							Chat.SendMessage("[CHAT_FOUND_TROOP_MYTHIC]",
								NewChat.ChatType.All,
								new string[] { heroName, troopData.Name },
								(NewChat.MessageType)troopRarityIndex);
						}
					}
				}
			}
			#endregion
			
			// Show the stop chest animation button
			ShowSkipButton(true);
			
			#region Show the items that we received
			yield return ChestPanel.ShowChestUnlocks( tempUnlocks );
			#endregion
		
			// Hide the skip button
			ShowSkipButton(false);
			
			#region Mass dialog for all items at once to get the boolean
			// Null rewards are passed, so the dialog is left to work from the unlock data, which
			// is still uncleared at this point.
			GWMenuSuperSystem.Inst.ShowAllUnlocks( null, true, true );
			#endregion
			
		}
		
		// Restores the chest info faded out at the start, then releases input.
		ChestPanel.FadeChestInfo(1, 0.25f);
		OpeningChests = false;
		
		GWGameState.Inst.ClearUnlockData();
	}
		

	
	/// <summary>
	/// Swaps the open buttons for the skip button while a reveal plays, and moves controller focus
	/// with it.
	/// </summary>
	private void ShowSkipButton(bool show)
	{
		SkipChestOpeningButton.gameObject.SetActive(show);
		OpenChestButtonParent.SetActive(!show);
		
		
		if(show)
		{
			// Remembers the focused element so it can be restored when the reveal ends.
			LastMenuElement = SelectedElement;
			SelectedElement = SkipChestOpeningButton;
		}
		else
		{
			// Falls back to the first open button if nothing was focused before the reveal.
			SelectedElement = (LastMenuElement != null) ? LastMenuElement : OpenButtons[0];
		}
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			// Blocked input is reported as handled so the base menu does not act on it.
			return true;
		}
		
		// Confirming on a troop card opens that troop's info instead of the default confirm
		// action.
		if (controllerEvent.IsConfirmButton &&
			SelectedElement is TroopCard)
		{
			TroopCard troopCard = SelectedElement as TroopCard;
			
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(troopCard.TroopId,
													   TroopInfoMenu.ButtonFlags.Inspecting,
													   -1, false);
			
			return true;
		}
		else if (controllerEvent.IsBackButton)
		{
			// skip animations instead of going back out
			if (OpeningChests == true)
			{
				// This is the only case where back is consumed here. Otherwise back falls through
				// to the base menu's handling.
				ChestPanel.OnSkipChestAnimationsBtn();
				
				return true;
			}
		}
		
		
		return base.OnControllerEvent(controllerEvent);
	}
	
}

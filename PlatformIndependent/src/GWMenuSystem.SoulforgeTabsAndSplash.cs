/*
 * Builds the Soulforge tab panels and two related screens: a grid of summon-stone troop cards, the
 * level-up tab, the recipe tabs and the startup splash. Each SoulforgeTab gets SoulforgeData
 * through UpdateSoulforgeDisplay. It then rebuilds or reuses entries in a scrolling list, and
 * repositions the list and controller focus through SelectFirstElementForController. The level tab
 * shows progress toward the next level and runs an upgrade through a confirmation dialog, a loader
 * coroutine and analytics events, with flags that block re-entry. Recipe tabs keep the recipes
 * matching their TabType, put available ones first, and pass selection and controller input to a
 * crafting panel. StartupSplash picks a graphics quality when its PlayerPrefs key is absent, and a
 * background that changes with the day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu showing up to eight troop cards in a grid, with controller navigation links between
/// neighbouring cards.
/// </summary>
public class SoulforgeSummonStonesMenu : GWMenu
{
	public SoulforgeSummonStonesTroop SoulforgeSummonStoneTroopPrefab;

	public UIWidget CardHolder;

	private SoulforgeSummonTroopEntry[] TroopIds;

	/// <summary>
	/// Indexed [column, row]; slots stay null when fewer than eight troops are passed.
	/// </summary>
	private SoulforgeSummonStonesTroop[,] TroopButtons;

	private const int MAX_TROOP_BUTTONS = 8;

	private const int NUM_BUTTON_ROWS = 2;

	private const int NUM_BUTTON_COLS = 4;

	/// <summary>
	/// Lays out the cards, then links them; troopIds must be non-null because its Length is read at
	/// once.
	/// </summary>
	public void Init(SoulforgeSummonTroopEntry[] troopIds)
	{
		TroopIds = troopIds;
		TroopButtons = new SoulforgeSummonStonesTroop[NUM_BUTTON_COLS, NUM_BUTTON_ROWS];
		// Entries past the eighth are ignored.
		int troopCount = Mathf.Min(TroopIds.Length, MAX_TROOP_BUTTONS);
		for (int i = 0; i < troopCount; i++)
		{
			SoulforgeSummonStonesTroop soulforgeSummonStonesTroop = UnityEngine.Object.Instantiate(SoulforgeSummonStoneTroopPrefab);
			soulforgeSummonStonesTroop.SetParent(CardHolder.transform);
			soulforgeSummonStonesTroop.gameObject.SetActive(true);
			soulforgeSummonStonesTroop.transform.localScale = Vector3.one;
			soulforgeSummonStonesTroop.transform.localRotation = Quaternion.identity;
			soulforgeSummonStonesTroop.Init(this);
			// Cards fill column by column: i=3 gives column 1, row 1, and i=5 gives column 2, row
			// 1.
			int column = i / NUM_BUTTON_ROWS;
			int row = i % NUM_BUTTON_ROWS;
			// Each column moves right by the image width plus 15, and the second row sits lower by
			// the image height plus 30.
			soulforgeSummonStonesTroop.transform.localPosition = new Vector3(column * (soulforgeSummonStonesTroop.TroopImage.width + 15), row * -(soulforgeSummonStonesTroop.TroopImage.height + 30), 1f);
			int nTroopId = TroopIds[i].nTroopId;
			int nQuantity = TroopIds[i].nQuantity;
			soulforgeSummonStonesTroop.Setup(nTroopId, nQuantity);
			TroopButtons[column, row] = soulforgeSummonStonesTroop;
			if (i == 0)
			{
				InitialSelectedElement = soulforgeSummonStonesTroop;
				SelectedElement = soulforgeSummonStonesTroop;
			}
		}
		// Links are set even when the neighbour slot is null. With three troops, the card at [1,0]
		// gets a null LinkDown.
		for (int j = 0; j < TroopButtons.GetLength(0); j++)
		{
			for (int k = 0; k < TroopButtons.GetLength(1); k++)
			{
				SoulforgeSummonStonesTroop soulforgeSummonStonesTroop2 = TroopButtons[j, k];
				if (!soulforgeSummonStonesTroop2)
				{
					continue;
				}
				if (j > 0)
				{
					soulforgeSummonStonesTroop2.LinkLeft = TroopButtons[j - 1, k];
				}
				// 3 is the last column index and 1 the last row index, matching the 4x2 array.
				if (j < 3)
				{
					soulforgeSummonStonesTroop2.LinkRight = TroopButtons[j + 1, k];
				}
				if (k > 0)
				{
					soulforgeSummonStonesTroop2.LinkUp = TroopButtons[j, k - 1];
				}
				if (k < 1)
				{
					soulforgeSummonStonesTroop2.LinkDown = TroopButtons[j, k + 1];
				}
			}
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While input is blocked, every event is reported as handled so nothing below reacts.
		if (InputBlocked)
		{
			return true;
		}
		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}
}
/// <summary>
/// One troop card: shows the troop's art, name, rarity colour and pips, and opens the troop info
/// menu when clicked.
/// </summary>
public class SoulforgeSummonStonesTroop : GWButton
{
	public UITexture TroopImage;

	public UILabel TroopName;

	public UISprite[] AscensionPips;

	public UISprite CardBottom;

	public UISprite CardTop;

	/// <summary>
	/// An unknown troopId returns at once, so the card keeps its previous look and click handler.
	/// </summary>
	public void Setup(int troopId, int quantity)
	{
		GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
		if (troopData == null)
		{
			return;
		}
		if ((bool)TroopImage)
		{
			// The texture is loaded in a coroutine run on GWGameState, so the image can appear
			// after Setup returns.
			GWGameState.Inst.StartCoroutine(HelperFunctions.SetCardTextureAndCalculateUVs(TroopImage, troopData.FileBase, TroopCard.CardStyles.LargeTroop));
		}
		if ((bool)TroopName)
		{
			string troopName = LocalizationMgr.GetText(troopData.GetTroopName());
			// A quantity of 3 shows "3x " before the name; 1 or less shows the name alone.
			TroopName.text = ((quantity > 1) ? (quantity + "x " + troopName) : troopName);
		}
		int rarityIndex = troopData.GetRarityIndex();
		Color color = HelperFunctions.RarityToColor(troopData.GetRarityIndex());
		if ((bool)CardBottom)
		{
			CardBottom.color = color;
		}
		if ((bool)CardTop)
		{
			CardTop.color = color;
		}
		if (AscensionPips != null)
		{
			for (int i = 0; i < AscensionPips.Length; i++)
			{
				// Pips up to and including the rarity index are lit: index 2 lights pips 0, 1 and
				// 2, and the rest use the inactive colour.
				AscensionPips[i].spriteName = ((i <= rarityIndex) ? "rarity_spikey" : "hr_decoration_bottom");
				AscensionPips[i].color = ((i <= rarityIndex) ? color : TroopCard.INACTIVE_ASCENSION_PIP_COLOR);
			}
		}
		// Clearing first keeps repeated Setup calls from stacking several launch handlers.
		base.OnClick.Clear();
		EventDelegate.Set(base.OnClick, delegate
		{
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(troopId, TroopInfoMenu.ButtonFlags.Inspecting);
		});
	}
}
/// <summary>
/// Adds nothing to SoulforgeRecipeTab; the recipes it shows depend on its TabType value.
/// </summary>
public class SoulforgeJewelsTab : SoulforgeRecipeTab
{
}
/// <summary>
/// Tab showing Soulforge level progress, the list of levels and the gem-paid upgrade.
/// </summary>
public class SoulforgeLevelTab : SoulforgeTab
{
	public UILabel TroopsKilledLabel;

	public UILabel SoulforgeMaxLevelLabel;

	public UILabel LevelUpGemsAmountLabel;

	public UILabel LevelNumberLabel;

	public UILabel HintLabel;

	public UILabel InstantlyLevelUpLabel;

	public GWButton UpgradeButton;

	public GWArcProgressBar LevelCircle;

	public GWButtonScrollingList LevelRecipeScrollingList;

	public SoulforgeLevelRecipeInfo SoulforgeLevelRecipeInfoPrefab;

	public string SoulforgeLevelUpSound;

	/// <summary>
	/// Set while the upgrade coroutine runs, so a second start does nothing.
	/// </summary>
	private bool upgradingSoulforgeData;

	/// <summary>
	/// Set while the gem confirmation dialog is open, so repeated presses are ignored.
	/// </summary>
	private bool upgradeDialogInProgress;

	private SoulforgeData SoulforgeData;

	/// <summary>
	/// List index of the entry for the current level, used to scroll to it and focus it.
	/// </summary>
	private int SelectedIndexOnActivate;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
	}

	public override void Activate()
	{
		// Re-scrolls using the index found by the last UpdateSoulforgeDisplay.
		base.Activate();
		RefreshList();
	}

	/// <summary>
	/// A non-null pUpgradeCost means another level can be bought; a null one switches every widget
	/// to the max-level state.
	/// </summary>
	public override void UpdateSoulforgeDisplay(SoulforgeData data)
	{
		SoulforgeData = data;
		SelectedIndexOnActivate = 0;
		if ((bool)LevelNumberLabel)
		{
			// The stored level is shown 1-based: SoulforgeLevel 0 displays "1".
			LevelNumberLabel.text = (GWGameState.Inst.UserData.SoulforgeLevel + 1).ToString();
		}
		if (data.pUpgradeCost != null)
		{
			if ((bool)InstantlyLevelUpLabel)
			{
				InstantlyLevelUpLabel.gameObject.SetActive(true);
			}
			if ((bool)UpgradeButton)
			{
				UpgradeButton.gameObject.SetActive(true);
			}
			if (TroopsKilledLabel != null)
			{
				TroopsKilledLabel.gameObject.SetActive(true);
				// %1 becomes the troops defeated so far and %2 the number the next level needs.
				TroopsKilledLabel.text = LocalizationMgr.Inst.GetEntry("[SOULFORGE_KILLS_DISPLAY]").Replace("%1", HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.SoulforgeNumTroopDefeated)).Replace("%2", HelperFunctions.LocalizeInt(data.pUpgradeCost.nNumTroopDefeated));
			}
			if (LevelCircle != null)
			{
				// 250 of 1000 defeated gives a fill of 0.25; no clamping is done here.
				LevelCircle.FillAmountPercent = (float)GWGameState.Inst.UserData.SoulforgeNumTroopDefeated / (float)data.pUpgradeCost.nNumTroopDefeated;
			}
			if (LevelUpGemsAmountLabel != null)
			{
				if (data.pUpgradeCost.nNumGem > 0)
				{
					LevelUpGemsAmountLabel.text = HelperFunctions.LocalizeInt(data.pUpgradeCost.nNumGem);
				}
				else
				{
					LevelUpGemsAmountLabel.TextId("[FREE]");
				}
			}
			if ((bool)SoulforgeMaxLevelLabel)
			{
				SoulforgeMaxLevelLabel.gameObject.SetActive(false);
			}
			if ((bool)HintLabel)
			{
				HintLabel.gameObject.SetActive(true);
			}
		}
		else
		{
			if ((bool)InstantlyLevelUpLabel)
			{
				InstantlyLevelUpLabel.gameObject.SetActive(false);
			}
			if ((bool)UpgradeButton)
			{
				UpgradeButton.gameObject.SetActive(false);
			}
			if ((bool)TroopsKilledLabel)
			{
				TroopsKilledLabel.gameObject.SetActive(false);
			}
			if ((bool)SoulforgeMaxLevelLabel)
			{
				SoulforgeMaxLevelLabel.gameObject.SetActive(true);
			}
			if (LevelCircle != null)
			{
				LevelCircle.FillAmountPercent = 1f;
			}
			if ((bool)HintLabel)
			{
				HintLabel.gameObject.SetActive(false);
			}
		}
		// Without a list or prefab, the level list is left untouched.
		if (!(LevelRecipeScrollingList != null) || !(SoulforgeLevelRecipeInfoPrefab != null))
		{
			return;
		}
		// Unlike the recipe tabs, the level list is rebuilt from scratch on every update.
		LevelRecipeScrollingList.ClearEntries();
		LevelRecipeScrollingList.ItemSizer.ClearSizingList();
		NGUITools.DestroyChildren(LevelRecipeScrollingList.ItemSizer.transform);
		if (SoulforgeData.pLevelArray == null)
		{
			return;
		}
		for (int i = 0; i < SoulforgeData.pLevelArray.Length; i++)
		{
			SoulforgeLevelData data2 = SoulforgeData.pLevelArray[i];
			SoulforgeLevelRecipeInfo soulforgeLevelRecipeInfo = UnityEngine.Object.Instantiate(SoulforgeLevelRecipeInfoPrefab);
			soulforgeLevelRecipeInfo.PopulateInfo(data2, i);
			soulforgeLevelRecipeInfo.transform.localScale = Vector3.one;
			soulforgeLevelRecipeInfo.transform.localRotation = Quaternion.identity;
			soulforgeLevelRecipeInfo.Init(Menu);
			soulforgeLevelRecipeInfo.ParentDragScrollView = LevelRecipeScrollingList.GetComponent<UIDragScrollView>();
			soulforgeLevelRecipeInfo.gameObject.SetActive(true);
			// With SoulforgeLevel 3, entry 3 is focused. If the level is past the array's end, the
			// index stays 0.
			if (i == GWGameState.Inst.UserData.SoulforgeLevel)
			{
				SelectedIndexOnActivate = i;
			}
			LevelRecipeScrollingList.AddNewEntry(soulforgeLevelRecipeInfo);
		}
		RefreshList();
		SelectFirstElementForController(LevelRecipeScrollingList, SelectedIndexOnActivate);
	}

	private void RefreshList()
	{
		if ((bool)LevelRecipeScrollingList)
		{
			LevelRecipeScrollingList.SetShownEntryIndex(SelectedIndexOnActivate);
			LevelRecipeScrollingList.ItemSizer.ForceRefresh();
			LevelRecipeScrollingList.UpdateBounds();
			LevelRecipeScrollingList.KeepShownEntryOnscreen();
			RefocusSelectedItem();
		}
	}

	/// <summary>
	/// Three outcomes: too few gems shows a message, a zero cost upgrades at once, and any other
	/// cost asks for confirmation first.
	/// </summary>
	public void OnUpgradePressed()
	{
		if (SoulforgeData != null && SoulforgeData.pUpgradeCost != null && !upgradeDialogInProgress)
		{
			if (GWGameState.Inst.UserData.Gems < SoulforgeData.pUpgradeCost.nNumGem)
			{
				MessageDialog.ShowMessage("[SOULFORGE]", "[SOULFORGE_LEVELUP_NOT_ENOUGH_GEMS]", "[OK]");
			}
			else if (SoulforgeData.pUpgradeCost.nNumGem == 0)
			{
				SoulforgeMenu.StartCoroutine(UpgradeSoulforge());
			}
			else
			{
				// Set before the dialog opens and cleared in its callback, whatever the result.
				upgradeDialogInProgress = true;
				string message = LocalizationMgr.GetText("[SOULFORGE_LEVELUP_CONFIRMATION]", SoulforgeData.pUpgradeCost.nNumGem);
				MessageDialog.ShowMessage("[SOULFORGE]", message, "[NO]", "[YES]", delegate(MessageDialog.Results results)
				{
					// Confirming starts the upgrade only if SoulforgeMenu still exists; declining
					// puts focus back on the list.
					if (results == MessageDialog.Results.CONFIRM && SoulforgeMenu != null)
					{
						SoulforgeMenu.StartCoroutine(UpgradeSoulforge());
					}
					else if (results == MessageDialog.Results.DECLINE)
					{
						RefocusSelectedItem();
					}
					upgradeDialogInProgress = false;
				});
			}
		}
	}

	private void RefocusSelectedItem()
	{
		SelectFirstElementForController(LevelRecipeScrollingList, SelectedIndexOnActivate);
	}

	/// <summary>
	/// Coroutine that shows a connecting menu, runs the upgrade loader, sends analytics and then
	/// restores focus.
	/// </summary>
	private IEnumerator UpgradeSoulforge()
	{
		if (!upgradingSoulforgeData && (bool)SoulforgeMenu)
		{
			upgradingSoulforgeData = true;
			GWMenuSuperSystem.Inst.LaunchConnectingMenu("[LEVELLING_UP]", false);
			if (!string.IsNullOrEmpty(SoulforgeLevelUpSound))
			{
				SoundManager.Inst.PlayByPath(SoulforgeLevelUpSound);
			}
			// The cost is read before the load, so analytics report the cost shown when the
			// upgrade began.
			int gemLevelCost = SoulforgeData.pUpgradeCost.nNumGem;
			GWSoulforgeUpgradeLoader loader = GWSoulforgeUpgradeLoader.Inst;
			loader.SoulforgeToken = SoulforgeData.sSoulforgeToken;
			loader.SoulforgeMenu = SoulforgeMenu;
			// Waits until the loader finishes behind the menu's loading screen.
			yield return SoulforgeMenu.DoWithLoadingScreen(loader.Load());
			// Read after the load, so the event carries the level reached.
			int newSoulforgeLevel = GWGameState.Inst.UserData.SoulForgeLevelForAnalytics;
			Port.GenericObject soulForgeLevelParams = new Port.GenericObject("soulForgeLevel", newSoulforgeLevel, "gemsCost", gemLevelCost);
			Port.GoWUtilities.SendEvent("levelUpSoulForge", soulForgeLevelParams);
			// Free upgrades send the level-up event but record no currency purchase.
			if (gemLevelCost > 0)
			{
				Port.GoWUtilities.RecordVirtualCurrencyPurchase("levelUpSoulForge", "Soul Forge " + newSoulforgeLevel, gemLevelCost, GWShopData.CostTypes.Gems, "SoulForge", null, null, false, "SOULFORGE_UPGRADE");
			}
			GWMenuSuperSystem.Inst.PopConnectingMenu();
			RefocusSelectedItem();
			upgradingSoulforgeData = false;
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// The A button triggers the upgrade only while the upgrade button is active, and the event
		// still goes to the base class.
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.A && (bool)UpgradeButton && UpgradeButton.isActiveAndEnabled)
		{
			OnUpgradePressed();
		}
		return base.OnControllerEvent(controllerEvent);
	}
}
public class SoulforgeOtherTab : SoulforgeRecipeTab
{
}
/// <summary>
/// Tab listing the recipes whose Tab value matches this tab's TabType and feeding the chosen recipe
/// to the crafting panel.
/// </summary>
public class SoulforgeRecipeTab : SoulforgeTab
{
	public SoulforgeRecipeEntry SoulforgeRecipePrefab;

	public GWButtonScrollingList RecipeScrollingList;

	public SoulforgeCraftingPanel SoulforgeCraftingPanel;

	public GameObject NoRecipesMessage;

	public GameObject RecipeArea;

	private SoulforgeData SoulforgeData;

	/// <summary>
	/// Kept across updates so the same recipe stays selected when entries are reused or reordered.
	/// </summary>
	private SoulforgeRecipeEntry SelectedRecipeEntry;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
	}

	/// <summary>
	/// Activating always resets the scroll and focus to the first entry.
	/// </summary>
	public override void Activate()
	{
		base.Activate();
		RefreshList(0);
		SelectedRecipeEntry = null;
		SelectFirstElementForController(RecipeScrollingList, 0);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		SelectedRecipeEntry = null;
		if ((bool)SoulforgeCraftingPanel)
		{
			SoulforgeCraftingPanel.OnDeactivate();
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// Re-entering restores focus to the previously selected entry's index, or 0 if none.
		SelectFirstElementForController(RecipeScrollingList, (SelectedRecipeEntry != null) ? SelectedRecipeEntry.IndexInList : 0);
		RefocusSelectedItem();
	}

	/// <summary>
	/// Reuses existing entries when the new recipe list is at least as long. A shorter list clears
	/// everything and recreates all entries.
	/// </summary>
	public override void UpdateSoulforgeDisplay(SoulforgeData data)
	{
		SoulforgeData = data;
		if (!RecipeScrollingList)
		{
			return;
		}
		// -1 when nothing is selected; clamped to a valid index further down.
		int selectedIndex = RecipeScrollingList.ListEntries.FindIndex((GWMenuChild el) => el == SelectedRecipeEntry);
		List<SoulforgeRecipe> recipes = new List<SoulforgeRecipe>();
		if (SoulforgeData.pRecipeArray != null && SoulforgeData.pRecipeArray.Length > 0)
		{
			for (int i = 0; i < SoulforgeData.pRecipeArray.Length; i++)
			{
				SoulforgeRecipe soulforgeRecipe = SoulforgeData.pRecipeArray[i];
				if (soulforgeRecipe.Tab == (int)TabType)
				{
					recipes.Add(soulforgeRecipe);
				}
			}
		}
		// Available recipes (not sold out, ForgeLimit above 0) come first. Two of the same listed
		// type sort by Target.Data ascending. Jewel comes before diamond before shard, and summons
		// before troop. All other pairs compare equal, so an available shard still comes before a
		// sold-out jewel.
		recipes.Sort((SoulforgeRecipe recipeA, SoulforgeRecipe recipeB) => 
		{
			bool availableA = !recipeA.SoldOut && recipeA.ForgeLimit > 0;
			bool availableB = !recipeB.SoldOut && recipeB.ForgeLimit > 0;
			if (availableA && !availableB)
			{
				return -1;
			}
			if (!availableA && availableB)
			{
				return 1;
			}
			string type = recipeA.Target.Type;
			string type2 = recipeB.Target.Type;
			if (type == type2 && (type == "rune" || type == "summons" || type == "troop" || type == "jewel" || type == "shard" || type == "diamond" || type == "weapon"))
			{
				return recipeA.Target.Data - recipeB.Target.Data;
			}
			if (type == "diamond" && type2 == "jewel")
			{
				return 1;
			}
			if (type == "jewel" && type2 == "diamond")
			{
				return -1;
			}
			if (type == "shard" && type2 == "jewel")
			{
				return 1;
			}
			if (type == "jewel" && type2 == "shard")
			{
				return -1;
			}
			if (type == "shard" && type2 == "diamond")
			{
				return 1;
			}
			if (type == "diamond" && type2 == "shard")
			{
				return -1;
			}
			if (type == "troop" && type2 == "summons")
			{
				return 1;
			}
			return (type == "summons" && type2 == "troop") ? (-1) : 0;
		});
		bool hasRecipes = recipes.Count > 0;
		bool entriesChanged = false;
		if (hasRecipes)
		{
			// After clearing, GetEntryCount is 0, so the loop below creates every entry anew.
			if (recipes.Count < RecipeScrollingList.GetEntryCount())
			{
				RecipeScrollingList.ClearEntries();
				RecipeScrollingList.ItemSizer.ClearSizingList();
				NGUITools.DestroyChildren(RecipeScrollingList.ItemSizer.transform);
				entriesChanged = true;
			}
			for (int j = 0; j < recipes.Count; j++)
			{
				SoulforgeRecipeEntry soulforgeRecipeEntry;
				SoulforgeRecipe recipe = recipes[j];
				// Only positions past the current entry count get new objects; earlier ones are
				// repopulated in place.
				if (j >= RecipeScrollingList.GetEntryCount())
				{
					soulforgeRecipeEntry = UnityEngine.Object.Instantiate(SoulforgeRecipePrefab);
					soulforgeRecipeEntry.gameObject.SetActive(true);
					soulforgeRecipeEntry.transform.localScale = Vector3.one;
					soulforgeRecipeEntry.transform.localRotation = Quaternion.identity;
					soulforgeRecipeEntry.Init(Menu);
					soulforgeRecipeEntry.ParentDragScrollView = RecipeScrollingList.GetComponent<UIDragScrollView>();
					if ((bool)SoulforgeCraftingPanel)
					{
						// Listeners are added only when an entry is created, so reused entries are
						// never subscribed twice.
						soulforgeRecipeEntry.RecipeSelectedListeners += SoulforgeCraftingPanel.OnRecipeSelected;
					}
					EventDelegate.Add(soulforgeRecipeEntry.OnSelected, delegate
					{
						OnRecipeSelected(soulforgeRecipeEntry);
					});
					RecipeScrollingList.AddNewEntry(soulforgeRecipeEntry);
					entriesChanged = true;
				}
				else
				{
					soulforgeRecipeEntry = RecipeScrollingList.GetEntry(j) as SoulforgeRecipeEntry;
				}
				if (soulforgeRecipeEntry != null)
				{
					soulforgeRecipeEntry.PopulateInfo(recipe, j, Menu);
				}
				// With nothing selected, the first entry becomes the selection. Otherwise the
				// selection moves to whichever entry now shows the same recipe.
				if (SelectedRecipeEntry == null)
				{
					SelectedRecipeEntry = soulforgeRecipeEntry;
				}
				else if (SelectedRecipeEntry.Recipe != null && SelectedRecipeEntry.Recipe.Equals(recipe))
				{
					SelectedRecipeEntry = soulforgeRecipeEntry;
				}
			}
		}
		else
		{
			RecipeScrollingList.ClearEntries();
			RecipeScrollingList.ItemSizer.ClearSizingList();
			NGUITools.DestroyChildren(RecipeScrollingList.ItemSizer.transform);
			entriesChanged = true;
		}
		if ((bool)NoRecipesMessage)
		{
			NoRecipesMessage.gameObject.SetActive(!hasRecipes);
		}
		if ((bool)SoulforgeCraftingPanel)
		{
			SoulforgeCraftingPanel.gameObject.SetActive(hasRecipes);
		}
		if ((bool)RecipeArea)
		{
			RecipeArea.gameObject.SetActive(hasRecipes);
		}
		// Clamps into the list: -1 becomes 0, and 7 with five entries becomes 4.
		selectedIndex = Mathf.Max(Mathf.Min((RecipeScrollingList != null) ? (RecipeScrollingList.EntryCount - 1) : 0, selectedIndex), 0);
		// The list is re-scrolled only when entries were created or destroyed.
		if (entriesChanged)
		{
			RefreshList(selectedIndex);
		}
	}

	private void OnRecipeSelected(SoulforgeRecipeEntry entry)
	{
		SelectedRecipeEntry = entry;
	}

	public void RefocusSelectedItem()
	{
		if ((bool)SelectedRecipeEntry && (bool)Menu)
		{
			Menu.SelectedElement = SelectedRecipeEntry;
		}
	}

	private void RefreshList(int selectedIndex)
	{
		if ((bool)RecipeScrollingList)
		{
			RecipeScrollingList.ItemSizer.ForceRefresh();
			int onscreenElementCount = RecipeScrollingList.OnscreenElementCount;
			// The onscreen count is set to 1 only while the shown entry is scrolled into view,
			// then restored.
			RecipeScrollingList.OnscreenElementCount = 1;
			RecipeScrollingList.SetShownEntryIndex(selectedIndex);
			RecipeScrollingList.KeepShownEntryOnscreen();
			RecipeScrollingList.OnscreenElementCount = onscreenElementCount;
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// D-pad left and right change the craft count, A crafts and West presses the target
		// button; every event still goes to the base class.
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.DPadLeft && (bool)SoulforgeCraftingPanel)
		{
			SoulforgeCraftingPanel.DecrementCraftNumber();
		}
		else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.DPadRight && (bool)SoulforgeCraftingPanel)
		{
			SoulforgeCraftingPanel.IncrementCraftNumber();
		}
		else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.A && (bool)SoulforgeCraftingPanel)
		{
			SoulforgeCraftingPanel.CraftButtonPress();
		}
		else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.West && (bool)SoulforgeCraftingPanel)
		{
			SoulforgeCraftingPanel.OnClickTargetButton();
		}
		return base.OnControllerEvent(controllerEvent);
	}
}
/// <summary>
/// Base for Soulforge tabs: ties each tab to its TabType and parent SoulforgeMenu.
/// </summary>
public abstract class SoulforgeTab : GWTabPanel
{
	public SoulforgeMenu.TabType TabType;

	public SoulforgeMenu SoulforgeMenu;

	protected override int TabIndex
	{
		get
		{
			return (int)TabType;
		}
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		// Null when the parent is not a SoulforgeMenu.
		SoulforgeMenu = parent as SoulforgeMenu;
	}

	public abstract void UpdateSoulforgeDisplay(SoulforgeData data);

	/// <summary>
	/// Does nothing when the list has no active entries. Otherwise the active entry found from
	/// selectedIndex becomes both the tab's initial selection and the menu's selection.
	/// </summary>
	public void SelectFirstElementForController(GWScrollingList scrollingList, int selectedIndex)
	{
		if (scrollingList.GetActiveEntryCount() > 0)
		{
			GWMenuChild button = scrollingList.FindFirstActiveEntry(selectedIndex, false);
			InitialSelection = button;
			Menu.SelectedElement = button;
		}
	}
}
public class SoulforgeTraitstonesTab : SoulforgeRecipeTab
{
}
public class SoulforgeTroopsTab : SoulforgeRecipeTab
{
}
public class SoulforgeWeaponsTab : SoulforgeRecipeTab
{
}
/// <summary>
/// Splash screen that sets a first-run graphics quality and shows a day-dependent background sized
/// to the window.
/// </summary>
public class StartupSplash : GWMenu
{
	protected const string FIRST_RUN_TEXT = "INIT_GRAPHICS_SET";

	public UITexture BackgroundUI;

	public Texture[] BackgroundTextures;

	/// <summary>
	/// Static, so the chosen background stays readable after the splash is gone.
	/// </summary>
	public static bool BackgroundSet = false;

	public static int BackgroundIndex = 0;

	public void Start()
	{
		// Runs only while the PlayerPrefs key is absent, so a quality the player later changes is
		// not overwritten.
		if (!PlayerPrefs.HasKey(FIRST_RUN_TEXT))
		{
			int recommendedGraphicsQualityLevel = HelperFunctions.GetRecommendedGraphicsQualityLevel();
			// The recommended level is clamped to 0..2 before it is applied.
			recommendedGraphicsQualityLevel = Mathf.Clamp(recommendedGraphicsQualityLevel, 0, 2);
			QualitySettings.SetQualityLevel(recommendedGraphicsQualityLevel, false);
			PlayerPrefs.SetInt(FIRST_RUN_TEXT, 1);
		}
		ActivateRandomBackground();
	}

	private void ActivateRandomBackground()
	{
		// Whole UTC days since a fixed reference, taken modulo 2, so the index alternates between
		// 0 and 1 each day.
		BackgroundIndex = (int)(DateTime.UtcNow - new DateTime(2018, 3, 7, 0, 0, 0, DateTimeKind.Utc)).TotalDays % 2;
		BackgroundSet = true;
		BackgroundUI.mainTexture = Resources.Load<Texture>("Data/Graphics/3/LoadingSplash/LoadingSplash" + BackgroundIndex);
		Vector2 windowSize = Panel.GetWindowSize();
		float aspectRatio = windowSize.x / windowSize.y;
		// A 1920x1080 window (ratio 1.78) gives a size of 1920. A 1024x768 window (1.33) gives 768
		// × 1.58 ≈ 1213. Both branches set width and height to the same value.
		if (aspectRatio >= 1.58)
		{
			int width = (BackgroundUI.height = (int)windowSize.x);
			BackgroundUI.width = width;
		}
		else
		{
			int width = (BackgroundUI.height = (int)(windowSize.y * 1.58f));
			BackgroundUI.width = width;
		}
		// Centres the image vertically: a height of 1920 in a 1080-high window gives y = -420.
		float y = (windowSize.y - (float)BackgroundUI.height) / 2f;
		BackgroundUI.transform.localPosition = new Vector3(BackgroundUI.transform.localPosition.x, y, BackgroundUI.transform.localPosition.z);
	}
}

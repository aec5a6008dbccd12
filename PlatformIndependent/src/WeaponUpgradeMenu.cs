/*
 * Menu listing every tempering level of one weapon as scrollable buttons. InitialiseMenuData
 * resolves the weapon from its init data and creates one button per level, up to the rarity's
 * maximum. It pays in forge scrolls for doomed weapons and in ingots otherwise. OnPush subscribes
 * RefreshData to user-data changes and runs it. RefreshData recomputes each level's remaining cost
 * from the economy table and the player's current level, then passes it to the buttons. The
 * tutorial region walks through upgrading the first level once menu transitions end.
 */
using System.Collections;
using UnityEngine;

public class WeaponUpgradeMenu : GWMenu
{
	/// <summary>
	/// Payload for opening the menu; a tutorial step of Unset means no tutorial runs.
	/// </summary>
	public class InitData : GWMenuData
	{
		public int WeaponId;
		public TutorialMenu.TutorialStep TutorialToRun = TutorialMenu.TutorialStep.Unset;

		public InitData(int weaponId, TutorialMenu.TutorialStep tutorialToRun = TutorialMenu.TutorialStep.Unset)
		{
			WeaponId = weaponId;
			TutorialToRun = tutorialToRun;
		}
	}

	public GWButtonScrollingList WeaponLevelsScrollingList;
	public UIDragScrollView ParentDragScrollView;
	public UITexture IngotTexture;
	public UILabel IngotCountLabel;
	public UILabel MenuTitleLabel;
	public UIWidget BackgroundImageAreaWidget;
	public WeaponUpgradeLevelButton WeaponLevelButtonPrefab;
	public WeaponUpgradeLevelButtonForgeScroll WeaponLevelForgeScrollButtonPrefab;
	public UILabel HelpTextLabel;
	private WeaponUpgradeLevelButton[] WeaponLevelButtons;

	/// <summary>
	/// -1 means no weapon; InitialiseMenuData closes the menu if it stays -1.
	/// </summary>
	private int WeaponId = -1;
	private Weapon BaseWeaponData;
	private int WeaponRarityIndex;
	private bool IsDoomedWeapon;
	private int ForgeScrollUpgradeId;
	public const string BACKGROUND_FILE_BASE = "Soulforge";

	[HideInInspector]
	public TutorialMenu.TutorialStep RunTutorial = TutorialMenu.TutorialStep.Unset;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData initData = menuData as InitData;
		if (initData != null)
		{
			WeaponId = initData.WeaponId;
			BaseWeaponData = GWGameState.Inst.WorldData.GetWeapon(WeaponId);

			RunTutorial = initData.TutorialToRun;
			StartCoroutine(RunTutorialAsync());
		}

		// This also catches menu data that is not an InitData, because WeaponId then stays -1. The
		// close is deferred to the end of the frame.
		if (WeaponId == -1 || BaseWeaponData == null)
		{
			Debug.LogError("Invalid weaponId");
			HelperFunctions.DoActionAtEndOfFrame(CloseMenu);
			return;
		}

		WeaponRarityIndex = BaseWeaponData.GetRarityIndex();

		IsDoomedWeapon = BaseWeaponData.IsDoomedWeapon();

		// IsDoomedWeapon is already set here, so the matching button prefab is chosen.
		CreateWeaponLevelButtons();

		if (IsDoomedWeapon)
		{
			HelpTextLabel.TextId("[TEMPERED_WEAPON_HELP_FORGE_SCROLLS]");
			// RefreshData uses this id to show the owned scroll count.
			ForgeScrollUpgradeId = BaseWeaponData.GetForgeScrollUpgradeId();
			IconTextureHelper.SetTextureFromType(RewardType.ForgeScroll, ForgeScrollUpgradeId, IngotTexture);
		}
		else
		{
			HelpTextLabel.TextId("[TEMPERED_WEAPON_HELP]");
			IconTextureHelper.SetTextureFromType(RewardType.Ingots, WeaponRarityIndex, IngotTexture);
		}
	}

	public override void OnPush()
	{
		// OnDestroy removes this subscription.
		GWGameState.Inst.OnUserDataChanged += RefreshData;

		// RefreshData sets InitialSelectedElement, so it must run before the selection is applied.
		RefreshData();

		SelectedElement = InitialSelectedElement;
		if (WeaponLevelsScrollingList.ShouldMove)
		{
			WeaponLevelsScrollingList.SetShownEntry(SelectedElement);
			WeaponLevelsScrollingList.ShowEntry(-1);
		}
	}

	private IEnumerator RunTutorialAsync()
	{
		// The highlight is launched only once no transition is running, and even then it is
		// deferred to the end of the frame.
		while (MenuSystem.Transitioning)
		{
			yield return null;
		}

		if (RunTutorial == TutorialMenu.TutorialStep.WeaponUpgradeMenuGeneral)
		{
			HelperFunctions.DoActionAtEndOfFrame(RunLevelUpTutorial);
		}
	}

	private void OnDestroy()
	{
		// Skips unsubscribing when the game state no longer exists.
		if (GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= RefreshData;
		}
	}

	public void RefreshData()
	{
		// The weapon is looked up again so a missing weapon closes the menu; the buttons still
		// receive BaseWeaponData.
		Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(WeaponId);
		if (weaponData == null)
		{
			Debug.LogError("Invalid weaponId");
			HelperFunctions.DoActionAtEndOfFrame(CloseMenu);
			return;
		}

		MenuTitleLabel.TextId(weaponData.GetTemperedName(GWGameState.Inst.UserData));

		int[] levelCostArray;
		if (IsDoomedWeapon)
		{
			levelCostArray = GWGameState.Inst.EconomyModel.WeaponLevelCost_ForgeScrolls;
			int[] forgeScrolls = GWGameState.Inst.UserData.ForgeScrolls;
			// A missing or too-short stock array shows zero owned.
			IngotCountLabel.TextId("x" + HelperFunctions.LocalizeInt(forgeScrolls != null && forgeScrolls.Length > ForgeScrollUpgradeId ? forgeScrolls[ForgeScrollUpgradeId] : 0));
		}
		else
		{
			levelCostArray = GWGameState.Inst.EconomyModel.WeaponLevelCost_Ingots;
			int[] ingots = GWGameState.Inst.UserData.Ingots;
			IngotCountLabel.TextId("x" + HelperFunctions.LocalizeInt(ingots != null && ingots.Length > WeaponRarityIndex ? ingots[WeaponRarityIndex] : 0));
		}

		// totalCost sums costs through level i+1, and currentTotalCost is the part already paid,
		// so each button gets the cost still needed from the current level. For example, with
		// costs [10,20,30] at level 1, the buttons get 0, 20 and 50, and only the first is marked
		// upgraded.
		int totalCost = 0;
		int currentTotalCost = 0;
		int level = GWGameState.Inst.UserData.GetWeaponLevel(WeaponId);
		for (int i = 0; i < WeaponLevelButtons.Length; i++)
		{
			// The cost table needs at least as many entries as there are buttons.
			totalCost += levelCostArray[i];
			if (level > i)
			{
				currentTotalCost += levelCostArray[i];
			}

			WeaponLevelButtons[i].SetData(BaseWeaponData, totalCost - currentTotalCost, i + 1, level > i, this);
		}
		// Selects the next level to buy, since button i is level i+1. At the rarity's maximum
		// level, it selects the first button instead.
		InitialSelectedElement = WeaponLevelButtons[level >= GWGameState.Inst.EconomyModel.WeaponMaxLevelPerRarity[WeaponRarityIndex] ? 0 : level];
	}

	private void CreateWeaponLevelButtons()
	{
		if (WeaponId == -1 || BaseWeaponData == null)
		{
			return;
		}

		int[] maxLevels = GWGameState.Inst.EconomyModel.WeaponMaxLevelPerRarity;
		// One button per level allowed for the rarity. The rarity index is clamped into the table,
		// and a missing table gives no buttons.
		WeaponLevelButtons = new WeaponUpgradeLevelButton[maxLevels != null ? maxLevels[Mathf.Clamp(BaseWeaponData.GetRarityIndex(), 0, maxLevels.Length - 1)] : 0];
		UITexture[] weaponLevelButtonBackgrounds = new UITexture[WeaponLevelButtons.Length];
		WeaponUpgradeLevelButton curWeaponUpgradeLevelButton;
		WeaponUpgradeLevelButton prefab = IsDoomedWeapon ? WeaponLevelForgeScrollButtonPrefab : WeaponLevelButtonPrefab;
		for (int buttonIndex = 0; buttonIndex < WeaponLevelButtons.Length; buttonIndex++)
		{
			curWeaponUpgradeLevelButton = Instantiate(prefab);
			WeaponLevelsScrollingList.AddNewEntry(curWeaponUpgradeLevelButton, false, true, true);
			curWeaponUpgradeLevelButton.Init(this);
			curWeaponUpgradeLevelButton.ParentDragScrollView = ParentDragScrollView;
			// Backgrounds are collected in button order for the shared cutout below.
			weaponLevelButtonBackgrounds[buttonIndex] = curWeaponUpgradeLevelButton.BackgroundTexture;
			WeaponLevelButtons[buttonIndex] = curWeaponUpgradeLevelButton;
		}

		if (WeaponLevelsScrollingList.ItemSizer != null)
		{
			WeaponLevelsScrollingList.ItemSizer.ForceRefresh();
		}
		WeaponLevelsScrollingList.UpdateBounds();

		// This is the default selection until RefreshData picks the next level.
		InitialSelectedElement = WeaponLevelButtons[0];

		// get drag distance to use to place background images
		Vector3 backgroundLocalPosition = WeaponLevelsScrollingList.EntryParent.transform.localPosition;

		// load the background texture, then cut it out across the level buttons
		GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), null, null, false, false, new Rect(), () =>
		{
			// The cutout spans every button background over the area widget's size. It uses the
			// entry parent position captured before the load started.
			HelperFunctions.SetTextureCutout(weaponLevelButtonBackgrounds, backgroundLocalPosition, BackgroundImageAreaWidget.width, BackgroundImageAreaWidget.height, HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE, false);
		});
	}

	#region Tutorial

	private void RunLevelUpTutorial()
	{
		// The sizer stays off during the tutorial. It is turned back on in the already-upgraded
		// branch or in LevelUpTutorial_Complete.
		WeaponLevelsScrollingList.ItemSizer.enabled = false;
		// The first button cannot be pressed while highlighted, and its disabled backdrop is
		// hidden so it still looks normal.
		WeaponLevelButtons[0].Disabled = true;
		WeaponLevelButtons[0].DisabledBackground.gameObject.SetActive(false);
		GameObject triggerGameObject = WeaponLevelButtons[0].gameObject;
		Vector3 pos = GetPositionOfChildRelativeToMenu(triggerGameObject.gameObject);
		// Offsets the tip by half the background width from the button's menu-relative position.
		float xOffset = pos.x + (WeaponLevelButtons[0].BackgroundTexture.width / 2f);
		GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(RunTutorial, ref triggerGameObject, xOffset, 0, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Center, LevelUpTutorial_SelectUpgradeLevel);
	}

	private void LevelUpTutorial_SelectUpgradeLevel()
	{
		int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(WeaponId);
		// If the weapon already has a level, the tutorial ends with a message instead of asking
		// for an upgrade.
		if (weaponLevel > 0)
		{
			WeaponLevelsScrollingList.ItemSizer.enabled = true;
			GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WeaponUpgradeMenuAlreadyUpgraded, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null, null, true);
		}
		else
		{
			WeaponUpgradeLevelButton button = WeaponLevelButtons[0];
			// Re-enabled so the player can press it during the interaction step.
			button.Disabled = false;
			GWButton gwButton = button;
			Vector3 pos = GetPositionOfChildRelativeToMenu(button.gameObject);
			float xOffset = pos.x + (button.BackgroundTexture.width / 2f);
			GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WeaponUpgradeMenuUpgradeWeapon, ref gwButton, xOffset, 0, true, null, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Center, null, null);
		}
	}

	public void LevelUpTutorial_Complete()
	{
		WeaponLevelsScrollingList.ItemSizer.enabled = true;
		// Puts the first button back at the first sibling slot before the completion message.
		WeaponLevelButtons[0].transform.SetSiblingIndex(0);
		GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WeaponUpgradeMenuComplete, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null, null, true);
	}

	#endregion
}

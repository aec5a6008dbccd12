/*
 * Shows a troop's ascension levels as a scrolling list of buttons, one per rarity above its base
 * rarity, each with its card cost, and runs the confirm-then-ascend flow against the server.
 * Buttons are built once in CreateAscensionButtons, and RefreshAscensionButtons then sets their
 * costs, enabled state, click handlers and initial selection from the troop's current rarity. A
 * chosen level's cost is stored in FinalUpgradeCost by TryAscension, checked again in
 * OnConfirmAscendTroop, and spent by the AscendTroop coroutine. A tutorial path disables the
 * buttons, highlights a cost, then guides one tap that skips the confirm dialog. The "Ascend All"
 * path uses the two flags cached in RefreshData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UpgradeMenuAscension : UpgradeMenuPopup
{
	public GWButtonScrollingList AscensionScrollingList;
	public UIDragScrollView ParentDragScrollView;
	public UpgradeMenuAscensionButton AscensionButtonPrefab;
	public UILabel BaseRarity;
	public UILabel TroopCardCount;
	public UIWidget BackgroundImageAreaWidget;
	public ParticleEffect[] AscensionRarityEffects;
	public GWButton AscendAllTroopsButton;
	public GameObject AscendAllTroopsNotification;

	private UpgradeMenuAscensionButton[] AscensionButtons;
	private bool CanAscendTroop;
	private bool CanAscendWithTeamModification;

	public GWEconomyModel Economy { get { return GWGameState.Inst.EconomyModel; } }
	public bool FullyAscended { get { return Troop.CurrentRarity == 5; } }

	/// <summary>
	/// One button per rarity above the troop's base rarity, up to 5. Base rarity 2 gives 5 - 2 = 3
	/// buttons, for rarities 3, 4 and 5. This is the same cap of 5 that FullyAscended checks.
	/// </summary>
	private int AvailableAscensionLevels
	{
		get
		{
			int rarityIndex = Troop.TroopData.GetRarityIndex();
			int maxCardAscension = 5;
			return maxCardAscension - rarityIndex;
		}
	}

	/// <summary>
	/// Cost of the ascension last chosen in TryAscension. Because it starts at int.MaxValue, a
	/// confirm that reaches OnConfirmAscendTroop before any choice fails the Amount &lt;= cost
	/// check and only plays a sound.
	/// </summary>
	private int FinalUpgradeCost = int.MaxValue;

	protected override void RefreshData()
	{
		base.RefreshData();

		RefreshAscensionButtons();
		// Amount counts the troop itself, so the extras shown are Amount - 1.
		UILabelExtensionEx.TextId(TroopCardCount, "[YOU_HAVE_XN_EXTRAS]", HelperFunctions.LocalizeInt(Troop.Amount - 1));

		// Ascend All
		GWGameState.Inst.UserData.HasTroopsToAscend(out CanAscendTroop, out CanAscendWithTeamModification);
		// The two flags filled just above are cached for TryAscendAll. The badge also needs the
		// player's level to reach the feature's notification threshold.
		AscendAllTroopsNotification.SetActive(CanAscendTroop && GWGameState.Inst.UserData.Level >= GWGameState.Inst.Features.AscendAllButtonNotificationLevelRequirement);
	}

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		base.InitialiseMenuData(menuData);

		CreateAscensionButtons();

		string rarityColor = ColorUtility.ToHtmlStringRGB(HelperFunctions.RarityToColor(Troop.TroopData.GetRarityIndex()));
		// NGUI colour markup: the six-digit hex colour in brackets tints the rarity name, and [-]
		// ends the tint.
		BaseRarity.text = string.Format("{0} [{1}]{2}[-]", LocalizationMgr.GetText("[BASE_RARITY]"), rarityColor, LocalizationMgr.GetText(string.Format("[RARITY_{0}]", Troop.TroopData.GetRarityIndex())));

		SelectedElement = InitialSelectedElement;

		// Ascend All
		AscendAllTroopsButton.gameObject.SetActive(GWGameState.Inst.UserData.Level >= GWGameState.Inst.Features.AscendAllButtonLevelRequirement);
	}

	/// <summary>
	/// Each button's background texture gets a cut of one shared background, offset by the entry
	/// parent's position, so the rows together show a single image.
	/// </summary>
	private void CreateAscensionButtons()
	{
		if (Troop == null)
		{
			Debug.LogError("Null troop?");
			return;
		}

		int numAscensionLevels = AvailableAscensionLevels;

		// The array is allocated only on the first call, sized by the level count at that time.
		if (AscensionButtons == null)
		{
			AscensionButtons = new UpgradeMenuAscensionButton[numAscensionLevels];
		}
		
		UpgradeMenuAscensionButton newButton;
		UITexture[] backgroundTextures = new UITexture[numAscensionLevels];
		for (int i = 0; i < numAscensionLevels; ++i)
		{
			newButton = Instantiate(AscensionButtonPrefab);
			AscensionScrollingList.AddNewEntry(newButton, false, true, true);
			newButton.Init(this);
			newButton.ParentDragScrollView = ParentDragScrollView;
			backgroundTextures[i] = newButton.BackgroundTexture;
			AscensionButtons[i] = newButton;
		}

		if (AscensionScrollingList.ItemSizer != null)
		{
			AscensionScrollingList.ItemSizer.ForceRefresh();
		}
		// This is the default selection. RefreshAscensionButtons later moves it to the first level
		// above the current rarity.
		InitialSelectedElement = AscensionButtons[0];

		// Deferred to the end of the frame, after the list has laid out its new entries.
		HelperFunctions.DoActionAtEndOfFrame
		(
			delegate
			{
				if (AscensionScrollingList.ShouldMove)
				{
					AscensionScrollingList.ShowEntry(0); // we can end up with an issue with scrollview clipping and inconsistent button order, let's go back to the first one
				}
			}
		);

		Vector3 entryParentLocalPosition = AscensionScrollingList.EntryParent.transform.localPosition;
		HelperFunctions.SetTextureCutout(backgroundTextures, entryParentLocalPosition, BackgroundImageAreaWidget.width, BackgroundImageAreaWidget.height, HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Ascend All
		if (AscendAllTroopsButton.gameObject.activeInHierarchy && controllerEvent.Button == GameController.Buttons.West)
		{
			// West is handled only while the Ascend All button is visible, and the event is
			// consumed.
			TryAscendAll();
			return true;
		}

		// A left-stick press opens help, but the event still goes on to the base menu.
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			ShowHelp();
		}

		return base.OnControllerEvent(controllerEvent);
	}

	protected override void StartTutorial()
	{
		switch (RunTutorial)
		{
			case TutorialMenu.TutorialStep.UpgradeMenuAscendTroopAscensionGeneral:
				{
					// All buttons are disabled so nothing can be ascended while the tutorial
					// explains. AscensionTutorial_Ascend re-enables them through
					// RefreshAscensionButtons.
					for (int buttonIdx = 0; buttonIdx < AscensionButtons.Length; ++buttonIdx)
					{
						AscensionButtons[buttonIdx].Disabled = true;
					}

					GWMenuSuperSystem.Inst.LaunchTutorialMenu(RunTutorial, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null, AscensionTutorial_HighlightCost);
				}
				break;
		}
	}

	private void AscensionTutorial_HighlightCost()
	{
		GameObject[] goToBorder = null;

		// Finds the first button with a visible cost. SetData shows a cost only when it is
		// nonzero, so this is the first level above the current rarity. If there is none, the
		// tutorial skips straight to the ascend step.
		for (int buttonIdx = 0; buttonIdx < AscensionButtons.Length; buttonIdx++)
		{
			if (AscensionButtons[buttonIdx].CostParent.activeSelf == true)
			{
				goToBorder = new GameObject[] { AscensionButtons[buttonIdx].CostParent, AscensionButtons[buttonIdx].RarityLevelSubtitle.gameObject, AscensionButtons[buttonIdx].RarityLevelTitle.gameObject };
				break;
			}
		}

		if (goToBorder != null)
		{
			GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuAscendTroopAscensionCost, ref goToBorder, -200, 0, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Center, AscensionTutorial_Ascend);
		}
		else
		{
			AscensionTutorial_Ascend();
		}
	}

	private void AscensionTutorial_Ascend()
	{
		// Restores the Disabled states that StartTutorial forced on, based on cost and card count.
		RefreshAscensionButtons();

		// If the troop is already above its base rarity, the tutorial ends with a notice instead
		// of asking for a tap.
		if (Troop.CurrentRarity > Troop.TroopData.GetRarityIndex())
		{
			GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuAscendTroopAlreadyAscended, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null, null);
			RunTutorial = TutorialMenu.TutorialStep.Unset;
		}
		else
		{
			GWButton upgradeButtonToBorder = null;

			for (int buttonIdx = 0; buttonIdx < AscensionButtons.Length; ++buttonIdx)
			{
				// The first affordable button becomes the one the player is asked to tap.
				if (AscensionButtons[buttonIdx].Disabled == false)
				{
					upgradeButtonToBorder = AscensionButtons[buttonIdx];
					break;
				}
			}

			if (upgradeButtonToBorder != null)
			{
				// Need to stop button from scrolling off the screen while they're in the process of tapping it.
				AscensionScrollingList.ItemSizer.enabled = false;

				GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuAscendTroopUpgradeAscension, ref upgradeButtonToBorder, -200, 0, true, null, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Center);
			}
		}
	}

	/// <summary>
	/// Example: base rarity 1, current rarity 3. The buttons are rarities 2, 3, 4 and 5. Rarities 2
	/// and 3 cost 0 and show as ascended, with 3 marked current. Rarities 4 and 5 get real costs,
	/// and index 2 becomes the first one selected.
	/// </summary>
	private void RefreshAscensionButtons()
	{
		int numAscensionLevels = AvailableAscensionLevels; 
		int firstAscensionRarity = Troop.TroopData.GetRarityIndex() + 1;
		int cost = 0;

		int[] troopAscensionCosts = Economy.TroopFusionCost_Cards;

		int newRarityIndex;
		int firstButtonToSelectIndex = -1;
		int currentRarityIndex = Troop.CurrentRarity;
		for (int i = 0; i < numAscensionLevels; i++)
		{
			newRarityIndex = firstAscensionRarity + i;

			// Levels at or below the current rarity cost 0, which SetData shows as already
			// ascended.
			if (currentRarityIndex < newRarityIndex)
			{
				cost = Troop.GetUpgradeCostForRarity(newRarityIndex, ref troopAscensionCosts);
			}
			else
			{
				cost = 0;
			}

			AscensionButtons[i].SetData((TroopRarity)newRarityIndex, cost, newRarityIndex == currentRarityIndex);

			// The first level above the current rarity becomes the initial selection. The index
			// stays -1 when the troop is fully ascended, which is why Mathf.Max(0, …) is used
			// below.
			if (firstButtonToSelectIndex == -1 && newRarityIndex > currentRarityIndex)
			{
				firstButtonToSelectIndex = i;
				InitialSelectedElement = AscensionButtons[i];
			}

			if(cost > 0)
			{
				SetAscensionButtonCallback(AscensionButtons[i], newRarityIndex);
				// Needs more cards than the cost. With a cost of 10, Amount 10 stays disabled and
				// Amount 11 is enabled.
				AscensionButtons[i].Disabled = (Troop.Amount <= cost);
			}
			else
			{
				AscensionButtons[i].Disabled = true;
			}
		}

		if(AscensionScrollingList.ShouldMove)
		{
			AscensionScrollingList.ShowEntry(Mathf.Max(0, firstButtonToSelectIndex));
		}
	}
    
    private void SetAscensionButtonCallback(UpgradeMenuAscensionButton btn, int rarityIndex)
    {
        // EventDelegate.Set replaces any earlier handler, so repeated refreshes don't stack
        // clicks. The lambda captures this call's rarityIndex.
        EventDelegate.Set(btn.OnClick, ( ) => TryAscension(rarityIndex));
    }

	private void TryAscension(int rarityIndex)
	{
		// Stored for the recheck in OnConfirmAscendTroop.
		FinalUpgradeCost = Troop.GetUpgradeCostForRarity(rarityIndex, ref Economy.TroopFusionCost_Cards);

		if (AscensionRarityEffects != null && AscensionRarityEffects.Length > 0)
		{
			// Rarity n uses effect n - 1. With 4 effects, rarity 3 picks index 2, and out-of-range
			// rarities use the nearest end of the array.
			ActionEffect = AscensionRarityEffects[Mathf.Clamp(rarityIndex - 1, 0, AscensionRarityEffects.Length - 1)];
		}

		switch (RunTutorial)
		{
			default:
			{
				// The normal path asks for confirmation, and the dialog's result goes to
				// OnConfirmAscendTroop.
				string message = LocalizationMgr.GetText(
					"[ASCENSION_CONFIRM]", 
					Troop.GetUpgradeCostForRarity(rarityIndex, ref Economy.TroopFusionCost_Cards),
					LocalizationMgr.GetText(Troop.TroopData.Name),
					HelperFunctions.ColourString(HelperFunctions.RarityToColor(rarityIndex), LocalizationMgr.GetText(string.Format("[RARITY_{0}]", rarityIndex)))
				);

				MessageDialog.ShowMessage("[FUSION]", message, "[NO]", "[YES]", OnConfirmAscendTroop);
			}
			break;

			case TutorialMenu.TutorialStep.UpgradeMenuAscendTroopAscensionGeneral:
				// Reset ItemSizer which was used to prevent control issues with the tutorial.
				AscensionScrollingList.ItemSizer.enabled = true;
				InitialSelectedElement.transform.SetAsFirstSibling();

				OnConfirmAscendTroop(1);
				break;
		}
	}

	private void OnConfirmAscendTroop(int result)
	{
		if (result == 1)
		{
			// Checks again with the stored cost. Without enough cards it only plays the button
			// sound.
			if (Troop.Amount <= FinalUpgradeCost)
			{
				SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
			}
			else
			{
				// The coroutine runs on MainUpgradeMenu and is handed to the connecting menu. The
				// last argument is true only when an ascension effect was set.
				LaunchConnectingMenu(MainUpgradeMenu.StartCoroutine(AscendTroop(FinalUpgradeCost)), "[FUSING]", ActionEffect != null);
			}			
		}
	}

	private IEnumerator AscendTroop(int sacrificeCount)
	{
		// IsBusy stays set while the server ascension is in progress.
		IsBusy = true;

		yield return Troop.Ascend(sacrificeCount);

		IsBusy = false;

		// An ascension made during the general tutorial step shows the completion message and ends
		// the tutorial.
		switch (RunTutorial)
		{
			case TutorialMenu.TutorialStep.UpgradeMenuAscendTroopAscensionGeneral:
				{
					GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuAscendTroopComplete, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null, null);
					RunTutorial = TutorialMenu.TutorialStep.Unset;
				}
				break;
		}
	}

	// Ascend All Troops
	public void TryAscendAll()
	{
		// Decides from the flags cached in the last RefreshData, not a fresh query.
		if (CanAscendTroop)
		{
			MessageDialog.ShowMessage("[ASCEND_ALL_TROOPS]", "[ASCEND_ALL_TROOPS_MSG]", "[NO]", "[YES]", OnAscendAllConfirm);
		}
		else if (CanAscendWithTeamModification)
		{
			MessageDialog.ShowMessage("[ASCEND_ALL_TROOPS]", "[ASCEND_ALL_TROOPS_TROOPS_IN_USE_MSG]", "[OK]");
		}
		else
		{
			MessageDialog.ShowMessage("[ASCEND_ALL_TROOPS]", "[ASCEND_ALL_TROOPS_NO_TROOPS_ELIGIBLE_MSG]", "[OK]");
		}
	}

	// Ascend All Troops
	private void OnAscendAllConfirm(int results)
	{
		if (results == 1)
		{
			StartCoroutine(AscendAllTroopsAsync());
		}
	}

	// Ascend All Troops
	private IEnumerator AscendAllTroopsAsync()
	{
		IsBusy = true;

		// A single server action ascends every eligible troop. Unlike AscendTroop, this coroutine
		// runs on this menu.
		yield return LaunchConnectingMenu(GWSimpleLoader.LoadAction("fuse_all_troops"), "[FUSING]", ActionEffect != null);

		IsBusy = false;
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("troop_upgrade"), null);
	}
}

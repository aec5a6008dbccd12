/*
 * Drives a kingdom's popup menu of quests, delve, portals, hoard and faction info buttons, most of
 * them gated on whether the user has the Delve minigame available. InitialiseMenu runs RefreshMenu
 * with staggered entry animations. OnEnter runs it again without animation, but only after that
 * first refresh has set Initialised, and then reloads the renown labels. Each refresh starts a
 * coroutine that waits for menu transitions to end and then offers at most one tutorial, trying
 * Delve, Chaos Portal and Treasure Hoard in that order. The delve, portal and hoard handlers open
 * their menu, or show a locked dialog while Delve is unavailable.
 */
using System.Collections;
using UnityEngine;

public class FactionPopupMenu : LocationPopupMenu<FactionPopupMenu>
{
	public LocationPopupButton QuestsBtn;
	public LocationPopupButton DelveBtn;
	public LocationPopupButton PortalsBtn;
	public LocationPopupButton HoardBtn;
	public LocationPopupButton FactionBtn;
	public UILabel FactionRenownLabel;
	public UILabel UnderworldRenownLabel;
	public GameObject DelveLockedGroup;
	public GameObject DelveHelpParent;
	public GameObject PortalsLockedGroup;
	public GameObject HoardLockedGroup;
	public GameObject DelveEnergyGroup;
	public GWSizer RenownSizer;
	public GWMenu FactionInfoMenuPrefab;

	/// <summary>
	/// Set at the end of the first RefreshMenu. Until then OnEnter does nothing beyond the base
	/// call, so an OnEnter that comes before InitialiseMenu neither refreshes the buttons nor reads
	/// renown.
	/// </summary>
	bool Initialised = false;

	/// <summary>
	/// Read from user data on every access, so button setup, the three handlers and the Delve
	/// tutorial each see the current unlock state rather than a cached one.
	/// </summary>
	private bool DelveAvailable
	{
		get { return GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Delve); }
	}

	protected override void InitialiseMenu()
	{
		RefreshMenu(true);
	}

	/// <summary>
	/// Sets each button's title, subtitle and icon, and shows or hides the locked overlays. When
	/// animateButtons is true it also plays entry animations, each starting timeoffset seconds
	/// later. With a 0.2 start and a 0.05 step, quests start at 0.2, delve at 0.25, portals at 0.3,
	/// hoard also at 0.3 because the step is not added after portals, and faction at 0.35.
	/// </summary>
	protected void RefreshMenu(bool animateButtons)
	{
		bool delveAvailable = DelveAvailable;	
		
		// The energy group is shown only while Delve is available, and the locked groups further
		// down use the inverse of the same flag.
		DelveEnergyGroup.SetActive(delveAvailable);
		
		float animTime = 0.25f;
		
		float timeoffset = 0.2f;
		float timeoffsetInc = 0.05f;

		int objDone = GWGameState.Inst.UserData.GetObjectivesDoneInKingdom(KingdomData.Id);
		int objTotal = GWGameState.Inst.UserData.GetObjectivesInKingdom(KingdomData.Id);
		
		// For example, 3 of 10 objectives done in this kingdom gives the localized progress text
		// followed by ": 3/10".
		string questsProgressString = LocalizationMgr.GetText("[QUEST_PROGRESS]") + ": " + objDone + "/" + objTotal;
		
		// quests progress
		string iconName = KingdomData.FileBase + "_Boss";
		
		// The boss icon is found by the kingdom's FileBase with "_Boss" appended, under the
		// quality-specific Boss folder.
		string iconPath = "Graphics/" + GWAssetManager.ASSETS_QUALITY + "/Boss/" + iconName + ".png";

		QuestsBtn.SetupButton("[QUEST]", questsProgressString, iconPath, iconName);

		if(animateButtons)
		{
			QuestsBtn.AnimateButtonIn(animTime, timeoffset, null);
			timeoffset += timeoffsetInc;
		}

		string bg = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "CommonRewards.png";

		GWProgress progress = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomData.Id);
		int currentDelveLevel = progress.CurrentDelveLevel;
		// The current level is shown only when Delve is available and at least one level has been
		// reached. A level of 0, or a locked Delve, falls back to the generic subtitle key.
		string delveSubDetails = (delveAvailable && currentDelveLevel > 0) ? LocalizationMgr.GetText("[LEVEL_NUMBER]", currentDelveLevel) : "[SEARCH_THE_DEPTHS]";

		DelveBtn.SetupButton("[DELVE]", delveSubDetails, bg, "icon_delve");

		// The help panel is optional, so it is null-checked, and every refresh closes it.
		// ToggleHelp can reopen it from the controller.
		if(DelveHelpParent)
			DelveHelpParent.SetActive(false);

		this.DelveLockedGroup.gameObject.SetActive(!delveAvailable);

		if(animateButtons)
		{
			DelveBtn.AnimateButtonIn(animTime, timeoffset, null);
			timeoffset += timeoffsetInc;
		}
		PortalsBtn.SetupButton("[PORTALS]", "[TROOPS_AND_TREASURES]", 
		                       HelperFunctions.MENU_ICONS_FILE_PATH, "icon_chaosportal");

		// Portals share Delve's unlock state, so their locked overlay matches the delve overlay.
		this.PortalsLockedGroup.SetActive(!delveAvailable);
		if(animateButtons)
			PortalsBtn.AnimateButtonIn(animTime, timeoffset, null);

		GWProgress gwProgress = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomData.Id);
		// Unlike the delve subtitle, the hoard level is shown whenever Delve is available, even at
		// level 0.
		string treasureSubDetails = delveAvailable ? LocalizationMgr.GetText("[LEVEL_NUMBER]", gwProgress.TreasureHoardLevel)
			: "[COLLECT_TREASURES]";
		HoardBtn.SetupButton("[HOARD]",  treasureSubDetails,
		                       HelperFunctions.MENU_ICONS_FILE_PATH, "icon_treasure_hoard");
		this.HoardLockedGroup.SetActive(!delveAvailable);
		if(animateButtons)
		{
			HoardBtn.AnimateButtonIn(animTime, timeoffset, null);
			timeoffset += timeoffsetInc;
		}

		// The faction button uses the kingdom's shield texture for its map index, with an empty
		// subtitle.
		string shieldBg = HelperFunctions.GetShieldTextureFilePath(false, KingdomData.MapIndex);
		FactionBtn.SetupButton("[FACTION_INFO]", string.Empty, shieldBg, KingdomData.FileBase);
		if(animateButtons)
		{
			FactionBtn.AnimateButtonIn(animTime, timeoffset);
			timeoffset += timeoffsetInc;
		}

		this.Initialised = true;

		// Started on every refresh, including those from OnEnter, so the tutorial check runs again
		// each time the menu is re-entered.
		this.StartCoroutine(this.ShowTutorials());
	}

	/// <summary>
	/// Yields one frame at a time while MenuSystem.Transitioning is true. Each later attempt runs
	/// only if the previous one reported that nothing was shown.
	/// </summary>
	private IEnumerator ShowTutorials()
	{
		while(MenuSystem.Transitioning)
			yield return null;

		// try to show first tutorial
		bool tutorialShown = TryToShowTutorial_Delve();

		if(!tutorialShown)
			tutorialShown = TryToShowTutorial_ChaosPortal();

		if(!tutorialShown)
			tutorialShown = TryToShowTutorial_TreasureHoard();
	}

	/// <summary>
	/// Offers the Delve tutorial only if it is not yet completed and Delve is available. The
	/// tutorial is anchored at the button's left edge, which is its centre x minus half the
	/// background width, and at its centre y. For example, a centre at x 300 with width 200 gives x
	/// 200. The result is whatever the launcher returns, or false when the conditions fail.
	/// </summary>
	private bool TryToShowTutorial_Delve()
	{
		// Has the user done the Delve tutorial before && is delve actually unlocked yet?
		if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.Delve) && DelveAvailable)
		{
			// Position it on the delve button
			Vector3 delveBtnPos = this.GetPositionOfChildRelativeToMenu(this.DelveBtn.ButtonComponent.gameObject);
			float delveBtnLeftSide = delveBtnPos.x - (this.DelveBtn.Background.width * 0.5f);
			float delveBtnCenter = delveBtnPos.y;

			GWButton delveButtonComponent = this.DelveBtn.ButtonComponent;

			return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(
				TutorialMenu.TutorialStep.Delve, 
				ref delveButtonComponent,
				delveBtnLeftSide, // x
				delveBtnCenter, // y
				false,
				null, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Center);
		}

		return false;
	}

	/// <summary>
	/// Offers the Chaos Portal tutorial when it is not completed and the user's chaos shards reach
	/// the cost of this kingdom's chaos key chest. It is anchored on the portals button in the same
	/// way as the Delve tutorial. Unlike Delve, it does not check whether Delve is available.
	/// </summary>
	private bool TryToShowTutorial_ChaosPortal()
	{
		// Has the user done the Chaos Portal tutorial before?
		if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.ChaosPortal))
		{
			// Do they have enough shards yet?
			ChestData data = GWGameState.Inst.GetChestData(RewardKeyType.ChaosKeys, KingdomDataMgr.Inst.GetKingdomData(KingdomData.Id));
			if(GWGameState.Inst.UserData.ChaosShards >= data.Cost)
			{
				// Position it on the portals button
				Vector3 delveBtnPos = this.GetPositionOfChildRelativeToMenu(this.PortalsBtn.ButtonComponent.gameObject);
				float delveBtnLeftSide = delveBtnPos.x - (this.PortalsBtn.Background.width * 0.5f);
				float delveBtnCenter = delveBtnPos.y;
	
				GWButton delveButtonComponent = this.PortalsBtn.ButtonComponent;
				return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(
					TutorialMenu.TutorialStep.ChaosPortal, 
					ref delveButtonComponent,
					delveBtnLeftSide, // x
					delveBtnCenter, // y
					false,
					null, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Center);
			}
		}

		return false;
	}

	/// <summary>
	/// Offers the Treasure Hoard tutorial only when it is not completed, this kingdom's hoard level
	/// is at most 1, the economy model has hoard treasure data, and the user owns at least one of
	/// the troops keyed in that data.
	/// </summary>
	private bool TryToShowTutorial_TreasureHoard()
	{
		// Has the user done the Treasure Hoard tutorial before?
		if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TreasureHoard))
		{

			bool hasRareItem = false;

			GWProgress gwProgress = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomData.Id);
			if(gwProgress.TreasureHoardLevel > 1)
				return false;

			var checkRareItemsHoarded = GWGameState.Inst.EconomyModel.TreasureHoardTreasureData;
			if(checkRareItemsHoarded == null)
				return false;

			GWUserData userData = GWGameState.Inst.UserData;

			foreach(var checkGem in checkRareItemsHoarded)
			{
				GWTroopDataProgress troopProgress = userData.GetTroopProgress(checkGem.Key);
				// Each treasure key is looked up as troop progress. A missing entry or a zero
				// amount does not count, and one owned item is enough.
				if(troopProgress != null && troopProgress.Amount > 0)
					hasRareItem = true;
			}

			// Have they got any of the tier one rare gems?
			if(hasRareItem)
			{
				// Position it on the hoard button
				Vector3 delveBtnPos = this.GetPositionOfChildRelativeToMenu(this.HoardBtn.ButtonComponent.gameObject);
				float delveBtnLeftSide = delveBtnPos.x - (this.PortalsBtn.Background.width * 0.5f);
				float delveBtnCenter = delveBtnPos.y;
				
				GWButton delveButtonComponent = this.HoardBtn.ButtonComponent;
				return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(
					TutorialMenu.TutorialStep.TreasureHoard, 
					ref delveButtonComponent,
					delveBtnLeftSide, // x
					delveBtnCenter, // y
					false,
					null, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Center);
			}
		}
		
		return false;
	}

	/// <summary>
	/// Refreshes without animation and reloads the renown values, but only once the first
	/// initialisation has run.
	/// </summary>
	public override void OnEnter()
	{
		base.OnEnter();
		if(Initialised)
		{
			RefreshMenu(false);
			GetUserValues();
		}
	}
	
	/// <summary>
	/// Shows this kingdom's renown and the user's total faction renown as localized integers. The
	/// sizer is then forced to refresh so that its layout follows the new label text.
	/// </summary>
	protected override void GetUserValues()
	{
		GWUserData ud = GWGameState.Inst.UserData;
	
		FactionRenownLabel.TextId(HelperFunctions.LocalizeInt(ud.GetKingdomRenown(KingdomData.Id)));
		UnderworldRenownLabel.TextId(HelperFunctions.LocalizeInt(ud.TotalFactionRenown));

		RenownSizer.ForceRefresh();
	}
	
	
	/// <summary>
	/// The portal, delve and hoard handlers share one gate: while Delve is unavailable, each shows
	/// the same locked dialog instead of opening its menu.
	/// </summary>
	public void OnPortalButtonSelected()
	{
		if(DelveAvailable)
		{
			GWMenuSuperSystem.Inst.LaunchChaosPortalMenu(RewardKeyType.ChaosKeys, KingdomData.Id);
		}
		else
		{
			MessageDialog.ShowMessage("[LOCKED]", "[FACTION_UNLOCK_HELP]", "[OK]", null);
		}
	}
	
	public void OnDelveButtonSelected()
	{
		if(DelveAvailable)
		{
			GWMenuSuperSystem.Inst.LaunchDelveMenu(KingdomData.Id);
		}
		else
		{
			MessageDialog.ShowMessage("[LOCKED]", "[FACTION_UNLOCK_HELP]", "[OK]", null);
		}
	}
	
	public void OnHoardButtonSelected()
	{
		if(DelveAvailable)
		{
			GWMenuSuperSystem.Inst.LaunchFactionTreasureHoardMenu(KingdomData.Id);
		}
		else
		{
			MessageDialog.ShowMessage("[LOCKED]", "[FACTION_UNLOCK_HELP]", "[OK]", null);
		}
	}

	public void OnFactionButtonPressed()
	{
		// Pushes the faction info menu onto the primary menu stack, initialised with this
		// kingdom's id.
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(FactionInfoMenuPrefab, null, false, false, new FactionInfoMenu.InitData(KingdomData.Id));
	}

	/// <summary>
	/// While input is blocked, the event returns true here and never reaches the base handler. West
	/// toggles the delve help panel only while the delve button is selected. A left-stick click
	/// opens the web help page. In both cases the event still goes on to the base handler.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if(this.InputBlocked)
			return true;

		if(controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.West && DelveBtn.ButtonComponent.Selected)
		{
			ToggleHelp(DelveHelpParent);
		}
		else if(controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			this.ShowHelp();
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("faction_overview"), null);
	}


	/// <summary>
	/// A null or destroyed panel is ignored. Visibility flips on activeInHierarchy, so a panel
	/// under an inactive parent reads as hidden and gets SetActive(true).
	/// </summary>
	public void ToggleHelp(GameObject helpParent)
	{
		if(!helpParent)
			return;

		bool isActive = helpParent.activeInHierarchy;
		helpParent.SetActive(!isActive);
	}


}

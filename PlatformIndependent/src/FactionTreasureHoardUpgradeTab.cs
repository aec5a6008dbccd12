using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Tab where the player sacrifices treasure cards to add hoard XP and a chance at a quality
/// upgrade, paying gold that depends on the hoard level and the number of cards.
/// </summary>
public class FactionTreasureHoardUpgradeTab : FactionTreasureHoardMenuTab
{
	#region parent menu fields
	public UILabel Subtitle;
	public UILabel XPHelpLabel;
	public GWButtonCurrency UpgradeButton;
	public GameObject[] TreasureCardHolders;
	public FactionTreasureHoardTreasure TreasureButtonPrefab;
	public BaseRevealEffect ActionEffect;
	public GameObject ActionEffectParent;
	public UIWidget ActionRenderTarget;
	public UILabel CardsUsed;
	public UILabel UpgradeQualityChance;
	public UILabel AddXPAmount;
	public GWArcProgressBar XPBar;
	public UITexture OverviewBackground;
	public UILabel HoardLevel;
	public GWSizer QualityLevelSizer;
	public UILabel CurrentQualityLevel;
	public UILabel MaxQualityLevel;
	public Color LevelQualityTitleColor;
	#endregion

	#region private/protected fields
	protected List<FactionTreasureHoardTreasure> TreasureButtons;
	#endregion

	#region public properties
	public bool ConnectingMenuActionBusy { get; protected set; }
	public bool ConnectingMenuEffectPlaying { get; protected set; }
	#endregion

	#region local use fields
	private int LoopAmount;
	/// <summary>
	/// Activate clears this so the RefreshData run from base.Activate skips the per-button refresh;
	/// RefreshData sets it back afterwards.
	/// </summary>
	private bool ButtonRefreshRequired = true;
	private const int NUM_ROWS = 2;
	/// <summary> set in UpdateCurrentPayDisplay(), used in UpdateSelectedTreasure() </summary>
	private int TargetLevel;
	private int TargetTotalXP;
	///the quality upgrade chance that the user has reached (as a percentage)
	private int TargetUpgradeChance;
	private bool ControllerLinksInitialized;
	#endregion

	#region core functionality
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		GWUserData userData = GWGameState.Inst.UserData;
		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(userData.CurrentKingdomId);
		EconomyModel = GWGameState.Inst.EconomyModel;

		// Without kingdom data the subtitle and hoard values cannot be shown, so the whole menu
		// closes.
		if(kingdomData == null)
		{
			ParentFactionHoardMenu.CloseMenu();
			return;
		}

		Subtitle.TextId(kingdomData.Name);

		InitData();
	}

	/// <summary>
	/// Returns a coroutine which initializes all treasure buttons
	/// </summary>
	protected Coroutine InitData()
	{
		return GWGameState.Inst.StartCoroutine(InitDataAsync());
	}

	/// <summary>
	/// IEnumerator for initializing data asynchronously
	/// </summary>
	protected IEnumerator InitDataAsync()
	{
		Dictionary<int, GWEconomyModel.TreasureValueData> treasureData = EconomyModel.TreasureHoardTreasureData;
		if(treasureData == null)
		{
			ParentFactionHoardMenu.CloseMenu();
			yield break;
		}

		List<Coroutine> runningCoroutines = new List<Coroutine>();

		runningCoroutines.Add(OverviewBackground.SetTextureAndOffset(HelperFunctions.GetBackgroundTextureFilePath("Vault"), "Vault", 0.85f, 0.3f));

		GWButton initialSelected = null;
		// Buttons are only created for the first TreasureCardHolders.Length entries, so
		// dictionary entries beyond the holders are skipped.
		TreasureButtons = new List<FactionTreasureHoardTreasure>(TreasureCardHolders.Length);
		int currentIndex = 0;
		foreach(KeyValuePair<int, GWEconomyModel.TreasureValueData> currentTreasure in treasureData)
		{
			///Put the treasures in the FactionTreasureHoardTreasure prefab holders
			if(currentIndex < TreasureCardHolders.Length)
			{
				GameObject holder = TreasureCardHolders[currentIndex];
				FactionTreasureHoardTreasure treasureButton = holder.InstantiateChild<FactionTreasureHoardTreasure>(TreasureButtonPrefab);
				treasureButton.Init(ParentFactionHoardMenu);
				TreasureButtons.Add(treasureButton);
			}
			else
				break;
			///Initialize the FactionTreasureHoardTreasure
			FactionTreasureHoardTreasure instantiated = TreasureButtons[currentIndex];
			runningCoroutines.Add(instantiated.Init(currentTreasure.Key, currentTreasure.Value, UpdateSelectedTreasure));
			// The first treasure the player owns any of becomes the initial selection; if none is
			// owned, the default selection is kept.
			if(initialSelected == null && instantiated.MaxQuantity > 0)
			{
				initialSelected = instantiated;
			}
			currentIndex++;
		}

		if(initialSelected != null)
		{
			InitialSelection = initialSelected;
		}

		// Refresh runs before the per-button Init coroutines finish, and the subscription keeps
		// the display in step with later user data changes until OnDestroy.
		RefreshData();
		GWGameState.Inst.OnUserDataChanged += RefreshData;
		for(int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
	}

	/// <summary>
	/// Unsubscribes so a destroyed tab is not called back by the game state; the null check covers
	/// teardown order when the game state is already gone.
	/// </summary>
	protected void OnDestroy()
	{
		if(GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= RefreshData;
		}
	}

	/// <summary>
	/// Lays the treasure buttons out in NUM_ROWS rows and links the left end of each row and the
	/// right end of each row to the upgrade button for the d-pad.
	/// </summary>
	protected void SetUpControllerLinks()
	{
		if(TreasureButtons == null)
			return;
		
		List<GWMenuElement> treasureButtons = new List<GWMenuElement>(TreasureButtons.Count);
		for(int i=0; i < TreasureButtons.Count; i++)
		{
			treasureButtons.Add(TreasureButtons[i]);
		}
		List<GWMenuElement>[] buttonRows = HelperFunctions.ConvertButtonListToButtonGrid(treasureButtons, NUM_ROWS);
		if(buttonRows == null)
			return;
		
		HelperFunctions.LinkGamepadNavigationForButtonGrid(buttonRows, false, false, false);
		
		for(int i=0; i < buttonRows.Length; i++)
		{
			List<GWMenuElement> currentButtonRow = buttonRows[i];
			if(currentButtonRow == null || currentButtonRow.Count <= 0)
				continue;
			
			HelperFunctions.LinkControllerButtons(currentButtonRow[0], UpgradeButton, GameController.Buttons.DPadLeft);
			HelperFunctions.LinkControllerButtons(currentButtonRow[currentButtonRow.Count-1], UpgradeButton, GameController.Buttons.DPadRight);
		}
	}
	#endregion
	
	#region implementation
	public override void RefreshData()
	{
		base.RefreshData();
		
		if(TreasureButtons == null)
			return;
		
		if(ButtonRefreshRequired)
		{
			for(int i = 0; i < TreasureButtons.Count; i++)
			{
				TreasureButtons[i].RefreshData();
			}
			SetBonusesAndMultiplierStats();
		}
		
		XPHelpLabel.TextId("[TREASURE_HOARD_ADD_HELP]", EconomyModel.TreasureHoardMaxSacrifices);
		UpdateCurrentPayDisplay(true);
		ButtonRefreshRequired = true;
	}

	/// <summary>
	/// A value of -1 shows the current hoard level or quality; a larger target is drawn in the
	/// highlight colour against the current value.
	/// </summary>
	protected void SetBonusesAndMultiplierStats(int targetLevel = -1, int targetQuality = -1)
	{
		///If values are -1, use the current values
		if(targetLevel < 0)
		{
			targetLevel = CurrentTreasureHoardLevel;
		}
		if(targetQuality < 0)
		{
			targetQuality = CurrentTreasureHoardQuality;
		}

		ParentFactionHoardMenu.TargetLevel = targetLevel;
		ParentFactionHoardMenu.TargetQuality = targetQuality;

		HoardLevel.text = GetNumberCompareWithColorToString(targetLevel, CurrentTreasureHoardLevel, "{0}", LevelQualityTitleColor);
		
		CurrentQualityLevel.text = GetNumberCompareWithColorToString(targetQuality, CurrentTreasureHoardQuality, "{0}", LevelQualityTitleColor);
		MaxQualityLevel.text = '/' + EconomyModel.TreasureHoardMaxQuality.LocalizeInt();
		QualityLevelSizer.ForceRefresh();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if(ParentFactionHoardMenu.InputBlocked)
			return true;

		// A selected treasure gets the event first so it can change its own quantity; anything it
		// does not handle falls through to the base tab.
		FactionTreasureHoardTreasure selectedTreasure = ParentFactionHoardMenu.SelectedElement as FactionTreasureHoardTreasure;
		if(selectedTreasure != null)
		{
			bool handled = ParentFactionHoardMenu.SelectedElement.OnControllerEvent(controllerEvent);
			if(handled)
				return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}
	#endregion

	#region button action
	/// <summary>
	/// Update the selected card. Target card MUST be null or in the list of TreasureButtons, which is a prefab instantiated from the TreasureCardHolders list in order.
	/// </summary>
	public void UpdateSelectedTreasure(FactionTreasureHoardTreasure targetTreasure, int dir)
	{
		// Increments stop at max hoard level, either current or previewed, and at
		// TreasureHoardMaxSacrifices cards in total; decrements need at least one card in use.
		if(targetTreasure == null || TreasureButtons == null || TreasureButtons.Count <= 0)
			return;

		///Only let users increment if the hoard is not max level
		bool isIncrement = dir > 0;
		if(isIncrement)
		{
			if(CurrentTreasureHoardLevel >= EconomyModel.TreasureHoardMaxLevel || TargetLevel >= EconomyModel.TreasureHoardMaxLevel)
			{
				return;
			}
		}

		///Only let the user fully add a certain amount of cards
		int currentUsedCards = GetCurrentTreasureQuantities();
		if(isIncrement && currentUsedCards >= EconomyModel.TreasureHoardMaxSacrifices)
		{
			return;
		}
		///Only let the user decrease if the amount used is more than 0
		if(!isIncrement && currentUsedCards <= 0)
		{
			return;
		}

		targetTreasure.IncrementQuantity(dir);

		UpdateCurrentPayDisplay();
	}

	/// <summary>
	/// Rebuilds the preview from the current card counts: upgrade chance, XP gain, target level, XP
	/// bar, quality preview and the gold cost.
	/// </summary>
	protected void UpdateCurrentPayDisplay(bool isInit = false)
	{
		///Calculate the actual usage and xp after using the current card counts
		List<FactionTreasureHoardTreasure> currentTreasures = CurrentUsedTreasures();
		int outTotalCards = GetCurrentTreasureQuantities(currentTreasures);

		///Set up the upgrade chance and xp visuals
		CardsUsed.text = string.Format("x{0}", outTotalCards);
		TargetUpgradeChance = 0;
		int xpAmount = 0;
		for(int i = 0; i < currentTreasures.Count; i++)
		{
			int currentQuantity = currentTreasures[i].CurrentQuantity;
			GWEconomyModel.TreasureValueData currentData = currentTreasures[i].TreasureData;
			// Chance and XP add linearly per card, e.g. 3 cards at 10% and 50 XP give 30% and 150
			// XP before the chance is capped.
			TargetUpgradeChance += currentData.UpgradeChance * currentQuantity;
			xpAmount += currentData.XP * currentQuantity;
		}

		///Maximum value of upgrade chance
		TargetUpgradeChance = Mathf.Min(TargetUpgradeChance, EconomyModel.TreasureHoardMaxChancePercentage);
		///chance to upgrade your current quality (e.g. 50%)
		UpgradeQualityChance.TextId("[UPGRADE_QUALITY_N]", TargetUpgradeChance);
		///Amount of hoard xp gained
		AddXPAmount.TextId("[ADD_XP_N]", xpAmount);

		///Check whether the quality chance is maxed out and increase the current quality to show the quality preview
		bool isUpgradeQuality = TargetUpgradeChance >= EconomyModel.TreasureHoardMaxChancePercentage &&
			CurrentTreasureHoardQuality < EconomyModel.TreasureHoardMaxQuality;
		
		///temp variables for calculating xp visuals
		int bandXPRange = 0;	///total steps between levels
		int bandCurrentXP = 0;	///Current step progress
		///Calculate the level and xp that would be achieved after using these cards
		TargetLevel = CurrentTreasureHoardLevel;
		TargetTotalXP = 0;
		GWProgress progress = GWGameState.Inst.UserData.GetKingdomProgressData(GWGameState.Inst.UserData.CurrentKingdomId);
		if(progress != null)
		{
			TargetTotalXP = progress.TreasureHoardXP + xpAmount;
			// The level is clamped to 1..max, so XP beyond the last threshold still shows max
			// level.
			TargetLevel = Mathf.Clamp(GetLevelForXP(TargetTotalXP), 1, EconomyModel.TreasureHoardMaxLevel);
			///Get xp numbers for the current level and the next level
			int currentLevelXP = GetXPForLevel(TargetLevel);
			int nextLevelXP = GetXPForLevel(Mathf.Min(EconomyModel.TreasureHoardMaxLevel, TargetLevel + 1));
			///Get the difference between the two levels for the XP required to cross the step until the next level, as well as the user's current progress to the next level
			bandXPRange = nextLevelXP-currentLevelXP;
			// Progress within the band, e.g. level thresholds 100 and 250 with 180 total XP show
			// 80/150 and about 53%.
			bandCurrentXP = Mathf.Clamp(TargetTotalXP - currentLevelXP, 0, bandXPRange);
		}
		///The progress percentage of the next level
		float calculatedProgressPercentage = (bandXPRange != 0) ? ((float)bandCurrentXP / (float)bandXPRange) : 0f;
		///If the level achieved reaches max level, max out this display
		string progressString = string.Format("{0}/{1}", bandCurrentXP.LocalizeInt(), bandXPRange.LocalizeInt());
		int barLevel = TargetLevel;
		// At max level the next-level band is empty, so the bar is drawn full on the loop below
		// max and labelled as max level.
		if(TargetLevel >= EconomyModel.TreasureHoardMaxLevel)
		{
			calculatedProgressPercentage = 1f;
			progressString = "[MAX_LEVEL]";
			barLevel = EconomyModel.TreasureHoardMaxLevel - 1;
		}
		///Animate the XP Bar - update the progress function will update the progress text that shows the XP progress
		XPBar.SetLabels(null, progressString);
		// The bar appears instantly on the initial refresh and animates over 0.25s after each card
		// change.
		XPBar.AnimateLoopsToTargetPercent(barLevel, calculatedProgressPercentage, -1, SetXPDisplayString, isInit ? 0f : 0.25f);

		///Update the level and quality displays
		SetBonusesAndMultiplierStats(TargetLevel, CurrentTreasureHoardQuality + (isUpgradeQuality ? 1 : 0));
		int upgradeCost = EconomyModel.GetTreasureHoardUpgradeCost(CurrentTreasureHoardLevel, outTotalCards);
		// A cost of zero or less, such as with no cards selected, disables the button and removes
		// the cost display.
		UpgradeButton.Disabled = upgradeCost <= 0;
		if(upgradeCost > 0)
		{
			UpgradeButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gold, upgradeCost));
		}
		else
		{
			UpgradeButton.ClearCostObjects();
			UpgradeButton.CurrencyParent.ForceRefresh();
		}
	}

	/// <summary>
	/// Used to initialize the XP bar numbers showing the progress ticks
	/// </summary>
	/// <param name="currentBarLevel"></param>
	protected void SetXPDisplayString(int currentBarLevel)
	{
		///Get xp numbers for the current level and the next level
		int currentLevelXP = GetXPForLevel(currentBarLevel);
		int nextLevelXP = GetXPForLevel(Mathf.Min(EconomyModel.TreasureHoardMaxLevel, currentBarLevel + 1));
		///Get the difference between the two levels for the XP required to cross the step until the next level, as well as the user's current progress to the next level
		int bandXPRange = nextLevelXP-currentLevelXP;
		int bandCurrentXP = Mathf.Clamp(TargetTotalXP - currentLevelXP, 0, bandXPRange);
		string progressString = string.Format("{0}/{1}", bandCurrentXP, bandXPRange);
		///If the level achieved reaches max level, max out this display
		if(currentBarLevel >= EconomyModel.TreasureHoardMaxLevel)
		{
			progressString = "[MAX_LEVEL]";
		}
		XPBar.SetLabels(null, progressString);
	}

	/// <summary> callback for upgrading the hoard </summary>
	public void OnUpgradeButtonPressed()
	{
		LevelUpHoard();
	}
	#endregion

	#region connecting menu
	public void LevelUpHoard()
	{
		List<FactionTreasureHoardTreasure> usedTreasures = CurrentUsedTreasures();
		int outTotalCards = GetCurrentTreasureQuantities(usedTreasures);

		///Check if user has enough gold to level up
		int upgradeCost = EconomyModel.GetTreasureHoardUpgradeCost(CurrentTreasureHoardLevel, outTotalCards);
		// Without enough gold the player is offered the gold store; choosing it closes this menu.
		if(upgradeCost > GWGameState.Inst.UserData.Gold)
		{
			MessageDialog.ShowMessage("[BATTLE_NEED_GOLD]", "[NOT_ENOUGH_GOLD_GENERIC]", "[CANCEL]", "[STORE]",
			(result) =>
			{
				if(result == 1)
				{
					GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
					ParentFactionHoardMenu.CloseMenu();
				}
			},
			null, null, null);

			return;
		}

		/// Setup effect display arguments
		AssetBundleLink centerImage = new AssetBundleLink(HelperFunctions.GetCommonRewardsFilePath(), "icon_delve");
		List<AssetBundleLink> effectImages = new List<AssetBundleLink>(outTotalCards);
		int currentKey = 0;
		int currentQty = 0;
		// Builds one image per sacrificed card, e.g. 2 of card A and 1 of card B give A, A, B
		// before the reversal; a treasure without troop data adds no image and skips to the next.
		for(int i = 0; i < outTotalCards; i++)
		{
			if(currentKey >= usedTreasures.Count)
				break;

			FactionTreasureHoardTreasure currentTreasure = usedTreasures[currentKey];

			currentQty++;
			if(currentTreasure.TroopData == null)
			{
				currentKey++;
				currentQty = 0;
				continue;
			}
			string currentFileBase = currentTreasure.TroopData.FileBase;
			string path = HelperFunctions.GetTroopTextureFilePath(currentFileBase);

			effectImages.Add(new AssetBundleLink(path, currentFileBase));
			if(currentQty >= currentTreasure.CurrentQuantity)
			{
				currentKey++;
				currentQty = 0;
			}
		}
		///Reverse to look better
		effectImages.Reverse();
		EffectDisplays displays = new EffectDisplays(centerImage, effectImages.ToArray());

		// The connecting menu stays up until both the server request and the optional reveal
		// effect have finished.
		LaunchConnectingMenu(ServerLevelUpHoard(usedTreasures), "[UPGRADING]", ActionEffect != null, displays);
	}

	/// <summary>
	/// Returns a coroutine which does the actual level-up request to the server
	/// </summary>
	protected Coroutine ServerLevelUpHoard(List<FactionTreasureHoardTreasure> usedTreasures)
	{
		return GWGameState.Inst.StartCoroutine(ServerLevelUpHoardAsync(usedTreasures));
	}

	/// <summary>
	/// IEnumerator for doing the level-up request to the server asynchronously
	/// </summary>
	protected IEnumerator ServerLevelUpHoardAsync(List<FactionTreasureHoardTreasure> usedTreasures)
	{
		if(usedTreasures == null)
			yield break;

		GWLevelupTreasureHoardLoader levelUpHoardLoader = GWLevelupTreasureHoardLoader.Inst;

		IsBusy = true;

		/// Put into dict of <TroopId, qty> used
		Dictionary<int, int> cardsUsed = new Dictionary<int, int>(usedTreasures.Count);
		for(int i = 0; i < usedTreasures.Count; i++)
		{
			// TroopId is the dictionary key, so two used treasures with the same TroopId would
			// make Add throw.
			cardsUsed.Add(usedTreasures[i].TroopId, usedTreasures[i].CurrentQuantity);
		}
		// XP total and upgrade chance are sent as computed by the last UpdateCurrentPayDisplay
		// call.
		levelUpHoardLoader.SetupHoardLevelUpRequestData(GWGameState.Inst.UserData.CurrentKingdomId, cardsUsed, TargetTotalXP, TargetUpgradeChance);
		yield return levelUpHoardLoader.Load();

		IsBusy = false;
	}
	#endregion

	#region treasure count helper functions
	/// <summary>
	/// Returns the list of used treasures (ones with quantity > 0)
	/// </summary>
	protected List<FactionTreasureHoardTreasure> CurrentUsedTreasures()
	{
		List<FactionTreasureHoardTreasure> usedTreasures = new List<FactionTreasureHoardTreasure>();
		if(TreasureButtons == null || TreasureButtons.Count <= 0)
		{
			return usedTreasures;
		}

		for(int i = 0; i < TreasureButtons.Count; i++)
		{
			if(TreasureButtons[i] == null || TreasureButtons[i].CurrentQuantity <= 0)
				continue;
			usedTreasures.Add(TreasureButtons[i]);
		}
		return usedTreasures;
	}

	/// <summary>
	/// Returns the number of treasures used
	/// </summary>
	protected int GetCurrentTreasureQuantities()
	{
		return GetCurrentTreasureQuantities(CurrentUsedTreasures());
	}

	/// <summary>
	/// Returns the number of treasures used
	/// </summary>
	protected int GetCurrentTreasureQuantities(List<FactionTreasureHoardTreasure> usedTreasures)
	{
		if(usedTreasures == null)
			usedTreasures = CurrentUsedTreasures();

		int outTotalCards = 0;
		for(int i = 0; i < usedTreasures.Count; i++)
		{
			if(usedTreasures[i] == null)
				continue;
			outTotalCards += usedTreasures[i].CurrentQuantity;
		}
		return outTotalCards;
	}
	#endregion

	public override void Activate()
	{
		// Cleared before base.Activate, which may refresh data, so activation does not re-run
		// every treasure button refresh.
		ButtonRefreshRequired = false;
		base.Activate();
		
		// Controller links are set up only once, on the first activation.
		if(!ControllerLinksInitialized)
		{
			SetUpControllerLinks();
			ControllerLinksInitialized = true;
		}
	}

	#region Connecting menu action
	public struct EffectDisplays
	{
		public AssetBundleLink CenterImage;
		public AssetBundleLink[] EffectImages;

		public EffectDisplays(AssetBundleLink centerImage, AssetBundleLink[] effectImages)
		{
			CenterImage = centerImage;
			EffectImages = effectImages;
		}
	}

	public Coroutine LaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect, EffectDisplays effectDisplays)
	{
		return StartCoroutine(OnLaunchConnectingMenu(action, text, playConnectionMenuEffect, effectDisplays));
	}

	protected IEnumerator OnLaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect, EffectDisplays effectDisplays)
	{
		GWMenuSuperSystem.Inst.LaunchConnectingMenu(text, false);

		if (playConnectionMenuEffect)
		{
			StartCoroutine(PlayConnectionMenuEffect(effectDisplays));
		}
		StartCoroutine(MonitorConnectionMenuAction(action));

		// Polls once per frame until both flags are cleared by their coroutines.
		while (ConnectingMenuActionBusy || ConnectingMenuEffectPlaying)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}

		GWMenuSuperSystem.Inst.PopConnectingMenu();
	}

	protected IEnumerator MonitorConnectionMenuAction(Coroutine action)
	{
		ConnectingMenuActionBusy = true;
		yield return action;
		ConnectingMenuActionBusy = false;
	}

	protected virtual IEnumerator PlayConnectionMenuEffect(EffectDisplays effectDisplays)
	{
		ConnectingMenuEffectPlaying = true;

		if (ActionEffect != null)
		{
			BaseRevealEffect revealEffect = ActionEffectParent.InstantiateChild(ActionEffect);
			yield return revealEffect.Init(effectDisplays.CenterImage, effectDisplays.EffectImages);
			bool isComplete = false;
			// The effect reports completion through this callback; the wait below is for it before
			// the effect object is destroyed.
			revealEffect.SetData(() => { isComplete = true; });
			revealEffect.PlayRevealEffect();
			while (!isComplete)
			{
				yield return null;
			}
			Destroy(revealEffect.gameObject);
		}

		ConnectingMenuEffectPlaying = false;
	}
	#endregion
}

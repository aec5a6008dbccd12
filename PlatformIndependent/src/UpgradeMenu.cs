/*
 * Drives the upgrade screen for a single troop or hero class, chosen by InitData. Initialisation
 * stores the troop id and class data and hides the tab that does not apply. It then sets the
 * title, background and main image, refreshes every visible tab panel, and only then toggles the
 * initial tab. Troop progress is fetched lazily and cached until the game state raises
 * OnUserDataChanged, which also updates the upgrade-available icon. Input is blocked while any tab
 * panel is busy or a tutorial runs, and OnPush may start one of three tutorials.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UpgradeMenu : GWTabPanelMenu
{
    public UITexture Background;
    public UILabel Title;
    public UITexture TroopImage;
	public UITexture HeroClassImage;
	public ParticleSystem HeroClassBackgroundParticles;
	public UISprite UpgradeAvailableSprite;

	/// <summary>
	/// The values double as indices into TabButtons, so the button order must match: Upgrade 0,
	/// Orbs 1, Disenchant 2, Skills 3, ClassInfo 4.
	/// </summary>
	public enum TabTypes
	{
		None = -1,
		Upgrade = 0,
		Orbs,
		Disenchant,
		Skills,
		ClassInfo
	}

	public TabTypes InitialTab;

	public class InitData : GWMenuData
	{
		public int TroopId = -1;
		public HeroClassData ClassData;
		public TutorialMenu.TutorialStep RunTutorial = TutorialMenu.TutorialStep.Unset;

		public InitData(int troopId, TutorialMenu.TutorialStep runTutorial = TutorialMenu.TutorialStep.Unset)
		{
			TroopId = troopId;
			RunTutorial = runTutorial;
		}
		public InitData(HeroClassData classData, TutorialMenu.TutorialStep runTutorial = TutorialMenu.TutorialStep.Unset)
		{
			// Both class-based constructors set TroopId to 1 alongside the class data; the string
			// overload looks the class up in the world data by code.
			TroopId = 1;
			ClassData = classData;
			RunTutorial = runTutorial;
		}
		public InitData(string classCode, TutorialMenu.TutorialStep runTutorial = TutorialMenu.TutorialStep.Unset)
		{
			TroopId = 1;
			ClassData = GWGameState.Inst.WorldData.GetHeroClass(classCode);
			RunTutorial = runTutorial;
		}
	}

	private bool TutorialRunning = false;

    private GWUserData UserData
    {
        get { return GWGameState.Inst.UserData; }
    }

	public int TroopId { get; set; }

    private GWTroopDataProgress CachedTroop = null;
    public GWTroopDataProgress Troop
    {
		// Built on first read from TroopId and the class code, or from an empty string when there
		// is no class; RefreshData clears the cache so the next read fetches fresh progress.
		get { return this.CachedTroop ?? (this.CachedTroop = this.UserData.GetTroopProgress(TroopId, false, this.ClassData != null ? this.ClassData.Code : string.Empty)); }
    }

    public HeroClassProgress ClassProgress
    {
        // Null when no class data is set; otherwise indexes the user's class progress by the class
        // code.
        get { return this.ClassData != null ? this.UserData.ClassData[this.ClassData.Code] : null; }
    }

    public HeroClassData ClassData { get; set; }

    public bool IsHeroClass
    {
        // Read from the troop progress, not from whether ClassData is set.
        get { return this.Troop.IsHero; }
    }

    public TabTypes CurrentTabIndex
    {
        get { return this._CurrentTabIndex; }
        set { this._CurrentTabIndex = value; }
    }
    private TabTypes _CurrentTabIndex = TabTypes.None;

    /// <summary>
    /// Shares its backing field with CurrentTabIndex and converts through the enum's integer
    /// values.
    /// </summary>
    public override int ActiveTabIndex
    {
        get { return (int)this._CurrentTabIndex; }
        set { this._CurrentTabIndex = (TabTypes)value; }
    }

    public override int InitialTabIndex
    {
        get { return (int)this.InitialTab; }
        set { this.InitialTab = (TabTypes)value; }
    }

    private UpgradeMenuTabPanel CurrentPanel
    {
        get { return this.TabButtons[(int)this.CurrentTabIndex].ActivatedPanel as UpgradeMenuTabPanel; }
    }

    public override bool InputBlocked
    {
		// IsBusy is static, so a busy operation in any upgrade tab panel blocks this menu.
		get { return base.InputBlocked || UpgradeMenuTabPanel.IsBusy || this.TutorialRunning; }
    }

	private TutorialMenu.TutorialStep RunTutorial = TutorialMenu.TutorialStep.Unset;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// Paired with the unsubscribe in OnDestroy.
		GWGameState.Inst.OnUserDataChanged += this.RefreshData;
	}

	public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;

        this.InitialiseTroopId(initData);

		// Expects menuData to be an InitData; OnPush reads the stored step later.
		this.RunTutorial = initData.RunTutorial;
    }

	public override void OnPush()
	{
		// Only the three listed steps start a tutorial; any other value, including Unset, leaves
		// the menu as it is.
		switch (this.RunTutorial)
		{
			case TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeGeneral:
			{
				RunLevelUpTutorial();
				break;
			}
			case TutorialMenu.TutorialStep.UpgradeMenuTraitTroopSelectTraits:
			{
				RunTraitTutorial();
				break;
			}
			case TutorialMenu.TutorialStep.UpgradeMenuAscendTroopSelectAscension:
			{
				RunAscensionTutorial();
				break;
			}
		}
	}

	void OnDestroy()
	{
		// The handler is removed only while a game state instance still exists.
		if(GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= this.RefreshData;
		}
	}

	private void RefreshData () {
		// Clearing the cache makes the icon refresh below read new troop progress.
		this.CachedTroop = null;
		this.RefreshTroopUpgradeIcon();
	}

    public void InitialiseTroopId(InitData initData)
    {
        // Both fields must be set before IsHeroClass and Troop are read, because Troop is built
        // and cached from them.
        this.TroopId = initData.TroopId;
        this.ClassData = initData.ClassData;

        bool isHeroClass = this.IsHeroClass;
        var troopProgress = this.Troop;

        // Hero classes hide the Disenchant tab; troops hide the ClassInfo tab.
        if (isHeroClass) {
            if (this.ClassData != null) {
                GWGameState.Inst.UserData.CheckHeroClassAchievements(this.ClassData.Code);
            }

            this.TabButtons[(int)TabTypes.Disenchant].gameObject.SetActive(false);
        }
        else
        {
            this.TabButtons[(int)TabTypes.ClassInfo].gameObject.SetActive(false);
        }

		// Hero titles use the class name; troop titles use the troop name.
		this.Title.TextId(isHeroClass ? this.ClassData.Name : troopProgress.TroopData.Name);

		if (this.Panel != null) {
			// Wide screens can see the side edges of the texture
			// Using the keepAspectRatio to prevent it
			var windowSize = this.Panel.GetWindowSize();
			var ratio = windowSize.x / windowSize.y;
			// Example: a 1920 by 1080 window gives about 1.78, so the background keeps its aspect
			// from its width; 1024 by 768 gives 1.33 and uses its height.
			if (ratio >= 1.77f)
			{
				this.Background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
			}
			else
			{
				this.Background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			}
		}
		string kingdomFileBase = GetKingdomFileBase();
		HelperFunctions.SetTextureAndCalculateUVs(this.Background, HelperFunctions.GetBackgroundTextureFilePath(kingdomFileBase), kingdomFileBase);

        this.RefreshTroopUpgradeIcon();
        this.SetMainImage();


        // Only panels whose tab stays active are refreshed, and the cast expects each of them to
        // be an UpgradeMenuTabPanel.
        for (int ii = 0; ii < this.TabButtons.Count; ++ii)
        {
            if (this.TabButtons[ii].gameObject.activeSelf )
            {
                (this.TabButtons[ii].ActivatedPanel as UpgradeMenuTabPanel).RefreshData();
            }
        }

        // Only activate the toggle after we know we're going to be playing with the visibility of the tabs

        this.TabButtons[(int)this.InitialTab].Toggled = true;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (this.InputBlocked)
        {
            return true;
        }

        // A left stick click press opens help, and the event still passes on to the base menu.
        if (controllerEvent.IsPressedEvent)
        {
            if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
            {
                this.ShowHelp();
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void UpdateElements()
    {
        foreach (GWTabToggle toggle in this.TabButtons)
        {
            // Unlike the loop in InitialiseTroopId, this one also skips panels that are not
            // UpgradeMenuTabPanel.
            if (toggle.ActivatedPanel as UpgradeMenuTabPanel != null && toggle.gameObject.activeSelf)
            {
                (toggle.ActivatedPanel as UpgradeMenuTabPanel).RefreshData();
            }
        }
    }

    public void CloseUI()
    {
        MenuSystem.PopToMenu(typeof(TroopCollectionMenu));
    }

    public void LaunchStoreSouls()
    {
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
    }

    public void SetTroopCardUIDepth(TroopCard troopCard)
    {
        this.StartCoroutine(this.SetTroopCardUIDepthAsync(troopCard));
    }

    /// <summary>
    /// Waits until the end of the frame before setting the card's depth to 10.
    /// </summary>
    private IEnumerator SetTroopCardUIDepthAsync(TroopCard troopCard)
    {
        yield return new WaitForEndOfFrame();

        troopCard.SetUIDepth(10);
    }

	public string GetKingdomFileBase()
	{
		KingdomData kingdomData = null;
		if (this.IsHeroClass) {
			// Heroes take the kingdom from the class, and troops take kingdom index 0 of their
			// troop data; an empty string is returned when no kingdom is found.
			kingdomData = KingdomDataMgr.Inst.GetKingdomData(this.ClassData.KingdomId);
		} else {
			kingdomData = this.Troop.TroopData.GetKingdom(0);
		}
		return kingdomData != null ? kingdomData.FileBase : string.Empty;
	}

	public void SetMainImage()
	{
		if (this.IsHeroClass)
		{
			// The image load runs as a coroutine on the game state object rather than on this
			// menu; the particle start colour is the class's bonus gem colour at 0.3 alpha.
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(HeroClassImage, this.ClassData.Code));
			Color col = HelperFunctions.GemColorToColor(this.ClassData.BonusGemColor);
			col.a = 0.3f;
			var main = this.HeroClassBackgroundParticles.main;
			main.startColor = col;
			this.HeroClassImage.gameObject.SetActive(true);
			this.TroopImage.gameObject.SetActive(false);
		}
		else
		{
			this.HeroClassImage.gameObject.SetActive(false);
			this.TroopImage.gameObject.SetActive(true);
			this.TroopImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(this.Troop.TroopData.FileBase), true);
		}
	}

    private void RefreshTroopUpgradeIcon()
    {
        bool canAscend = this.Troop.CanAscend();
        bool canUpgradeTraits = this.Troop.CanUpgradeTraits();

        // Sprite choice: both flags true give "can_upgrade_ascend", ascension alone gives
        // "can_ascend", traits alone give "can_upgrade", and neither hides the sprite.
        bool canUpgrade = canAscend || canUpgradeTraits;

        this.UpgradeAvailableSprite.gameObject.SetActive(canUpgrade);

        if (canUpgrade)
        {
            if (canAscend && canUpgradeTraits)
            {
                this.UpgradeAvailableSprite.spriteName = "can_upgrade_ascend";
            }
            else if (canAscend)
            {
                this.UpgradeAvailableSprite.spriteName = "can_ascend";
            }
            else if (canUpgradeTraits)
            {
                this.UpgradeAvailableSprite.spriteName = "can_upgrade";
            }
        }
    }

	private void RunLevelUpTutorial()
	{
		// TutorialRunning is cleared in LevelUpTutorial_InteractionLevelUp, or when a highlighted
		// button is missing. An early return here leaves input unaffected.
		GWMenuSuperSystem superSystem = GWMenuSuperSystem.Inst;

		UpgradeMenuTabPanelUpgrade upgradeTab = this.TabButtons[0] != null ? this.TabButtons[0].ActivatedPanel as UpgradeMenuTabPanelUpgrade : null;

		if (upgradeTab == null)
		{
			return;
		}

		this.TutorialRunning = true;

		// The traits and ascension buttons stay disabled during the walkthrough and are re-enabled
		// in LevelUpTutorial_InteractionLevelUp.
		if (upgradeTab.TraitsButton != null)
		{
			upgradeTab.TraitsButton.Disabled = true;
		}

		if (upgradeTab.AscensionButton != null)
		{
			upgradeTab.AscensionButton.Disabled = true;
		}

		// This first step only explains; confirming it highlights the traits button, then the
		// ascension button, then launches the level-up interaction.
		GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeGeneral, 0, 0,
			TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Below,
			interactiveTutorial: false, onConfirm: LevelUpTutorial_HighlightTraits);
	}

	private void LevelUpTutorial_HighlightTraits()
	{
		var depositElement = (this.TabButtons[0].ActivatedPanel as UpgradeMenuTabPanelUpgrade).TraitsButton;
		if (depositElement != null)
		{
			var highlightObject = depositElement.gameObject;
			// The highlight menu is launched at the end of the frame with the captured game object
			// of the button.
			HelperFunctions.DoActionAtEndOfFrame(() => {
				GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeTraits, ref highlightObject, 100, 0,
					TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, onConfirm: this.LevelUpTutorial_HighlightAscension);
			});
		}
		else
		{
			this.TutorialRunning = false;
		}
	}

	private void LevelUpTutorial_HighlightAscension()
	{
		var depositElement = (this.TabButtons[0].ActivatedPanel as UpgradeMenuTabPanelUpgrade).AscensionButton;
		if (depositElement != null)
		{
			var highlightObject = depositElement.gameObject;
			HelperFunctions.DoActionAtEndOfFrame(() => {
				GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeAscension, ref highlightObject, 100, -100,
					TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Above, onConfirm: this.LevelUpTutorial_InteractionLevelUp);
			});
		}
		else
		{
			this.TutorialRunning = false;
		}
	}

	private void LevelUpTutorial_InteractionLevelUp()
	{
		// Input is released here, before the interactive level-up step is launched.
		this.TutorialRunning = false;

		UpgradeMenuTabPanelUpgrade upgradeTab = this.TabButtons[0].ActivatedPanel as UpgradeMenuTabPanelUpgrade;

		// The panel runs this step when one of its buttons is selected.
		upgradeTab.RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsHighestAffordableLevel;

		upgradeTab.TraitsButton.Disabled = false;
		upgradeTab.AscensionButton.Disabled = false;

		var selectionButton = upgradeTab.LevelUpButton;
		GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsLevelUp, ref selectionButton, 150, 0, true, null,
			TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Center);
	}

	private void RunTraitTutorial()
	{
		UpgradeMenuTabPanelUpgrade upgradeTab = this.TabButtons[0] != null ? this.TabButtons[0].ActivatedPanel as UpgradeMenuTabPanelUpgrade : null;

		if (upgradeTab == null)
		{
			return;
		}

		// Unlike the level-up tutorial, the trait and ascension tutorials never set
		// TutorialRunning, so input stays open.
		upgradeTab.RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsGeneral;

		var selectionButton = upgradeTab.TraitsButton;
		HelperFunctions.DoActionAtEndOfFrame(() => {
			GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopSelectTraits, ref selectionButton, 150, 0, true, null,
				TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below);
		});
	}

	private void RunAscensionTutorial()
	{
		UpgradeMenuTabPanelUpgrade upgradeTab = this.TabButtons[0] != null ? this.TabButtons[0].ActivatedPanel as UpgradeMenuTabPanelUpgrade : null;

		if (upgradeTab == null)
		{
			return;
		}

		upgradeTab.RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.UpgradeMenuAscendTroopAscensionGeneral;

		var selectionButton = upgradeTab.AscensionButton;
		HelperFunctions.DoActionAtEndOfFrame(() => {
			GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuAscendTroopSelectAscension, ref selectionButton, 150, -1500, true, null,
				TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Above);
		});
	}

    public void ShowHelp()
    {
        // Heroes use "class_upgrade" except on the Orbs tab ("orbs"); troops use "troop_upgrade"
        // unless on the Disenchant, Skills or Orbs tab, which give "troop_disenchant",
        // "troop_skills" or "orbs".
        string pageId = "troop_upgrade";

        if (this.IsHeroClass)
        {
            pageId = "class_upgrade";

            switch (this.CurrentTabIndex)
            {
                case TabTypes.Orbs:
                {
                    pageId = "orbs";
                    break;
                }
                default: break;
            }
        }
        else
        {
            switch (this.CurrentTabIndex)
            {
                case TabTypes.Disenchant:
                {
                    pageId = "troop_disenchant";
                    break;
                }
                case TabTypes.Skills:
                {
                    pageId = "troop_skills";
                    break;
                }
                case TabTypes.Orbs:
                {
                    pageId = "orbs";
                    break;
                }
                default: break;
            }
        }

        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink(pageId));
    }
}

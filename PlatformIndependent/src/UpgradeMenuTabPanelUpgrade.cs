/*
 * Builds the upgrade tab for a troop or hero class. It shows a level ring, trait icons, ascension
 * pips and buttons that open the level-up, traits, ascension and champion-level popups. Init
 * starts a background texture load and a coroutine that fills the trait icons once Troop is set.
 * RefreshData recolours everything from Troop on each call, while button visibility and the class
 * button text are set only on the first call. Each Open method passes any pending tutorial step to
 * its popup and then clears the step, so only one popup receives it.
 */
using System.Collections;

using UnityEngine;

public class UpgradeMenuTabPanelUpgrade : UpgradeMenuTabPanel {
	public UIWidget BackgroundArea;
	public UITexture[] ButtonTextures;

	public UISprite UpgradeAvailableSprite;
	public GWArcProgressBar LevelProgressBar;
	public UILabel CurrentLevel;

	public UITexture[] TraitIcons;
	public UITexture[] TraitBackgrounds;

	public UISprite[] AscensionPips;

	public GameObject NotificationLevelUp;
	public GameObject NotificationTrait;
	public GameObject NotificationAscension;

	public UILabel ClassButtonTitle;
	public UILabel ClassButtonSubtitle;
	public UILabel ClassButtonChampionLevel;

	public GWButton LevelUpButton;
	public GWButton TraitsButton;
	public GWButton AscensionButton;
	public GWButton ClassButton;

	public UpgradeMenuAscension AscensionMenuPrefab;
	public UpgradeMenuLevelUp LevelUpMenuPrefab;
	public UpgradeMenuTraits TraitMenuPrefab;
	public UpgradeMenuChampionLevel ChampionLevelMenu;

	/// <summary>
	/// Set from code rather than the inspector, handed to the next popup's InitData, and then reset
	/// to Unset.
	/// </summary>
	[HideInInspector]
	public TutorialMenu.TutorialStep RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.Unset;

	/// <summary>
	/// Flags cached by RefreshData that drive the notification badges.
	/// </summary>
	private bool CanAscend;
	private bool CanTrait;
	private bool CanLevel;

	private bool HeroClassInitialized = false;

	public override void Init(GWMenuElement parent) {
		base.Init(parent);

        // Once the background texture has loaded, the callback cuts the button textures out of it
        // relative to BackgroundArea.
        GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath("AlchemyLab"),
            null,
            null,
            false,
            false,
            new Rect(),
            delegate {
                HelperFunctions.SetTextureCutout(ButtonTextures,
                                                 BackgroundArea,
                                                 HelperFunctions.GetBackgroundTextureFilePath("AlchemyLab"),
                                                 "AlchemyLab");
            });
		
		this.UpgradeMenu.StartCoroutine(InitAfterTroop());
	}

	private IEnumerator InitAfterTroop() {
		// Waits one frame at a time until Troop is assigned. If it never is, the loop does not
		// end.
		while (Troop == null) {
			yield return null;
		}

		string masteryTextureName = string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
		string backgroundNameInAtlas = "spell_mastery_circle_small";

		string traitTextureName = string.Format("Graphics/{0}/Traits.png", GWAssetManager.ASSETS_QUALITY);

		// Indexes TraitBackgrounds and the trait code array with the same index, so both need at
		// least as many entries as TraitIcons.
		for (int i = 0; i < TraitIcons.Length; i++) {
			TraitBackgrounds[i].SetTextureName(masteryTextureName, backgroundNameInAtlas);

			string traitIconName = GWGameState.Inst.WorldData.GetTraitImageFromCode(IsHeroClass ? ClassData.Traits[i] : Troop.TroopData.Traits[i]);
			TraitIcons[i].SetTextureName(traitTextureName, traitIconName);
		}
	}

	public override void RefreshData() {
		this.CanAscend = Troop.CanAscend();
		this.CanTrait = Troop.CanUpgradeTraits();
		this.CanLevel = Troop.CanLevel();

		Color rarityColor = HelperFunctions.RarityToColor(Troop.CurrentRarity);

		this.LevelProgressBar.FillSprite.color = rarityColor;
		this.CurrentLevel.color = rarityColor;
		
		this.CurrentLevel.text = HelperFunctions.LocalizeInt(Troop.GetHeroClassLevel());

		bool IsHero = IsHeroClass;
		for (int i = 0; i < this.TraitIcons.Length; i++) {
			// Owned traits get rarity colours starting at 3. For example, TraitsOwned 2 colours
			// slots 0 and 1 with rarities 3 and 4 and leaves slot 2 grey.
			this.TraitBackgrounds[i].color = i < Troop.TraitsOwned ? HelperFunctions.RarityToColor(3 + i) : Color.grey;
		}

		if (!IsHero) {
			int currentRarityIndex = Troop.CurrentRarity;
			int maxRarityIndex = Troop.TroopData.GetRarityIndex();

			for (int i = 0; i < this.AscensionPips.Length; i++) {
				// With current rarity 2, max 4 and six pips, pips 0 to 2 are coloured, pips 3 and
				// 4 are spiky but inactive, and pip 5 uses the decoration sprite.
				this.AscensionPips[i].spriteName = i <= maxRarityIndex ? "rarity_spikey" : "hr_decoration_bottom";
				this.AscensionPips[i].color = i <= currentRarityIndex ? rarityColor : TroopCard.INACTIVE_ASCENSION_PIP_COLOR;
			}
		}

		NotificationAscension.SetActive(this.CanAscend);
		NotificationLevelUp.SetActive(this.CanLevel);
		NotificationTrait.SetActive(this.CanTrait);

		// Fill is the level divided by the max level including ascension. For example, level 10 of
		// 20 gives 0.5.
		HelperFunctions.DoActionAtEndOfFrame(() => {
			this.LevelProgressBar.FillAmountPercent = (float)Troop.GetHeroClassLevel() / (float)GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension;
		});

		// Runs on the first refresh only, so later refreshes do not update the class button's
		// subtitle or champion level.
		if (!HeroClassInitialized) {
			AscensionButton.gameObject.SetActive(!IsHero);
			ClassButton.gameObject.SetActive(IsHero);

			if (IsHero) {
				// AscensionButton is hidden for heroes, so downward navigation from these buttons
				// goes to ClassButton.
				LevelUpButton.LinkDown = ClassButton;
				TraitsButton.LinkDown = ClassButton;

				if (ClassProgress != null) {
					int maxTraits = ClassProgress.ChampionTraits.Length;
					int currentTraits = HeroClassProgress.GetNumTraitsForChampionLevel(ClassProgress.ChampionLevel);
					
					ClassButtonSubtitle.TextId("[N_TALENTS_UNLOCKED]", string.Format("{0}/{1}", currentTraits, maxTraits));
					ClassButtonChampionLevel.text = HelperFunctions.LocalizeInt(ClassProgress.ChampionLevel);
				}
			}

			HeroClassInitialized = true;
		}
	}

	public void OpenLevelUp() {
		// If the troop is not at max level, the level-up popup opens. If it is at max level but
		// below the ascension cap, one message is shown. At the cap, another message is shown.
		if (!Troop.IsMaxLevel()) {
			this.ParentTabPanelMenu.MenuSystem.PushMenu(LevelUpMenuPrefab, null, false, false, new UpgradeMenuPopup.InitData(Troop, this.UpgradeMenu, this.RunTutorialOnButtonSelect));
		} else if (Troop.GetHeroClassLevel() < GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension) {
			MessageDialog.ShowMessage(IsHeroClass ? "[TROOP_AT_MAX_LEVEL_HERO]" : "[TROOP_AT_MAX_LEVEL]", "[TROOP_AT_MAX_LEVEL_2]", "[OK]");
		} else {
			MessageDialog.ShowMessage("[LEVELLING_UP]", IsHeroClass ? "[TROOP_AT_MAX_LEVEL_HERO]" : "[TROOP_AT_MAX_LEVEL]", "[OK]");
		}
		RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.Unset;
	}

	public void OpenAscension() {
		if (IsHeroClass) {
			return;
		}
		// Rarity 5 is treated as the highest, so the ascension popup opens only below it.
		if (Troop.CurrentRarity != 5) {
			this.ParentTabPanelMenu.MenuSystem.PushMenu(AscensionMenuPrefab, null, false, false, new UpgradeMenuPopup.InitData(Troop, this.UpgradeMenu, this.RunTutorialOnButtonSelect));
		} else {
			MessageDialog.ShowMessage("[FUSE]", "[TROOP_AT_MAX_RARITY]", "[OK]");
		}
		RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.Unset;
	}

	public void OpenTraits() {
		this.ParentTabPanelMenu.MenuSystem.PushMenu(TraitMenuPrefab, null, false, false, new UpgradeMenuPopup.InitData(Troop, this.UpgradeMenu, this.RunTutorialOnButtonSelect));
		RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.Unset;
	}

	public void OpenChampionTraitsMenu() {
		if (!IsHeroClass) {
			return;
		}

		// The callback initializes the pushed champion menu with this hero class's code.
		ParentTabPanelMenu.MenuSystem.PushMenu(ChampionLevelMenu, (GWMenu menu) => {
			UpgradeMenuChampionLevel levelMenu = menu as UpgradeMenuChampionLevel;
			levelMenu.InitializeChampionMenu(ClassData.Code);
		});
	}
}

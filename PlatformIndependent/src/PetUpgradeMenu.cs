/*
 * Main screen for one owned pet. It receives the pet's progress through PetUpgradeData, loads the
 * lab backdrop, kingdom background and pet image together, and from then on redraws itself through
 * RefreshUI every time OnUserDataChanged fires. RefreshUI re-reads the pet's progress by id, sets
 * the level gauge, subtitles and notification icons, and swaps the ascension and trade buttons,
 * rewiring controller navigation between them. Level-up, ascension and bonus popups are pushed
 * with data that points back to this menu. Renaming and trading ask the server for the change
 * behind a loading screen. OnDestroy removes the event handler.
 */
using System.Collections;
using System.Collections.Generic;
using PlatformIndependent;
using UnityEngine;

public class PetUpgradeMenu : GWMenu
{
    #region Constants
    /// <summary>
    /// File base of the shared lab background, used both for the backdrop texture and for the
    /// cutouts on ButtonTextures.
    /// </summary>
    public const string BACKGROUND_FILE_BASE = "AlchemyLab";
    #endregion

    #region Inspector Variables
    public PetUpgradeMenuAscension PetAscensionMenuPrefab;
    public PetUpgradeMenuLevelUp PetLevelUpMenuPrefab;
    public PetUpgradeMenuBonus PetBonusMenuPrefab;

    public UILabel Title;
    public UILabel SubTitle;
    public UITexture PetImage;
    public UITexture Background;
    public ParticleSystem PetBackgroundParticles;
    public UIWidget ContentBackgroundArea;
    public UITexture[] ButtonTextures;
    public UILabel CurrentBonusDescription;

    public UILabel LevelSubTitle;
    public UILabel AscensionSubTitle;
    public GWArcProgressBar LevelProgressBar;
    public UISprite LevelProgressBarMaxLevel; // Visual indicator of current max level for this pet
    public UISprite LevelUpNotificationIcon;
    public UISprite AscensionNotificationIcon;

    public GWButton AscensionButton;
    public GWButton TradeButton;
    #endregion

    #region Member Variables
    #endregion

    #region Properties
    // Current card being shown
    public PetDataProgress CurrentPetDataProgress { get; protected set; }
    public PetData CurrentPetData { get; protected set; }

    /// <summary>
    /// Set only after every texture load started by InitDataAsync has finished.
    /// </summary>
    public bool IsInitialized { get; protected set; }
    #endregion

    #region Event Functions

    #endregion

    #region Public and Protected Functions

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        base.InitialiseMenuData(menuData);

        // When the data is not a PetUpgradeData, CurrentPetDataProgress keeps whatever it held
        // before.
        PetUpgradeData data = menuData as PetUpgradeData;
        if (data != null)
        {
            CurrentPetDataProgress = data.PetDataProgress;
        }

        InitData();
    }

    public Coroutine InitData()
    {
        return GWGameState.Inst.StartCoroutine(InitDataAsync());
    }

    protected IEnumerator InitDataAsync()
    {
        // With no pet to show, the menu closes itself at once.
        if (CurrentPetDataProgress == null)
        {
            CloseMenu();
            yield break;
        }

        List<Coroutine> runningCoroutines = new List<Coroutine>();

        CurrentPetData = CurrentPetDataProgress.PetData;

        // From here on any change to user data redraws this menu; OnDestroy removes the handler
        // again.
        GWGameState.Inst.OnUserDataChanged += RefreshUI;

        runningCoroutines.Add(
            GWTextureManager.Inst.LoadTexture(
                HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE),
                null,
                null,
                false,
                false,
                new Rect(),
                () =>
                {
                    // The button cutouts run only once the lab texture has loaded, because they
                    // are cut from that texture.
                    HelperFunctions.SetTextureCutout(
                        ButtonTextures,
                        ContentBackgroundArea,
                        HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE),
                        BACKGROUND_FILE_BASE);
                }));

        if (Panel != null)
        {
            Vector2 windowSize = Panel.GetWindowSize();
            float windowAspectRatio = windowSize.x / windowSize.y;

            // Example: a 1920x1080 window gives 1.78, so width drives the background's aspect; a
            // 4:3 window gives 1.33, so height drives it.
            if (windowAspectRatio >= 1.77f)
            {
                Background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            }
            else
            {
                Background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            }
        }

        List<GemColor> colors = CurrentPetData.ManaColors.GetGemColorList();
        // The particles take the pet's first mana colour at half alpha; a pet with no colours
        // leaves the prefab colour unchanged.
        if (colors.Count > 0)
        {
            Color c = HelperFunctions.GemColorToColor(colors[0]);
            c.a = 0.5f;

            var main = PetBackgroundParticles.main;
            main.startColor = c;
        }

        string kingdomFileBase = GetKingdomFileBase();

        runningCoroutines.Add(
            Background.SetTextureAndCalculateUVs(
                HelperFunctions.GetBackgroundTextureFilePath(kingdomFileBase),
                kingdomFileBase));

        string petFileBase = CurrentPetData.FileBase;

        runningCoroutines.Add(
            PetImage.SetTextureName(
                HelperFunctions.GetPetTextureFilePath(petFileBase),
                petFileBase,
                false,
                true,
                new Rect(),
                () =>
                {
                    // Fitting runs in the load callback, once the pet texture's size is known.
                    PetImage.FitInWidget(HelperFunctions.GetPetTextureFilePath(petFileBase), petFileBase);
                }));

        // The labels are filled right away, while the textures are still loading, rather than
        // after the waits below.
        RefreshUI();

        for (int i = 0; i < runningCoroutines.Count; ++i)
        {
            yield return runningCoroutines[i];
        }

        IsInitialized = true;
    }

    public void RefreshUI()
    {
        GWUserData userData = GWGameState.Inst.UserData;
        // Progress is fetched again by pet id on every refresh, so the menu shows the latest user
        // data rather than the object it was opened with.
        CurrentPetDataProgress = userData.GetPetProgress(CurrentPetData.Id);

        if (CurrentPetDataProgress == null)
        {
            return;
        }

        Color rarityColor = HelperFunctions.RarityToColor(CurrentPetDataProgress.Rarity);
        LevelProgressBar.FillSprite.color = rarityColor;
        LevelProgressBar.Value.color = rarityColor;

        LevelProgressBar.SetLabels(HelperFunctions.LocalizeInt(CurrentPetDataProgress.Level), HelperFunctions.LocalizeInt(CurrentPetDataProgress.Level));

        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            // Gauge fills to be LeveledPets / AncientPostLevel, 
            // clamped on the lower end by min(currentLevel, maxOwnableLevel)
            // using StartPercent and EndPercent to set the midpoint and to position it correctly

            // We need to re-fill this at the end of the frame because at this subscope, the
            // width of the arc is not always correct, causing issues when it should be at 100%.
            // I believe this is because nothing has set the radius when we are calling SetFill
            float maxLevel = GWGameState.Inst.EconomyModel.PetMaxLevel_WithAscension;
            float maxOwnableLevel = CurrentPetDataProgress.GetCurrentMaxLevel();
            // A current cap of zero is treated as one so that the cap marker still sits just past
            // the start of the arc.
            maxOwnableLevel = maxOwnableLevel == 0 ? 1 : maxOwnableLevel;

            LevelProgressBar.FillAmountPercent = CurrentPetDataProgress.Level / maxLevel;
            // The marker maps the cap onto the part of the arc between the start and end margins.
            // Example: a cap of 40 out of 100, with StartPercent 0.1 and EndPercent 0.1, gives 0.4
            // * 0.8 + 0.1 = 0.42.
            LevelProgressBarMaxLevel.fillAmount = Mathf.Clamp01(maxOwnableLevel / maxLevel) * (1 - LevelProgressBar.StartPercent - LevelProgressBar.EndPercent) + LevelProgressBar.StartPercent;
        });

        CurrentBonusDescription.TextId(CurrentPetDataProgress.GetBonusString());

        string levelSubTitle = "[PET_LEVEL_UP_DESCRIPTION]";
        // The absolute level limit is checked first, so a pet at the very top reads "[MAX_LEVEL]"
        // rather than asking for ascension.
        if (CurrentPetDataProgress.Level >= GWGameState.Inst.EconomyModel.PetMaxLevel_WithAscension)
        {
            levelSubTitle = "[MAX_LEVEL]";
        }
        else if (CurrentPetDataProgress.Level >= CurrentPetDataProgress.GetCurrentMaxLevel())
        {
            levelSubTitle = "[PET_MAX_LEVEL_NEED_ASCENSION]";
        }

        bool atMaxAscension = CurrentPetDataProgress.IsMaxAscension();
        LevelSubTitle.TextId(levelSubTitle);
        AscensionSubTitle.TextId(atMaxAscension ? "[PET_AT_MAX_RARITY]" : "[PET_FUSION_DESCRIPTION]");

        Title.TextId(CurrentPetData.Name);
        SubTitle.TextId(CurrentPetDataProgress.CustomName.SafeToString());

        LevelUpNotificationIcon.gameObject.SetActive(CurrentPetDataProgress.CanLevel());
        AscensionNotificationIcon.gameObject.SetActive(CurrentPetDataProgress.CanAscend());

        CheckPetLevelAchievement();

        // Enabling or disabling these buttons has to come AFTER
        // their data is refreshed, or the size of the base size
        // of the menu will be calculated wrong since the inactive
        // button will have no size whatsoever, effectively
        // getting deleted, which makes the base scrollable area
        // attempt to translate the child if it hasn't been positioned
        // correctly, because it incorrectly believes it needs to scroll.
        bool showAscensionButton = !atMaxAscension || CurrentPetDataProgress.Amount <= 1;

        AscensionButton.gameObject.SetActive(showAscensionButton);
        TradeButton.gameObject.SetActive(!showAscensionButton);

        if (showAscensionButton)
        {
            UpdateControllerLinks(TradeButton, AscensionButton);
        }
        else
        {
            UpdateControllerLinks(AscensionButton, TradeButton);
        }
    }

    /// <summary>
    /// Updates buttons on the UI to match the path for a controller, since only one of the two buttons will be active depending
    /// on the state of the pet card. This fixes that one button pointing to an inactive version of the other button.
    /// </summary>
    /// <param name="buttonLinksToChange">Button who's links need to be changed</param>
    /// <param name="newButtonLink">The new button to be linked with, which will be set active</param>
    private void UpdateControllerLinks(GWButton buttonLinksToChange, GWButton newButtonLink)
    {
        // Only neighbours that link back to the hidden button are redirected; links that point one
        // way to some other button are left alone.
        if (buttonLinksToChange.LinkUp != null && buttonLinksToChange.LinkUp.LinkDown == buttonLinksToChange)
        {
            buttonLinksToChange.LinkUp.LinkDown = newButtonLink;
        }

        if (buttonLinksToChange.LinkDown != null && buttonLinksToChange.LinkDown.LinkUp == buttonLinksToChange)
        {
            buttonLinksToChange.LinkDown.LinkUp = newButtonLink;
        }

        if (buttonLinksToChange.LinkLeft != null && buttonLinksToChange.LinkLeft.LinkRight == buttonLinksToChange)
        {
            buttonLinksToChange.LinkLeft.LinkRight = newButtonLink;
        }

        if (buttonLinksToChange.LinkRight != null && buttonLinksToChange.LinkRight.LinkLeft == buttonLinksToChange)
        {
            buttonLinksToChange.LinkRight.LinkLeft = newButtonLink;
        }

        // Moves the controller selection too, so the cursor is never left on the button that is
        // being hidden.
        if (SelectedElement == buttonLinksToChange)
        {
            SelectedElement = newButtonLink;
        }
    }

    protected void CheckPetLevelAchievement()
    {
        if (CurrentPetDataProgress == null)
        {
            return;
        }

        // The pet's current level is reported to the achievement system under id 45 after each
        // refresh.
        int upgradeLevel = CurrentPetDataProgress.Level;
        AchievementManager.UpdateAchievementStatic(
            45,
            upgradeLevel);
    }

    public void OnDestroy()
    {
        if (GWGameState.Inst != null)
        {
            GWGameState.Inst.OnUserDataChanged -= RefreshUI;
        }
    }

    public string GetKingdomFileBase()
    {
        KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(CurrentPetData.KingdomId);
        return kingdomData != null ? kingdomData.FileBase : string.Empty;
    }

    public Coroutine AscendPet()
    {
        // Returns null, and pushes nothing, when the pet is already at top rarity.
        if (CurrentPetDataProgress.Rarity != 5) // 5 is max rarity, options are 1-5
        {
            return MenuSystem.PushMenu(PetAscensionMenuPrefab, null, false, false, new PetUpgradeMenuPopup.PopupUpgradeData(CurrentPetDataProgress, this));
        }

        return null;
    }

    public Coroutine LevelUpPet()
    {
        // Below the current cap, the level-up popup opens. At the cap but below the absolute
        // maximum, a dialog says to ascend first. At the absolute maximum, nothing happens.
        if (!CurrentPetDataProgress.IsAtCurrentMaxLevel())
        {
            return MenuSystem.PushMenu(PetLevelUpMenuPrefab, null, false, false, new PetUpgradeMenuPopup.PopupUpgradeData(CurrentPetDataProgress, this));
        }

        if (!CurrentPetDataProgress.IsMaxLevel())
        {
            return MessageDialog.ShowMessage("[LEVEL_UP]", "[LEVEL_UP_PET_ASCEND_WARNING]", "[OK]");
        }

        return null;
    }

    public Coroutine BonusForPet()
    {
        PetData.EffectType effect = CurrentPetDataProgress.PetData.Effect;
        // This check depends on the enum order: only effects after NoEffect and before
        // CardLootMaxPowerCount have a bonus popup.
        if (effect == PetData.EffectType.NoEffect || effect >= PetData.EffectType.CardLootMaxPowerCount)
        {
            return null;
        }

        return MenuSystem.PushMenu(PetBonusMenuPrefab, null, false, false, new PetUpgradeMenuPopup.PopupUpgradeData(CurrentPetDataProgress, this));
    }

    public Coroutine RenamePet()
    {
        return GWGameState.Inst.StartCoroutine(RenamePetAsync());
    }

    protected IEnumerator RenamePetAsync()
    {
        bool cancelRequest = false;
        string newName = string.Empty;

        MessageDialog.LayoutData layoutData = new MessageDialog.LayoutData();
        layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
        layoutData.DefaultInputText = CurrentPetDataProgress.CustomName.SafeToString();
        // The input starts with the current custom name and takes at most 16 characters.
        layoutData.InputFieldCharacterLimit = 16;

        string renamePetMessage = LocalizationMgr.GetText("[RENAME_PET_HELP]", LocalizationMgr.GetText(CurrentPetData.Name));

        bool hasResult = false;
        yield return MessageDialog.ShowMessage("[RENAME_PET]", renamePetMessage, "[CANCEL]", "[CONFIRM]", null, layoutData,
            (int result, string text) =>
            {
                hasResult = true;
                // Only button index 1, the second button ("[CONFIRM]"), accepts the new name; any
                // other result cancels.
                if (result != 1)
                {
                    cancelRequest = true;
                    return;
                }

                newName = text.Trim();
            },
            null);

        // Polls once per frame until the dialog callback has run, because the result is only known
        // inside it.
        while (!hasResult)
        {
            yield return null;
        }

        if (cancelRequest)
        {
            yield break;
        }

        // Checks run on the trimmed name and are reported in order: length first, then forbidden
        // characters, then profanity. Each failure shows its own dialog and sends no request.
        bool nameTooShort = newName.Length < 4;
        bool invalidCharacters = newName.Contains("_")
            || newName.Contains("[")
            || newName.Contains("]");

        bool failsProfanity = ProfanityCheck.IsProfane(newName);

        if (nameTooShort)
        {
            MessageDialog.ShowMessage(
                "[NAME_ERROR]",
                "[MUST_BE_4_CHARACTERS_LONG]",
                "[OK]");

            yield break;
        }

        if (invalidCharacters)
        {
            MessageDialog.ShowMessage(
                "[NAME_ERROR]",
                "[NAME_HAS_INVALID_CHARACTERS]",
                "[OK]");

            yield break;
        }

        if (failsProfanity)
        {
            MessageDialog.ShowMessage(
                "[INVALID_NAME]",
                "[CHOSEN_NAME_IS_INVALID]",
                "[OK]");

            yield break;
        }

        Dictionary<string, object> renameParams = new Dictionary<string, object>();
        renameParams.Add("PetId", CurrentPetData.Id);
        renameParams.Add("CustomName", newName);

        // The rename is sent to the server as a "name_pet" action behind the loading screen.
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("name_pet", renameParams, null));
    }

    private void TradePetConfirm(int results)
    {
        // Result 1 is the "[YES]" button of the trade dialog.
        if (results == 1)
        {
            GWGameState.Inst.StartCoroutine(TradePetAsync());
        }
    }

    private IEnumerator TradePetAsync()
    {
        Dictionary<string, object> tradeParams = new Dictionary<string, object>();
        // The request carries the pet id and its current Amount as it stands when the request is
        // sent.
        tradeParams.Add("PetId", CurrentPetDataProgress.PetId);
        tradeParams.Add("Amount", CurrentPetDataProgress.Amount);

        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("trade_pet_for_food", tradeParams, null));

        // When the server returns a reward array, those rewards are shown along with the unlocks;
        // otherwise any unlock data is shown on its own.
        if (GWSimpleLoader.Inst.Results.SimpleRewardArray != null)
        {
            GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);
            GWMenuSuperSystem.Inst.ShowAllUnlocks(GWSimpleLoader.Inst.Results.SimpleRewardArray, false, true, null, null);
        }
        else if (GWSimpleLoader.Inst.Results.UnlockData != null && GWSimpleLoader.Inst.Results.UnlockData.Length > 0)
        {
            GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);
            GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, true, null, null);
        }
    }

    private int GetNumPetsBeforeFoodConversion()
    {
        // Adds every fusion card cost to one for the pet itself. Example: costs {2, 3, 5} give 11.
        int[] ascensionCosts = GWGameState.Inst.EconomyModel.PetFusionCost_Cards;
        int totalCost = 1;
        for (int i = 0; i < ascensionCosts.Length; ++i)
        {
            totalCost += ascensionCosts[i];
        }
        return totalCost;
    }
    #endregion

    #region GameObject Callbacks
    public void OnClickRenamePet()
    {
        RenamePet();
    }

    public void OnClickLevelPet()
    {
        LevelUpPet();
    }

    public void OnClickAscendPet()
    {
        AscendPet();
    }

    public void OnClickBonusInfoPet()
    {
        BonusForPet();
    }

    public void OnClickTradePet()
    {
        // The quantity offered in the dialog is one less than the number of copies owned.
        int amount = CurrentPetDataProgress.Amount - 1;
        string petName = LocalizationMgr.GetText(CurrentPetData.Name);

        List<GemColor> colors = CurrentPetData.ManaColors.GetGemColorList();
        // Indexes the first mana colour, so it expects the pet to have at least one.
        string typeString = HelperFunctions.ColourString(colors[0], RewardTypeHelperFunctions.GetTextFromType(RewardType.PetFood, amount, (int)colors[0], true, false), false);

        MessageDialog.ShowMessage(
            "[CONFIRM]",
            LocalizationMgr.GetText("[TRADE_PET_CONFIRM]", amount, petName, typeString),
            "[NO]",
            "[YES]",
            TradePetConfirm);
    }

    #endregion

    /// <summary>
    /// Menu data that carries the pet's progress into InitialiseMenuData.
    /// </summary>
    public class PetUpgradeData : GWMenuData
    {
        public PetDataProgress PetDataProgress;

        public PetUpgradeData(PetDataProgress petDataProgress)
        {
            this.PetDataProgress = petDataProgress;
        }
    }
}

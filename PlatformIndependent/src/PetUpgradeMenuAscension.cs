/*
 * Popup for fusing spare copies of a pet to raise its rarity, one button per ascension step.
 * InitialiseMenuData reads the fusion card costs, builds the buttons once and selects the first
 * one. RefreshData then updates each button's rarity, cost, level cap and enabled state. Clicking
 * an affordable step sets the effect and shows a confirmation, and confirming starts the ascend
 * request on the main upgrade menu behind a connecting screen, with IsBusy set while it runs.
 */
using System.Collections;
using UnityEngine;

public class PetUpgradeMenuAscension : PetUpgradeMenuPopup
{
    #region Inspector Variables
    public GWButtonScrollingList AscensionScrollingList;
    public UIDragScrollView ParentDragScrollView;
    public UpgradeMenuAscensionButton AscensionButtonPrefab;
    public UILabel TroopCardCount;
    public UIWidget BackgroundImageAreaWidget;

    /// <summary>
    /// Effects chosen by target rarity index; an index beyond the array uses the last entry.
    /// </summary>
    public ParticleEffect[] AscensionRarityEffects;
    #endregion

    #region Member Variables
    /// <summary>
    /// Created once, sized to AvailableAscensionLevels, and filled in the same order as the
    /// scrolling list.
    /// </summary>
    private UpgradeMenuAscensionButton[] AscensionButtons;
    protected int[] fusionCardCosts;
    #endregion

    #region Properties
    /// <summary>
    /// Cost held between TryAscension and its dialog callback; while it is still int.MaxValue, the
    /// affordability check can never pass.
    /// </summary>
    private int FinalUpgradeCost = int.MaxValue;

    public GWEconomyModel Economy
    {
        get { return GWGameState.Inst.EconomyModel; }
    }

    public int StartPetAscensionLevel
    {
        get
        {
            return 0;
        }
    }

    // Number of visible ascension sizes
    private int AvailableAscensionLevels
    {
        get
        {
            // Example: five fusion costs give four buttons.
            return this.fusionCardCosts.Length - 1;
        }
    }
    #endregion

    #region Event Functions

    #endregion

    #region Public and Protected Functions
    protected override void RefreshData()
    {
        base.RefreshData();

        RefreshAscensionButtons();
        TroopCardCount.TextId("[YOU_HAVE_XN]", HelperFunctions.LocalizeInt(PetProgress.Amount));
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // Read first, since both CreateAscensionButtons and RefreshAscensionButtons size their
        // loops from it.
        fusionCardCosts = Economy.PetFusionCost_Cards;

        base.InitialiseMenuData(menuData);

        CreateAscensionButtons();

        // Uses the first button, which CreateAscensionButtons stored as the initial selection.
        SelectedElement = this.InitialSelectedElement;
    }

    private void CreateAscensionButtons()
    {
        if (PetProgress == null)
        {
            Debug.LogError("Null Pet?");
            return;
        }

        int numButtons = AvailableAscensionLevels;
        if (this.AscensionButtons == null)
        {
            this.AscensionButtons = new UpgradeMenuAscensionButton[numButtons];
        }
        UpgradeMenuAscensionButton newButton;

        UITexture[] cutoutTextures = new UITexture[numButtons];

        for (int i = 0; i < numButtons; ++i)
        {
            newButton = Instantiate<UpgradeMenuAscensionButton>(AscensionButtonPrefab);
            this.AscensionScrollingList.AddNewEntry(newButton, false);
            newButton.Init(this);

            newButton.ParentDragScrollView = ParentDragScrollView;

            cutoutTextures[i] = newButton.BackgroundTexture;
            this.AscensionButtons[i] = newButton;
        }

        if (this.AscensionScrollingList.ItemSizer != null)
        {
            this.AscensionScrollingList.ItemSizer.ForceRefresh();
        }

        // Select 1st button at start
        this.InitialSelectedElement = this.AscensionButtons[0];

        // Scrolling waits until the end of the frame, so the list has been laid out before its
        // first entry is shown.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            if (this.AscensionScrollingList.ShouldMove)
            {
                this.AscensionScrollingList.ShowEntry(0);
            }
        });

        Vector3 pos = this.AscensionScrollingList.EntryParent.transform.localPosition;
        // Each button's background is cut from the shared lab texture, relative to the list's
        // position and the image area size.
        HelperFunctions.SetTextureCutout(cutoutTextures, pos, BackgroundImageAreaWidget.width, BackgroundImageAreaWidget.height,
            HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE);
    }

    private void RefreshAscensionButtons()
    {
        int numButtons = AvailableAscensionLevels;

        int startAscension = StartPetAscensionLevel + 1;
        int newAscensionLevel;
        int upgradeCost = 0;
        int greenIndex = -1;

        // start from the current rarity, and then just enable/disable the buttons as needed
        int currentAscensionLevel = PetProgress.AscensionLevel;

        int[] maxLevelPerRarity = Economy.PetMaxLevelPerRarity;

        // Maps the buttons onto the top rarities. Example: four buttons give offset 1, so levels 1
        // to 4 show rarities 2 to 5.
        int offset = 5 - AvailableAscensionLevels;

        for (int i = 0; i < numButtons; ++i)
        {
            newAscensionLevel = startAscension + i;

            //calculate how many pet cards will be consumed, if we aren't at that level
            upgradeCost = currentAscensionLevel < newAscensionLevel ? PetProgress.GetUpgradeCostForPet(newAscensionLevel) : 0;

            // Clamped so that a level past the end of the table shows the last cap listed.
            int index = Mathf.Clamp(newAscensionLevel, 0, maxLevelPerRarity.Length - 1);
            string maxLevelString = LocalizationMgr.GetText("[PET_MAX_LEVEL]", maxLevelPerRarity[index]);
            AscensionButtons[i].SetData((TroopRarity)(offset + newAscensionLevel), upgradeCost, newAscensionLevel == currentAscensionLevel,
                maxLevelString, "[PET_FUSION_DESCRIPTION]");

            if (upgradeCost > 0)
            {
                SetAscensionButtonCallback(AscensionButtons[i], newAscensionLevel);
                //the number of pet cards we already have, must be greater than the cards required
                AscensionButtons[i].Disabled = PetProgress.Amount <= upgradeCost;
            }
            else
            {
                AscensionButtons[i].Disabled = true;
            }
        }

        // Show recently unlocked ascencsion's value
        if (this.AscensionScrollingList.ShouldMove)
        {
            // greenIndex stays -1 in this method, so this scrolls to the first entry.
            this.AscensionScrollingList.ShowEntry(Mathf.Max(0, greenIndex));
        }
    }

    private void SetAscensionButtonCallback(UpgradeMenuAscensionButton btn, int rarityIndex)
    {
        // Set replaces any earlier handler, so refreshing again never stacks several ascension
        // callbacks on one button.
        EventDelegate.Set(btn.OnClick, () => { TryAscension(rarityIndex); });
    }

    private void TryAscension(int rarityIndex)
    {
        FinalUpgradeCost = PetProgress.GetUpgradeCostForPet(rarityIndex);
        string message = LocalizationMgr.GetText("[ASCENSION_CONFIRM_PET]", FinalUpgradeCost, LocalizationMgr.GetText(PetProgress.PetData.Name), HelperFunctions.LocalizeInt(PetProgress.GetMaxLevelForAscension(rarityIndex)));

        if (AscensionRarityEffects != null && AscensionRarityEffects.Length > 0)
        {
            // The rarity index starts at 1, so the first step uses effect 0.
            this.ActionEffect = AscensionRarityEffects[Mathf.Clamp(rarityIndex - 1, 0, AscensionRarityEffects.Length - 1)];
        }

        MessageDialog.ShowMessage("[FUSION]", message, "[NO]", "[YES]", (result) =>
        {
            if (result != 1)
            {
                return;
            }

            // Affordability is checked again on confirm, because the number of copies may have
            // changed while the dialog was open.
            if (this.PetProgress.Amount > this.FinalUpgradeCost)
            {
                // The request runs on the main upgrade menu; an effect plays only when one was set
                // for this rarity.
                LaunchConnectingMenu(this.MainUpgradeMenu.StartCoroutine(AscendPet(this.FinalUpgradeCost)),
                    "[FUSING]", this.ActionEffect != null);
            }
            else
            {
                SoundManager.Inst.PlayByPath(this.MenuSystem.ButtonDownSound);
            }
        });
    }

    // Request card upgrade
    private IEnumerator AscendPet(int sacrificeCount)
    {
        // IsBusy stays true until the ascend request finishes.
        IsBusy = true;

        yield return PetProgress.Ascend(sacrificeCount, OrbType.None);

        IsBusy = false;
    }
    #endregion

    #region GameObject Callbacks

    #endregion
}

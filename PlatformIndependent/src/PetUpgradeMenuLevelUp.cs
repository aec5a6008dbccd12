using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Controls the inside workings of the level up petfood menu.
/// </summary>
public class PetUpgradeMenuLevelUp : PetUpgradeMenuPopup
{
    #region Constants

    /// <summary>
    /// How many times to create buttons for the submit pet grouped buttons.
    /// </summary>
    public const int NUM_SUBMIT_PET_BUTTONS = 4;
    #endregion Constants

    #region Public Properties

    /// <summary>
    /// The prefab used for the petfood input buttons.
    /// </summary>
    public PetUpgradeLevelPetfoodButton PetFoodButtonPrefab;

    /// <summary>
    /// The level progress of the targeted pet.
    /// </summary>
    public GWArcProgressBar LevelProgress;

    /// <summary>
    /// The displayed pet viewer.
    /// </summary>
    public UITexture PetImage;

    /// <summary>
    /// The displayed pet background.
    /// </summary>
    public UITexture PetBackground;

    /// <summary>
    /// The list of pet card borders
    /// </summary>
    public UISprite[] PetCardBorders;

    /// <summary>
    /// The main sizer for the player food buttons.
    /// </summary>
    public GWSizer PlayerFoodButtonSizer;

    /// <summary>
    /// All the textures to use for the main background.
    /// </summary>
    public UITexture[] BackgroundTextures;

    /// <summary>
    /// The main background area.
    /// </summary>
    public UIWidget BackgroundArea;

    /// <summary>
    /// The group of widgets that hold all the grouped buttons.
    /// </summary>
    public UIWidget GroupedGroupHolder;
    
    /// <summary>
    /// The group of widgets that hold everything except the grouped buttons.
    /// </summary>
    public UIWidget ComplexGroupHolder;

    /// <summary>
    /// The grouped button for maximum level control.
    /// </summary>
    public PetUpgradeLevelUpButton MaxLevelButton;

    /// <summary>
    /// The grouped button for the next bonus level control.
    /// </summary>
    public PetUpgradeLevelUpButton NextBonusLevelButton;

    /// <summary>
    /// The grouped button for initialising custom control.
    /// </summary>
    public PetUpgradeLevelUpButton CustomizeButton;

    /// <summary>
    /// The button that is clicked to submit the pet for the level up.
    /// </summary>
    public GWButton SubmitButton;

    /// <summary>
    /// The locations to show the food buttons for custom submission.
    /// </summary>
    public GWMenuElement[] PetFoodUseButtonHolders;
    
    /// <summary>
    /// The current XP target of the level progression, based off currently assigned food.
    /// </summary>
    public int CurrentTargetXP { get; protected set; }
    #endregion Public Properties

    #region Protected Fields

    /// <summary>
    /// The player food buttons.
    /// </summary>
    protected PetUpgradeLevelPetfoodButton[] PetFoodPlayerButtons;
    
    /// <summary>
    /// The buttons to show when changing the number of a given petfood type.
    /// </summary>
    protected PetUpgradeLevelPetfoodButton[] PetFoodUseButtons;

    /// <summary>
    /// Whether this menu is at its xp cap.
    /// </summary>
    protected bool _isAtXPCap;
    #endregion Protected Fields

    #region Private Fields

    /// <summary>
    /// Whether to block input for this menu.
    /// </summary>
    protected bool blockInput = false;

    /// <summary>
    /// The number of food required for each level.
    /// </summary>
    protected int[] petCostRequirements;

    /// <summary>
    /// The level to display while performing an animation transition.
    /// </summary>
    protected int currentAnimationLevel;

    /// <summary>
    /// The final level of the current animation.
    /// </summary>
    protected int currentTargetLevel;

    /// <summary>
    /// The final percent of the pets current level after animating.
    /// </summary>
    protected float currentFinalPercent;

    /// <summary>
    /// Whether the level up progress this fill type is currently animating.
    /// </summary>
    protected bool fillTypeAnimating;
    
    /// <summary>
    /// The coroutine to animate the fill of this progress bar.
    /// </summary>
    protected Coroutine animatingFillCoroutine;

    /// <summary>
    /// Which petfood to display during a food animation.
    /// </summary>
    protected int[] animationDisplayFood = null;

    #endregion Private Fields

    #region Properties

    /// <summary>
    /// Gets or sets whether this menu is at its xp cap.
    /// </summary>
    public bool IsAtXPCap
    {
        get
        {
            return _isAtXPCap;
        }

        protected set
        {
            _isAtXPCap = value;
            // Setting the cap also refreshes the player food buttons, so any change to the cap
            // state turns adding food on or off at once.
            this.SetQuantityButtonsDisabled(_isAtXPCap);
        }
    }

    /// <summary>
    /// Gets whether this menu can accept input.
    /// </summary>
    public override bool InputBlocked
    {
        get
        {
            // Input stays blocked while the grouped/complex fade from OnGroupButtonClicked runs,
            // as well as in any case where the base blocks it.
            return base.InputBlocked || this.blockInput;
        }
    }
    #endregion Properties

    #region Public Methods and Co-Routines

    /// <summary>
    /// Initialises all menu data and any relevant variables.
    /// </summary>
    /// <param name="menuData">The menu data to use when initialising this menu.</param>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // always initialise the base call first.
        base.InitialiseMenuData(menuData);
        // Both holders are made active before the async setup. The complex group starts hidden at
        // alpha 0, so only the grouped buttons are visible until Customize is chosen.
        this.ComplexGroupHolder.gameObject.SetActive(true);
        this.ComplexGroupHolder.alpha = 0f;

        this.GroupedGroupHolder.gameObject.SetActive(true);
        this.GroupedGroupHolder.alpha = 1f;

        // This runs on the game state rather than on this menu, so the setup keeps going even if
        // this object is inactive. Its waits can outlive the menu.
        GWGameState.Inst.StartCoroutine(this.InitAsync());
    }

    /// <summary>
    /// Initialises the selection async.
    /// </summary>
    protected IEnumerator InitAsync()
    {
        // No pet means there is nothing to build. The buttons stay null, and the null checks in
        // the quantity helpers depend on that.
        if (this.PetProgress == null)
        {
            yield break;
        }

        this.currentAnimationLevel = this.PetProgress.Level;
        this.currentTargetLevel = this.currentAnimationLevel;
        this.petCostRequirements = GWGameState.Inst.EconomyModel.PetLevelCost_Food;

        GWUserData userData = GWGameState.Inst.UserData;

        List<Coroutine> runningCoroutines = new List<Coroutine>();
        
        // initialise background colouring
        this.SubmitButton.Disabled = true;
        string petFileBase = this.PetProgress.PetData.FileBase;
        string petFileName = HelperFunctions.GetPetTextureFilePath(petFileBase);
        runningCoroutines.Add(this.PetImage.SetTextureName(petFileName, petFileBase, false, true, default(Rect), () =>
        {
            this.PetImage.FitInWidget(petFileName, petFileBase);
        }));

        PetData.FoodType bonusFoodType = this.PetProgress.PetData.GetBonusFoodType();
        AssetBundleLink backgroundBundleLink = PetData.GetBackgroundColorName(bonusFoodType);
        runningCoroutines.Add(this.PetBackground.SetTextureName(backgroundBundleLink.FileName, backgroundBundleLink.FileBase, false, true));

        // initialise the player's food buttons
        int numFoodIcons = (int)PetData.FoodType.Count;
        this.PetFoodPlayerButtons = new PetUpgradeLevelPetfoodButton[numFoodIcons];

        GameObject playerButtonSizerGameObject = this.PlayerFoodButtonSizer.gameObject;
        PetUpgradeLevelPetfoodButton previousButton = null;
        GWMenuChild bestFoundElement = null;
        for (int i = 0; i < numFoodIcons; i++)
        {
            PetData.FoodType type = (PetData.FoodType)i;
            string petfoodName = null;
            int amount = userData.GetPetFoodColorAmount(i);

            // get the button and initialise it
            PetUpgradeLevelPetfoodButton thisButton = playerButtonSizerGameObject.InstantiateChild(this.PetFoodButtonPrefab, petfoodName);
            thisButton.Init(this);
            // A value of -1 is passed for the XP amount; player buttons show the stock the player
            // owns, not an XP value.
            runningCoroutines.Add(thisButton.InitData(type, -1, type == bonusFoodType));

            // Player buttons move one unit toward the use slots (+1). The use buttons below pass
            // -1 to send it back.
            EventDelegate.Add(thisButton.OnClick, () => this.OnFoodButtonPressed(thisButton, 1));

            // set up the controller button links
            HelperFunctions.LinkControllerButtons(this.SubmitButton, thisButton, GameController.Buttons.DPadDown);
            // The left link is made here and the right link only once the next button exists, so
            // the buttons form a two-way chain in FoodType order.
            HelperFunctions.LinkControllerButtons(thisButton, previousButton, GameController.Buttons.DPadLeft);
            
            if (previousButton != null)
            {
                previousButton.LinkRight = thisButton;
                thisButton.LinkLeft = previousButton;
            }

            previousButton = thisButton;
            this.PetFoodPlayerButtons[i] = thisButton;

            // find the best found element (default to first)
            bool foundGoodElement = bestFoundElement == null || this.PetProgress.PetData.IsFoodColorBonus(type);
            if (foundGoodElement && amount > 0)
            {
                bestFoundElement = thisButton;
            }
        }

        this.PlayerFoodButtonSizer.ForceRefresh();
        if (bestFoundElement != null)
        {
            // This re-links Submit's Down to the chosen food, overriding the link made for every
            // button in the loop, which would otherwise leave the last button.
            HelperFunctions.LinkControllerButtons(this.SubmitButton, bestFoundElement, GameController.Buttons.DPadDown);
        }

        // initialise the quantity buttons
        this.PetFoodUseButtons = new PetUpgradeLevelPetfoodButton[this.PetFoodUseButtonHolders.Length];
        previousButton = null;
        for (int i = 0; i < this.PetFoodUseButtons.Length; i++)
        {
            string petfoodName = null;
            GWMenuElement buttonHolder = this.PetFoodUseButtonHolders[i];
            PetUpgradeLevelPetfoodButton useButton = buttonHolder.gameObject.InstantiateChild(this.PetFoodButtonPrefab, petfoodName);
            useButton.Init(this);

            // set up controller links
            HelperFunctions.LinkControllerButtons(useButton, this.SubmitButton, GameController.Buttons.DPadDown);
            // The holders' editor links are turned into links to the buttons made inside them.
            // This needs the neighbouring holders to be filled first, so the holder order matters.
            if (buttonHolder.LinkUp != null)
            {
                HelperFunctions.LinkControllerButtons(useButton, buttonHolder.LinkUp.GetComponentInChildren<PetUpgradeLevelPetfoodButton>(), GameController.Buttons.DPadUp);
            }

            if (buttonHolder.LinkLeft != null)
            {
                HelperFunctions.LinkControllerButtons(useButton, buttonHolder.LinkLeft.GetComponentInChildren<PetUpgradeLevelPetfoodButton>(), GameController.Buttons.DPadLeft);
            }

            EventDelegate.Add(useButton.OnClick, () => this.OnFoodButtonPressed(useButton, -1));

            this.PetFoodUseButtons[i] = useButton;
            previousButton = useButton;
        }

        // RefreshData sets both button arrays, so it must come after both loops.
        this.RefreshData();

        // set initial alphas
        this.GroupedGroupHolder.alpha = 1f;
        this.ComplexGroupHolder.alpha = 0f;

        // Interaction is turned off at the end of the frame so that it runs after the buttons made
        // this frame have finished their own setup. Turning it off right away could be undone by
        // that setup.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            this.EnableQuantityButtonsInteraction(false);
        });

        GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), null, null, false, false, default(Rect), () =>
        {
            HelperFunctions.SetTextureCutout(this.BackgroundTextures, this.BackgroundArea, HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE);
        });

        // yield wait for all running coroutines
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }
    }

    /// <summary>
    /// Sets which quantity buttons are disabled.
    /// That is, disables all which can't be used and enables all which can be used.
    /// </summary>
    /// <param name="disabled">Whether to disable all quantity buttons.</param>
    protected void SetQuantityButtonsDisabled(bool disabled)
    {
        if (this.PetFoodPlayerButtons == null)
        {
            return;
        }

        for (int i = 0; i < this.PetFoodPlayerButtons.Length; i++)
        {
            // A button is also off when the player holds none of that food, whatever the cap
            // state.
            this.PetFoodPlayerButtons[i].Disabled = disabled || this.PetFoodPlayerButtons[i].CurrentQuantity <= 0;
        }
    }

    /// <summary>
    /// Updates the buttons for maximum and next bonus leveling.
    /// No bonus levels currently returns default.
    /// </summary>
    protected void UpdateGroupedButtonDisplays()
    {
        int currentLevel = this.PetProgress.Level;
        
        // calculate max
        int maxLevel = this.PetProgress.GetCurrentMaxLevel();
        // The max button shows the ascension text when the pet is already at its current max, and
        // is then disabled by SetGroupedButtonData.
        this.SetGroupedButtonData(this.MaxLevelButton, maxLevel, currentLevel, maxLevel == currentLevel ? "[PET_MAX_LEVEL_NEED_ASCENSION]" : "[MAXIMUM_LEVEL]", 2);

        // calculate next bonus level
        int nextBonusLevel = GWGameState.Inst.EconomyModel.PetMaxLevel_WithAscension;
        int[] bonusLevels = GWGameState.Inst.EconomyModel.PetEffect_Levels;
        if (bonusLevels != null)
        {
            for (int i = 0; i < bonusLevels.Length; i++)
            {
                // The bonus levels must be in ascending order for the first greater entry to be
                // the next one.
                if (currentLevel < bonusLevels[i])
                {
                    nextBonusLevel = bonusLevels[i];
                    break;
                }
            }
        }

        this.SetGroupedButtonData(this.NextBonusLevelButton, Mathf.Min(maxLevel, nextBonusLevel), currentLevel, nextBonusLevel == currentLevel ? "[PET_MAX_LEVEL_NEED_ASCENSION]" : "[PET_LEVEL_UP_BONUS_SUBTITLE]", 2);

        // init the customise button
        this.CustomizeButton.Init(this);
        // At max level the Customize button targets the current level and is disabled. Otherwise
        // it targets the next level.
        bool customLevelingIsMax = currentLevel == maxLevel;
        this.CustomizeButton.SetData(null, currentLevel + (customLevelingIsMax ? 0 : 1), "[CUSTOMIZE_YOUR_LEVEL]", "[HAND_FEED]");
        this.CustomizeButton.Disabled = customLevelingIsMax;
    }

    /// <summary>
    /// Sets the specific grouped button to a given level value.
    /// Disables the button when the food can't be afforded or the level is already reached.
    /// </summary>
    protected void SetGroupedButtonData(PetUpgradeLevelUpButton button, int targetLevel, int currentLevel, string subtitle, int maxColorsToDisplay = 2)
    {
        List<KeyValuePair<PetData.FoodType, int>> foodUsed = this.PetProgress.GetFoodRequiredForLevel(targetLevel, true, maxColorsToDisplay, false);

        // handle disabled state
        bool notDisabled = true;
        // A null result for an affordable set means the player can't pay. The unaffordable cost is
        // fetched anyway so the button can still show what the level would need.
        if (foodUsed == null)
        {
            notDisabled = false;
            foodUsed = this.PetProgress.GetFoodRequiredForLevel(targetLevel, false, maxColorsToDisplay, false);
        }
        
        button.Init(this);
        button.SetData(foodUsed, targetLevel, subtitle, "[LEVEL_NUMBER]");
        // The button is also disabled when the target is the current level, because there is
        // nothing to feed.
        button.Disabled = !notDisabled || currentLevel == targetLevel;
    }
    #endregion Public Methods and Co-Routines

    #region Input

    /// <summary>
    /// Handles a controller event.
    /// </summary>
    /// <param name="controllerEvent">The controller event.</param>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (this.InputBlocked)
        {
            return true;
        }
        
        if (controllerEvent.IsDPadButton && this.SelectedElement != null)
        {
            if (controllerEvent.Button == GameController.Buttons.DPadUp)
            {
                // When the selection moves up, the target's Down link is pointed back at the
                // element it came from. Pressing Down then returns the same way, and the same
                // applies to moving down.
                if (this.SelectedElement != null && this.SelectedElement.LinkUp != null)
                {
                    this.SelectedElement.LinkUp.LinkDown = this.SelectedElement;
                }
            }
            else if (controllerEvent.Button == GameController.Buttons.DPadDown)
            {
                if (this.SelectedElement != null && this.SelectedElement.LinkDown != null)
                {
                    this.SelectedElement.LinkDown.LinkUp = this.SelectedElement;
                }
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Handles the event when a food button is clicked.
    /// </summary>
    /// <param name="quantityDifference">The signed change in quantity.</param>
    public void OnFoodButtonPressed(PetUpgradeLevelPetfoodButton selectedButton, int quantityDifference)
    {
        PetData.FoodType buttonType = selectedButton.Type;
        int buttonVal = (int)buttonType;
        // A slot that is empty uses FoodType.Count as its type. Pressing one does nothing.
        if (buttonVal < 0 || buttonVal >= (int)PetData.FoodType.Count)
        {
            return;
        }

        bool increasingFood = quantityDifference >= 0;
        if (increasingFood && this.IsAtXPCap)
        {
            return; // already at cap, so don't allow this action
        }

        // From here on the amount is positive. The sign only picks the direction: adding searches
        // the use slots, removing searches the player buttons.
        quantityDifference *= increasingFood ? 1 : -1;
        PetUpgradeLevelPetfoodButton[] searchButtons = increasingFood ? this.PetFoodUseButtons : this.PetFoodPlayerButtons;
        PetUpgradeLevelPetfoodButton useButton = null;
        for (int i = 0; i < searchButtons.Length; i++)
        {
            if (searchButtons[i].Type == buttonType)
            {
                useButton = searchButtons[i];
                break;
            }
        }

        // If no use slot holds this type yet, the first empty one (type Count) is taken. If all
        // slots are full, the press is ignored.
        if (useButton == null)
        {
            // add an unused button on increasing
            if (!increasingFood)
            {
                return;
            }

            for (int i = 0; i < searchButtons.Length; i++)
            {
                if (searchButtons[i].Type == PetData.FoodType.Count)
                {
                    useButton = searchButtons[i];
                    break;
                }
            }

            // don't handle null
            if (useButton == null)
            {
                return;
            }
        }

        // display the type and quantity of the confirmation
        PetData.FoodType bonusFoodType = this.PetProgress.PetData.GetBonusFoodType();
        if (useButton.Type == PetData.FoodType.Count)
        {
            // An empty slot is given the type and its XP per unit before the amount is added.
            useButton.InitData(buttonType, this.PetProgress.PetData.GetFoodColorXPAmount(buttonType), buttonType == bonusFoodType);
        }

        useButton.IncrementQuantity(quantityDifference);
        // Every unit taken from one side is added to the other, so the total of a food type across
        // both sides stays the same.
        selectedButton.IncrementQuantity(quantityDifference * -1);
        if (!increasingFood && selectedButton.CurrentQuantity <= 0)
        {
            // when decreasing and has 0 quantity, return to the empty type
            selectedButton.InitData(PetData.FoodType.Count, -1, false);
        }

        int extraTargetXP = this.GetCurrentXPTarget();
        this.UpdateLevelDisplay(extraTargetXP);

        // handle submit button disabled state
        this.SubmitButton.Disabled = !HasUsedFoodSet();
    }

    /// <summary>
    /// Determines if the current petfood being used is valid for submission.
    /// </summary>
    public bool HasUsedFoodSet()
    {
        if (this.PetFoodUseButtons == null)
        {
            return false;
        }

        for (int i = 0; i < this.PetFoodUseButtons.Length; i++)
        {
            PetUpgradeLevelPetfoodButton useButton = this.PetFoodUseButtons[i];
            if (useButton == null || useButton.CurrentQuantity <= 0)
            {
                continue;
            }

            int buttonVal = (int)useButton.Type;
            // Slots of the empty type or an out-of-range type are not counted as food for
            // submission.
            if (buttonVal < 0 || buttonVal >= (int)PetData.FoodType.Count)
            {
                continue;
            }

            return true;
        }

        return false;
    }
    #endregion Input

    #region RefreshData

    /// <summary>
    /// Refreshes all data in the menu.
    /// </summary>
    protected override void RefreshData()
    {
        base.RefreshData();
        GWUserData userData = GWGameState.Inst.UserData;
        for (int i = 0; i < this.PetFoodPlayerButtons.Length; i++)
        {
            // The player button index is the food type index, matching the order they were made in
            // InitAsync.
            this.PetFoodPlayerButtons[i].UpdateQuantity(userData.GetPetFoodColorAmount(i));
        }

        for (int i = 0; i < this.PetFoodUseButtons.Length; i++)
        {
            // All use slots are cleared, so a refresh drops any food that had been hand-picked.
            this.PetFoodUseButtons[i].InitData(PetData.FoodType.Count, -1, false);
        }

        // The preview is reset to the pet's actual XP, with no food added.
        this.UpdateLevelDisplay(this.PetProgress.XP);
        this.UpdateGroupedButtonDisplays();
    }
    #endregion RefreshData

    #region XP

    /// <summary>
    /// Gets the targeted XP amount.
    /// </summary>
    public int GetCurrentXPTarget()
    {
        int totalCount = (int)PetData.FoodType.Count;
        int[] newFoodUsed = new int[totalCount];

        for (int i = 0; i < this.PetFoodUseButtons.Length; i++)
        {
            PetData.FoodType type = this.PetFoodUseButtons[i].Type;
            int quantity = this.PetFoodUseButtons[i].CurrentQuantity;
            if (type == PetData.FoodType.Count ||
                quantity <= 0)
            {
                continue;
            }
            
            // Each type should sit in only one slot because OnFoodButtonPressed reuses a slot that
            // already holds the type; a second slot of the same type would overwrite, not add.
            newFoodUsed[(int)type] = quantity;
        }

        return this.GetXPTarget(newFoodUsed);
    }

    /// <summary>
    /// Gets the targeted XP amount from a given food array.
    /// </summary>
    /// <param name="foodToUse">The food to use.</param>
    /// <returns>The XP the pet would have after using the food.</returns>
    public int GetXPTarget(int[] foodToUse)
    {
        int targetXP = this.PetProgress.XP;

        if (foodToUse == null)
        {
            return targetXP;
        }

        for (int i = 0; i < foodToUse.Length; i++)
        {
            PetData.FoodType type = (PetData.FoodType)i;
            int foodUseAmount = foodToUse[i];
            if (type == PetData.FoodType.Count ||
                foodUseAmount <= 0)
            {
                continue;
            }

            // For example, 5 units at 20 XP each adds 100 XP.
            int xpChange = foodUseAmount * this.PetProgress.PetData.GetFoodColorXPAmount(type);
            targetXP += xpChange;
        }

        return targetXP;
    }
    #endregion XP

    #region Animation

    /// <summary>
    /// Updates the xp progress bar to a level from a given xp amount.
    /// </summary>
    /// <param name="targetXP">The targeted xp amount.</param>
    public void UpdateLevelDisplay(int targetXP)
    {
        int maxLevel = this.PetProgress.GetCurrentMaxLevel();
        int currLevel = PetDataProgress.GetLevelFromXPAmount(targetXP, true);
        // The level is clamped to the current max so the preview never shows a level the pet
        // cannot reach yet.
        currLevel = currLevel >= maxLevel ? maxLevel : currLevel;

        // calculate xp values
        int nextXPAmount = PetDataProgress.GetXPAmountForLevel(currLevel);
        // The level before currLevel is the one being filled. Its XP threshold is the bar's lower
        // bound and the threshold of currLevel is its upper bound.
        int currFloorXP = currLevel - 1;
        int displayXP = targetXP;
        // At the max level with the XP reaching its threshold, both bounds become the same level.
        // The percent branch below then treats the bar as capped.
        if (targetXP >= nextXPAmount && currLevel >= maxLevel)
        {
            currFloorXP = currLevel;
        }

        int currXPAmount = PetDataProgress.GetXPAmountForLevel(currFloorXP);
        float levelXPPercent = 0f;
        // Equal bounds would divide by zero. That case is taken as the XP cap, which also disables
        // the food buttons through IsAtXPCap.
        if (nextXPAmount != currXPAmount)
        {
            // For example, bounds of 100 and 200 with a target of 150 give a fill of 0.5.
            levelXPPercent = ((float)(targetXP - currXPAmount) / ((float)nextXPAmount - currXPAmount));
            this.IsAtXPCap = false;
        }
        else
        {
            this.IsAtXPCap = true;
            levelXPPercent = 1;
            int ascensionCap = GWGameState.Inst.EconomyModel.PetMaxLevel_WithAscension;
            if (currFloorXP >= ascensionCap)
            {
                // hit max level, show only correct bonus
                displayXP = Mathf.Min(nextXPAmount, displayXP);
            }
        }
        
        this.AnimateToTargetXP(currFloorXP, levelXPPercent);

        // calculate labels
        string levelString = LocalizationMgr.GetText("[LEVEL_NUMBER]", currFloorXP);
        this.LevelProgress.SetLabels(levelString, string.Format("{0}/{1}", displayXP, nextXPAmount));
    }

    /// <summary>
    /// Sets the bar colour from the given level.
    /// </summary>
    /// <param name="checkLevel">The level to use when obtaining the colour for the level progress bar.</param>
    protected void SetLevelProgressToColorFromLevel(int checkLevel)
    {
        Color color = HelperFunctions.RarityToColor(this.PetProgress.GetRarityForLevel(checkLevel));
        this.LevelProgress.FillSprite.color = color;
        this.LevelProgress.Title.color = color;
        this.LevelProgress.Value.color = color;
        for (int i = 0; i < this.PetCardBorders.Length; i++)
        {
            this.PetCardBorders[i].color = color;
        }
    }

    /// <summary>
    /// Animates the bar to display an animated xp increase to or from the current level, moving logarithmically according to the base.
    /// </summary>
    protected Coroutine AnimateToTargetXP(int targetLevel, float targetFinalPercent)
    {
        this.currentTargetLevel = targetLevel;
        this.currentFinalPercent = targetFinalPercent;

        // While an animation is running, only the target fields are updated. The running loop
        // reads currentTargetLevel on every pass, so it follows the newest target without a
        // restart.
        if (this.animatingFillCoroutine == null)
        {
            this.animatingFillCoroutine = this.StartCoroutine(this.AnimateToTargetXPAsync());
        }
        
        return this.animatingFillCoroutine;
    }

    /// <summary>
    /// Animates the bar async to display an animated xp increase to or from the current level, moving logarithmically according to the base.
    /// </summary>
    /// <param name="duration">The duration to take per animation level.</param>
    protected IEnumerator AnimateToTargetXPAsync(float duration = 0.25f)
    {
        // wait until the end of frame to finish fill type and stat bar animations, so that all changes have processed and targets have been set
        yield return HelperFunctions.waitForEndOfFrame;
        // Only one fill animation may drive the bar at a time. A newer coroutine waits here until
        // the last one has finished its final fill.
        while (this.fillTypeAnimating)
        {
            yield return null;
        }

        this.fillTypeAnimating = true;
        int maxLevel = this.PetProgress.GetCurrentMaxLevel();
        while (this.currentAnimationLevel != this.currentTargetLevel)
        {
            this.SetLevelProgressToColorFromLevel(this.currentAnimationLevel);

            bool isIncrease = this.currentAnimationLevel < this.currentTargetLevel;
            int direction = isIncrease ? 1 : -1;
            // An edge is a fill of about 0 or 1. Mathf.Approximately is used because the fill is a
            // float set by tweens and may stop just short of the end.
            bool isFillPercentAtEdge = Mathf.Approximately(0f, this.LevelProgress.FillAmountPercent) || Mathf.Approximately(1f, this.LevelProgress.FillAmountPercent);
            float targetFill = isIncrease ? 1f : 0f;

            // The bar is not stepped past the max level or into it with a tween. The level is
            // moved one step and the loop ends, and the final fill below shows the end state.
            bool isMaxLevel = this.currentAnimationLevel == maxLevel || this.currentAnimationLevel + direction == maxLevel;
            if (isMaxLevel)
            {
                // just hard set the level if at max level, don't do any animations
                this.currentAnimationLevel += direction;
                break;
            }

            // The bar only needs to be filled to the far edge when it is not already resting at
            // it. A bar sitting at the edge it is heading for skips the tween and moves straight
            // to the next level.
            if (!isFillPercentAtEdge || !Mathf.Approximately(targetFill, this.LevelProgress.FillAmountPercent))
            {
                // not at the edge and thus needs to animation to the progress edge of the current level
                float currentDurationTime = duration;
                if (isFillPercentAtEdge)
                {
                    // at an edge, so shorten the duration linearly with the number of levels still to animate
                    currentDurationTime = Mathf.Lerp(duration, 0.01f, Mathf.Abs(this.currentAnimationLevel - this.currentTargetLevel) / 15f);
                }
                else
                {
                    // not at an edge, so split the duration according to the amount to fill
                    currentDurationTime = Mathf.Lerp(0.01f, duration, Mathf.Abs((isIncrease ? 1f : 0f) - this.LevelProgress.FillAmountPercent));
                }

                yield return this.LevelProgress.AnimateFill(targetFill, currentDurationTime, iTween.EaseType.linear);
            }

            // at a fill edge, so set the level to the new level and reset the fill percent to the opposite edge
            this.currentAnimationLevel += direction;
            // After a level step the bar restarts from the opposite edge: empty when rising, full
            // when falling.
            this.LevelProgress.FillAmountPercent = isIncrease ? 0f : 1f;
        }

        // This is cleared before the final tween so that a new target arriving during it starts a
        // fresh coroutine. That coroutine waits on fillTypeAnimating until this one ends.
        this.animatingFillCoroutine = null;

        // ensure the level and percentages are the final recorded ones
        this.SetLevelProgressToColorFromLevel(this.currentAnimationLevel);
        yield return this.LevelProgress.AnimateFill(this.currentFinalPercent, duration, iTween.EaseType.linear);

        this.fillTypeAnimating = false;
    }
    #endregion Animation

    #region Grouping Controls

    /// <summary>
    /// Enables or disables the interaction for the quantity buttons.
    /// </summary>
    protected void EnableQuantityButtonsInteraction(bool enable)
    {
        if (this.PetFoodPlayerButtons == null)
        {
            return;
        }

        for (int i = 0; i < this.PetFoodPlayerButtons.Length; i++)
        {
            this.PetFoodPlayerButtons[i].ChangeToInteractable(enable);
        }
    }

    /// <summary>
    /// Handles a grouped button click.
    /// </summary>
    protected void OnGroupButtonClicked(List<KeyValuePair<PetData.FoodType, int>> foodToUse, float fadeDuration = 0.5f)
    {
        HelperFunctions.FadeWidget(this.GroupedGroupHolder, this.GroupedGroupHolder.alpha, 0f, fadeDuration);
        // The complex group starts fading in halfway through the grouped fade-out. Input stays
        // blocked for twice the fade time, about 1s by default, which covers both fades.
        HelperFunctions.FadeWidget(this.ComplexGroupHolder, this.ComplexGroupHolder.alpha, 1f, fadeDuration, fadeDuration * 0.5f);

        this.blockInput = true;
        this.SelectedElement = this.SubmitButton;
        HelperFunctions.DoActionAfterDelay(() =>
        {
            this.blockInput = false;
        }, fadeDuration * 2f);

        this.EnableQuantityButtonsInteraction(true);
        
        if (foodToUse == null)
        {
            return;
        }

        foreach (KeyValuePair<PetData.FoodType, int> food in foodToUse)
        {
            // Food keys are used as indexes into the player buttons and must be valid types.
            List<EventDelegate> eventList = this.PetFoodPlayerButtons[(int)food.Key].OnClick;
            if (eventList == null)
            {
                continue;
            }
            
            // Each unit is fed through the button's own click handlers, one press at a time, so
            // the cap and slot rules in OnFoodButtonPressed apply to preset amounts too.
            for (int i = 0; i < food.Value; i++)
            {
                // execute all events each time
                for (int j = 0; j < eventList.Count; j++)
                {
                    eventList[j].Execute();
                }
            }
        }
    }
    #endregion Grouping Pet Controls

    #region Feed Pet

    /// <summary>
    /// Feeds a pet with a given list of foods.
    /// </summary>
    /// <param name="foodToUse">The food to use on this pet.</param>
    public void FeedPet(List<KeyValuePair<PetData.FoodType, int>> foodToUse)
    {
        int totalCount = (int)PetData.FoodType.Count;
        int[] petFoodForUse = new int[totalCount];
        List<string> usedFoodStrings = new List<string>();

        if (foodToUse == null)
        {
            foodToUse = new List<KeyValuePair<PetData.FoodType, int>>(0);
        }

        foreach (KeyValuePair<PetData.FoodType, int> food in foodToUse)
        {
            int typeIndex = (int)food.Key;
            if (food.Value <= 0 ||
                typeIndex < 0 || typeIndex >= totalCount)
            {
                continue;
            }
            
            // A type that appears more than once keeps only its last amount, but every entry still
            // adds a display string.
            petFoodForUse[typeIndex] = food.Value;

            string displayText = RewardTypeHelperFunctions.GetTextFromType(RewardType.PetFood, food.Value, typeIndex, true, false);
            usedFoodStrings.Add(HelperFunctions.ColourString((GemColor)typeIndex, displayText, false));
        }

        this.FeedPet(petFoodForUse, usedFoodStrings);
    }

    /// <summary>
    /// Asks for confirmation and then feeds the pet with the given food amounts.
    /// </summary>
    public void FeedPet(int[] usedFood, List<string> usedFoodStrings = null)
    {
        // check petfood methods
        if (usedFood == null)
        {
            MessageDialog.ShowMessage("[FEED_PET]", "[FEED_PET_ERROR]", "[OK]");
            return;
        }

        bool recipeHasFood = false;
        bool calculateFoodStrings = false;
        if (usedFoodStrings == null)
        {
            calculateFoodStrings = true;
            usedFoodStrings = new List<string>();
        }

        for (int i = 0; i < usedFood.Length; i++)
        {
            if (usedFood[i] <= 0)
            {
                continue;
            }

            recipeHasFood = true;

            if (calculateFoodStrings)
            {
                string displayText = RewardTypeHelperFunctions.GetTextFromType(RewardType.PetFood, usedFood[i], i, true, false);
                usedFoodStrings.Add(HelperFunctions.ColourString((GemColor)i, displayText, false));
            }
        }

        // The food strings and the amounts are checked apart, because the caller may pass strings
        // that don't match the amounts.
        if (usedFoodStrings.Count <= 0 ||
            !recipeHasFood)
        {
            MessageDialog.ShowMessage("[FEED_PET]", "[FEED_PET_ERROR]", "[OK]");
            return;
        }

        // The confirm key is picked by how many food strings there are. The pet name and level are
        // appended after them as the last format arguments.
        string confirmString = string.Format("[FEED_PET_CONFIRM_{0}]", usedFoodStrings.Count);
        string petNameText = this.PetProgress.GetPetName();
        int targetXP = this.GetXPTarget(usedFood);
        // The level preview is not clamped to the max level, unlike UpdateLevelDisplay.
        string petLevelText = HelperFunctions.LocalizeInt(PetDataProgress.GetLevelFromXPAmount(targetXP, false));

        usedFoodStrings.Add(petNameText);
        usedFoodStrings.Add(petLevelText);
        string finalConfirmText = LocalizationMgr.GetText(confirmString, usedFoodStrings.ToArray());
        
        this.animationDisplayFood = null;

        MessageDialog.ShowMessage("[FEED_PET]", finalConfirmText, "[NO_THANKS]", "[CONFIRM]", (int result) =>
        {
            if (result != 1)
            {
                return;
            }

            // The fed amounts are kept only after confirmation, so that the effect shows what was
            // actually fed. A cancel leaves this null.
            this.animationDisplayFood = usedFood;
            this.LaunchConnectingMenu(this.PetProgress.FeedPet(usedFood, targetXP, OrbType.None), "[LEVELLING_UP]", this.ActionEffect != null);
        });
    }
    #endregion Feed Pet

    #region Button Callbacks

    /// <summary>
    /// Processes a menu level up intent on pressing the submit button.
    /// </summary>
    public void OnFeedPetClicked()
    {
        int totalCount = (int)PetData.FoodType.Count;
        int[] petFoodForUse = new int[totalCount];
        List<string> usedFoodStrings = new List<string>();

        for (int i = 0; i < this.PetFoodUseButtons.Length; i++)
        {
            PetUpgradeLevelPetfoodButton useButton = this.PetFoodUseButtons[i];
            if (useButton == null || useButton.Type == PetData.FoodType.Count || useButton.CurrentQuantity <= 0)
            {
                continue;
            }

            int typeIndex = (int)useButton.Type;
            if (typeIndex < 0 || typeIndex >= petFoodForUse.Length)
            {
                continue;
            }

            // Using += joins amounts if two slots ever hold the same type.
            petFoodForUse[typeIndex] += useButton.CurrentQuantity;
            
            string displayText = RewardTypeHelperFunctions.GetTextFromType(RewardType.PetFood, useButton.CurrentQuantity, typeIndex, true, false);
            usedFoodStrings.Add(HelperFunctions.ColourString((GemColor)typeIndex, displayText, false));
        }

        this.FeedPet(petFoodForUse, usedFoodStrings);
    }

    /// <summary>
    /// Processes a menu level up intent on pressing the the level up to maximum button.
    /// </summary>
    public void OnMaxButtonClicked()
    {
        this.FeedPet(this.MaxLevelButton.ButtonFoodTypes);
    }

    /// <summary>
    /// Processes a menu level up intent on pressing the the level up to next bonus button.
    /// </summary>
    public void OnNextBonusClicked()
    {
        this.FeedPet(this.NextBonusLevelButton.ButtonFoodTypes);
    }

    /// <summary>
    /// Processes a menu level up intent on pressing the the level up to customise menu button.
    /// </summary>
    public void OnCustomizeButtonClicked()
    {
        this.OnGroupButtonClicked(this.CustomizeButton.ButtonFoodTypes);
    }
    #endregion Button Callbacks

    #region Effects

    /// <summary>
    /// Animates the feeding effect while the connecting menu is shown.
    /// </summary>
    protected override IEnumerator PlayConnectionMenuEffect()
    {
        // in case of a pet level animation, play it
        this.ConnectingMenuEffectPlaying = true;
        if (this.ActionEffect != null)
        {
            ParticleEffect traitEffect = ParticleEffect.Create(this.ActionEffect, this.ActionEffectParent, this.ActionRenderTarget, this.ActionRenderTarget.depth);
            List<KeyValuePair<PetData.FoodType, int>> usedColors = new List<KeyValuePair<PetData.FoodType, int>>();

            if (this.animationDisplayFood != null)
            {
                for (int i = 0; i < this.animationDisplayFood.Length; i++)
                {
                    if (this.animationDisplayFood[i] <= 0)
                    {
                        continue;
                    }

                    usedColors.Add(new KeyValuePair<PetData.FoodType, int>((PetData.FoodType)i, this.animationDisplayFood[i]));
                }
            }
            else
            {
                // With no stored feed, the effect falls back to the current use slots.
                for (int i = 0; i < this.PetFoodUseButtons.Length; i++)
                {
                    PetUpgradeLevelPetfoodButton useButton = this.PetFoodUseButtons[i];
                    if (useButton == null || useButton.Type == PetData.FoodType.Count || useButton.CurrentQuantity <= 0)
                    {
                        continue;
                    }

                    usedColors.Add(new KeyValuePair<PetData.FoodType, int>(useButton.Type, useButton.CurrentQuantity));
                }
            }

            // sort the traitstones into decreasing. higher values come first, and bonus colour wins on count tie
            PetData.FoodType bonusColor = this.PetProgress.PetData.GetBonusFoodType();
            usedColors.Sort((a, b) =>
            {
                // The minus sign makes the sort descending by amount, so the colour fed most is
                // placed on the first effect textures.
                int compareVal = -a.Value.CompareTo(b.Value);
                if (compareVal == 0)
                {
                    int aGradableVal = PetDataProgress.GetGradableComparisionValue(a.Key, bonusColor);
                    // Compares b to a so that on an equal amount the colour with the higher
                    // gradable value comes first, which lets the bonus colour win the tie.
                    compareVal = PetDataProgress.GetGradableComparisionValue(b.Key, bonusColor).CompareTo(aGradableVal);
                }

                return compareVal;
            });

            // set the textures to ensure correct top ordering
            UITexture[] actionEffectTraitstoneTextures = HelperFunctions.GetComponentsInDescendants<UITexture>(traitEffect);
            if (actionEffectTraitstoneTextures != null && usedColors.Count > 0)
            {
                int index = -1; // preincremented and clamped
                bool doneDuplicating = false;
                for (int i = 0; i < actionEffectTraitstoneTextures.Length; i++)
                {
                    do
                    {
                        // Steps round the sorted colours one slot at a time; the add of Count
                        // before the modulo keeps the start value of -1 from giving a negative
                        // index, so the first pass lands on slot 0.
                        index = Mathf.Clamp((index + 1 + usedColors.Count) % usedColors.Count, 0, usedColors.Count - 1);
                    }
                    while (usedColors[index].Value <= 0 && !doneDuplicating);

                    KeyValuePair<PetData.FoodType, int> currType = usedColors[index];
                    // Until every colour's count is spent, each texture uses up one unit of a
                    // colour, so a feed of 3 of one colour and 1 of another fills the first four
                    // textures as A, B, A, A. Textures after that repeat the sorted order.
                    if (currType.Value > 0 || doneDuplicating)
                    {
                        usedColors[index] = new KeyValuePair<PetData.FoodType, int>(currType.Key, currType.Value - 1);

                        // once every colour count is used up, allow the colours to repeat
                        if (!doneDuplicating)
                        {
                            bool finishedDup = true;
                            foreach (KeyValuePair<PetData.FoodType, int> colorCount in usedColors)
                            {
                                if (colorCount.Value > 0)
                                {
                                    finishedDup = false;
                                    break;
                                }
                            }

                            // Once this turns true the do-while above stops skipping spent colours
                            // and counts go negative; the values are no longer read as counts
                            // after this point.
                            doneDuplicating = finishedDup;
                        }
                    }

                    IconTextureHelper.SetTextureFromType(RewardType.PetFood, (int)usedColors[index].Key, actionEffectTraitstoneTextures[i]);
                    // Each texture is given the render target's depth so the food icons draw on
                    // the same layer as the effect.
                    actionEffectTraitstoneTextures[i].depth = this.ActionRenderTarget.depth;
                }
            }

            yield return new WaitForSeconds(this.ActionEffect.LifeTime);
        }

        // The stored feed is cleared after the effect so a later effect without a feed reads the
        // use slots instead.
        this.animationDisplayFood = null;
        this.ConnectingMenuEffectPlaying = false;
    }
    #endregion Effects
}

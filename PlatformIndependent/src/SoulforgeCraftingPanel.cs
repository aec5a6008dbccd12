/*
 * Drives the crafting panel of the soulforge. Picking a recipe runs OnRecipeSelected, which resets
 * the display, fills the target and source icons, sizes the target icon and shows or hides the
 * quantity and craft controls. It then calls UpdateCraftNumberSelection to write the amounts.
 * IncrementCraftNumber and DecrementCraftNumber cycle the craft count between 1 and ForgeLimit,
 * and each change redraws the amounts. CraftButtonPress asks the player to confirm, and a
 * confirmed craft runs CraftRecipe on the SoulforgeMenu. CraftRecipe sends the shared forge loader
 * request behind a loading screen, then RecordCraftingResult sends an analytics transaction.
 * SelectedRecipe, CurrentCraftNum and CraftIncrementAmount carry the state between all of these
 * steps.
 */
using System.Collections;
using UnityEngine;

public class SoulforgeCraftingPanel : MonoBehaviour
{
    //--=== References to UI objects ===--
    public UITexture TargetIconTexture;
    public UILabel TargetAmountLabel;
    public UITexture[] SourceIconsTexture;
    public UILabel[] SourceAmountLabels;
    public GWButton LeftSelectButton;
    public GWButton RightSelectButton;
    public UILabel SelectedAmountLabel;
    public GameObject CraftButtonGroup;
    public UILabel CraftUnavailableLabel;

    public GWButton TargetMoreInfoButton;
    public UISprite TargetMoreInfoHelpCallout;

    public UISprite CenterCircle;

    public SoulforgeMenu SoulforgeMenu;
    public SoulforgeRecipeTab ParentTab;


    public Color HasEnoughResourcesColor;
    public Color NotEnoughResourcesColor;

    //--=== Local Variables ===--
    private SoulforgeRecipe SelectedRecipe = null;
    /// <summary>
    /// Number of crafts the player has chosen. OnRecipeSelected resets it to 1, the arrow buttons
    /// keep it within 1..ForgeLimit, and CraftRecipe sends it to the forge loader as Quantity.
    /// </summary>
    private int CurrentCraftNum = 0;
    /// <summary>
    /// Units of the target made by one craft, taken from Target.Amount. The target total shown is
    /// CurrentCraftNum times this: 3 crafts of a recipe that yields 5 show "x15".
    /// </summary>
    private int CraftIncrementAmount = 0;

    /// <summary>
    /// Set while a CraftRecipe coroutine is running, so that a second confirmation cannot start
    /// another load before the first result is recorded.
    /// </summary>
    private bool CraftingRecipe;

    /// <summary>
    /// Square pixel size of the target icon. ClearCraftingDisplay restores it, and OnRecipeSelected
    /// scales it by one of the multipliers below for troop, weapon and pet targets.
    /// </summary>
    private int DEFAULT_TEXTURE_WIDTH_HEIGHT_PX = 200;
    private float WEAPON_TEXTURE_SIZE_MULTIPLIER = 0.899F;
    private float TROOP_TEXTURE_SIZE_MULTIPLIER = 0.91F;
    private float PET_TEXTURE_SIZE_MULTIPLIER = 0.9F;
    

    //--=== Unity Functions ===--
    public void Start()
    {

    }

    //--=== Local Functions ===--
    public void OnDeactivate()
    {
        // With the recipe forgotten, the next OnRecipeSelected rebuilds the display even for the
        // same recipe, because its early return compares against SelectedRecipe.
        SelectedRecipe = null;
    }

    public void ClearCraftingDisplay()
    {
        //--=== Clear the Crafting Target Image ===--
        if (TargetIconTexture)
        {
            // A drawRegion of (0,0,1,1) draws the whole texture, which undoes any cropping set for
            // the previous recipe.
            TargetIconTexture.drawRegion = new Vector4(0, 0, 1, 1);
            TargetIconTexture.gameObject.SetActive(false);
            // Restores the default size, because OnRecipeSelected shrinks the icon for troops,
            // weapons and pets.
            TargetIconTexture.height = TargetIconTexture.width = DEFAULT_TEXTURE_WIDTH_HEIGHT_PX;
        }

        //--=== Clear the Crafting Target Amount Text ===--
        if (TargetAmountLabel)
        {
            TargetAmountLabel.text = string.Empty;
        }

        if (CenterCircle)
        {
            CenterCircle.gameObject.SetActive(false);
        }

        //--=== Clear the Crafting Source Images ===--
        foreach (var tex in SourceIconsTexture)
        {
            // The source arrays are walked without null checks, so both arrays and every element
            // in them must be assigned.
            tex.drawRegion = new Vector4(0, 0, 1, 1);
            tex.gameObject.SetActive(false);
        }

        //--=== Clear the Crafting Source Amount Text ===--
        foreach (var lab in SourceAmountLabels)
        {
            lab.text = string.Empty;
        }
    }

    //--=== Callback Functions ===--
    public void OnRecipeSelected(SoulforgeRecipe recipe)
    {
        // A recipe can be crafted only when it is not sold out and has at least one forge left.
        // This flag decides which controls and which error text are shown further down.
        bool isRecipeCraftable = !recipe.SoldOut && recipe.ForgeLimit > 0;
        // Selecting the same craftable recipe again with an unchanged ForgeLimit returns early, so
        // the player's chosen count is kept. A changed limit, or a recipe that cannot be crafted,
        // forces a full rebuild.
        if (recipe.Equals(SelectedRecipe) && isRecipeCraftable && recipe.ForgeLimit == SelectedRecipe.ForgeLimit)
        {
            return;
        }

	    //clear existing values
        ClearCraftingDisplay();

        //--=== Setup Gameplay-relevant Values ===--
        SelectedRecipe = recipe;
        // Every new selection starts at one craft.
        CurrentCraftNum = 1;
        // Defaults to one unit per craft. It is replaced by Target.Amount when the recipe has a
        // target.
        CraftIncrementAmount = 1;

        if (SelectedRecipe.Target != null)
        {
            //--=== Find the corresponding Material Icon ===--
            if (TargetIconTexture != null)
            {
                bool bUseDefaultTextures = true;
                SoulforgeTextureHelper.SetSoulforgeGraphic(SelectedRecipe.Target, TargetIconTexture, SoulforgeMenu, bUseDefaultTextures);
            }

            CraftIncrementAmount = SelectedRecipe.Target.Amount;

            if (TargetMoreInfoButton)
            {
                TargetMoreInfoButton.gameObject.SetActive(true);
            }
            if (TargetMoreInfoHelpCallout)
            {
                TargetMoreInfoHelpCallout.gameObject.SetActive(true);
            }

            bool isTroop = SelectedRecipe.Target.Type == "troop";
            // Troops, weapons and pets are drawn inside the center circle; every other target type
            // hides it.
            bool showCenterCircle = isTroop ||
                                    SelectedRecipe.Target.Type == "weapon" ||
                                    SelectedRecipe.Target.Type == "pet"
                                    ;

            if (CenterCircle)
            {
                CenterCircle.gameObject.SetActive(showCenterCircle);
            }

            if (showCenterCircle && TargetIconTexture != null)
            {
                float textureMultiplier = 1.0f;
                if (isTroop)
                {
                    textureMultiplier = TROOP_TEXTURE_SIZE_MULTIPLIER;
                }
                else if (SelectedRecipe.Target.Type == "weapon")
                {
                    textureMultiplier = WEAPON_TEXTURE_SIZE_MULTIPLIER;
                }
                else if (SelectedRecipe.Target.Type == "pet")
                {
                    textureMultiplier = PET_TEXTURE_SIZE_MULTIPLIER;
                }

                // The cast truncates the result. A troop gets 200 × 0.91 = 182, a weapon 200 ×
                // 0.899 = 179.8, shown as 179, and a pet 180.
                TargetIconTexture.height = TargetIconTexture.width = (int)(DEFAULT_TEXTURE_WIDTH_HEIGHT_PX * textureMultiplier);
            }
        }

        //--=== Find all of the Source icons ===--
        if (SelectedRecipe.Source != null && SourceIconsTexture != null)
        {
            // Source entries map by index onto the icon and label slots. An entry with no matching
            // slot gets a null slot and is skipped, and a null entry leaves its slot as the clear
            // left it.
            for (int i = 0; i < SelectedRecipe.Source.Length; i++)
            {
                SimpleReward reward = SelectedRecipe.Source[i];
                
                if (reward == null)
                {
                    continue;
                }
                
                UITexture texture = i < SourceIconsTexture.Length ? SourceIconsTexture[i] : null;
                UILabel label = i < SourceAmountLabels.Length ? SourceAmountLabels[i] : null;

                if (texture != null)
                {
                   SoulforgeTextureHelper.SetSoulforgeGraphic(reward, texture, SoulforgeMenu);
                }
                if (label != null)
                {
                    // These plain amounts are overwritten by UpdateCraftNumberSelection at the end
                    // of this method, which adds colours and owned counts.
                    label.text = HelperFunctions.LocalizeInt(reward.Amount * CurrentCraftNum);
                }
            }
        }


        ///////////////////////////////////////
        //--=== Update the UI's Show/Hide states ===--
        if (LeftSelectButton && RightSelectButton && SelectedAmountLabel)
        {
            // The arrows appear only when more than one craft is allowed, because incrementing and
            // decrementing change nothing for a limit of 1.
            LeftSelectButton.gameObject.SetActive(isRecipeCraftable && SelectedRecipe.ForgeLimit > 1);
            RightSelectButton.gameObject.SetActive(isRecipeCraftable && SelectedRecipe.ForgeLimit > 1);
            SelectedAmountLabel.gameObject.SetActive(isRecipeCraftable);
        }

        if (CraftButtonGroup)
        {
            CraftButtonGroup.gameObject.SetActive(isRecipeCraftable);
        }
        if (CraftUnavailableLabel)
        {
            CraftUnavailableLabel.gameObject.SetActive(!isRecipeCraftable);

            if (!isRecipeCraftable)
            {
                // When both conditions hold, the sold-out message wins over the can't-afford
                // message.
                if (recipe.SoldOut)
                {
                    CraftUnavailableLabel.TextId("[SOULFORGE_SOLD_OUT_ERROR]");
                }
                else
                {
                    CraftUnavailableLabel.TextId("[SOULFORGE_CANT_AFFORD_CRAFT_ERROR]");
                }
            }
        }

        UpdateCraftNumberSelection();
    }


    //--=== Number Setting UI Functions ===--
    public void IncrementCraftNumber()
    {
        // Input is ignored while the arrow is hidden, which covers recipes that cannot be crafted
        // and limits of 1.
        if(RightSelectButton == null || !RightSelectButton.isActiveAndEnabled)
        {
            return ;
        }

        if (SelectedRecipe.ForgeLimit > 1)
        {
            CurrentCraftNum++;
            // Wraps past the limit back to the start. With ForgeLimit 5, pressing right at 5 gives
            // 6, and subtracting 5 gives 1.
            if (CurrentCraftNum > SelectedRecipe.ForgeLimit)
            {
                CurrentCraftNum -= SelectedRecipe.ForgeLimit;
            }

            UpdateCraftNumberSelection();
        }
    }

    public void DecrementCraftNumber()
    {
        if(LeftSelectButton == null || !LeftSelectButton.isActiveAndEnabled)
        {
            return;
        }

        if(SelectedRecipe.ForgeLimit > 1)
        {
            CurrentCraftNum--;
            // Wraps below 1 to the limit. With ForgeLimit 5, pressing left at 1 gives 0, and
            // adding 5 gives 5.
            if(CurrentCraftNum <= 0)
            {
                CurrentCraftNum += SelectedRecipe.ForgeLimit;
            }
        
            UpdateCraftNumberSelection();
        }
    }

    /// <summary>
    /// Rewrites the target total and each source label, comparing the source against what the
    /// player holds. SelectedRecipe must already be set.
    /// </summary>
    private void UpdateCraftNumberSelection()
    {
        if (TargetAmountLabel != null)
        {
            TargetAmountLabel.text = "x" + HelperFunctions.LocalizeInt(CurrentCraftNum * CraftIncrementAmount);
        }

        if (SelectedRecipe.Source != null && SourceAmountLabels != null)
        {
            for (int i = 0; i < SelectedRecipe.Source.Length; i++)
            {
                SimpleReward reward = SelectedRecipe.Source[i];
                
                if (reward == null)
                {
                    continue;
                }

                UILabel label = i < SourceAmountLabels.Length ? SourceAmountLabels[i] : null ;

                if (label != null)
                {
                    int numPlayerOwns = reward.GetNumberOfResourcePlayerAlreadyOwns();

                    int playerMultiplier = 1;
                    // Weapon sources always count once, whatever the craft count. Other sources
                    // scale by CurrentCraftNum when ForgeLimit is positive, and otherwise stay at
                    // 1.
                    if(reward.Type == "weapon")
                    {
                        //we only ever want need 1 weapon to craft... we don't bulk craft
                        playerMultiplier = 1;
                    }
                    else if(SelectedRecipe.ForgeLimit > 0)
                    {
                        playerMultiplier = (CurrentCraftNum);
                    }
                    
                    // The check uses the Amount for a single craft. With 15 owned, Amount 10 and 3
                    // crafts, this branch is taken and shows 30 in the enough colour.
                    if (numPlayerOwns >= reward.Amount)
                    {
                        label.color = HasEnoughResourcesColor;
                        label.text = HelperFunctions.LocalizeInt(reward.Amount * playerMultiplier);
                    }
                    else
                    {
                        // Requirements over 99 show only the required amount. Smaller ones show
                        // owned over required, such as "4/10".
                        if (reward.Amount > 99)
                        {
                            label.text = HelperFunctions.LocalizeInt(reward.Amount);
                        }
                        else
                        {
                            label.text = HelperFunctions.LocalizeInt(numPlayerOwns) + "/" + HelperFunctions.LocalizeInt(reward.Amount);
                        }    
                        
                        label.color = NotEnoughResourcesColor;
                    }
                    
                }
            }
        }
    }


    //--=== Crafting Functions ===--
    public void CraftButtonPress()
    {
        // Applies the same craftability rule as OnRecipeSelected, so a missing, exhausted or
        // sold-out recipe never opens the dialog.
        if(SelectedRecipe == null || SelectedRecipe.ForgeLimit == 0 || SelectedRecipe.SoldOut)
        {
            return ;
        }
        string craftingDescMessage = "[SOULFORGE_FORGE_CONFIRMATION]";

        // The confirmation text carries the total units (crafts times units per craft) and the
        // localized recipe name.
        craftingDescMessage = LocalizationMgr.GetText( "[SOULFORGE_FORGE_CONFIRMATION_SPECIFIC]", CurrentCraftNum * CraftIncrementAmount, LocalizationMgr.GetText( SelectedRecipe.Name ) );
        MessageDialog.ShowMessage("[SOULFORGE]", craftingDescMessage,
            "[NO]", "[YES]",
            delegate(int results)
            {
                // VALUE_2, from the second button, starts crafting on the menu's coroutine runner.
                // VALUE_1 hands focus back to the parent recipe tab.
                if(results == (int)MessageDialog.Results.VALUE_2 && SoulforgeMenu)
                {
                    SoulforgeMenu.StartCoroutine(CraftRecipe());
                }
                else if (results == (int) MessageDialog.Results.VALUE_1 && ParentTab)
                {
                    ParentTab.RefocusSelectedItem();
                }
            });
    }


    //--=== Sub-window Functions ===--
    public void OnClickTargetButton()
    {
        if(SelectedRecipe != null)
        {
            // Targets that support card display open a detail menu that depends on their type.
            // Every other target instead toggles a reward help popup anchored to the target icon.
            if (SelectedRecipe.Target.SupportsCardDisplay())
            {
                if (SelectedRecipe.Target.Type == "troop" || SelectedRecipe.Target.Type == "weapon")
                {
                    GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(SelectedRecipe.Target.Data, TroopInfoMenu.ButtonFlags.Inspecting, 0, false, (SelectedRecipe.Target.Type == "troop" ? TroopInfoMenu.CardStates.Troop : TroopInfoMenu.CardStates.Weapon));
                }
                else if (SelectedRecipe.Target.Type == "summons")
                {
                    int iSTindex = SelectedRecipe.Target.Data;
                    // For summons, Data is an index into pSummonTroopArray. The bounds check
                    // against its first dimension guards that index before any menu is pushed.
                    SoulforgeSummonTroopEntry[][] SummonStoneArray = SoulforgeMenu.CurrentSoulforgeData != null ? SoulforgeMenu.CurrentSoulforgeData.pSummonTroopArray : null;

                    if (SummonStoneArray != null && SummonStoneArray.GetLength(0) > iSTindex)
                    {
                        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(SoulforgeMenu.SoulforgeSummonStonesMenuPrefab);
                        // The menu just pushed is read back from the top of the stack so it can be
                        // initialised with that stone's troop list.
                        var soulforgeSummonStonesMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as SoulforgeSummonStonesMenu;
                        soulforgeSummonStonesMenu.Init( SummonStoneArray[iSTindex] );
                    }
                    else
                    {
                        MessageDialog.ShowError("[SORRY]", "[SUMMONING_STONE_MENU_ERROR_NO_DATA]", "[OK]", null, delegate (int results) { } );
                    }
                }
                else if (SelectedRecipe.Target.Type == "pet")
                {
                    GWMenuSuperSystem.Inst.LaunchPetInfoMenu(SelectedRecipe.Target.Data, PetCard.CardStyles.Pet);
                }

            }
            else
            {
                RewardTypeConverters.RewardTypeContainer typeData = RewardTypeConverters.ConvertSimpleRewardToRewardType(SelectedRecipe.Target.Type, SelectedRecipe.Target.Data);
                // A reward type of -1 means the conversion found no type, so no popup is shown.
                if (typeData.RewardType != (RewardType)(-1))
                {
                    GWMenuSuperSystem.Inst.ToggleRewardHelpPopup(typeData.RewardType, typeData.Id, TargetIconTexture.gameObject, RewardHelpPopup.PopupOrientation.Horizontal);
                }
            }
        }
    }

    /// <summary>
    /// Builds and sends a "transaction" analytics event. The products spent are each source scaled
    /// by craftAmount, and the products received come from the loader's result.
    /// </summary>
    private void RecordCraftingResult(SoulforgeRecipe recipe, int craftAmount, GWSoulforgeForgeLoader soulforgeForgeLoader)
    {      
        Port.GenericObject virtualCurrenciesLowCost = new Port.GenericObject();

        var listOfVirtualCurrencies = new System.Collections.Generic.List<Port.GenericObject>();
        var sources = recipe.Source;
        for (int c = 0; c < sources.Length; ++c)
        {
            if (sources[c] == null)
            {
                continue;
            }
            string sourceType = sources[c].Type;
            // Becomes the analytics name of the source. Gold, runes and ingots get fixed labels.
            // Troops and weapons use their ReferenceName, or fall back to the type plus Data when
            // the lookup fails. Any other type is converted, with Data appended unless it is 0.
            string releaseDateType = sourceType;
            switch (sourceType)
            {
                case "gold":
                    releaseDateType = "Gold";
                    break;
                case "rune":
                    releaseDateType = string.Format("Rune{0}", sources[c].Data.ToString());
                    break;
                case "troop":
                    GWTroopData troopData = GWGameState.Inst.WorldData.GetTroop(sources[c].Data);
                    if (troopData != null)
                        releaseDateType = troopData.ReferenceName;
                    else
                        releaseDateType += sources[c].Data.ToString();
                    break;
                case "weapon":
                    Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(sources[c].Data);
                    if (weaponData != null)
                        releaseDateType = weaponData.ReferenceName;
                    else
                        releaseDateType += sources[c].Data.ToString();
                    break;
                case "ingot":
                    releaseDateType = "Ingots" + sources[c].Data;
                    break;
                default:
                    releaseDateType = Port.GoWUtilities.ConvertSimpleRewardTypeToAnalytics(releaseDateType);
                    if (sources[c].Data != 0)
                        releaseDateType += sources[c].Data.ToString();
                    break;
            }
            // The amount spent is the Amount for one craft times craftAmount. Only a source typed
            // "Gems" is tagged PREMIUM; every other source is GRIND.
            listOfVirtualCurrencies.Add( Port.DeltaDNA.CreateVirtualCurrencyObject(releaseDateType, sources[c].Amount * craftAmount , sourceType == "Gems" ? "PREMIUM" : "GRIND"));
        }
        virtualCurrenciesLowCost.Set("virtualCurrencies", listOfVirtualCurrencies );

        // EVENT PARAMS
        Port.GenericObject primary = new Port.GenericObject();

        Port.GenericObject RecievedProducts = new Port.GenericObject();
        
        // Received products come from SimpleRewardArray when it exists, otherwise from
        // pRewardArray. With no load result, productsReceived stays an empty object.
        if( soulforgeForgeLoader != null && soulforgeForgeLoader.LoadResult != null && soulforgeForgeLoader. LoadResult.result != null)
        {
            if(soulforgeForgeLoader.LoadResult.result.SimpleRewardArray != null)
            {
                Port.GoWUtilities.GetAllProductsFromSimpleReward(soulforgeForgeLoader.LoadResult.result.SimpleRewardArray, RecievedProducts ) ;
                Port.GoWUtilities.DebugCompareProductsSimpleRewardUnlockData( RecievedProducts, soulforgeForgeLoader.LoadResult.result.pRewardArray );
            }
            else if(soulforgeForgeLoader.LoadResult.result.pRewardArray != null)
            {
                Port.GoWUtilities.GetProductsFromUnlocks( soulforgeForgeLoader.LoadResult.result.pRewardArray, RecievedProducts ) ;
            }
        }

        primary.Set("productsSpent", virtualCurrenciesLowCost);
        primary.Set("productsReceived", RecievedProducts );
        primary.Set("transactorID", "SoulForge");
        primary.Set("transactionType", "CRAFTING");
        primary.Set("transactionName", recipe.ReferenceName );
        primary.Set("transactionCount", craftAmount );
        // A random 10-character string sent with each event.
        primary.Set("uniqueTracking", Port.Utilities.GenerateRandomString(10) );

        // Additional Params
        primary.Set("soulForgeLevel", GWGameState.Inst.UserData.SoulForgeLevelForAnalytics);
        primary.Set("vipPoints", GWGameState.Inst.UserData.VIPPoints);

        Port.GoWUtilities.SendEvent("transaction", primary);

        // Send xbox troop gained events
        HelperFunctions.SendXboxTroopGainedEvents();
    }

    private IEnumerator CraftRecipe()
    {
        // Returns at once if a craft is already running, if there is no menu, or if no soulforge
        // data has been loaded, since the token comes from that data.
        if (CraftingRecipe) { yield break; }
        if (!SoulforgeMenu) { yield break; }
        if (SoulforgeMenu.CurrentSoulforgeData == null) { yield break; }

        CraftingRecipe = true;
        GWSoulforgeForgeLoader soulforgeForgeLoader = GWSoulforgeForgeLoader.Inst;
        // The loader is a shared instance, so every request field is set again before each load.
        soulforgeForgeLoader.SoulforgeMenu = SoulforgeMenu;
        soulforgeForgeLoader.SoulforgeToken = SoulforgeMenu.CurrentSoulforgeData.sSoulforgeToken;
        soulforgeForgeLoader.RecipeId = SelectedRecipe.RecipeId;
        soulforgeForgeLoader.Quantity = CurrentCraftNum;

        // Waits behind the loading screen for the forge request to finish before the result is
        // recorded.
        yield return SoulforgeMenu.DoWithLoadingScreen(soulforgeForgeLoader.Load());

        RecordCraftingResult(SelectedRecipe, CurrentCraftNum, soulforgeForgeLoader);
        // Cleared only after the event is sent, so the guard covers the whole load and record
        // sequence.
        CraftingRecipe = false;
    }
}

/*
 * Shows a troop's trait slots with the runes needed to unlock them, and runs the purchase.
 * RefreshData fills each TraitUI row from Troop. An owned slot shows its acquired marker. An
 * unowned slot shows rune buttons, built by TraitUI.CreateRunes, for the combined cost of every
 * unowned trait up to and including it. An upgrade call copies one row's consolidated runes into
 * UpgradingTraitStonesRequired, asks for confirmation and checks the user's rune counts. It then
 * runs UpgradeTraitAsync behind a connecting menu whose particle effect shows those rune icons. A
 * tutorial chain locks the controls, steps through highlight callbacks and skips the confirmation
 * dialog while it is active.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class UpgradeMenuTraits : UpgradeMenuPopup
{
    #region Variables

    /// <summary>
    /// 1-based trait slot handed to Troop.UnlockTrait; slot k is shown by Traits row k-1. Stays -1
    /// until TryUpgrade sets it.
    /// </summary>
    private int UpgradeTraitIndex = -1;
    public TraitUI[] Traits;
    public UIWidget TraitDisplayArea;
    // Prefab for the sizer display buttons
    public GWButton TraitsDisplayPrefab;
    /// <summary>
    /// Consolidated rune cost of the pending upgrade. OnConfirmUpgrade compares it with the user's
    /// stock and PlayConnectionMenuEffect draws its icons; it stays null until UpgradeTrait first
    /// accepts a slot.
    /// </summary>
    private TraitRecipe.Rune[] UpgradingTraitStonesRequired = null;

    /// <summary>
    /// RefreshData resets this to true. OnConfirmUpgrade sets it false as soon as one required rune
    /// count exceeds what the user holds.
    /// </summary>
    public bool CanUpgrade {
        get;
        set;
    }
    #endregion
    #region Init and Save/Loading
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        // The trait button backgrounds are gathered up front so that the load callback can cut all
        // of them from one background texture.
        UITexture[] traitBtnBackgroundTextures = new UITexture[Traits.Length];
        for (int index = 0; index < traitBtnBackgroundTextures.Length; index++)
        {
            traitBtnBackgroundTextures[index] = Traits[index].Background;
        }
        // The texture loads asynchronously, so the cutout, positioned relative to
        // TraitDisplayArea, is applied only in the completion callback.
        GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), null, null, false, false,new Rect(), () =>
        {
            HelperFunctions.SetTextureCutout(traitBtnBackgroundTextures,
                TraitDisplayArea,
                HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE),
                BACKGROUND_FILE_BASE,
                true);
        });
    }

    protected override void RefreshData()
    {
        base.RefreshData();
        var traits = Troop.Traits;
        // Reset on every refresh; it only becomes false again when OnConfirmUpgrade finds a
        // shortfall.
        CanUpgrade = true;

        TraitUI traitUI;
        string hexIdText;

        // Shared across rows, so each unowned row shows the cumulative cost of unlocking every
        // unowned trait up to it. Owned rows skip the AddRange and add nothing.
        List<TraitRecipe.Rune> consolidatedRunes = new List<TraitRecipe.Rune>();
        int totalTraits = Troop.GetTotalTraits();
        for (int i = 0; i < Traits.Length; i++)
        {
            traitUI = Traits[i];
            // Rows past the troop's trait count use the "none" key for their title and
            // description.
            if(i < totalTraits)
            {
                hexIdText = Troop.GetTrait(i);
            }  else
            {
                hexIdText = "none";
            }
            traitUI.Title.TextId(string.Format("[TRAIT_{0}]", hexIdText).ToUpper());
            traitUI.Description.TextId(string.Format("[TRAIT_{0}_DESC]", hexIdText).ToUpper());

            if (traits == null) // This should never happen
            {
                traitUI.Description.TextId("[ERROR_TRAITS_TABLE_MISSING_TROOP]");
                continue;
            }
            else if (Troop.TraitsOwned > i)
            {
                // Rows below TraitsOwned are already unlocked: the acquired marker replaces the
                // rune list, and their buttons are destroyed.
                traitUI.TraitAcquiredParent.SetActive(true);
                traitUI.RunesParent.gameObject.SetActive(false);
                traitUI.ClearRunes(); // nonfocusable controls get set to focus themselves, so stop that!
                continue;
            }
            else if(i < totalTraits)
            {
                // Example: with 3 traits and 1 owned, row 1 shows trait 1's runes and row 2 shows
                // the runes of traits 1 and 2 together, merged by id in CreateRunes.
                consolidatedRunes.AddRange(traits.GetRunes(i));
                traitUI.TraitAcquiredParent.SetActive(false);
                traitUI.RunesParent.gameObject.SetActive(true);
                traitUI.CreateRunes(consolidatedRunes.ToArray(), TraitsDisplayPrefab, this);
            } else
            {
                // Slots the troop does not have show neither the acquired marker nor runes.
                traitUI.TraitAcquiredParent.SetActive(false);
                traitUI.RunesParent.gameObject.SetActive(false);
            }
            
        }
    }
    #endregion
    #region Event handlers
    /// <summary>
    /// Appends a click handler that opens the traitstone regions menu for one rune id, whereas
    /// SetLaunchTraitstoneRegionMenuCallback in TraitUI replaces the existing handlers.
    /// </summary>
    private void AddTraitstoneButtonCallback(GWButton button, int runeId)
    {
        EventDelegate.Add(button.OnClick, () => {
            GWMenuSuperSystem.Inst.LaunchTraitstoneRegionsMenu(runeId);
        });
    }

    /// <summary>
    /// Consolidate the runse required for a recipe where possible
    /// </summary>
    /// <returns><see cref="List{TraitRecipe.Rune}"/>.</returns>
    /// <param name="Runes">Runes.</param>
    private static List<TraitRecipe.Rune> ConsolidateRunesRequired(TraitRecipe.Rune[] Runes)
    {
        // Merges entries with the same rune Id by summing Required, then sorts by Id. Example:
        // [A:2, B:1, A:3] gives [A:5, B:1].
        List<TraitRecipe.Rune> result = new List<TraitRecipe.Rune>();
        int foundIndex = -1;
        for (int i = 0; i < Runes.Length; i++)
        {
            foundIndex = result.FindIndex(el => el.Id == Runes[i].Id);
            if (foundIndex < 0)
            {
                // New entries are built with the Rune constructor, so later sums are added to that
                // constructed entry rather than to the input element.
                result.Add(new TraitRecipe.Rune(Runes[i]));
            } else
            {
                result[foundIndex].Required += Runes[i].Required;
            }
        }
        // Sorting by Id keeps the button order stable no matter what order the recipes list the
        // runes in.
        result.Sort((a, b)=>a.Id.CompareTo(b.Id));
        return result;
    }


    #region Controller handling

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returning true while input is blocked consumes the event without passing it to the base
        // menu.
        if (InputBlocked)
        {
            return true;
        }
        if (controllerEvent.IsPressedEvent)
        {
            // Left stick click opens help, and the event still falls through to the base handler.
            if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
            {
                ShowHelp();
            }
        }
        return base.OnControllerEvent(controllerEvent);
    }

    #endregion
    #region UpgradeTrait

    IEnumerator UpgradeTraitAsync(int upgradeTraitIndex)
    {
        // IsBusy spans the whole unlock request so the menu stays busy until RefreshData has
        // redrawn the rows with the new owned count.
        IsBusy = true;
        yield return Troop.UnlockTrait(upgradeTraitIndex);
        RefreshData();
        IsBusy = false;
    }

    /// <summary>
    /// These three entry points pass slots 1, 2 and 3, which UpgradeTrait maps to Traits rows 0, 1
    /// and 2.
    /// </summary>
    public void UpgradeEpicTrait()
    {
        UpgradeTrait(1);
    }

    public void UpgradeLegendaryTrait()
    {
        UpgradeTrait(2);
    }

    public void UpgradeMythicTrait()
    {
        UpgradeTrait(3);
    }

    void UpgradeTrait(int upgradeTraitIndex)
    {
        // Accepts only slots that are not owned yet and that the troop has. Example: owned 0 and
        // total 3 lets slot 3 through, and its cost is row 2's cumulative runes for all three
        // traits.
        if (Troop.TraitsOwned < upgradeTraitIndex && upgradeTraitIndex <= Troop.GetTotalTraits())
        {
            UpgradingTraitStonesRequired = Traits[upgradeTraitIndex-1].ConsolidatedRunes.ToArray();
            TryUpgrade(upgradeTraitIndex);
        }
    }

    private void TryUpgrade(int upgradeTraitIndex)
    {
        UpgradeTraitIndex = upgradeTraitIndex;
        // During the trait tutorial the confirmation dialog is skipped by calling the handler
        // directly with 1, the value that proceeds.
        if (RunTutorial == TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsGeneral )
        {
            OnConfirmUpgrade(1);
        }
        else
        {
            // The single-trait prompt is used only when the slot is the next one after those
            // owned; otherwise the plural prompt warns that several traits are bought at once.
            MessageDialog.ShowMessage(
                "[UPGRADE_TRAITS]",
                (Troop.TraitsOwned + 1 == UpgradeTraitIndex) ? "[ARE_YOU_SURE_PURCHASE_TRAIT]" : "[ARE_YOU_SURE_PURCHASE_TRAITS]",
                "[NO]", "[YES]",
                OnConfirmUpgrade
                );
        }
    }


    private void OnConfirmUpgrade(int result)
    {
        // Any result other than 1 cancels without touching state.
        if (result != 1)
        {
            return;
        }
        CanUpgrade = true;
        int numRuneUserHas;
        var usrDt = UserData;
        // Stops at the first rune the user has fewer of than required.
        for (int index = 0; index < UpgradingTraitStonesRequired.Length; index++)
        {
            numRuneUserHas = usrDt.GetNumRunes(UpgradingTraitStonesRequired[index].Id);
            if (numRuneUserHas < UpgradingTraitStonesRequired[index].Required)
            {
                CanUpgrade = false;
                break;
            }
        }
        if (CanUpgrade)
        {
            // The unlock coroutine runs on MainUpgradeMenu, and the connecting menu plays the
            // action effect only when one is assigned.
            LaunchConnectingMenu(MainUpgradeMenu.StartCoroutine(UpgradeTraitAsync(UpgradeTraitIndex)), "[UPGRADING]", ActionEffect != null);
        }
        else
        {
            // The trait named in the message is the one at slot UpgradeTraitIndex - 1, the top
            // trait of the pending purchase.
            MessageDialog.ShowMessage("[NOT_ENOUGH_RUNES]", LocalizationMgr.GetText("[NOT_ENOUGH_RUNES_MESSAGE]", LocalizationMgr.GetText(string.Format("[TRAIT_{0}]", Troop.GetTrait(UpgradeTraitIndex - 1).ToUpperInvariant()))), "[OK]", null);
        }
    }
    #endregion
    #endregion
    protected override IEnumerator PlayConnectionMenuEffect()
    {
        // The flag is cleared only after the effect's lifetime has elapsed.
        ConnectingMenuEffectPlaying = true;
        if (ActionEffect != null)
        {
            ParticleEffect traitEffect = ParticleEffect.Create(ActionEffect, ActionEffectParent, ActionRenderTarget, ActionRenderTarget.depth);
            UITexture[] actionEffectTraitstoneTextures = traitEffect.GetComponentsInDescendants<UITexture>();


            if (actionEffectTraitstoneTextures != null && UpgradingTraitStonesRequired != null)
            {
                // Icons are handed out starting from the last consolidated rune and walking
                // backwards.
                int idxOffset = UpgradingTraitStonesRequired.Length - 1;
                // Used to regulate the number of each icon

                List<int> usedIdxs = new List<int>();
                int requiredStonesUsed = 0;
                // Each texture takes the current rune. The do-while then steps back cyclically,
                // skipping runes that already have Required icons, until it finds one with room or
                // comes back to the rune just used. Example: with [A:2, B:1] the textures get B,
                // A, A, and every later texture repeats A.
                for (int index = 0; index < actionEffectTraitstoneTextures.Length; index++)
                {
                    IconTextureHelper.SetTextureFromType(RewardType.Rune, UpgradingTraitStonesRequired[idxOffset].Id, actionEffectTraitstoneTextures[index]);
                    actionEffectTraitstoneTextures[index].depth = ActionRenderTarget.depth;
                    usedIdxs.Add(idxOffset);
                    do
                    {
                        // Adding Length before the modulo wraps index 0 back to the last entry
                        // instead of going negative.
                        idxOffset = Mathf.Clamp((idxOffset - 1 + UpgradingTraitStonesRequired.Length) % UpgradingTraitStonesRequired.Length, 0, UpgradingTraitStonesRequired.Length - 1);
                        // Service the loop...
                        requiredStonesUsed = 0;
                        for (int usedIdxIndex = 0; usedIdxIndex < usedIdxs.Count; usedIdxIndex++)
                        {
                            if(usedIdxs[usedIdxIndex] == idxOffset)
                            {
                                requiredStonesUsed++;
                            }
                        }

                    } while ((requiredStonesUsed >= UpgradingTraitStonesRequired[idxOffset].Required) && idxOffset != usedIdxs[usedIdxs.Count - 1]);
                }
            }
            // The wait runs only when an effect was created; with no effect the flag clears at
            // once.
            yield return new WaitForSeconds(ActionEffect.LifeTime);
        }
        ConnectingMenuEffectPlaying = false;
        // The tutorial purchase ends here, after the effect, by showing the completion step and
        // clearing RunTutorial.
        if(RunTutorial == TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsGeneral)
        {
            RunTraitTutorialComplete();
            RunTutorial = TutorialMenu.TutorialStep.Unset;
        }
    }

    #region tutorial
    /// <summary>
    /// Locks every trait and rune button before the tutorial bubbles. The trait buttons are
    /// re-enabled in TraitTutorial_UnlockTrait once the cost has been shown, and all of them in
    /// RunTraitTutorialComplete when the tutorial ends.
    /// </summary>
    protected override void StartTutorial()
    {
        if(RunTutorial == TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsGeneral)
        {
            // disable all rune purchase menus, but leave one to be enabled for interactions
            for (int traitIndex = 0; traitIndex < Traits.Length; traitIndex++)
            {
                Traits[traitIndex].Button.Disabled = true;                
                if (Traits[traitIndex].RunesRequired != null)
                {
                    for(int runeIndex = 0; runeIndex < Traits[traitIndex].RunesRequired.Length; runeIndex++)
                    {
                        Traits[traitIndex].RunesRequired[runeIndex].Disabled = true;
                    }
                }
            }
            // Starts the tutorial chain: each step's callback launches the next, from description
            // highlight to cost highlight to unlock interaction.
            GWMenuSuperSystem.Inst.LaunchTutorialMenu(RunTutorial, 0f, 200f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, false, null, TraitTutorial_HighlightDescription);
        }
    }

    void TraitTutorial_HighlightDescription()
    {
        // Titles and descriptions of all rows are highlighted together in one step.
        List<GameObject> tutorialGameObjects = new List<GameObject>();
        for(int index = 0; index < Traits.Length; index++)
        {
            tutorialGameObjects.Add(Traits[index].Title.gameObject);
            tutorialGameObjects.Add(Traits[index].Description.gameObject);
        }
        GameObject[] gameObjects = tutorialGameObjects.ToArray();
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsDescription, ref gameObjects, 0f, 50f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, TraitTutorial_HighlightCost);
    }


    void TraitTutorial_HighlightCost()
    {
        List<GameObject> tutorialGameObjects = new List<GameObject>();
        for (int index = 0; index < Traits.Length; index++)
        {
            // Rows with no rune buttons, such as owned or missing traits, add nothing to the cost
            // highlight.
            if(Traits[index].RunesRequired == null)
            {
                continue;
            }
            // Disable the sizer -- cause it messes things up!
            Traits[index].RunesParent.enabled = false;
            for(int runeIndex = 0; runeIndex < Traits[index].RunesRequired.Length; runeIndex++)
            {
                tutorialGameObjects.Add(Traits[index].RunesRequired[runeIndex].gameObject);
            }
        }
        // If no row has rune buttons there is nothing to highlight, so the chain jumps straight to
        // the unlock step.
        if(tutorialGameObjects.Count > 0)
        {
            GameObject[] gameObjects = tutorialGameObjects.ToArray();
            GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsCost, ref gameObjects, 0f, -300f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Below, TraitTutorial_UnlockTrait);
        }
        else
        {
            TraitTutorial_UnlockTrait();
        }
    }


    void TraitTutorial_UnlockTrait()
    {
        // A troop that already owns a trait cannot do the purchase step, so the tutorial finishes
        // here.
        if (Troop.TraitsOwned >= 1)
        {
            RunTraitTutorialComplete();
            RunTutorial = TutorialMenu.TutorialStep.Unset;
        }
        else
        {
            for (int index = 0; index < Traits.Length; index++)
            {
                // Re-enables the sizers that TraitTutorial_HighlightCost turned off before the
                // buttons become usable.
                Traits[index].RunesParent.enabled = true;
                Traits[index].Button.Disabled = false;
            }
            // Directs the player to the first row's button, whose upgrade then goes through
            // TryUpgrade's no-dialog tutorial path.
            GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopUpgradeTrait, ref Traits[0].Button);
        }
    }


    void RunTraitTutorialComplete()
    {
        // Shows the completion step and unlocks every trait and rune button that StartTutorial
        // disabled.
        GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopComplete, 0f, 100f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Below, false);
        for (int index = 0; index < Traits.Length; index++)
        {
            Traits[index].Button.Disabled = false;
            if (Traits[index].RunesRequired != null)
            {
                for (int runeIndex = 0; runeIndex < Traits[index].RunesRequired.Length; runeIndex++)
                {
                    Traits[index].RunesRequired[runeIndex].Disabled = false;
                }
            }
        }
    }
    #endregion
    public void ShowHelp()
    {
        // Opens the external help page for troop traits in a web view.
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("troop_traits"));
    }
    #region helper classes

    [System.Serializable]
    public class TraitUI
    {
        /// <summary>
        /// One row of the traits menu, set up in the inspector. At runtime it keeps the row's
        /// consolidated rune cost and the rune buttons that CreateRunes builds under RunesParent.
        /// </summary>
        public GameObject Parent;
        public GWButton Button;
        public UITexture Background;
        public UILabel Title;
        public UILabel Description;
        public GWSizer RunesParent;
        public GameObject TraitAcquiredParent;
        // Logic
        [HideInInspector]
        public List<TraitRecipe.Rune> ConsolidatedRunes = new List<TraitRecipe.Rune>();
        [HideInInspector]
        public GWButton[] RunesRequired;

        /// <summary>
        /// NGUI colour codes wrapped around the owned count, chosen by whether the user holds
        /// enough of that rune.
        /// </summary>
        private const string ENOUGH_RUNES_HEX_COLOUR = "29DF58FF";
        private const string INSUFFICIENT_RUNES_HEX_COLOUR = "A7A7A7FF";
        public void CreateRunes(TraitRecipe.Rune[] Runes, GWButton runeDisplayPrefab, UpgradeMenuTraits parentMenu)
        {
            bool callSizerForceRefresh = false;
            // The cost is kept on the row so that UpgradeTrait can read it later without
            // rebuilding it.
            ConsolidatedRunes = ConsolidateRunesRequired(Runes);
            GWButtonCurrencyDisplay currencyDisplay;
            GWButton newButton;
            GWButton prevRune = null;
            if (ConsolidatedRunes.Count <= 0) // shouldn't ever happen
            {
                Debug.LogWarning("No runes required?");
                ClearRunes();
                callSizerForceRefresh = true;
                return;
            }
            // Existing buttons are reused when the count matches; otherwise they are destroyed and
            // the array reallocated, and the sizer is told to refresh.
            if (RunesRequired == null || RunesRequired.Length != ConsolidatedRunes.Count)
            {
                ClearRunes();
                callSizerForceRefresh = true;
                RunesRequired = new GWButton[ConsolidatedRunes.Count];
            }
            var usrDt = parentMenu.UserData;
            {
                int numRuneUserHas;
                for (int index = 0; index < RunesRequired.Length; index++)
                {
                    // NOTE: Instantiating will increment the focus id. We need to set these all to not focusable afterwards (in the menu!)
                    newButton = RunesRequired[index] == null ? Instantiate(runeDisplayPrefab, RunesParent.transform) : RunesRequired[index];
                    // Reused buttons are initialised again as well, so every button gets its
                    // current count, icon and click handler.
                    newButton.Init(parentMenu);
                    newButton.transform.localScale = Vector3.one;
                    currencyDisplay = newButton.GetComponent<GWButtonCurrencyDisplay>();
                    if (currencyDisplay == null)
                    {
                        Debug.LogError("No GWButtonCurrencyComponent on the rune display prefab! This is required");
                        Destroy(newButton.gameObject);
                        continue;
                    }
                    numRuneUserHas = usrDt.GetNumRunes(ConsolidatedRunes[index].Id);
                    IconTextureHelper.SetTextureFromType(RewardType.Rune, ConsolidatedRunes[index].Id, currencyDisplay.Icon);
                    // Label reads as owned/required, with only the owned part coloured. Example:
                    // holding 3 of 5 shows 3 in the insufficient colour, then /5.
                    currencyDisplay.Label.text = string.Format("[{0}]{1}[-]/{2}", (numRuneUserHas >= ConsolidatedRunes[index].Required) ? ENOUGH_RUNES_HEX_COLOUR : INSUFFICIENT_RUNES_HEX_COLOUR, HelperFunctions.LocalizeInt(numRuneUserHas), HelperFunctions.LocalizeInt(ConsolidatedRunes[index].Required));
                    SetLaunchTraitstoneRegionMenuCallback(newButton, ConsolidatedRunes[index].Id);
                    // Rune buttons share the row button's left and right neighbours, so sideways
                    // navigation leaves the row from any of them.
                    newButton.LinkRight = Button.LinkRight;
                    newButton.LinkLeft = Button.LinkLeft;



                    // Buttons are chained vertically in Id order.
                    if (prevRune != null)
                    {
                        prevRune.LinkDown = newButton;
                        newButton.LinkUp = prevRune;
                    }
                    RunesRequired[index] = newButton;
                    prevRune = newButton;
                }
            }
            // Link up the last trait button to the first button
            if (prevRune != null)
            {
                // Closes the loop: the last rune links down to the row button, which links down to
                // the first rune, so vertical navigation cycles through the row.
                prevRune.LinkDown = Button;
                Button.LinkUp = prevRune;
            }
            if(RunesRequired != null && RunesRequired.Length > 0 && RunesRequired[0] != null)
            {
                Button.LinkDown = RunesRequired[0];
                RunesRequired[0].LinkUp = Button;
            }
            if(callSizerForceRefresh)
            {
                // The sizer refresh is deferred to the end of the frame so that newly created or
                // destroyed children are in place first.
                HelperFunctions.DoActionAtEndOfFrame(() => RunesParent.ForceRefresh());
            }
        }

        public void ClearRunes()
        {
            // A null array means nothing was built, or it was already cleared.
            if (RunesRequired == null)
            {
                return;
            }
            for (int index = 0; index < RunesRequired.Length; index++)
            {
                Destroy(RunesRequired[index].gameObject);
                RunesRequired[index] = null;
            }
            // Nulling the array makes the next CreateRunes allocate and instantiate fresh buttons.
            RunesParent.ClearSizingList();
            RunesRequired = null;
        }

        void SetLaunchTraitstoneRegionMenuCallback(GWButton btn, int traitstoneID)
        {
            // Set replaces earlier click handlers, so a reused button opens the regions menu only
            // for its current rune.
            EventDelegate.Set(btn.OnClick, () => { GWMenuSuperSystem.Inst.LaunchTraitstoneRegionsMenu(traitstoneID); });
        }
    }


    #endregion

}

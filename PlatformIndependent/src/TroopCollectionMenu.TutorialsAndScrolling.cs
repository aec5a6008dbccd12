/*
 * Drives the troop collection menu's scripted tutorials and its grid navigation. Each tutorial is
 * a coroutine that waits for scrolling, busy state or stacked menus to settle, launches a step
 * through GWMenuSuperSystem, and polls a flag set by that step's onTutorialComplete callback
 * before moving on. Navigation treats FilteredTroopCards as a grid of (X, Y) positions: D-pad and
 * page input pass through OnTroopCardSelectionChange into ScrollToTroop, which moves
 * TopTroopCardYIndex, tweens TroopsGroup and selects the card, while ScrollToNextFilteredValue
 * jumps between sort-value groups. UpdateCurrentTroopLetter and UpdatePageArrowVisibilities then
 * refresh the value label and page arrows from the same shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Dalnorex;
using Dalnorex.Utility;
using UnityEngine;
// The weapon tab's buttons open the class dialog, which is the weapon menu there; a troop card's data is its shim.
using WeaponMenu = ClassDialog;
using TroopData = TroopShim;

public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
{
    /// <summary>
    /// Coroutine that points the recruit tutorial at the card for troopId. It finds the card,
    /// rebuilding the troop list once if the card is missing, waits for scrolling to settle and for
    /// other menus to close, then launches the step next to the card.
    /// </summary>
    private IEnumerator RunRecruitTroopTutorial(int troopId)
    {
        // Stays unset until a card with a matching TroopId turns up; an unset value after both
        // searches ends the coroutine with an error log.
        GWButton tutorialCard = null;
        // Up to six lookups, stopping as soon as a card is found or when TroopCards is null.
        for (int i = 0; i < 6 && !tutorialCard; ++i)
        {
            if (TroopCards == null)
            {
                break;
            }

            tutorialCard = TroopCards.Find(delegate (TroopCard el)
            {
                return el.TroopId == troopId;
            });
        }

        // On a miss the troops tab's list is rebuilt so that TroopCards is repopulated, and then
        // the same lookup runs again.
        if (!tutorialCard)
        {
            // Try again.
            LoadTabContents(0);

            for (int i = 0; i < 6 && !tutorialCard; ++i)
            {
                if (TroopCards == null)
                {
                    break;
                }

                tutorialCard = TroopCards.Find(delegate (TroopCard el)
                {
                    return el.TroopId == troopId;
                });
            }
        }

        if (!tutorialCard)
        {
            Debug.LogError("Couldn't find troop: " + troopId, this);
            yield break;
        }
        // The card's position is read later, so this polls once per fixed update until the
        // enclosing scroll view has stopped scrolling and its spring motion has finished. Reading
        // the position earlier could give a value the list is still moving away from.
        UIScrollView panelScrollView = MenuClipDepthWorker.FindPanelScrollViewInChildren(tutorialCard.gameObject).GetComponent<UIScrollView>();
        while (panelScrollView.isScrolling || MenuClipDepthWorker.IsSpringRunning(panelScrollView.gameObject))
        {
            yield return new WaitForFixedUpdate();
        }

        // This loop ends once menu is null or is this menu. menu is read again after each frame,
        // so it follows the current top menu.
        GWMenu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();
        while (menu && menu != this)
        {
            if (menu != this)
            {
                menu.CloseMenu();
            }
            yield return null;
            menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();
        }

        // The position is taken relative to this menu and passed as the anchor, with the tutorial
        // aligned to the right of the point and below it.
        Vector3 tutorialPos = GetPositionOfChildRelativeToMenu(tutorialCard.gameObject);
        // Waits out any work this menu reports through IsBusy before it shows the step, checking
        // at the end of each frame.
        while (IsBusy)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }
        GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.TroopsMenuPetRecruit, ref tutorialCard, tutorialPos.x, tutorialPos.y, horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below);
    }

    /// <summary>
    /// Loads the contents of the tab at tabIndex anew: the troops tab (0) rebuilds its troop list.
    /// </summary>
    private void LoadTabContents(int tabIndex)
    {
        // Only the troops tab (index 0) has contents to rebuild here, so any other index does
        // nothing.
        if (tabIndex == (int)UIModes.Troops)
        {
            BuildTroopList();
        }
    }

    /// <summary>
    /// Three-step weapon tutorial with an optional fourth step. It goes to the equipment tab (index
    /// 2), picks the weapon button exposed as WeaponButtonToEvo, presses Change in the dialog that
    /// opens, and then highlights the team's class label. Each step waits for its own completion
    /// flag before the next one begins.
    /// </summary>
    private IEnumerator RunEquipWeaponTutorial()
    {
        GWMenuSuperSystem menuSystem = GWMenuSuperSystem.Inst;

        // The tab button is enabled so the player can actually press it during the first step.
        TabButtons[2].Disabled = false;
        // The coroutine stops quietly when the tab's panel is not an equipment panel.
        TroopCollectionTabPanelEquipment weaponTab = TabButtons[2].ActivatedPanel as TroopCollectionTabPanelEquipment;
        if(weaponTab == null)
        {
            yield break;
        }

        // Waits one frame before the tab sprite's position is read.
        yield return HelperFunctions.waitForEndOfFrame;

        bool tutorialClosed = false;
        Vector3 tutorialPos = GetPositionOfChildRelativeToMenu(TabButtons[2].ToggledSprite.gameObject);
        GWButton btn = TabButtons[2];

        // The step points at the tab's toggled sprite. Confirm presses are rewritten as the right
        // bumper, and bumper events are forwarded to OnControllerEvent, so confirming switches
        // tabs the same way a bumper press does. The handler returns true for every event.
        menuSystem.LaunchInteractionTutorialMenu(
            TutorialMenu.TutorialStep.TroopsMenuWeaponGoToTab, ref btn,
            tutorialPos.x, tutorialPos.y,
            onTutorialControllerEvent: delegate (ControllerEvent controllerEvent)
            {
                if (controllerEvent.IsConfirmButton)
                {
                    controllerEvent.Button = GameController.Buttons.RightBumper;
                }
                if (controllerEvent.IsBumperButton)
                {
                    OnControllerEvent(controllerEvent);
                }

                return true;
            },
            onTutorialComplete: () => tutorialClosed = true);
        // onTutorialComplete is the only thing that sets tutorialClosed, so this loop blocks until
        // the step is closed.
        while (!tutorialClosed)
        {
            yield return null;
        }

        // The same flag is cleared here and reused for each step that follows.
        tutorialClosed = false;
        HeroClassButton classButton = weaponTab.WeaponButtonToEvo;
        if(classButton == null)
        {
            yield break;
        }

        // The list's keep-on-screen setting is saved so it can be restored once all steps finish,
        // and it is overridden to false while the tutorial scrolls the list itself.
        bool classListKeepItemOnScreen = weaponTab.ScrollingList.DoKeepEntryOnScreen;
        weaponTab.ScrollingList.OverrideKeepItemOnScreen(false);

        // The selected team's class is set to "none" and the team list loses focus before the
        // player is sent into the weapon list.
        TeamList.ChangeTeamClass("none");
        TeamList.OnLostFocus();

        // Scrolls the list to the target entry and waits one frame. The ItemSizer is then
        // disabled, and it stays disabled until the select step closes.
        weaponTab.ScrollingList.ShowEntry(weaponTab.WeaponButtonToEvoIndex);
        yield return HelperFunctions.waitForEndOfFrame;
        weaponTab.ScrollingList.ItemSizer.enabled = false;

        // The anchor here is the button's world position converted into the menu system's local
        // space, rather than a position taken relative to this menu.
        tutorialPos = menuSystem.transform.InverseTransformPoint(classButton.transform.position);
        btn = classButton;
        menuSystem.LaunchInteractionTutorialMenu(
            TutorialMenu.TutorialStep.TroopsMenuWeaponSelectWeapon, ref btn,
            tutorialPos.x, tutorialPos.y,
            onTutorialComplete: () => tutorialClosed = true);
        while (!tutorialClosed)
        {
            yield return null;
        }

        weaponTab.ScrollingList.ItemSizer.enabled = true;

        // Pressing the weapon button is expected to leave the class dialog (aliased WeaponMenu) on
        // top. If another menu is on top, the remaining steps are skipped.
        WeaponMenu weaponMenu = MenuSystem.GetTopMenu() as WeaponMenu;
        if(weaponMenu == null)
        {
            yield break;
        }

        // Waits until the dialog stops blocking input, so the next step cannot appear while the
        // dialog still ignores presses.
        while(weaponMenu.InputBlocked)
        {
            yield return null;
        }

        tutorialClosed = false;
        // The Change button is passed by reference with a zero offset and anchored to the right of
        // it and below.
        menuSystem.LaunchInteractionTutorialMenu(
            TutorialMenu.TutorialStep.TroopsMenuWeaponEquip, ref weaponMenu.ChangeBtn,
            0f, 0f, horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below,
            onTutorialComplete: () => tutorialClosed = true);
        while (!tutorialClosed)
        {
            yield return null;
        }

        // The final highlight step only runs when the team list returns a class-name label. Either
        // way, the list setting saved earlier is restored afterwards.
        UILabel teamListClassNameLabel = TeamList.GetSelectedTeamClassNameLabel();
        if (teamListClassNameLabel != null)
        {
            tutorialClosed = false;
            GameObject teamListClassGroup = teamListClassNameLabel.gameObject;
            // This is a highlight step rather than an interaction step, and it uses automatic
            // vertical alignment.
            menuSystem.LaunchHighlightTutorialMenu(
                TutorialMenu.TutorialStep.TroopsMenuWeaponComplete, ref teamListClassGroup,
                0f, 0f, horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Automatic,
                onTutorialComplete: () => tutorialClosed = true);
            while (!tutorialClosed)
            {
                yield return null;
            }
        }

        weaponTab.ScrollingList.OverrideKeepItemOnScreen(classListKeepItemOnScreen);
    }

    /// <summary>
    /// Class tutorial. It marks the menu as showing a tutorial and locks the tabs, then guides the
    /// player to the class tab (index 3), onto the default class button, and onto the dialog's
    /// Change button, and finally highlights the team's class label. The normal path undoes the tab
    /// lock, the hidden filter button and the IsShowingTutorial flag at the end, and each error
    /// exit clears IsShowingTutorial and IsBusy.
    /// </summary>
    private IEnumerator RunEquipClassTutorial()
    {
        // Set before the steps begin and cleared at the end or on an error exit.
        IsShowingTutorial = true;
        SetTabsButtonsDisabled(true);
        if (FilterButton)
        {
            FilterButton.gameObject.SetActive(false);
        }

        // Makes sure a team is selected, using the currently selected team, before the class is
        // changed on it.
        if (!TeamList.TeamIsSelected)
        {
            TeamList.OnTeamSelected(TeamList.SelectedTeam);
        }

        GWMenuSuperSystem menuSystem = GWMenuSuperSystem.Inst;

        TabButtons[3].Disabled = false;
        TroopCollectionTabPanelClasses classTab = TabButtons[3].ActivatedPanel as TroopCollectionTabPanelClasses;
        // Gives up unless the class tab exists, has at least one button, and the user owns the
        // first button's class, because that class is the fallback below.
        if(classTab == null || classTab.Buttons.Count == 0 || !UserData.HasClass(classTab.Buttons[0].ButtonClassName))
        {
            Debug.LogError("Failed to find class tab!");
            IsBusy = false;
            IsShowingTutorial = false;
            yield break;
        }

        // Uses the user's default class, falling back to the first button's class when the default
        // is "none".
        string classCode = UserData.GetDefaultClass();
        if(classCode == "none")
        {
            classCode = classTab.Buttons[0].ButtonClassName;
        }

        int btnIndex = -1;
        // btnIndex receives the button's list index, which ShowEntry uses later to scroll to it.
        // The button also becomes the tab's InitialSelection.
        HeroClassButton classButton = classTab.GetClassButton(classCode, out btnIndex);
        if(classButton == null)
        {
            Debug.LogError("Failed to find class button! (" + classCode + ")");
            IsBusy = false;
            IsShowingTutorial = false;
            yield break;
        } else
        {
            classTab.InitialSelection = classButton;
        }

        TeamList.ChangeTeamClass("none");
        TeamList.OnLostFocus();

        Vector3 tutorialPos = GetPositionOfChildRelativeToMenu(TabButtons[3].ToggledSprite.gameObject);
        GWButton tabButton = TabButtons[3];
        // The tab button sizer stays disabled while the go-to-tab step repeats, and it is
        // re-enabled once UIMode has reached Class.
        TabButtonsSizer.enabled = false;
        // Relaunches the go-to-tab step until UIMode becomes Class. If
        // LaunchInteractionTutorialMenu returns false, the loop exits immediately. The controller
        // handler rewrites confirm into the right bumper, as in the weapon tutorial.
        do
        {
            if (!menuSystem.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.TroopsMenuClassGoToTab, ref tabButton,
                tutorialPos.x, tutorialPos.y,
                onTutorialControllerEvent: delegate (ControllerEvent controllerEvent)
                {
                    if (controllerEvent.IsConfirmButton)
                    {
                        controllerEvent.Button = GameController.Buttons.RightBumper;
                    }
                    if (controllerEvent.IsBumperButton)
                    {
                        OnControllerEvent(controllerEvent);
                    }

                    return true;
                }, horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below))
            {
                break;
            }

            // Takes the top menu only if it is a TutorialMenu. While that reference is non-null,
            // it is closed once UIMode has reached Class, and one frame is yielded between checks.
            GWMenu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
            while (menu != null)
            {
                if (UIMode == UIModes.Class)
                {
                    menu.CloseMenu();
                }

                yield return null;
            }
            yield return null;
        }
        while (UIMode != UIModes.Class);
        TabButtonsSizer.enabled = true;

        // Saves the class list's keep-on-screen setting and turns it off, scrolls to the chosen
        // button, and waits a frame. The ItemSizer is then disabled until the select-class step
        // closes.
        bool classListKeepItemOnScreen = classTab.ScrollingList.DoKeepEntryOnScreen;
        classTab.ScrollingList.OverrideKeepItemOnScreen(false);
        classTab.ScrollingList.ShowEntry(btnIndex);
        yield return HelperFunctions.waitForEndOfFrame; ;
        classTab.ScrollingList.ItemSizer.enabled = false;
        // Anchors the step at the button's world position converted into the menu system's local
        // space.
        tutorialPos = GWMenuSuperSystem.Inst.transform.InverseTransformPoint(classButton.transform.position);
        GWButton btn = classButton;
        bool tutorialClosed = false;
        menuSystem.LaunchInteractionTutorialMenu(
            TutorialMenu.TutorialStep.TroopsMenuClassSelectClass, ref btn,
            tutorialPos.x, tutorialPos.y,
            onTutorialComplete: () => tutorialClosed = true);
        while (!tutorialClosed)
        {
            yield return null;
        }
        classTab.ScrollingList.ItemSizer.enabled = true;

        // The class dialog should now be on top. Otherwise the error exit clears the busy and
        // tutorial flags and stops.
        ClassDialog classDialog = MenuSystem.GetTopMenu() as ClassDialog;
        if(classDialog == null)
        {
            Debug.LogError("Failed to get class dialog menu!");
            IsBusy = false;
            IsShowingTutorial = false;
            yield break;
        }

        // Waits for the dialog to accept input before pointing at its Change button.
        while(classDialog.InputBlocked)
        {
            yield return null;
        }

        tutorialClosed = false;
        // Points at the dialog's Change button with a zero offset, anchored right and below.
        menuSystem.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.TroopsMenuClassEquip, ref classDialog.ChangeBtn, 0f, 0f, 
            horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below,
            onTutorialComplete: () => tutorialClosed = true);
        while (!tutorialClosed)
        {
            yield return null;
        }

        // The highlight step runs only when a class-name label exists for the selected team.
        UILabel teamListClassNameLabel = TeamList.GetSelectedTeamClassNameLabel();
        if (teamListClassNameLabel != null)
        {
            tutorialClosed = false;
            GameObject teamListClassGroup = teamListClassNameLabel.gameObject;
            menuSystem.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.TroopsMenuClassComplete, ref teamListClassGroup, 0f, 0f,
                horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Automatic,
                onTutorialComplete: () => tutorialClosed = true);
            while(!tutorialClosed)
            {
                yield return null;
            }
        }

        // Restores the list setting saved earlier, re-enables the tabs, shows the filter button
        // again, and clears IsShowingTutorial.
        classTab.ScrollingList.OverrideKeepItemOnScreen(classListKeepItemOnScreen);
        SetTabsButtonsDisabled(false);
        if (FilterButton)
        {
            FilterButton.gameObject.SetActive(true);
        }
        IsShowingTutorial = false;
    }

    /// <summary>
    /// Finds the card for troopId and starts the coroutine overload on it. A missing card is logged
    /// and null is returned instead of a running Coroutine, so callers must allow for null.
    /// </summary>
    private Coroutine RunSelectCraftTroopTutorial(int troopId, TutorialMenu.TutorialStep tutorialStepSelectTroop, TutorialMenu.TutorialStep tutorialStepSelectCrafting, TutorialMenu.TutorialStep whileTutorialStepIsNotComplete)
    {
        GWButton tutorialCard = TroopCards.Find(delegate (TroopCard el)
        {
            return el.TroopId == troopId;
        });

        if (tutorialCard == null)
        {
            Debug.LogError("Couldn't find troop: " + troopId);
            return null;
        }

        return StartCoroutine(RunSelectCraftTroopTutorial(tutorialCard, tutorialStepSelectTroop, tutorialStepSelectCrafting, whileTutorialStepIsNotComplete));
    }

    /// <summary>
    /// Crafting tutorial for one card. It launches the select-troop step, then loops until confirm
    /// is pressed. The first phase selects the card for training and repeats
    /// whileTutorialStepIsNotComplete; the second phase repeats tutorialStepSelectCrafting. Which
    /// phase runs, and when each phase's inner loop ends, depends on
    /// TrainingMenu.IsSelectedTroopsForAllTroopsAreNotTrained().
    /// </summary>
    private IEnumerator RunSelectCraftTroopTutorial(GWButton tutorialCard, TutorialMenu.TutorialStep tutorialStepSelectTroop, TutorialMenu.TutorialStep tutorialStepSelectCrafting, TutorialMenu.TutorialStep whileTutorialStepIsNotComplete)
    {
        while (IsBusy)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }

        // Polls each fixed update until the card's scroll view stops scrolling and its spring has
        // finished, so the position read next is settled.
        UIScrollView panelScrollView = MenuClipDepthWorker.FindPanelScrollViewInChildren(tutorialCard.gameObject).GetComponent<UIScrollView>();
        while(panelScrollView.isScrolling || MenuClipDepthWorker.IsSpringRunning(panelScrollView.gameObject))
        {
            yield return new WaitForFixedUpdate();
        }
        
        bool tutorialClosed = false;
        Vector3 tutorialPos = GetPositionOfChildRelativeToMenu(tutorialCard.gameObject);
        // While the launch is refused, every top menu other than this one is closed and the launch
        // is retried on a later frame.
        while (!GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(tutorialStepSelectTroop, ref tutorialCard, tutorialPos.x, tutorialPos.y, onTutorialComplete: () => tutorialClosed = true,
            horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below))
        {
            GWMenu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();
            while (menu != null)
            {
                if (menu != this)
                {
                    menu.CloseMenu();
                }

                yield return null;
            }
            yield return null;
        }

        // Waits for the select-troop step to close before the main loop starts.
        while (!tutorialClosed)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }

        // allTroopsAreSelected marks the first phase as done. troopActivated marks that the second
        // phase selected the card itself.
        bool allTroopsAreSelected = false;
        bool troopActivated = false;

        // Runs once per frame until GetButtonDown reports confirm for that frame.
        while (!GameController.Buttons.ConfirmButton.GetButtonDown())
        {
            // The first phase runs once, on the first frame where the training check returns
            // false.
            if (!allTroopsAreSelected && !TrainingMenu.IsSelectedTroopsForAllTroopsAreNotTrained())
            {
                // Lets the card's scroll view spring back inside its bounds with animation rather
                // than snapping.
                UIScrollView scrollView = MenuClipDepthWorker.FindPanelScrollViewInChildren(tutorialCard.gameObject).GetComponent<UIScrollView>();
                scrollView.RestrictWithinBounds(instant: false);
                allTroopsAreSelected = true;
                // Closes menus stacked above this one, re-reading the top menu after each frame,
                // until this menu is on top or nothing is.
                GWMenu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();
                while (menu != null && menu != this)
                {
                    if (menu != this)
                    {
                        menu.CloseMenu();
                    }

                    yield return null;
                    menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();
                }
                // If the card's collider is disabled, an unmasked tutorial is opened on the card's
                // parent group, followed by a one-second wait.
                if (!tutorialCard.ButtonCollider.enabled)
                {
                    GameObject group = tutorialCard.transform.parent.gameObject;
                    GWMenuSuperSystem.Inst.LaunchUnmaskedTutorialMenu(TutorialMenu.TutorialStep.TrainingPanelUnmaskTroop, ref group);
                    yield return new WaitForSeconds(1f);
                }
                // Selects the card and registers its troop for training. The cast assumes the card
                // is a TroopCard, which holds when the card came from the TroopCards lookup in the
                // wrapper.
                if (!tutorialCard.Selected)
                {
                    tutorialCard.Select();
                    TroopData troopData = ((TroopCard)tutorialCard).TroopData;
                    TrainingMenu.SelectTroopForTraining(troopData, true);
                }

                // Relaunches the step at the card's current position each time the player closes
                // it while the training check stays true. The loop ends once the check returns
                // false. An extra frame is yielded after a close so the old step can go away
                // before the new one appears.
                do
                {
                    if (tutorialClosed)
                    {
                        tutorialClosed = false;
                        yield return null;
                    }
                    tutorialPos = GetPositionOfChildRelativeToMenu(tutorialCard.gameObject);
                    GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(whileTutorialStepIsNotComplete, ref tutorialCard, tutorialPos.x, tutorialPos.y, onTutorialComplete: () => tutorialClosed = true,
                        horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below);
                    while (!tutorialClosed && TrainingMenu.IsSelectedTroopsForAllTroopsAreNotTrained())
                    {
                        yield return null;
                    }
                }
                while (TrainingMenu.IsSelectedTroopsForAllTroopsAreNotTrained());

            }
            else if (allTroopsAreSelected && !troopActivated)
            {
                if (!tutorialCard.Selected)
                {
                    tutorialCard.Select();
                    troopActivated = true;
                }

                // Waits until the card is no longer selected.
                while (tutorialCard.Selected)
                    yield return null;

                // Mirrors the first phase with the condition reversed. The crafting step is
                // relaunched after each close while the check stays false, and the loop ends once
                // the check returns true.
                do
                {
                    if (tutorialClosed)
                    {
                        tutorialClosed = false;
                        yield return null;
                    }
                    tutorialPos = GetPositionOfChildRelativeToMenu(tutorialCard.gameObject);
                    GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(tutorialStepSelectCrafting, ref tutorialCard, tutorialPos.x, tutorialPos.y, onTutorialComplete: () => tutorialClosed = true,
                        horizontalAlignment: TutorialMenu.HorizontalAlignments.Right, verticalAlignment: TutorialMenu.VerticalAlignments.Below);
                    while (!tutorialClosed && !TrainingMenu.IsSelectedTroopsForAllTroopsAreNotTrained())
                    {
                        yield return null;
                    }
                }
                while (!TrainingMenu.IsSelectedTroopsForAllTroopsAreNotTrained());
            }
            yield return null;
        }
    }

    /// <summary>
    /// Cached selection data is always reset. The list is refreshed only when ActiveFilter.Update
    /// reports true: a banner filter refreshes the banners panel if that panel is active, and any
    /// other filter rebuilds the troop list.
    /// </summary>
    public void OnApplyFilter(FilterData filterData)
    {
        ResetCachedSelectionData();
        if (ActiveFilter.Update(filterData))
        {
            if (ActiveFilter.IsBannerFilter)
            {
                TroopCollectionTabPanelBanners tab = ActivePanel as TroopCollectionTabPanelBanners;
                if (tab != null)
                {
                    tab.RefreshBannersList();
                }
            } else
            {
                BuildTroopList();
            }
        }
    }

    /// <summary>
    /// Page-up. It keeps the selected card's column (0 if none is selected) and moves from the top
    /// visible row rather than from the card's own row. It moves one row when the top row is 1 and
    /// two rows otherwise. Example: top row 5 targets row 3. At top row 0 the target is -2, which
    /// OnTroopCardSelectionChange ignores.
    /// </summary>
    public void PageUp()
    {
        TroopCardPosition curCard = FilteredTroopCards.Find(delegate (TroopCardPosition e) { return e.IsSelectedElement(SelectedElement); });
        OnTroopCardSelectionChange(GameController.Buttons.DPadUp,
                                    (curCard != null ? curCard.X : 0),
                                    TopTroopCardYIndex,
                                    TopTroopCardYIndex == 1 ? 1 : 2);
    }

    /// <summary>
    /// Page-down. It moves three rows from the top visible row in the selected card's column.
    /// Example: top row 2 targets row 5, which ScrollToTroop then places on the lower visible row.
    /// </summary>
    public void PageDown()
    {
        TroopCardPosition curCard = FilteredTroopCards.Find(delegate (TroopCardPosition e) { return e.IsSelectedElement(SelectedElement); });
        OnTroopCardSelectionChange(GameController.Buttons.DPadDown,
                                    (curCard != null ? curCard.X : 0),
                                    TopTroopCardYIndex,
                                    3);
    }

    public void ScrollToPreviousValue()
    {
        // Direction -1 steps toward the previous sort-value group, and +1 toward the next.
        ScrollToNextFilteredValue(-1);
    }

    public void ScrollToNextValue()
    {
        ScrollToNextFilteredValue(1);
    }

    /// <summary>
    /// Works out the target grid cell from the D-pad button and movement amount. Buttons other than
    /// the four directions leave that axis unchanged.
    /// </summary>
    private void OnTroopCardSelectionChange(GameController.Buttons button, int curX, int curY, int movementAmount = 1)
    {
        int newX = (int)(curX + (button == GameController.Buttons.DPadLeft ? -movementAmount : button == GameController.Buttons.DPadRight ? movementAmount : 0));
        int newY = (int)(curY + (button == GameController.Buttons.DPadUp ? -movementAmount : button == GameController.Buttons.DPadDown ? movementAmount : 0));
        // Targets past the last column or above row 0 are ignored.
        if (newX >= TroopLayoutData.TroopsInRow || newY < 0)
        {
            return;
        }
        else if (newX < 0)
        {
            // Stepping left from column 0 hands focus to the team list, but only when a troop card
            // is currently selected.
            if (SelectedElement is TroopCard)
            {
                SelectTeamList();
            }

            return;
        }

        // Looks for a card at exactly (newX, newY). A gap returns null.
        TroopCardPosition troop = FilteredTroopCards.Find(delegate (TroopCardPosition e){ return e.X == newX && e.Y == newY; });

        if (troop == null)
        {
            // Example: with 3 rows (0 to 2), paging down to row 4 finds no card, so the last
            // filtered card is chosen instead.
            if (newY >= NumRows && FilteredTroopCards.Count > 0)
            {
                // set troop to last troop if we went below bottom of list and there is at least one troop
                troop = FilteredTroopCards[FilteredTroopCards.Count - 1];

                if (troop.X == TroopLayoutData.TroopsInRow)
                {
                    // don't move if we are at the bottom row and we're to the right of last troop
                    troop = null;
                }
            }
        }

        // ScrollToTroop ignores a null target, so the selection stays where it is.
        ScrollToTroop(troop);
    }

    /// <summary>
    /// Selects a card and scrolls so that its row is visible. The visible window is the top row
    /// plus the row below it. A target below that window becomes the lower visible row, and a
    /// target above it becomes the top row.
    /// </summary>
    private void ScrollToTroop(TroopCardPosition troop, bool forceScroll = false, float scrollTime = .25f)
    {
        if (troop == null)
        {
            // Don't scroll to null.
            return;
        }

        if (SelectedElement != null)
        {
            // The old element is deselected first. When the target is null, the method returns
            // before this point, so nothing is deselected.
            SelectedElement.Selected = false;
        }

        int numRowsToMove = 0;
        int newTroopCardYindex = troop.Y;
        // Example: top row 2 and target row 5 give a move of 5 - 3 = 2, so the new top row is 4
        // and the target sits on the lower visible row.
        if (troop.Y > TopTroopCardYIndex + 1)
        {
            numRowsToMove = troop.Y - (TopTroopCardYIndex + 1);
            newTroopCardYindex = TopTroopCardYIndex + numRowsToMove;
        }
        else if (troop.Y <= TopTroopCardYIndex - 1 || forceScroll)
        {
            // Example: top row 4 and target row 1 give a move of -3, and the new top row is the
            // target's row, 1. forceScroll also sets the top row to the target's row, even when it
            // is already visible.
            numRowsToMove = troop.Y - TopTroopCardYIndex;
        }

        if (numRowsToMove != 0 || forceScroll)
        {
            // Scroll to the next troop's row and make sure it's selected to light 
            TopTroopCardYIndex = newTroopCardYindex;
            // Tweens the group's local y to topRow × ScrollAmount with an ease-out. The new card
            // is selected in the CreateVisibleTroopCards callback, and it lights up only while the
            // team list is inactive.
            iTween.MoveTo(TroopsGroup, iTween.Hash("islocal", true,
                                                    "y", (TopTroopCardYIndex) * TroopLayoutData.ScrollAmount,
                                                    "time", scrollTime,
                                                    "easetype", iTween.EaseType.easeOutCubic));
            CreateVisibleTroopCards(delegate ()
            {
                SelectedElement = troop.GetCardSelectionElement();
                if (SelectedElement != null)
                {
                    SelectedElement.Selected = !TeamListActive;
                }
            });
            UpdateCurrentTroopLetter(troop);
            UpdatePageArrowVisibilities();
        }
        else
        {
            // The new troop card is already on the screen so simply make sure it's selected to light it up
            SelectedElement = troop.GetCardSelectionElement();
            if (SelectedElement != null)
            {
                SelectedElement.Selected = !TeamListActive;
            }
        }
    }

    /// <summary>
    /// Jumps to the nearest card whose current sort value differs by one step. The target value is
    /// the current value minus direction, and a forward move searches FilteredTroopCards from the
    /// front. When the target value is out of range, the default is the first entry of
    /// ReverseFilteredTroopCards (forward) or of FilteredTroopCards (backward). A search with no
    /// exact match yields null, and both calls below then do nothing.
    /// </summary>
    private void ScrollToNextFilteredValue(int direction)
    {
        TroopCardPosition selectedTroop = GetSelectedTroopCardPosition();
        if (selectedTroop == null)
        {
            return;
        }

        switch (ActiveFilter.FilterOrder)
        {
            // Upgradable values are searched only in 0 to 3. Example: current value 2 with
            // direction 1 looks for the first card with value 1.
            case SortOrders.Upgradable:
                int curUpgradableValue = GetUpgradableValue(selectedTroop);
                int findUpgradeableValue = curUpgradableValue - direction;
                TroopCardPosition newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (findUpgradeableValue <= 3 && findUpgradeableValue >= 0)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetUpgradableValue(e) == findUpgradeableValue;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetUpgradableValue(e) == findUpgradeableValue;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            // Attack, Defense, Life and Magic all follow the same pattern, do nothing while pets
            // are shown, and only require the target to be non-negative.
            case SortOrders.Attack:
                if (IsDisplayingPets)
                {
                    return;
                }
                int possibleAttack = GetAttack(selectedTroop.TroopData) - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (possibleAttack >= 0)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetAttack(e.TroopData) == possibleAttack;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetAttack(e.TroopData) == possibleAttack;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            case SortOrders.Defense:
                if (IsDisplayingPets)
                {
                    return;
                }
                int possibleDefense = GetArmor(selectedTroop.TroopData) - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (possibleDefense >= 0)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetArmor(e.TroopData) == possibleDefense;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetArmor(e.TroopData) == possibleDefense;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            case SortOrders.Life:
                if (IsDisplayingPets)
                {
                    return;
                }
                int possibleLife = GetHealth(selectedTroop.TroopData) - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (possibleLife >= 0)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetHealth(e.TroopData) == possibleLife;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetHealth(e.TroopData) == possibleLife;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            case SortOrders.Magic:
                if (IsDisplayingPets)
                {
                    return;
                }
                int possibleSpellPower = GetSpellPower(selectedTroop.TroopData) - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (possibleSpellPower >= 0)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetSpellPower(e.TroopData) == possibleSpellPower;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetSpellPower(e.TroopData) == possibleSpellPower;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            case SortOrders.Level:
                int curLevel = selectedTroop.GetLevel();
                int newLevel = curLevel - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                // Level targets must lie between 0 and the ascension-inclusive max level. Example:
                // level 10 going forward looks for the first level-9 card.
                if (newLevel >= 0 && newLevel <= GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return e.GetLevel() == newLevel;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return e.GetLevel() == newLevel;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            case SortOrders.Rarity:
            case SortOrders.BaseRarity:
                // Rarity uses weapon or troop rarity depending on the mode, and base rarity for
                // BaseRarity. Valid target indices are 0 to 5.
                bool isWeapon = UIMode == UIModes.Weapons;
                bool useBaseRarity = ActiveFilter.FilterOrder == SortOrders.BaseRarity;
                int curRarityIndex = GetRarityIndex(selectedTroop, isWeapon, useBaseRarity);
                int newRarityIndex = curRarityIndex - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (newRarityIndex >= 0 && newRarityIndex <= 5)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetRarityIndex(e, isWeapon, useBaseRarity) == newRarityIndex;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return GetRarityIndex(e, isWeapon, useBaseRarity) == newRarityIndex;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            case SortOrders.Amount:
                int amount = selectedTroop.GetAmount();
                int newAmount = amount - direction;
                newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                if (newAmount >= 0)
                {
                    if (direction > 0)
                    {
                        newTroop = FilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return e.GetAmount() == newAmount;
                        });
                    }
                    else
                    {
                        newTroop = ReverseFilteredTroopCards.Find(delegate (TroopCardPosition e) {
                            return e.GetAmount() == newAmount;
                        });
                    }
                }
                ScrollToTroop(newTroop);
                UpdateCurrentTroopLetter(newTroop);
                break;
            default:
                string curName = GetCardName(selectedTroop, UIMode == UIModes.Weapons);
                if (!string.IsNullOrEmpty(curName))
                {
                    // For Z-A ordering the direction is flipped, so moving forward still moves
                    // down the alphabet list in the displayed order.
                    if (ActiveFilter.FilterOrder == SortOrders.CardNameZA)
                    {
                        direction = -direction;
                    }

                    char nameFirstChar = curName[0];
                    char currentFirstChar = nameFirstChar;
                    // A first letter that is not in ValidNameFirstLetters gives -1, which is
                    // clamped to index 0.
                    int currentNameFirstLetterIndex = Math.Max(0, ValidNameFirstLetters.FindIndex(delegate (char el) { return el == currentFirstChar; }));
                    if (currentNameFirstLetterIndex < ValidNameFirstLetters.Count - 1 && direction > 0)
                    {
                        currentNameFirstLetterIndex++;
                    }
                    else if (currentNameFirstLetterIndex > 0 && direction < 0)
                    {
                        currentNameFirstLetterIndex--;
                    }

                    // Example: with letters [A, B, D] and current 'B' moving forward, the index
                    // goes to 2 ('D'). At either end the index stays put, so the letter is
                    // unchanged.
                    nameFirstChar = ValidNameFirstLetters[currentNameFirstLetterIndex];
                    newTroop = direction > 0 ? ReverseFilteredTroopCards[0] : FilteredTroopCards[0];
                    if (ActiveFilter.FilterOrder == SortOrders.CardNameZA)
                    {
                        newTroop = direction > 0 ? FilteredTroopCards[0] : ReverseFilteredTroopCards[0];
                    }

                    // When the letter index could not move, because it was already at either end,
                    // the default end-of-list target is used. Otherwise this loop searches for a
                    // card that starts with the new letter and keeps stepping letters until it
                    // finds one. The loop guard keeps the letter index inside the letter list.
                    if (currentFirstChar != nameFirstChar)
                    {
                        newTroop = null;

                        List<TroopCardPosition> filteredList = ActiveFilter.FilterOrder == SortOrders.CardNameZA ? ReverseFilteredTroopCards : FilteredTroopCards;
                        // Example: if no card starts with 'D', the index becomes 3, the guard
                        // fails, and newTroop stays null.
                        while (newTroop == null && filteredList != null && filteredList.Count > 0 &&
                               currentNameFirstLetterIndex < ValidNameFirstLetters.Count && currentNameFirstLetterIndex >= 0)
                        {
                            nameFirstChar = ValidNameFirstLetters[currentNameFirstLetterIndex];
                            newTroop = filteredList.Find(delegate (TroopCardPosition e)
                            {
                                string localCurName = GetCardName(e, UIMode == UIModes.Weapons);
                                return String.Compare(localCurName[0].ToString(), nameFirstChar.ToString()) == 0;
                            });

                            currentNameFirstLetterIndex += direction;
                        }
                    }

                    ScrollToTroop(newTroop);
                    UpdateCurrentTroopLetter(newTroop);
                }
                break;
        }

    }

    /// <summary>
    /// Shows the troop's value for the active sort order on TroopLetter, fading it in over 0.1 s
    /// and fading it out over 0.5 s after a 2.5 s delay. Stat orders while pets are shown return
    /// after the running tween is stopped, leaving the text unchanged.
    /// </summary>
    private void UpdateCurrentTroopLetter(TroopCardPosition newTroop)
    {
        if (newTroop == null)
        {
            return;
        }

        // Info box stuff...
        iTween.Stop(TroopLetter.gameObject);
        switch (ActiveFilter.FilterOrder)
        {
            case SortOrders.Upgradable:
                // 4 and 3 pick their own texts, and 2 picks the level text for pets or heroes and
                // the trait text otherwise. Any other value clears the label.
                switch (GetUpgradableValue(newTroop))
                {
                    case 4:
                        TroopLetter.TextId("[COLLECTION_HELP_UPGRADABLE_BOTH]");
                        break;
                    case 3:
                        TroopLetter.TextId("[COLLECTION_HELP_UPGRADABLE_ASCEND]");
                        break;
                    case 2:
                        TroopLetter.TextId((IsDisplayingPets || newTroop.TroopData.IsHero) ? "[COLLECTION_HELP_UPGRADABLE_LEVEL]" : "[COLLECTION_HELP_UPGRADABLE_TRAIT]");
                        break;
                    default:
                        TroopLetter.text = string.Empty;
                        break;
                }
                break;
            case SortOrders.Attack:
                if (IsDisplayingPets)
                {
                    return;
                }
                TroopLetter.text = HelperFunctions.LocalizeInt(GetAttack(newTroop.TroopData));
                break;
            case SortOrders.Defense:
                if (IsDisplayingPets)
                {
                    return;
                }
                TroopLetter.text = HelperFunctions.LocalizeInt(GetArmor(newTroop.TroopData));
                break;
            case SortOrders.Life:
                if (IsDisplayingPets)
                {
                    return;
                }
                TroopLetter.text = HelperFunctions.LocalizeInt(GetHealth(newTroop.TroopData));
                break;
            case SortOrders.Magic:
                if (IsDisplayingPets)
                {
                    return;
                }
                TroopLetter.text = HelperFunctions.LocalizeInt(GetSpellPower(newTroop.TroopData));
                break;
            case SortOrders.Level:
                TroopLetter.text = HelperFunctions.LocalizeInt(newTroop.GetLevel());
                break;
            case SortOrders.Amount:
                TroopLetter.text = HelperFunctions.LocalizeInt(newTroop.GetAmount());
                break;
            case SortOrders.Rarity:
            case SortOrders.BaseRarity:
                // Example: rarity index 3 gives the text id "[RARITY_3]".
                TroopLetter.TextId(string.Format("[RARITY_{0}]", GetRarityIndex(newTroop, UIMode == UIModes.Weapons, ActiveFilter.FilterOrder == SortOrders.BaseRarity)));
                break;
            default:
                // Name orders show only the first character of the card's name.
                TroopLetter.text = GetCardName(newTroop, UIMode == UIModes.Weapons).Substring(0, 1);
                break;
        }

        iTween.FadeTo(TroopLetter.gameObject, 1f, .1f);
        iTween.FadeTo(TroopLetter.gameObject, iTween.Hash("alpha", 0f, "time", .5f, "delay", 2.5f));
    }

    /// <summary>
    /// Fades each pair of arrows over 0.25 s from its current alpha. The up arrows hide at the top
    /// row. The down arrows hide when the top row is at or past the last row, or when 10 or fewer
    /// cards are filtered.
    /// </summary>
    private void UpdatePageArrowVisibilities()
    {
        if (TopTroopCardYIndex <= 0)
        {
            HelperFunctions.FadeWidget(ArrowUp, ArrowUp.alpha, 0f, .25f);
            HelperFunctions.FadeWidget(ArrowValueUp, ArrowValueUp.alpha, 0f, .25f);
        }
        else
        {
            HelperFunctions.FadeWidget(ArrowUp, ArrowUp.alpha, 1f, .25f);
            HelperFunctions.FadeWidget(ArrowValueUp, ArrowValueUp.alpha, 1f, .25f);
        }
        if (TopTroopCardYIndex >= NumRows - 1 || FilteredTroopCards.Count <= 10)
        {
            HelperFunctions.FadeWidget(ArrowDown, ArrowDown.alpha, 0f, .25f);
            HelperFunctions.FadeWidget(ArrowValueDown, ArrowValueDown.alpha, 0f, .25f);
        }
        else
        {
            HelperFunctions.FadeWidget(ArrowDown, ArrowDown.alpha, 1f, .25f);
            HelperFunctions.FadeWidget(ArrowValueDown, ArrowValueDown.alpha, 1f, .25f);
        }
    }

    public void SelectTeamList()
    {
        // Sends a null event with the flag set to true, which is how this menu asks the team list
        // to take focus.
        TeamList.OnControllerEvent(null, true);
    }

    /// <summary>
    /// Stops any scroll tween and snaps the list instantly so the selected card's row (row 0 if
    /// nothing is selected) becomes the top row. Example: row 3 puts the group at 3 × ScrollAmount.
    /// </summary>
    public void JumpToSelectedCard()
    {
        iTween.Stop(TroopsGroup);
        TroopCardPosition curCard = FilteredTroopCards.Find(delegate (TroopCardPosition e) { return e.IsSelectedElement(SelectedElement); });
        Vector3 pos = TroopsGroup.transform.localPosition;
        TopTroopCardYIndex = curCard != null ? curCard.Y : 0;
        pos.y = TopTroopCardYIndex * TroopLayoutData.ScrollAmount;
        TroopsGroup.transform.localPosition = pos;
    }

    // TeamListParent methods
    public void OnTeamListGainFocus(TeamList teamList)
    {
        // On team-list focus the card loses its highlight, the controller callout hides, and every
        // object in DisabledObjectsOnTeamListFocus is deactivated.
        if (SelectedElement != null)
        {
            SelectedElement.Selected = false;
        }

        CollectionControllerCallout.gameObject.SetActive(false);

        for (int i = 0; i < DisabledObjectsOnTeamListFocus.Length; i++)
        {
            DisabledObjectsOnTeamListFocus[i].SetActive(false);
        }
    }
}

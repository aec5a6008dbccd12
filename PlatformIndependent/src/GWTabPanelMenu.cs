/*
 * Abstract base for menus built from a row of tab toggles. Subclasses supply the active and
 * initial tab indices; pushing toggles the initial tab on, and popping deactivates the active
 * tab's panel. Controller input goes first to the active panel, then bumpers cycle tabs and back
 * closes the menu, and only after that do the subclass hook and finally GWMenu see it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GWTabPanelMenu : GWMenu
{
    public List<GWTabToggle> TabButtons;

    public GWTabPanel ActivePanel
    {
        // Throws if ActiveTabIndex is outside TabButtons, so subclasses must keep it in range.
        get { return TabButtons[ActiveTabIndex].ActivatedPanel; }
    }

    public abstract int ActiveTabIndex { get; set; }
    public abstract int InitialTabIndex { get; set; }

    public override void OnPush()
    {
        base.OnPush();
        ToggleOnTab(InitialTabIndex);
    }

    public override void OnPop()
    {
        base.OnPop();
        // Runs after base.OnPop, using whichever tab is active at that moment.
        ActivePanel.Deactivate();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {

        if (TabButtons[ActiveTabIndex].ActivatedPanel.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (controllerEvent.IsBumperButton)
        {
            // The left bumper steps back one tab; any other bumper steps forward.
            var dir = controllerEvent.Button == GameController.Buttons.LeftBumper ? -1 : 1;
            ChangeTab(dir);
            return true;
        }

        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }

        //If the child overrides this func, it gets the first crack.
        if (OnMenuControllerEvent(controllerEvent))
        {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Override this in children. Child gets input first, without needing to handle buttons and back-presses.
    /// </summary>
    /// <param name="controllerEvent"></param>
    /// <returns></returns>
    protected virtual bool OnMenuControllerEvent(ControllerEvent controllerEvent)
    {
        return false;
    }
    
    protected virtual void ChangeTab(int direction)
    {
        // Adding Count before the modulo keeps the index non-negative: with 4 tabs and index 0,
        // direction -1 gives (0 - 1 + 4) % 4 = 3.
        var nextIndex = (ActiveTabIndex + direction + TabButtons.Count) % TabButtons.Count;

        //Exit case for if all fall into disabled or index is the active tab (allows single-tab menus to work)
        while ((TabButtons[nextIndex] == null || TabButtons[nextIndex].Disabled ||
                !TabButtons[nextIndex].gameObject.activeInHierarchy) && nextIndex != ActiveTabIndex)
        {
            nextIndex = (nextIndex + direction + TabButtons.Count) % TabButtons.Count;
        }

        // The search skips null, disabled or inactive toggles. If every other tab is skipped, the
        // index wraps back to the active one, and no sound plays and no tab is toggled.
        if (ActiveTabIndex != nextIndex)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/ButtonDown.mp3");            
            ToggleOnTab(nextIndex);
        }
    }

    public virtual void ToggleOnTab(int newActiveTabIndex)
    {
        // Null lists and out-of-range indices are ignored. ActiveTabIndex is not assigned here;
        // the only effect is setting Toggled on the chosen toggle.
        if (TabButtons == null || newActiveTabIndex < 0 || newActiveTabIndex >= TabButtons.Count)
        {
            return;
        }

        TabButtons[newActiveTabIndex].Toggled = true;
    }

    public void SetInitialTab(int tabIndex)
    {
        // Takes effect on the next OnPush, which reads InitialTabIndex.
        InitialTabIndex = tabIndex;
    }

    public void HideActiveTabs()
    {
        TabButtons[ActiveTabIndex].Toggled = false;
    }

    public void SetActiveTab(int tabIndex)
    {
        ToggleOnTab(tabIndex);
    }

    public virtual void PlayTabSound()
    {
        SoundManager.Inst.PlayByPath("Sounds/FX/ButtonDown.mp3");
    }




}

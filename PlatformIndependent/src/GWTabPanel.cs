/*
 * Base for a tab page inside a menu. Activate shows the page, restores its remembered or initial
 * selection and tells the owning tab menu which tab is active. Deactivate remembers the current
 * selection and hides the page. Init must run first, because both use the Menu it sets.
 */
using UnityEngine;

public abstract class GWTabPanel : GWMenuElement {

    public GWMenuElement InitialSelection;
    public GWTabPanelMenu ParentTabPanelMenu;

    public bool RememberActiveSelection = true;
    protected GWMenuElement SavedSelection;
    protected abstract int TabIndex { get; }

    public GWMenu Menu { get; private set; }

    public override void Init(GWMenuElement parent) {
        base.Init(parent);
        Menu = parent as GWMenu;

        // A ParentTabPanelMenu assigned in advance is kept; otherwise the parent is used if it is
        // a GWTabPanelMenu.
        if (ParentTabPanelMenu == null) {
            ParentTabPanelMenu = parent as GWTabPanelMenu;
        }
    }

    public virtual void Activate() {
        // Enabled before the check below, since a saved selection inside this page reads as
        // inactive while the page is hidden.
        gameObject.SetActive(true);

        // The saved selection is reused only if it is still active in the hierarchy; otherwise
        // InitialSelection is selected.
        if (RememberActiveSelection && SavedSelection != null && SavedSelection.gameObject.activeInHierarchy) {
            Menu.SelectedElement = SavedSelection;
        } else {
            Menu.SelectedElement = InitialSelection;
        }

        if (ParentTabPanelMenu != null) {
            ParentTabPanelMenu.ActiveTabIndex = TabIndex;
        } else {
            Debug.LogWarning(string.Format("{0} does not have their parent tab panel menu set! Please set their ParentTabPanelMenu to its GWTabPanelMenu parent or else weird stuff may happen", gameObject.name));
        }
    }

    public virtual void Deactivate() {
        if (RememberActiveSelection && Menu.SelectedElement != null) {
            // Saved before hiding. A null selection leaves the previous save in place.
            SavedSelection = Menu.SelectedElement;
        }
        gameObject.SetActive(false);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
        return false;
    }

    public virtual void SetTabVisibility(bool enable) {
        GWTabPanelMenu tabPanelMenu = Menu as GWTabPanelMenu;
        if (tabPanelMenu != null) {
            var tabButtons = tabPanelMenu.TabButtons;
            // TabIndex is checked against TabButtons, and nothing changes when it is out of range.
            if (tabButtons != null && TabIndex >= 0 && TabIndex < tabButtons.Count) {
                var menuTabButton = tabButtons[TabIndex];
                menuTabButton.Disabled = !enable;
                menuTabButton.gameObject.SetActive(enable);
            }
        }
    }

}

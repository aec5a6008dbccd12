/*
 * Base for the offers menu tabs, where a tab's index is its TabType. EnableTabVisibility shows or
 * hides the matching tab button in the parent OffersMenu. OnPurchaseStart closes the menu through
 * its back-button handler when asked to.
 */
using UnityEngine;

public abstract class OffersMenuBaseTab : GWTabPanel
{
    public OffersMenu.TabTypes TabType;

    public bool HasLoaded { get; protected set; }

    protected override int TabIndex { get { return (int)TabType; } }

    public virtual void EnableTabVisibility(bool enable)
    {
        OffersMenu parent = Menu as OffersMenu;
        if(parent != null)
        {
            System.Collections.Generic.List<GWTabToggle> tabButtons = parent.TabButtons;
            if (TabIndex >= 0 && TabIndex < tabButtons.Count)
            {
                GWTabToggle tab = tabButtons[TabIndex];
                tab.Disabled = !enable;
                tab.gameObject.SetActive(enable);
            }
        }

        // A hidden tab counts as loaded.
        if (!enable)
            HasLoaded = true;
    }

    protected virtual void OnPurchaseStart(bool shouldClose)
    {
        if (!shouldClose)
            return;

        if(Menu != null)
            Menu.OnBackButtonEvent(null);
    }
}

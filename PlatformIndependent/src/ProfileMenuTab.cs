/*
 * Base class for ProfileMenu tabs. Each tab's index is the numeric value of its TabType, it keeps
 * a typed reference to its parent profile menu, and it loads profile data through a coroutine that
 * runs on the parent menu.
 */
using UnityEngine;
using System.Collections;

public abstract class ProfileMenuTab : GWTabPanel
{
    protected override int TabIndex
    {
        get
        {
            return (int)this.TabType;
        }
    }

    public ProfileMenu.ProfileTabs TabType;

    protected ProfileMenu ParentProfileMenu;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        ParentProfileMenu = ParentTabPanelMenu as ProfileMenu;
        if (ParentProfileMenu == null)
        {
            Debug.LogError(this.gameObject.name + " is not a profile menu tab child?!");
        }
    }

    protected abstract IEnumerator InitProfileDataAsync(GWUserData userData);
    public Coroutine InitProfileData(GWUserData userData)
    {
        return ParentTabPanelMenu.StartCoroutine(InitProfileDataAsync(userData));
    }

    public override void Activate()
    {
        InitialSelection = Menu.SelectedElement;
        base.Activate();
    }

    public virtual void OnPop()
    {
        // do nothing here, in case the subclass doesn't have an implementation.
    }
}

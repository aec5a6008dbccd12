/*
 * Base for each tab panel of the upgrade menu. Init links a panel to its parent UpgradeMenu and
 * resets the static IsBusy. Activate records the panel's tab as current, refreshes it and
 * subscribes it to user-data changes, and Deactivate unsubscribes it. Troop and class data are
 * read through the parent menu, and every coroutine runs on that menu. LaunchConnectingMenu shows
 * a connecting overlay until both the given action coroutine and an optional particle effect
 * finish, tracked by two flags that the launch coroutine polls each frame.
 */
using UnityEngine;
using System.Collections;

public class UpgradeMenuTabPanel : GWTabPanel
{
    protected const string BACKGROUND_FILE_BASE = "AlchemyLab";

    protected bool _IsActive = false;

    public UpgradeMenu.TabTypes TabType;

    public UpgradeMenu UpgradeMenu
    {
        get;
        private set;
    }

    protected override int TabIndex
    {
        get { return (int)this.TabType; }
    }

    public GWTroopDataProgress Troop
    {
        get { return this.UpgradeMenu.Troop; }
    }

    public HeroClassProgress ClassProgress
    {
        get { return this.UpgradeMenu.ClassProgress; }
    }

    public HeroClassData ClassData
    {
        get { return this.UpgradeMenu.ClassData; }
    }

    public bool IsHeroClass
    {
        get { return this.UpgradeMenu.IsHeroClass; }
    }

    /// <summary>
    /// Static and shared by every panel; Init on any panel resets it to false.
    /// </summary>
    public static bool IsBusy { get; protected set; }

    public bool ConnectingMenuActionBusy { get; protected set; }
    public bool ConnectingMenuEffectPlaying { get; protected set; }

    public bool IsActive {
        get { return _IsActive; }
        set
        {
            // Only a real change starts the fade; IsFading then stays true for 0.3 seconds.
            bool changed = _IsActive != value;
            _IsActive = value;

            if (changed) {
                this.IsFading = true;
                this.UpgradeMenu.StartCoroutine(this.ClearFadeFlag());
            }
        }
    }

    public bool IsFading { get; protected set; }

    protected GWUserData UserData
    {
        get { return GWGameState.Inst.UserData; }
    }

    protected virtual bool InputBlocked
    {
        get { return UpgradeMenuTabPanel.IsBusy; }
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        this.UpgradeMenu = parent as UpgradeMenu;

        UpgradeMenuTabPanel.IsBusy = false;
    }

    public override void Activate()
    {
        base.Activate();

        this.UpgradeMenu.CurrentTabIndex = this.TabType;

        this.RefreshData();

        // Subscribed on each activation and removed on each deactivation, so only active panels
        // refresh on user-data changes.
        GWGameState.Inst.OnUserDataChanged += RefreshData;

        this.IsActive = true;
    }

    public override void Deactivate()
    {
        base.Deactivate();

        if (GWGameState.Inst != null)
        {
            GWGameState.Inst.OnUserDataChanged -= RefreshData;
        }

        this.IsActive = false;
    }

    public virtual void RefreshData()
    {
    }

    protected IEnumerator ClearFadeFlag()
    {
        yield return new WaitForSeconds(0.3f);

        this.IsFading = false;
    }

    protected TroopCard CreateTroopCard(GameObject parent)
    {
        var troopCardObj = TroopCardMgr.InitTroopCardGameObject(TroopCard.CardStyles.LargeTroop, parent.transform, null);

        troopCardObj.transform.localPosition = Vector3.zero;

        troopCardObj.transform.localScale = Vector3.one;

        var troopCard = troopCardObj.GetComponent<TroopCard>();
        troopCard.DisableProfileUpdates();

        this.UpgradeMenu.SetTroopCardUIDepth(troopCard);

        return troopCard;
    }

    public Coroutine LaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect)
    {
        return this.UpgradeMenu.StartCoroutine(this.OnLaunchConnectingMenu(action, text, playConnectionMenuEffect));
    }

    protected IEnumerator OnLaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect)
    {
        GWMenuSuperSystem.Inst.LaunchConnectingMenu(text);

        // StartCoroutine runs each coroutine up to its first yield at once, so both busy flags are
        // set before the wait loop first checks them.
        if (playConnectionMenuEffect)
        {
            this.UpgradeMenu.StartCoroutine(this.PlayConnectionMenuEffect());
        }

        this.UpgradeMenu.StartCoroutine(this.MonitorConnectionMenuAction(action));

        while (this.ConnectingMenuActionBusy || this.ConnectingMenuEffectPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        GWMenuSuperSystem.Inst.PopConnectingMenu();
    }

    protected IEnumerator MonitorConnectionMenuAction(Coroutine action)
    {
        this.ConnectingMenuActionBusy = true;

        // Yielding a Coroutine resumes only after that coroutine has finished.
        yield return action;

        this.ConnectingMenuActionBusy = false;
    }

    public ParticleEffect ActionEffect;
    public Transform ActionEffectParent;

    protected IEnumerator PlayConnectionMenuEffect()
    {
        this.ConnectingMenuEffectPlaying = true;

        // Without an effect the flag clears at once, and the overlay waits on the action alone.
        if (this.ActionEffect != null)
        {
            // The effect targets the hero class image for heroes and the troop image otherwise, at
            // that widget's depth, and the wait lasts its LifeTime.
            UIWidget targetWidget = this.Troop.IsHero ? this.UpgradeMenu.HeroClassImage : this.UpgradeMenu.TroopImage;

            ParticleEffect.Create(this.ActionEffect, this.ActionEffectParent, targetWidget, targetWidget.depth);

            yield return new WaitForSeconds(this.ActionEffect.LifeTime);
        }

        this.ConnectingMenuEffectPlaying = false;
    }
}

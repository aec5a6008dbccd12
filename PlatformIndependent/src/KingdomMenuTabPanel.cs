/*
 * Ties a tab panel to its enclosing KingdomMenu and passes that menu's power rank and progress on
 * to subclasses. Activate refreshes the tab and subscribes RefreshData to user data changes, and
 * Deactivate removes that handler. Init must be given a KingdomMenu before Activate runs, because
 * Activate and both getters read ParentKingdomMenu.
 */
using UnityEngine;

public class KingdomMenuTabPanel : GWTabPanel
{
    public KingdomMenu.KingdomTabs TabType;

    public KingdomMenu ParentKingdomMenu { get; protected set; }

    protected override int TabIndex {
        get { return (int)TabType; }
    }

    protected int KingdomPowerRank {
        get { return ParentKingdomMenu.KingdomPowerRank; }
    }
    protected GWProgress KingdomProgress {
        get { return ParentKingdomMenu.KingdomProgress; }
    }
    
    public override void Init(GWMenuElement parent) {
        base.Init(parent);

        ParentKingdomMenu = parent as KingdomMenu;
    }
    
    public override void Activate() {
        base.Activate();
        ParentKingdomMenu.ShowNewTroop();
        RefreshData();

        GWGameState.Inst.OnUserDataChanged += RefreshData;
    }

    public override void Deactivate() {
        base.Deactivate();

        // The unsubscribe is skipped when the game state instance is already null.
        if (GWGameState.Inst != null) {
            GWGameState.Inst.OnUserDataChanged -= RefreshData;
        }
    }
    
    public virtual void RefreshData() { }
}

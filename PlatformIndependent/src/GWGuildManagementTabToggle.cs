/*
 * A tab toggle that, once given a parent guild management menu, switches that menu to this tab's
 * management type and plays a button sound each time the tab is turned on. Turning the tab off
 * does nothing.
 */
using UnityEngine;

public class GWGuildManagementTabToggle : GWTabToggle
{
    public GWGuildManagementMenu GuildManagementMenu { get; set; }

    public GWGuildManagementMenu.ManageTypes ManagementTabType;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        // The handler is added in Awake and removed in OnDestroy, so it stays attached for the
        // object's whole lifetime.
        OnToggle += ToggleTab;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnToggle -= ToggleTab;
    }

    public override void Init(GWMenuElement parent)
    {
       base.Init(parent);

       // This stays null when the parent is any other menu type, and ToggleTab then returns at
       // once.
       GuildManagementMenu = parent as GWGuildManagementMenu;
    }

    protected override void ToggleTab( bool toggledOn )
    {
        if ( GuildManagementMenu == null )
            return;

        if ( toggledOn )
        {
            GuildManagementMenu.ToggleOnManageType( ManagementTabType );
            SoundManager.Inst.PlayByPath( "Sounds/FX/ButtonDown.mp3" );
        }
    }
}

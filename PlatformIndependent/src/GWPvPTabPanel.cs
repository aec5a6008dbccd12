/*
 * Tab panel for the PvP menu that maps its PvPTabs value to the base tab index and, on activation
 * or entry, shows or hides the menu's background avatar according to ShowAvatar.
 */
using UnityEngine;

public class GWPvPTabPanel : GWTabPanel
{
    public PvPv2Menu.PvPTabs TabType;
    public bool ShowAvatar;

    protected PvPv2Menu PvPMenu { get; set; }
    protected override int TabIndex { get { return (int)TabType; } }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        PvPMenu = parent as PvPv2Menu;
    }
    public override void Activate()
	{
		base.Activate();
        PvPMenu.ToggleAvatar(ShowAvatar);
	}
    public override void OnEnter()
    {
        base.OnEnter();
        PvPMenu.ToggleAvatar(ShowAvatar);
    }
}

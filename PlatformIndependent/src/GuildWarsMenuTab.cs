/*
 * Base for each guild wars tab panel, binding it to its TabType and the owning menu. Activate
 * refreshes the tab and subscribes RefreshData to user data changes; Deactivate removes that
 * subscription, so the two calls must stay paired.
 */
using UnityEngine;


public abstract class GuildWarsMenuTab : GWTabPanel
{
	public GuildWarsMenu.TabTypes TabType;
	public GuildWarsMenu GuildWarsMenu;

	[HideInInspector]
	public bool Exiting = false;
	protected override int TabIndex => (int)TabType;

	public GuildData GuildData => GWGameState.Inst.GuildData;
	public GuildWarsDataClass GuildWarsData => GWGameState.Inst.GuildWarsData;

    public virtual bool InputBlocked
    {
        get
        {
			// A tab with no owning menu is never blocked; otherwise it follows the menu, including
			// while the menu saves and exits.
			return GuildWarsMenu != null && GuildWarsMenu.InputBlocked;
        }
    }

    public override void Activate()
	{
		base.Activate();
		GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(false);
		RefreshData();
		GWGameState.Inst.OnUserDataChanged += RefreshData;
	}

	public override void Deactivate()
	{
		base.Deactivate();
		GWGameState.Inst.OnUserDataChanged -= RefreshData;
	}

	public abstract void RefreshData();
}

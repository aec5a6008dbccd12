/*
 * Base for the guild menu's tab panels. It maps TabType to the tab index, exposes the game state's
 * guild data, and calls RefreshData on activation and on every user-data change until it is
 * deactivated.
 */
using UnityEngine;

public class GuildMenuTab : GWTabPanel
{
	public GuildMenu.GuildTabs TabType;
	public GuildMenu GuildMenu;
	
	[HideInInspector]
	public bool Exiting = false;
	
	
	public GuildData GuildData
	{
		get { return GWGameState.Inst.GuildData;  }
	}
	
	
	protected override int TabIndex
	{
		get { return (int)TabType; }
	}
	
	public override void Activate()
	{
		base.Activate();
		RefreshData();

		// Deactivate removes this handler. Activate and Deactivate must stay paired, or the
		// handler is added more than once.
		GWGameState.Inst.OnUserDataChanged += RefreshData;
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		GWGameState.Inst.OnUserDataChanged -= RefreshData;
	}

	public virtual void RefreshData()
	{
		// override me
	}
	
	public virtual void OnPop()
	{
	}
}

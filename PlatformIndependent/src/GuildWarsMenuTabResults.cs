using UnityEngine;

/// <summary>
/// Results tab: shows the current results by pushing a results menu while the tab is active.
/// </summary>
public class GuildWarsMenuTabResults : GuildWarsMenuTab
{
	public GuildWarsGuildResultsMenu GuildResultsMenuPrefab;
	
	public override void RefreshData()
	{
	}

	public override void Activate()
	{
		base.Activate();

		GuildWarsGuildResultsMenu.InitData initData = new GuildWarsGuildResultsMenu.InitData( GuildWarsData.GuildWarsUserResults, false, GuildWarsMenu.OnControllerEvent, GuildWarsMenu );

		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu( GuildResultsMenuPrefab , null, false, false , initData);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		PopResultsMenu();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
			return true;

		if(controllerEvent.IsBackButton)
		{
			PopResultsMenu();
		}
			
		return base.OnControllerEvent(controllerEvent);
	}

	private void PopResultsMenu()
	{
		//if we arent focused on GuildWarsGuildResultsMenu, something has gone wrong (ie lost connection / logged in/out on other device
		//dont try pop, just exit to relogin
		if( GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu().GetType() == typeof(GuildWarsGuildResultsMenu))
		{
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
		}
	}
}

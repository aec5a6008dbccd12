/*
 * Hosts the guild admin tabs and coordinates saving when the menu closes. CloseMenu asks every tab
 * whether a save is required. If any says yes, it sends the guild management request under a
 * loading screen, blocks input while that runs, and closes afterwards. Pushing the menu sets the
 * background from the guild data, and popping it forwards OnPop to each admin tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildAdminMenu : GWTabPanelMenu
{
	/// <summary>
	/// Values match the tab indices exposed through ActiveTabIndex and InitialTabIndex; Count is
	/// one past the last tab.
	/// </summary>
	public enum GuildAdminTabs : int
	{
		Manage = 0,
		Recruit = 1,
		Ranks = 2,
		Shield = 3,
		Backdrop = 4,
		Goals = 5,

		Count,
	}

	// Variables
	public GuildAdminTabs ActiveTab = GuildAdminTabs.Manage;
	public GuildAdminTabs InitialTab = GuildAdminTabs.Manage;

	public GuildData GuildData;

	// InGame Data
	protected bool IsBusy = false;

	public override int ActiveTabIndex { get { return (int)ActiveTab; } set { ActiveTab = (GuildAdminTabs)value; } }
	public override int InitialTabIndex { get { return (int)InitialTab; } set { InitialTab = (GuildAdminTabs)value; } }

	public override bool InputBlocked
	{
		get
		{
			// Input is blocked while a save runs, when the base menu blocks it, or when the active
			// tab reports it blocked.
			if (IsBusy || base.InputBlocked)
			{
				return true;
			}
			var activeTab = ActivePanel as GuildAdminMenuTab;
			if (activeTab != null && activeTab.InputBlocked)
			{
				return true;
			}
			return false;
		}
	}

	public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
	{
		yield return RefreshData();
	}

	public Coroutine RefreshData(bool forceRefresh = true)
	{
		return GWMaster.Inst.StartCoroutine(RefreshDataCoroutine(forceRefresh));
	}

	IEnumerator RefreshDataCoroutine(bool forceRefresh)
	{
		yield break;
	}

	public void RefreshDataNoForce()
	{
		RefreshData(false);
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
	}

	public override void OnPush()
    {
		GWGameState.Inst.GuildData.SetBackgroundFromGuildData();
        base.OnPush();
    }

    public override void OnPop()
    {
        base.OnPop();

        int tabCount = TabButtons.Count;
        for(int i = 0; i < tabCount; ++i)
        {
            if(TabButtons[i] == null)
            {
                continue;
            }
            GuildAdminMenuTab guildAdminTab = TabButtons[i].ActivatedPanel as GuildAdminMenuTab;
            if(guildAdminTab == null)
            {
                continue;
            }
            guildAdminTab.OnPop();
        }
    }

	public override void CloseMenu()
	{
		bool saveRequired = false;
		int tabCount = TabButtons.Count;
		for (int i = 0; i < tabCount; ++i)
		{
			if (TabButtons[i] == null)
			{
				continue;
			}
			GuildAdminMenuTab guildAdminTab = TabButtons[i].ActivatedPanel as GuildAdminMenuTab;
			if (guildAdminTab == null)
			{
				continue;
			}
			// Every tab is asked, without stopping at the first yes, because SaveRequired on some
			// tabs also writes their edits into GuildData before the save.
			if (guildAdminTab.SaveRequired())
			{
				saveRequired = true;
			}
		}

		if (saveRequired)
		{
			SaveGuildData(true);
		}
		else
		{
			base.CloseMenu();
		}
	}

	protected Coroutine SaveGuildData(bool closeMenu)
	{
		return GWGameState.Inst.StartCoroutine(SaveGuildDataAsync(closeMenu));
	}

	protected IEnumerator SaveGuildDataAsync(bool closeMenu)
	{
		// IsBusy stays set for the whole request, so OnControllerEvent swallows controller input
		// until the request finishes.
		IsBusy = true;

		yield return DoWithLoadingScreen(GWGuildManagementLoader.DoRequest());

		IsBusy = false;

		if(closeMenu)
		{
			// Close menu after save
			base.CloseMenu();
		}
	}
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			// Returning true consumes the event, so it does not reach the tabs while input is
			// blocked.
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}
}

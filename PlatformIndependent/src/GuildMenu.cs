/*
 * Hosts the player's guild screen as a tab panel menu whose tabs follow GuildTabs. Menu data
 * chooses the opening tab, and a player who is not in a guild is redirected on push to the
 * no-guild menu. OnEnter fills the title and backdrop from the game state's guild data and may
 * show a tutorial prompt. Start lowers the kingdom backdrop panel's sorting order, and OnPop
 * restores it, deactivates the active tab and pops every tab panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/* The player's guild screen */
public class GuildMenu : GWTabPanelMenu
{
    // An enum containing all the tabs as well as their index
    public enum GuildTabs
    {
        Statues = 0,
        Tasks = 1,
        Seals = 2,
        Roster = 3,
        Shop = 4,
        League = 5,
        /// <summary>
        /// Count is the number of tabs, not a tab of its own.
        /// </summary>
        Count = 6
    }

	// Initialisation data passed to this menu
	public class GuildInitData : GWMenuData
	{
		public const GuildMenu.GuildTabs DEFAULT_TAB = GuildTabs.Statues;
		public GuildMenu.GuildTabs InitTab;
	
		public GuildInitData(GuildTabs openTab)
		{
			InitTab = openTab;
		}
	}

	/// <summary>
	/// The ActiveTabIndex setter keeps this in step; OnPop and CloseMenu read it.
	/// </summary>
	public GuildTabs ActiveTab = GuildTabs.Statues;
    public GuildTabs InitialTab = GuildTabs.Statues;

	public GuildData PlayerGuildData;

    // The detailed contribute menu prefab.
    public GuildTasksContribute ContributeMenuPrefab;
    public GuildPermissionsMenu GuildPermissionsMenu;
    // A label displaying the guild name.
    public UILabel GuildTitle;
    // The menu used to show a guild event message.
    public GuildMenuEventMessage EventMessage;
    public GWMenu GuildNoneMenuPrefab;
    public SetKingdomBackdrop KingdomBackdropSetter;

	/// <summary>
	/// The kingdom backdrop panel's sorting order, saved by Start and written back in OnPop.
	/// </summary>
	private int kingdomBackdropSortOrder;

    #region GWTabPanelMenu implemenation

    /* The tab that is currently active on this menu. */
    public override int ActiveTabIndex
    {
		get
		{
			return activeTabIndex;
		}

		set
		{
			activeTabIndex = value;
			ActiveTab = (GuildTabs) value;
		}
    }
	private int activeTabIndex;

	public override int InitialTabIndex
	{
		get
		{
			return initialTabIndex;
		}
		set
		{
			initialTabIndex = value;
		}
	}
	private int initialTabIndex;
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// Any other menu data, or none, opens the Statues tab.
		GuildInitData data = menuData as GuildInitData;
		if (data != null)
		{
			InitialTab = data.InitTab;
		}
		else
		{
			InitialTab = GuildTabs.Statues;
		}
		InitialTabIndex = (int) InitialTab;
	}

    #endregion

    #region GWMenu overrides

	protected void Start()
	{
		UIPanel kingdomBackdrop = KingdomBackdrop.Inst.FindComponentInParentsRecursively<UIPanel>();
		kingdomBackdropSortOrder = kingdomBackdrop.sortingOrder;
		// The original order is saved first so that OnPop can put it back.
		kingdomBackdrop.sortingOrder = -1;

		// The player must be in a guild to be part of a team
		if (GWGameState.Inst.UserData.IsInGuild)
		{
			PlatformIndependent.AchievementManager.UpdateAchievementStatic(12, 1);
			GWTrophyMgr.Inst.AwardTrophyChecked("Team Player", true);
		}
	}

    /* A player outside a guild is sent to the no-guild menu instead */
	public override void OnPush()
	{
		if (!GWGameState.Inst.UserData.IsInGuild)
        {
            // The redirect runs as a coroutine on the game state, while this menu is deactivated
            // and skips the base OnPush.
            GWGameState.Inst.StartCoroutine(GoToGuildNoneMenu());
			this.gameObject.SetActive(false);
            return;
        }

		base.OnPush();
	}

    public override void OnEnter()
    {
        base.OnEnter();
		PlayerGuildData = GWGameState.Inst.GuildData;
		GuildTitle.text = PlayerGuildData.Name;
		PlayerGuildData.SetBackgroundFromGuildData();

		if (KingdomBackdropSetter != null)
		{
			KingdomBackdropSetter.Refresh();
		}
		
		// The step is marked complete only from the dialog callback, which also opens help; until
		// that callback runs, the prompt is shown again on each entry.
		if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.GuildHelp))
		{
			MessageDialog.ShowMessage("[TUTORIAL_TO_SHOW]", "[TUTORIAL_INTRODUCTION]", "[OKAY]", null,
				delegate (int result) {
					this.LaunchHelp();
					GWGameState.Inst.UserData.SetTutorialComplete(TutorialMenu.TutorialStep.GuildHelp);
				}, null, null, null);
		}
    }

	public override void OnPop()
	{
		base.OnPop();

		// The active tab is found through ActiveTab and flagged as exiting before it is
		// deactivated; it is then popped again along with the others in the loop below.
		GuildMenuTab activeTabPanel = TabButtons[(int) ActiveTab].ActivatedPanel as GuildMenuTab;
		if (activeTabPanel != null)
		{
			activeTabPanel.Exiting = true;
			activeTabPanel.Deactivate();
		}

		UIPanel kingdomBackdrop = KingdomBackdrop.Inst.FindComponentInParentsRecursively<UIPanel>();
		kingdomBackdrop.sortingOrder = kingdomBackdropSortOrder;

		for (int i = 0; i < TabButtons.Count; i++)
		{
			if (TabButtons[i] == null)
				continue;

			GuildMenuTab tabPanel = TabButtons[i].ActivatedPanel as GuildMenuTab;
			if (tabPanel == null)
				continue;

			tabPanel.OnPop();
		}
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While input is blocked, every event is reported as handled.
		if (InputBlocked)
		{
			return true;
		}
		
		// Clicking the left stick opens the guild help menu instead of passing the event to the
		// base.
		if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			LaunchHelp();
			return true;
		}
		else
		{
			return base.OnControllerEvent(controllerEvent);
		}
	}

	public void LaunchHelp()
	{
		GWMenuSuperSystem.Inst.LaunchGuildHelpMenu();
	}

	public override void CloseMenu()
	{
		// If the player is on the guild shop tab, pop back to this menu
		// before closing it.
		if (ActiveTab == GuildTabs.Shop)
		{
			// From the shop tab, the primary menu system first pops back to this menu and only
			// then runs the base close.
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopToMenu(typeof(GuildMenu));
		}

		base.CloseMenu();
	}

	public void SetInitialTab(GuildTabs tab)
	{
		InitialTab = tab;
	}

	public void ShowEventMessage(string title, string message)
	{
		MenuSystem.PushMenu(EventMessage, null, false, false, new GuildMenuEventMessage.InitData(title, message));
	}

    public IEnumerator GoToGuildNoneMenu()
    {
		// Waits on whatever LaunchGuildNoneMenu returns before the coroutine ends.
		yield return GWMenuSuperSystem.Inst.LaunchGuildNoneMenu();
    }
    #endregion
}

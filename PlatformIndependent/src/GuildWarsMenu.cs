/*
 * Runs the guild wars screen: a tabbed menu whose tab panels are enabled or disabled by whether
 * the player takes part in the current war, plus a banner explaining why they cannot play. On
 * entry it refreshes the active tab, may prompt guild officers to register once, and picks the
 * banner text from the live event window and the current war day. OnPush snapshots the player's
 * defense team indices. Closing then validates those indices against the snapshot and, only if
 * they changed, saves them through a loader before the menu is popped. A coroutine started in Init
 * polls once a second and forces the menu closed after the guild event ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildWarsMenu : GWTabPanelMenu
{ 
	public GuildWarsRegisterMenu GuildWarsRegisterMenuPrefab;
	public SetKingdomBackdrop KingdomBackdropSetter;

	public GameObject NotInvolvedInCurrentWarMessage;
	public UILabel NotInvolvedInCurrentWarLabel;

	/// <summary>
	/// TabDisabledIfNotParticipatingInCurrentGuildWar is indexed in step with TabButtons in Init,
	/// so it needs at least as many entries as there are tab buttons.
	/// </summary>
	[Tooltip("Should be TabTypes.Count long, with a true being set for tabs that are disabled if not participating in the current week's guild war.")]
	public bool[] TabDisabledIfNotParticipatingInCurrentGuildWar = new bool[(int)TabTypes.Count];

	public enum TabTypes
	{
		Schedule,
		Defense,
		Sentinels,
		Attack,
		Results,
		Ranking,
		/// <summary>
		/// Count is not a real tab; it only sizes per-tab arrays.
		/// </summary>
		Count
	}

	public TabTypes InitialTab { get; private set; }
	public TabTypes ActiveTab { get; private set; }

	private GuildData GuildData => GWGameState.Inst.GuildData;
	private GuildWarsDataClass GuildWarsData => GWGameState.Inst.GuildWarsData;

	/// <summary>
	/// These map the base class's integer tab indices onto TabTypes by casting, so tab button order
	/// must match the enum order.
	/// </summary>
	public override int ActiveTabIndex { get => (int)ActiveTab; set => ActiveTab = (TabTypes)value; }
	public override int InitialTabIndex { get => (int)InitialTab; set => InitialTab = (TabTypes)value; }

	private bool RefreshKingdomBackdropOnEnter;

	private bool ShowingClosePopup;

	private bool RunLoaders;
	public override bool InputBlocked
	{
		get
		{
			// Input also stays blocked while SaveAndPopMenuCoroutine is saving, so no second close
			// or tab action can start mid-save.
			return base.InputBlocked || savingDataAndExiting;
		}
	}

	public class InitData : GWMenuData
	{
		public bool RunLoaders;

		public InitData(bool runLoaders)
		{
			RunLoaders = runLoaders;
		}
	}

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// RunLoaders stays false unless the menu is pushed with an InitData, so the manual loaders
		// are skipped by default.
		if (menuData is InitData guildWarsData)
		{
			RunLoaders = guildWarsData.RunLoaders;
		}
	}

	public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
	{
		if (RunLoaders)
		{
			// Loaders run one after another, each waited on before the next starts.
			for (int i = 0; i < loaders.Count; i++)
			{
				yield return loaders[i].Load();
			}
		}
		yield break;
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// Without guild wars data no tab is initialised or disabled and MonitorClose is never
		// started.
		if (GuildWarsData == null)
		{
			return;
		}

		for (int i = 0; i < TabButtons.Count; i++)
		{
			if (TabButtons[i] != null)
			{
				// A tab is initialised when the player is in the current war or the tab is not
				// flagged; otherwise, or when it has no panel, its button is disabled.
				if ((GuildWarsData.IsPlayingGuildWars || !TabDisabledIfNotParticipatingInCurrentGuildWar[i]) && TabButtons[i].ActivatedPanel != null)
				{
					TabButtons[i].ActivatedPanel.Init(this);
				}
				else
				{
					TabButtons[i].Disabled = true;
				}
			}
			else
			{
				Debug.LogError($"TabButton or ActivatedPanel at index {i} is null");
			}
		}
		StartCoroutine(MonitorClose());
	}

	/// <summary>
	/// Static, so it is shared by every instance and the register prompt is shown at most once
	/// while it stays true; nothing here resets it.
	/// </summary>
	private static bool ShownRegisterPopup = false;
	public override void OnEnter()
	{
		base.OnEnter();

		// The flag is false on the first OnEnter, so the backdrop is refreshed on every entry
		// except the first.
		if (RefreshKingdomBackdropOnEnter)
		{
			KingdomBackdropSetter.Refresh();
		}
		RefreshKingdomBackdropOnEnter = true;
		NotInvolvedInCurrentWarMessage.SetActive(false);

		try
		{
			// Any exception here is ignored, for example when the active panel has no
			// GuildWarsMenuTab component and GetComponent returns null.
			TabButtons[ActiveTabIndex].ActivatedPanel.GetComponent<GuildWarsMenuTab>().RefreshData();
		}
		catch { }

		// A rank number at or below the feature minimum qualifies, so lower numbers count as
		// higher ranks here.
		if (!ShownRegisterPopup && GuildWarsData != null && !GuildWarsData.GuildWarsRegistered && GWGameState.Inst.UserData.GuildRank <= GWGameState.Inst.Features.MinGuildRankRequiredForGuildWarsRegister)
		{
			OpenRegisterMenu();
			ShownRegisterPopup = true;
		}

		if (GuildWarsData != null)
		{
			long gameTime = 0;
			LiveEventsStartEndTime guildWarsEvent;
			long eventStartTime = 0;
			long eventEndTime = 0;
			bool currentlyActive = false;


			gameTime = GWGameState.Inst.CurrentServerTime;
			guildWarsEvent = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.GuildWars);
			eventStartTime = 0;
			eventEndTime = 0;
			// With no guild wars live event both bounds stay 0, so currentlyActive is false and
			// the registration texts are chosen.
			if (guildWarsEvent != null)
			{
				eventStartTime = guildWarsEvent.StartDateMilliseconds;
				eventEndTime = guildWarsEvent.EndDateMilliseconds;
			}
			currentlyActive = (gameTime > eventStartTime && gameTime < eventEndTime);
			// 24 × 60 × 60 × 1000 = 86,400,000 ms; a player who joined the guild more than one day
			// after the event started is told they cannot take part.
			long timeAddition = eventStartTime + (24 * 60 * 60 * 1000); // Add one day onto event start time

			if (!currentlyActive)
			{
				if (!GuildWarsData.GuildWarsRegistered)
				{
					NotInvolvedInCurrentWarLabel.TextId("[REGISTER_GW]");
				}
				else
				{
					NotInvolvedInCurrentWarLabel.TextId("[REGISTERED_FOR_NEXT_GUILD_WAR]");
				}
			}
			else if (GWGameState.Inst.UserData.GuildJoinTime is long userGuildJoinTime && userGuildJoinTime > timeAddition && GuildWarsData.GuildWarsCurrentDay > -1)
			{
				NotInvolvedInCurrentWarLabel.TextId("[GUILD_WARS_CANNOT_PARTICIPATE_REASON_JOIN_TIME]");
			}
			else if (GuildWarsData.GuildWarsNextDayTime - gameTime <= 0)
			{
				NotInvolvedInCurrentWarLabel.TextId(GuildWarsData.GuildWarsCurrentDay >= 5 ? "[GUILD_WARS_WEEK_ENDED]" : "[GUILD_WARS_DAY_ENDED]");
			}
		}
	}

	private int[] GuildWarDefenseTeamsOnPush = null;

	public override void OnPush()
	{
		// Clone gives an independent copy, so later edits to GuildWarsTeams do not change this
		// snapshot that validation and the save check compare against.
		GuildWarDefenseTeamsOnPush = (int[])GWGameState.Inst.UserData.GuildWarsTeams.Clone();
		base.OnPush();
	}

	public override void OnPop()
	{
		base.OnPop();
		if (ActivePanel != null)
		{
			ActivePanel.Deactivate();
		}

		// Clears the flag StartGuildBattle on the attack tab sets when a guild war fight begins.
		GWGameState.Inst.IsGuildWar = false;
	}

	public override void OnExit()
	{
		base.OnExit();

		GuildWarsMenuTabDefense defenseTabPanel = TabButtons[(int)ActiveTab].ActivatedPanel as GuildWarsMenuTabDefense;
		// Only a defense tab that currently shows its team lists writes its selection back into
		// the user's guild war teams.
		if (defenseTabPanel != null && defenseTabPanel.TeamListsActive)
		{
			GWGameState.Inst.UserData.GuildWarsTeams = defenseTabPanel.GetGuildWarDefenseTeamIndicies();
		}
	}

	public override void CloseMenu()
	{
		// A results menu on top is popped first so the pop done after saving removes this menu.
		if (MenuSystem.GetTopMenu() as GuildWarsGuildResultsMenu)
		{
			MenuSystem.PopActiveMenu(true);
		}
		// The save coroutine is hosted by GWGameState.Inst rather than this component, so it is
		// not tied to this menu's GameObject staying active.
		GWGameState.Inst.StartCoroutine(SaveAndPopMenuCoroutine());
	}

	protected override bool OnMenuControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.Button == GameController.Buttons.North)
		{
			OpenRegisterMenu();
			return true;
		}

		if(controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
			ShowHelp();
        }

		return false;
	}

	private bool savingDataAndExiting = false;
	public IEnumerator SaveAndPopMenuCoroutine()
	{
		// Repeated close requests during a save are dropped; the flag is cleared only after
		// base.CloseMenu.
		if (savingDataAndExiting)
		{
			yield break;
		}
		savingDataAndExiting = true;
		if (TabButtons[(int)ActiveTab].ActivatedPanel is GuildWarsMenuTabDefense defenseTabPanel)
		{
			defenseTabPanel.Deactivate();
		}
		yield return StartCoroutine(SaveDefenseTeamInformationIfRequired());
		base.CloseMenu();
		savingDataAndExiting = false;
	}

	public IEnumerator SaveDefenseTeamInformationIfRequired()
	{
		// Validation runs first so the comparison and the save both use corrected indices.
		ValidateDefenseTeams();
		if (DoDefenseTeamsNeedSaving())
		{
			GWGuildWarsSaveDefenseTeamsLoader saveDefenseTeamsLoader = GWGuildWarsSaveDefenseTeamsLoader.Inst;
			saveDefenseTeamsLoader.GuildWarsTeams = GWGameState.Inst.UserData.GuildWarsTeams;
			yield return DoWithLoadingScreen(saveDefenseTeamsLoader.Load());
		}
		yield break;
	}

	public void ValidateDefenseTeams()
	{
		GWUserData user = GWGameState.Inst.UserData;
		Team[] teams = user.Teams;
		if (teams != null)
		{
			int teamIndex = 0;
			for (int i = 0; i < user.GuildWarsTeams.Length; i++)
			{
				// Each defense slot holds an index into user.Teams; an index pointing past the end
				// falls back to the pushed snapshot value when that is in range, else 0.
				teamIndex = user.GuildWarsTeams[i];
				if (teamIndex < teams.Length)
				{
					if (Team.IsEmptyTeam(teams[teamIndex]))
					{
						user.GuildWarsTeams[i] = GuildWarDefenseTeamsOnPush != null ? GuildWarDefenseTeamsOnPush[i] : 0;
					}
				}
				else
				{
					user.GuildWarsTeams[i] = GuildWarDefenseTeamsOnPush != null && GuildWarDefenseTeamsOnPush[i] < teams.Length ? GuildWarDefenseTeamsOnPush[i] : 0;
				}

				// The final check tests the slot's original index again, so a slot whose team is
				// empty ends as 0.
				if (teamIndex < teams.Length && Team.IsEmptyTeam(teams[teamIndex]))
				{
					user.GuildWarsTeams[i] = 0;
				}
			}
		}
	}

	private bool DoDefenseTeamsNeedSaving()
	{
		int[] current = GWGameState.Inst.UserData.GuildWarsTeams;
		if (current == null)
		{
			return false;
		}
		// No snapshot or a changed length counts as changed; otherwise any differing slot, e.g.
		// [2,0,1] against [2,3,1], triggers a save.
		if (GuildWarDefenseTeamsOnPush == null || current.Length != this.GuildWarDefenseTeamsOnPush.Length)
		{
			return true;
		}
		for (int i = 0; i < current.Length; i++)
		{
			if (current[i] != GuildWarDefenseTeamsOnPush[i])
			{
				return true;
			}
		}
		return false;
	}

	public IEnumerator MonitorClose()
	{
		WaitForSeconds checkInterval = new WaitForSeconds(1.0f);
		// The end time is scaled by 1000 to match the millisecond server time; with no guild data
		// it is 0, so the dialog appears as soon as this menu is on top.
		long eventEndTime = GuildData != null ? GuildData.CurrentEventEndTime * 1000 : 0;

		while (true)
		{
			// Checked only while this menu is topmost and no dialog is open, so the popup is not
			// stacked or shown over other menus.
			if (MenuSystem.GetTopMenu() == this && !ShowingClosePopup && eventEndTime < GWGameState.Inst.CurrentServerTime)
			{
				ShowGuildWarsNotAvailableErrorDialog("[GUILD_EVENT_ENDED]");
			}

			yield return checkInterval;
		}
	}

	public void ShowGuildWarsNotAvailableErrorDialog(string messageBody)
	{
		if (ShowingClosePopup)
		{
			return;
		}
		ShowingClosePopup = true;
		MessageDialog.ShowMessage("[ERROR]", messageBody, "[OK]", null, OnEventEndedDialogClose);
	}

	private void OnEventEndedDialogClose(int results)
	{
		// Any dialog button closes the menu; the flag is cleared afterwards so the poll cannot
		// reopen the dialog during the close.
		CloseMenu();
		ShowingClosePopup = false;
	}

	public void OpenRegisterMenu()
	{
		GWMenuSystem menuSystem = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
		GuildWarsRegisterMenu menu = GuildWarsRegisterMenuPrefab;
		GuildWarsRegisterMenu.InitData menuData = new GuildWarsRegisterMenu.InitData(this);
		menuSystem.PushMenu(menu: menu, parentElement: null, forward: false, reversePop: false, menuData: menuData);
	}

	public void ShowHelp()
    {
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("guild_wars"));
	}
}

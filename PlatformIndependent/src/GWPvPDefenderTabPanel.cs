/*
 * A PvP menu tab where the player picks the team that defends against other players, watches
 * progress toward revenge rewards and can start a training battle against their own defence. Init
 * builds the TeamList once and points it at UserData.DefenseTeam, and Activate puts the selection
 * back on the revenge rewards button. Controller input goes to the team list while
 * TeamListHasFocus is set, and otherwise to the menu's linked elements. Pressing DPadLeft on an
 * element with no left link hands focus to the list, and the list's "FocusLost" event hands it
 * back. Deactivate and the training battle store the chosen team as the defence team only when it
 * holds at least four troops.
 */
using UnityEngine;
using System.Collections;

public class GWPvPDefenderTabPanel : GWPvPTabPanel, TeamListParent
{
	// Defender
	public TeamList TeamListPrefab;
	public GWButton RevengeRewardsButton;
	public UISprite RevengeRewardsBar;
	public UILabel RevengeRewardLabel;
	public GameObject TeamListHolder;
	public UIPanel UIBlocker;
	public GWButton TestBattleButton;
	public UISprite ResetButtonPrompt;
	public UILabel DefendersHeading;
	
	public UITexture DisabledBackground;
	public UITexture DisabledTroop;

	/// <summary>
	/// Element that held the selection when focus moved to the team list. OnTeamListGainFocus
	/// deselects it and "FocusLost" reselects it. Activate clears it, so after that the revenge
	/// rewards button is the fallback.
	/// </summary>
	private GWMenuElement cachedTeamListPreviousSelection;

	public TeamList TeamList { get; set; }
	public bool IsBlocked { get; private set; }
	// If the teams list is in control of the controller
	public bool TeamListHasFocus { get; private set;}
	private GWUserData UserData
	{
		get
		{
			return GWGameState.Inst.UserData;
		}
	}

	/// <summary>
	/// The four slider fields are used only by UpdateFadeSlider, which does nothing while
	/// sliderSelected is false.
	/// </summary>
	private bool sliderSelected = false;
	private bool sliderModified;
	private float sliderPreviousValue;
	private float sliderSelectedUpdateElapsed;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		UpdateRevengeWinsProgress();

		// The list is created only on the first Init, and later calls reuse it. Its depth is taken
		// from the rewards bar so it sorts with that widget.
		if (TeamList == null)
		{
			int depth = RevengeRewardsBar.depth;
			TeamList = global::TeamList.Create(this, TeamListPrefab.gameObject, TeamListHolder.transform, depth);
		}

		int selectedTeamId = UserData.DefenseTeam;

		TeamList.IsSelectingDefenseTeam = true;

		TeamList.CalloutTouchButtonBackground.Init(parent);
		// The list is re-initialised on every Init with the stored defence team, so it opens on
		// that team.
		TeamList.Init(UserData, selectedTeamId, global::TeamList.ConfigFlags.AttackingTeam, null, -1);

		SetTeamBackground();
	}

	public override void Activate()
	{
		base.Activate();
		TeamListHasFocus = false;
		sliderSelected = false;
		PvPMenu.SelectedElement = RevengeRewardsButton;
		RevengeRewardsButton.Selected = true;
		cachedTeamListPreviousSelection = null;

		// This is only done when the menu has flagged the list as stale, for example after a
		// training battle.
		if (PvPMenu.RefreshTeamList && !HelperFunctions.ShouldLoadAssetsOnStart())
		{
			RefreshElements();
			PvPMenu.RefreshTeamList = false;
		}
	}

	public override void Deactivate()
	{
		// Manually press team list to undo edits
		ControllerEvent cEvent = new ControllerEvent();
		cEvent.Button = GameController.Buttons.DPadRight;
		TeamList.OnControllerEvent(cEvent, false);

		// Teams with fewer than four troops, or no selection, leave the stored DefenseTeam
		// unchanged.
		if(TeamList.SelectedTeam != null && 
			TeamList.SelectedTeam.TeamData != null && 
			TeamList.SelectedTeam.TeamData.GetNumTroops() >= 4)
		{
			UserData.DefenseTeam = TeamList.SelectedTeam.TeamIndex;
		}
		base.Deactivate();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// The base result is ignored; the value returned below decides whether the event counts as
		// handled.
		base.OnControllerEvent(controllerEvent);

		// Controller responsibility is down to whichever is focused
		if (TeamListHasFocus)
		{
			// return false here to trigger a teamlist reset. This is an intentionally awful hack needed
			// because it ensures that any pending actions that need to happen on nodeReset are done (for example:
			// NGUI positions are caputred)
			if (!TeamList.IsBusy)
			{
				// Back closes the whole PvP menu, not just the list.
				if (controllerEvent.IsBackButton)
				{
					PvPMenu.CloseMenu();
				}
				else
				{
					if (controllerEvent.IsBumperButton)
					{
						return false;
					}
					// Events are still reported as handled while the list is busy, so the menu
					// does not act on them.
					TeamList.OnControllerEvent(controllerEvent, false);
				}
			}

			return true;
		}

		GWMenuElement currentElem = PvPMenu.SelectedElement;

		// This branch runs only at the left edge of the panel's navigation, where no element is
		// linked to the left.
		if (controllerEvent.Button == GameController.Buttons.DPadLeft &&
			currentElem.LinkLeft == null)
		{
			cachedTeamListPreviousSelection = currentElem;
			// Give focus to teamlist as it has been selected and there is nowhere to go
			TeamList.OnControllerEvent(null, true);
			// Give away controller responsibility.
			return true;
		}
		
		// The rewards button's up link is pointed at the element the player came down from, so
		// pressing up returns there.
		if (controllerEvent.Button == GameController.Buttons.DPadDown &&
			currentElem.LinkDown == RevengeRewardsButton)
		{
			RevengeRewardsButton.LinkUp = currentElem;
		}

		return false;
	}

	public void LaunchPvPRevengeRewardsMenu()
	{
		GWMenuSuperSystem.Inst.LaunchPvPRevengeRewardsMenu();
	}

	public void TestDefenseTeam()
	{
		GWGameState.Inst.StartCoroutine(StartDefenseTrainingBattle());
	}

	public IEnumerator StartDefenseTrainingBattle()
	{
		// This stays set until the intro menu push below has finished.
		IsBlocked = true;

		if(TeamList.SelectedTeam != null && 
			TeamList.SelectedTeam.TeamData != null && 
			TeamList.SelectedTeam.TeamData.GetNumTroops() >= 4)
		{
			UserData.DefenseTeam = TeamList.SelectedTeam.TeamIndex;
		}

		// The save is awaited before CloneUserData, so the clone follows the defence team written
		// just above.
		yield return StartCoroutine(PvPMenu.SavePvPInformationIfRequired());

		// The battle runs on the result of CloneUserData, flagged as PvP data and stored as
		// PvPUserData, with the defence team as the defending side.
		GWUserData data = GWGameState.Inst.UserData.CloneUserData();
		//invalid selection for defensive team
		if (data == null)
		{
			yield break;
		}
		data.IsPvPData = true;

		GWGameState.Inst.PvPUserData = data;
		// Setup the player teams
		GWGameState.Inst.SetDefendingTeam(data.GetDefenseTeam());
		GWGameState.Inst.BattleMode = GWGameState.BattleModes.PvP;
		// Together these flags mark an invade-style PvP training battle that is neither casual nor
		// a guild war.
		GWGameState.Inst.IsInvade = true;
		GWGameState.Inst.IsTraining = true;
		GWGameState.Inst.IsCasual = false;
		GWGameState.Inst.IsGuildWar = false;
		GWGameState.Inst.UserData.CurrentKingdomId = GWGameState.Inst.UserData.HomeKingdomId;

		// Activate sees this flag when the tab is shown again and reloads the list.
		PvPMenu.RefreshTeamList = true;

		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(PvPMenu.PuzzleIntroPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Battle, false));

		IsBlocked = false;
	}

	void Update()
	{
		UpdateFadeSlider();
	}

	/// <summary>
	/// While a GWSlider is selected, a change of more than 0.025 from the last recorded value marks
	/// it modified; for example, 0.50 to 0.53 differs by 0.03. Once 0.05 seconds have passed, a
	/// modified value is recorded and the timer restarts.
	/// </summary>
	void UpdateFadeSlider()
	{
		if (!sliderSelected)
		{
			return;
		}

		var slider = PvPMenu.SelectedElement as GWSlider;
		if (slider == null)
		{
			return;
		}

		if (!sliderModified)
		{
			sliderModified = Mathf.Abs(sliderPreviousValue - slider.Slider.value) > 0.025f;
		}

		if (sliderSelectedUpdateElapsed < 0.05f)
		{
			//Wait
			sliderSelectedUpdateElapsed += Time.deltaTime;
		}
		else
		{
			if (sliderModified)
			{
				//Set sliderModified to false here since we want to force the user to "drag" the slider before allowing
				//another update to happen
				sliderModified = false;

				sliderSelectedUpdateElapsed = 0;
				sliderPreviousValue = slider.Slider.value;
			}
		}
	}

	public void RefreshElements()
	{
		RefreshTeamList();
		SetTeamBackground();
	}

	/// <summary>
	/// Re-initialising only on a changed index keeps the list's own state when the defence team has
	/// not moved.
	/// </summary>
	public void RefreshTeamList()
	{
		if(TeamList == null)
		{
			return;
		}
		// A defence team set elsewhere (the set defenders menu) becomes the list's team, which Deactivate keeps.
		if (TeamList.TeamIndex != UserData.DefenseTeam)
			TeamList.Init(UserData, UserData.DefenseTeam, global::TeamList.ConfigFlags.AttackingTeam, null, -1);
		TeamList.RedrawCanEditTeam = true;
		// The item is reselected only while the list holds controller focus.
		TeamList.ReselectSelectedItem = TeamListHasFocus;
		TeamList.OnRefresh(UserData);
	}

	public void OnTeamListGainFocus(TeamList teamList)
	{
		// Unity's object truth test also treats a destroyed element as absent.
		if (cachedTeamListPreviousSelection)
		{
			cachedTeamListPreviousSelection.Selected = false;
		}
		TeamListHasFocus = true;
	}

	public void OnTeamListEvent(TeamList teamList, ControllerEvent controllerEvent, string eventType = "")
	{
		// Event types other than "FocusLost" are ignored.
		if (eventType == "FocusLost")
		{
			TeamListHasFocus = false;
			// Reset to previous selection if it was cached
			if (cachedTeamListPreviousSelection != null)
			{
				cachedTeamListPreviousSelection.Selected = true;
			}
			else
			{
				RevengeRewardsButton.Selected = true;
			}
		}
	}

	public void BlockUI(TeamList teamList, bool block)
	{
		IsBlocked = block;
		// The overlay's visibility always follows IsBlocked.
		UIBlocker.gameObject.SetActive(IsBlocked);
	}

	/// <summary>
	/// Finds newTeam's index in UserData.Teams with IsTeamSame. If nothing matches, the index stays
	/// 0, so team 0 is the one checked. The team becomes the defence team if it has any troops,
	/// which is looser than the four-troop check in Deactivate. For example, a match at index 2
	/// with 3 troops sets DefenseTeam to 2.
	/// </summary>
	public void OnTeamChanged(TeamList teamList, Team oldTeam, Team newTeam)
	{
		if(newTeam == null)
		{
			return;
		}
		Team[] teams = UserData.Teams;
		int numTeams = teams.Length;
		
		int newTeamIndex = 0;
		for (int i = 0; i < numTeams; i++)
		{
			if (newTeam.IsTeamSame(teams[i]))
			{
				newTeamIndex = i;
				break;
			}
		}

		if (teams[newTeamIndex].GetNumTroops() > 0)
		{
			UserData.DefenseTeam = newTeamIndex;
		}
	}

	public void OnTroopChanged(TeamList teamList, int removedTroopId, int addedTroopId)
	{

	}

	public TroopCard GetTroopCard(int troopId)
	{
		return null;
	}

	public int GetCurrentDifficulty()
	{
		return UserData.Difficulty;
	}
	/// <summary>
	/// Shows current over required wins and fills the bar by that ratio. For example, 3 of 5 wins
	/// gives "3/5" and a fill of 0.6. The float cast keeps the division from truncating to 0.
	/// </summary>
	public void UpdateRevengeWinsProgress()
	{
		int maxWins = (int)GWGameState.Inst.EconomyModel.DefendWinsRequired;
		int curWins = GWGameState.Inst.UserData.DefendWins;
		RevengeRewardLabel.text = curWins + "/" + maxWins;
		RevengeRewardsBar.fillAmount = (float)curWins / maxWins;
	}

	/// <summary>
	/// The troop texture is fitted bottom-right once its load callback fires. The background uses
	/// the texture of the defence team's kingdom.
	/// </summary>
	protected void SetTeamBackground()
	{
		// Select random troop
		GWTroopData data = GetRandomTroopFromTeam();
		string troopName = HelperFunctions.GetTroopTextureFilePath(data.FileBase);
		string troopNameInAtlas = data.FileBase;
		DisabledTroop.SetTextureName(troopName, troopNameInAtlas, false, true, default(Rect), () =>
		{
			DisabledTroop.FitInWidget(troopName, troopNameInAtlas, GWTextureManager_UITextureExtensions.HorizontalAnchor.Right, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
		}, false);

		KingdomData kingdom = GetKingdomFromTeam();
		HelperFunctions.SetTextureAndCalculateUVs(DisabledBackground, 
			HelperFunctions.GetBackgroundTextureFilePath(kingdom.FileBase), kingdom.FileBase, false, null);
	}

	/// <summary>
	/// Tries the defence team's banner kingdom first, then the first team whose banner resolves to
	/// a kingdom, then a fixed kingdom. The fixed kingdom is also used when there is no user data
	/// or no teams.
	/// </summary>
	protected KingdomData GetKingdomFromTeam()
	{
		GWUserData userData = UserData;
		if (userData == null || userData.Teams == null)
		{
			return GWGameState.Inst.WorldData.GetKingdom(KingdomIds.BrokenSpire);
		}

		Team[] teams = UserData.Teams;
		int selectedIndex = UserData.DefenseTeam;
		if (selectedIndex < teams.Length && selectedIndex >= 0)
		{
			Team team = teams[selectedIndex];
			if (team != null)
			{
				KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom(team.Banner);
				if (kingdom != null)
				{
					return kingdom;
				}
			}
		}

		for (int i = 0; i < teams.Length; i++)
		{
			Team team = teams[i];
			if (team == null)
			{
				continue;
			}
			KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom(team.Banner);
			if (kingdom != null)
			{
				return kingdom;
			}
		}

		return GWGameState.Inst.WorldData.GetKingdom(KingdomIds.BrokenSpire);
	}

	/// <summary>
	/// Uses the same order as GetKingdomFromTeam: the defence team first, then the first team with
	/// a usable troop, then the fixed troop id 6000.
	/// </summary>
	protected GWTroopData GetRandomTroopFromTeam()
	{
		GWUserData userData = UserData;
		if (userData == null || userData.Teams == null)
		{
			return GWTroopDataMgr.Inst.GetTroopData(6000);
		}

		Team[] teams = UserData.Teams;
		int selectedIndex = UserData.DefenseTeam;
		if (selectedIndex < teams.Length && selectedIndex >= 0)
		{
			GWTroopData troop = GetRandomTroopFromTeam(teams[selectedIndex]);
			if (troop != null)
			{
				return troop;
			}
		}

		for (int i = 0; i < teams.Length; i++)
		{
			GWTroopData troop = GetRandomTroopFromTeam(teams[i]);
			if (troop != null)
			{
				return troop;
			}
		}

		return GWTroopDataMgr.Inst.GetTroopData(6000);
	}

	/// <summary>
	/// Starts at a random slot and scans circularly, so any troop can be chosen while still finding
	/// one if it exists. For example, with 4 slots and a start of 2, the order is 2, 3, 0, 1. Empty
	/// slots read as 0 and are skipped like any id below BASE_TROOP_ID, and an empty array returns
	/// null.
	/// </summary>
	protected GWTroopData GetRandomTroopFromTeam(Team team)
	{
		if(team == null || team.Troops == null)
		{
			return null;
		}

		int numTroops = team.Troops.Length;
		int troopIndex = Random.Range(0, numTroops);
		for (int i = 0; i < numTroops; i++)
		{
			int realTroopIndex = (troopIndex + i) % numTroops;
			int troopId = team.GetTroop(realTroopIndex).GetValueOrDefault(0);
			if (troopId >= GWTroopData.BASE_TROOP_ID)
			{
				return GWTroopDataMgr.Inst.GetTroopData(troopId);
			}
		}

		return null;
	}
}

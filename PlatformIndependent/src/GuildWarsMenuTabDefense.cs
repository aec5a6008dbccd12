using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Defense tab: one TeamList per scheduled war day, each holding a defense team, plus a rotating
/// help label showing the distinct-troop bonus.
/// </summary>
public class GuildWarsMenuTabDefense : GuildWarsMenuTab, TeamListParent
{
	public GameObject TeamListPrefab;
	public GameObject TeamsParent;
	public GWButtonScrollingList ScrollingList;
	public UIDragScrollView ScrollView;
	public Transform TeamListParents;
	public UILabel HelpLabel;
	public UILabel UniqueTroopsBonusLabel;
	
	int SelectedTeamListDay = 0;
	
	private TeamList[] TeamLists = null;
	
	bool ItemsSized = false;
	public bool TeamListsActive { get; private set; }
	
	//Attack tracking
	
	Team[] StoredTeams = null;
	
	/// <summary>
	/// Builds the day lists only once; later calls leave TeamLists as they are, so a schedule whose
	/// length changes after the first Init is not rebuilt here.
	/// </summary>
	public override void Init( GWMenuElement parent )
	{
		base.Init( parent );
		GuildWarsDataClass gwd = GuildWarsData;

		// Handle bad input
		if (gwd == null 
			|| !gwd.IsPlayingGuildWars 
			|| gwd.GuildWarsSchedule == null 
			|| gwd.GuildWarsBonuses == null)
		{
			TeamsParent.SetActive(false);
			GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(true);
			return;
		}

		// Only want to init them all on start
		if( TeamLists == null || TeamLists.Length == 0 )
		{
			// TeamLists is indexed by day, so its length must match GuildWarsSchedule; RefreshData
			// and StoredTeams rely on the same length.
			TeamLists = new TeamList[ gwd.GuildWarsSchedule.Length ];
			TeamList createdTeamList = null;
			// Create menu elements for every day this Guild War has
			for ( int i = 0; i < gwd.GuildWarsSchedule.Length; ++i )
			{
				createdTeamList = TeamList.Create(this, TeamListPrefab, TeamListParents, 10);

				createdTeamList.TeamListDragScrollView.horizontalScrollView = ScrollView.scrollView;	

				// Setup the team list
				TeamLists[i] = createdTeamList;
				
				ScrollingList.AddNewEntry(createdTeamList);
			}
			
			// Sizing is forced right after all entries are added so ScrollingList lays them out
			// before the first scroll.
			ScrollingList.ItemSizer.ForceRefresh();
			
			SelectedTeamListDay = 0;
			ItemsSized = true;
			TeamListsActive = true;
		}
	}
	
	public override void Activate()
	{
		base.Activate();
		
		// ItemsSized is set true in Init, so this branch only runs if something else clears it
		// while the lists exist.
		if(!ItemsSized && TeamListsActive)
		{
			ScrollingList.ItemSizer.ForceRefresh();
			
			ScrollToSelectedTeamList();
			
			ItemsSized = true;
						
		}
		
		if (this.TroopBonusTextCoroutine != null)
		{
			GWGameState.Inst.StopCoroutine(this.TroopBonusTextCoroutine);
		}
		if(this.gameObject.activeInHierarchy && this.GuildWarsData != null)
		{
			// Starting index 1 shows the current bonus first when the selected day is still in the
			// future; index 0 starts on the potential bonus.
			this.TroopBonusTextCoroutine = GWGameState.Inst.StartCoroutine(UpdateHelpTextAsync(SelectedTeamListDay > GuildWarsData.GuildWarsCurrentDay ? (uint)1 : (uint)0));
		}
	}
	
	public override void Deactivate()
	{
		if(TeamListsActive)
		{
			ControllerEvent moveUp = new ControllerEvent();
			moveUp.Button = GameController.Buttons.DPadRight;
			
			//make sure our team changes are saved properly
			GWGameState.Inst.UserData.GuildWarsTeams = GetGuildWarDefenseTeamIndicies();
		}

		if (this.TroopBonusTextCoroutine != null)
		{
			GWGameState.Inst.StopCoroutine(this.TroopBonusTextCoroutine);
			// Makes any fade still in progress finish at once instead of being left half faded.
			this.SkipText = true;
		}
		this.TroopBonusTextCoroutine = null;

		// Remembers the focused element so returning to the tab can restore it.
		InitialSelection = Menu.SelectedElement;
		
		base.Deactivate();
	}
	
	public override void RefreshData()
	{
		GuildWarsDataClass gwd = GuildWarsData;
		// Handle bad input
		if (gwd == null 
			|| !gwd.IsPlayingGuildWars 
			|| gwd.GuildWarsSchedule == null 
			|| gwd.GuildWarsBonuses == null)
		{
			TeamsParent.SetActive(false);
			GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(true);
			return;
		}
		
		GWUserData ud = GWGameState.Inst.UserData;
		
		GWUserData fakeTeamsUserData = null;
		
		//Get the intial starting data to compare with later to check if we need to update everything again.
		#region Initial Check
		if(StoredTeams == null)
		{
			// Holds a copy of each day's team as last shown, used to skip rebuilding days whose
			// team has not changed.
			StoredTeams = new Team[gwd.GuildWarsSchedule.Length];
		}
		
		bool hasUpdated = false;
		bool hasCreated = false;

		int win = -1;
		int loss = -1;
		string footerText = "-";
		
		for ( int i = 0; i < gwd.GuildWarsSchedule.Length; ++i )
		{
			hasCreated = true;
			TeamList.ConfigFlags flags = TeamList.ConfigFlags.ShowBattleCountNumberLabels | TeamList.ConfigFlags.ShowFooter | TeamList.ConfigFlags.AllowTauntsEditting | TeamList.ConfigFlags.IsGuildWarDefense | TeamList.ConfigFlags.TappableTroopCards;

			//determine frozen and store old data
			//unnescessary checks at the end
			if(gwd.GuildWarsCurrentDay >= i)
			{	
				// Days up to and including the current day are frozen; they are only
				// re-initialised when their team differs from the stored copy, otherwise the loop
				// moves on.
				hasUpdated = !ud.Teams[ud.GuildWarsTeams[i]].IsTeamSame(StoredTeams[i]);
				
				if(!hasUpdated)
				{
					continue;
				}
				
				flags |= TeamList.ConfigFlags.TeamsFrozen;
				// Frozen days drop the defense-edit flag so their team cannot be changed.
				flags &= ~TeamList.ConfigFlags.IsGuildWarDefense;
				
				//Create new user data to affect fake team data
				if(fakeTeamsUserData == null)
				{
					//grab all the teams
					fakeTeamsUserData = ud.CloneUserData();
					
					// The clone's Teams array is replaced by one slot per day, so frozen lists
					// read their team by day index rather than the user's team index.
					fakeTeamsUserData.Teams = new Team[gwd.GuildWarsSchedule.Length];
				}
				
				//Initialize the team with the appropriate data
				//If locked teams have been set, then initialize with those teams
				if(ud.LockedGuildWarsTeams != null && i < ud.LockedGuildWarsTeams.Length)
				{
					// A locked team, when present for this day, wins over the team currently
					// assigned.
					fakeTeamsUserData.Teams[i] = new Team(ud.LockedGuildWarsTeams[i]);
				}
				//otherwise, use the teams currently in the team lists
				else
				{
					fakeTeamsUserData.Teams[i] = new Team(ud.Teams[ud.GuildWarsTeams[i]]);
				}
				
				TeamLists[i].Init(fakeTeamsUserData, i, flags, ScrollView, ud.GuildWarsTeams[i]);
				
				win = -1;
				loss = -1;
				footerText = "-";
				
				if(gwd.GuildWarsDefenseBattleResults != null  && gwd.GuildWarsDefenseBattleResults.Length > i)
				{					
					if(gwd.GuildWarsDefenseBattleResults[i] != null)
					{
						win = gwd.GuildWarsDefenseBattleResults[i].W;
					}
					
					if(gwd.GuildWarsDefenseBattleResults[i] != null)
					{
						loss = gwd.GuildWarsDefenseBattleResults[i].L;	
					}
					
					// Both counts must come from the results, else the footer keeps "-".
					if(win != -1 && loss != -1)
					{
						footerText = string.Format("{0}: {1}", LocalizationMgr.GetText("[DEFENSE]"), LocalizationMgr.GetText("[WIN_LOSS_COMPARISON]", win, loss));
					}
				}
				
				TeamLists[i].FooterHelpText.enabled = true;
				TeamLists[i].FooterHelpText.text = footerText;
				
				// Stores the copy actually displayed (locked or current), so the next refresh
				// compares against that.
				StoredTeams[i] = new Team(fakeTeamsUserData.Teams[i]);
			}
			else
			{
				//initialising with the flags, TeamIndex initialises the teams with the passed in GuildWarsId and not team list id
				//this is done because we are not actually in the holding war, and we are just initialising for looks
				//when it comes time to actually battle, the GuildWarsId s switisched with the index id.
				TeamLists[i].Init(ud, ud.GuildWarsTeams[i], flags, ScrollView, -1);
				
				//Store data to the static array
				StoredTeams[i] = new Team(ud.Teams[ud.GuildWarsTeams[i]]);
			}
			
			//set sidebar information
			TeamLists[i].CalloutTouchButtonBackground.Init(GuildWarsMenu);
			TeamLists[i].SideBarTextLabel.enabled = true;
			TeamLists[i].SideBarTextLabel.text = gwd.GuildWarsSchedule[i].Name;
			TeamLists[i].SideBarParent.color = HelperFunctions.GemColorToColor( (GemColor)gwd.GuildWarsBonuses[i], false);
			TeamLists[i].SideBarParent.gameObject.SetActive(true);
			TeamLists[i].Title.text = LocalizationMgr.GetText("[DAY]") + " " + (i + 1).ToString();
				
		}
		
		//override the hasUpdated to always force update
		if (hasCreated)
		{
			// Runs on every refresh with at least one day, whatever hasUpdated says, so the bonus
			// text is always recomputed.
			GetUniqueTroopTeamBonuses(false, out DifferentTroopBonus, out DifferentTroopCount);
			GetUniqueTroopTeamBonuses(true, out PotentialDifferentTroopBonus, out PotentialDifferentTroopCount);
			if (this.TroopBonusTextCoroutine != null)
			{
				GWGameState.Inst.StopCoroutine(this.TroopBonusTextCoroutine);
			}
			if(this.gameObject.activeInHierarchy && this.GuildWarsData != null)
			{
				this.TroopBonusTextCoroutine = GWGameState.Inst.StartCoroutine(UpdateHelpTextAsync(SelectedTeamListDay > GuildWarsData.GuildWarsCurrentDay ? (uint)1 : (uint)0));
			}
		}
		#endregion
		
		//Initialise the navigation, this is needed so its based off the org sel ele
		//meant I cant just place it in init
		TeamLists[SelectedTeamListDay].OnControllerEvent(null, true);
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if(InputBlocked)
			return true;
		
		// D-pad, confirm and West are fully consumed here even when no lists exist, so the base
		// tab never sees them.
		if(controllerEvent.IsDPadButton || controllerEvent.IsConfirmButton || controllerEvent.Button == GameController.Buttons.West)
		{
			if(TeamListsActive)
				TeamLists[SelectedTeamListDay].OnControllerEvent(controllerEvent);
			return true;
		}
		
		return base.OnControllerEvent(controllerEvent);
	}

	#region Helper Text
	public UILabel TroopBonusText;

	private bool SkipText = false;
	private Coroutine TroopBonusTextCoroutine;

	int DifferentTroopBonus = 0;
	int DifferentTroopCount = 0;
	int PotentialDifferentTroopBonus = 0;
	int PotentialDifferentTroopCount = 0;

	bool ShouldSkipTextAnimation()
	{
		return this.SkipText;
	}

	/// <summary>
	/// Endless loop alternating current and potential bonus text: odd index shows current, even
	/// shows potential, each visible 7 seconds with 0.5 second fades.
	/// </summary>
	IEnumerator UpdateHelpTextAsync(uint startHelpTextIndex = 0)
	{
		// Holding SkipText for one frame lets a fade from a stopped run finish instantly before
		// the new run starts.
		this.SkipText = true;
		yield return null;
		this.SkipText = false;

		uint helpTextIndex = startHelpTextIndex;

		bool useCurrentBonuses = true;

		var waitForSecondsDisplayYield = new WaitForSeconds(7);
		while (true)
		{
			useCurrentBonuses = helpTextIndex % 2 == 1;
			string helpText = useCurrentBonuses ? "[GUILD_WARS_DEFENSE_CURRENT_BONUS]" : "[GUILD_WARS_DEFENSE_POTENTIAL_BONUS]";

			if (useCurrentBonuses)
			{
				HelpLabel.TextId(helpText, DifferentTroopCount, HelperFunctions.LocalizeInt(DifferentTroopBonus));
			}
			else
			{
				HelpLabel.TextId(helpText, PotentialDifferentTroopCount, HelperFunctions.LocalizeInt(PotentialDifferentTroopBonus));
			}
			

			yield return HelperFunctions.FadeWidget(HelpLabel,
				HelpLabel.alpha, 1,
				0.5f, -1,
				ShouldSkipTextAnimation);

			//animate
			yield return waitForSecondsDisplayYield;


			++helpTextIndex;

			yield return HelperFunctions.FadeWidget(HelpLabel,
				HelpLabel.alpha, 0,
				0.5f, -1,
				ShouldSkipTextAnimation);
		}
	}
	#endregion

	#region GuildWarsControlMethods
	
	/// <summary>
	/// Returns the stored per-day team indices, one per TeamList; an empty array if the lists were
	/// never made.
	/// </summary>
	public int[] GetGuildWarDefenseTeamIndicies()
	{
		if(TeamLists == null)
		{
			return new int[] {};
		}
		
		GWUserData ud = GWGameState.Inst.UserData;
		
		int[] teamInicies = new int[TeamLists.Length];
		for( int i = 0; i < TeamLists.Length; ++i )
		{
			teamInicies[i] = ud.GuildWarsTeams[i];	
		}
		
		return teamInicies;
	}
	
	void ScrollToSelectedTeamList()
	{
		if(!TeamListsActive)
			return;
		
		// Temporarily shows one element and jumps without drag animation so the selected day is
		// placed exactly, then restores the list settings.
		int cachedCount = ScrollingList.OnscreenElementCount;
		bool cachedDragInstantly = ScrollingList.DragInstantly;
		
		ScrollingList.DragInstantly = true;
		ScrollingList.OnscreenElementCount = 1;
		ScrollingList.SetShownEntryIndex(SelectedTeamListDay);
		ScrollingList.KeepShownEntryOnscreen();
		
		ScrollingList.OnscreenElementCount = cachedCount;
		ScrollingList.DragInstantly = cachedDragInstantly;
	}
	
	void UpdateGuildWarTeams( int teamListIndex )
	{
		GWUserData ud = GWGameState.Inst.UserData;

		UpdateGuildWarTeams(ud, teamListIndex);
	}

	/// <summary>
	/// Records the list's team for the day only if it has at least one troop; an empty team leaves
	/// the previous choice in place.
	/// </summary>
	void UpdateGuildWarTeams(GWUserData userData, int teamListIndex )
	{
		int teamTeamIndex = TeamLists[teamListIndex].TeamIndex;
		
		//Check if we have enough troops
		Team team = userData.Teams[teamTeamIndex];
		
		if(team.GetNumTroops() > 0)
		{
			//if we have a special ID, do this
			if(TeamLists[teamListIndex].GuildWarsId == -1)
			{
				userData.GuildWarsTeams[teamListIndex] = TeamLists[teamListIndex].TeamIndex;	
			}
			else
			{
				userData.GuildWarsTeams[teamListIndex] = TeamLists[teamListIndex].GuildWarsId;	
			}
			
			//StoredTeams. We dont need to update the data as its already up to date as we did the clone earlier
			StoredTeams[teamListIndex] = new Team(userData.Teams[userData.GuildWarsTeams[teamListIndex]]);

			GetUniqueTroopTeamBonuses(false, out DifferentTroopBonus, out DifferentTroopCount);
			GetUniqueTroopTeamBonuses(true, out PotentialDifferentTroopBonus, out PotentialDifferentTroopCount);
		}

		// The help text restarts even when the team was rejected as empty.
		if (this.TroopBonusTextCoroutine != null)
		{
			GWGameState.Inst.StopCoroutine(this.TroopBonusTextCoroutine);
		}
		if(this.gameObject.activeInHierarchy && this.GuildWarsData != null)
		{
			this.TroopBonusTextCoroutine = GWGameState.Inst.StartCoroutine(UpdateHelpTextAsync(SelectedTeamListDay > GuildWarsData.GuildWarsCurrentDay ? (uint)1 : (uint)0));
		}
	}

	/// <summary>
	/// Gets how many unique troops and the total bonus points given by the unique troops across the supplied teams
	/// </summary>
	/// <param name="includeFutureDays"></param>
	/// <param name="totalBonusPoints"></param>
	/// <param name="totalUniqueTroops"></param>
	void GetUniqueTroopTeamBonuses(bool includeFutureDays, out int totalBonusPoints, out int totalUniqueTroops)
	{
		//Step 1 - Compile and combined all the user's troops Ids into a list
		var teams = StoredTeams;
		// Current mode counts days 0 through GuildWarsCurrentGuild; future mode counts every
		// scheduled day.
		int daysAllowed = includeFutureDays ? GuildWarsData.GuildWarsSchedule.Length : GuildWarsData.GuildWarsCurrentGuild + 1;
		
		totalBonusPoints = 0;
		var foundTroops = new List<int>();
		Team team;
		for (int i = 0; i < daysAllowed; i++)
		{
			team = teams[i];
			if (team == null || team.Troops == null) { continue; }
			for (int t = 0; t < team.Troops.Length; t++)
			{
				// Each troop id counts once across all days; 3 distinct ids give 3 times
				// GuildWarsUniqueTroopBonus.
				if (team.Troops[t].HasValue && !foundTroops.Contains(team.Troops[t].Value))
				{
					foundTroops.Add(team.Troops[t].Value);
				}
			}
		}
		
		totalUniqueTroops = foundTroops.Count;
		totalBonusPoints = totalUniqueTroops * GWGameState.Inst.EconomyModel.GuildWarsUniqueTroopBonus;
	}
	
	#endregion
	
	#region TeamList Events
	
	public void OnTeamListEvent(TeamList teamList, ControllerEvent controllerEvent, string eventType = "")
	{
		if(eventType == "FocusLost")
		{
			int origDiv = SelectedTeamListDay;
			
			if(controllerEvent != null)
			{
				switch(controllerEvent.Button)
				{
				case GameController.Buttons.DPadLeft:
					
					--SelectedTeamListDay;
					
					break;
				case GameController.Buttons.DPadRight:
					
					++SelectedTeamListDay;
					
					break;
				}
				
				// Keeps the selection within the days that exist, so left on day 0 stays on day 0.
				SelectedTeamListDay = Mathf.Clamp(SelectedTeamListDay, 0, TeamLists.Length - 1);	
			}
			
			// Saves the team of the day being left before focus moves to the new day.
			UpdateGuildWarTeams(origDiv);
			
			TeamLists[SelectedTeamListDay].OnControllerEvent(null, true);
			
			if(origDiv != SelectedTeamListDay)
				ScrollingList.SetShownEntryIndex(SelectedTeamListDay);
		}
	}
	
	public void OnTeamChanged(TeamList teamList, Team oldTeam, Team newTeam)
	{
		if(newTeam == null)
		{
			return;
		}
		
		// An unknown list gives -1 from FindIndex, which is clamped to day 0.
		SelectedTeamListDay = Mathf.Max(Array.FindIndex<TeamList>(TeamLists, el => el == teamList), 0);
		
		UpdateGuildWarTeams(SelectedTeamListDay);
	}

	public void OnTeamListGainFocus(TeamList teamList)
	{
		//for when clicking on a team menu item and not triggering onteamchanged
		SelectedTeamListDay = Mathf.Max(Array.FindIndex<TeamList>(TeamLists, el => el == teamList), 0);
	}

	public void BlockUI(TeamList teamList, bool block)
	{
	}
	
	public void OnTroopChanged (TeamList teamList, int removedTroopId, int addedTroopId)
	{
	}
	
	public TroopCard GetTroopCard (int troopId)
	{
		return null;
	}
	
	public int GetCurrentDifficulty ()
	{
		return 0;
	}
	
	#endregion
}

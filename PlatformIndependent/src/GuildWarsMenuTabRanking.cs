/*
 * Runs the ranking tab of the guild wars menu. It shows a pool of fifty ranking entries split by
 * bracket dividers, a toggle between the top rankings and the player's own guild rankings, a
 * reward troop card and buttons for last week's results. Init builds the reward card and the entry
 * pool once. RefreshData then loads the ranking set chosen by the toggle and enables the reward
 * and last-week controls. Controller handling moves focus between the entry list and the controls
 * on its left, and remembers the last item on each side in LastMenuItem and LastGuildWarsItem.
 */
using UnityEngine;

public class GuildWarsMenuTabRanking : GuildWarsMenuTab
{
	/// <summary>
	/// Reads the toggle state directly, so it changes as soon as the toggle flips, including when
	/// North flips it in OnControllerEvent.
	/// </summary>
	public bool ShowingTop { get { return ShowTopToggle.Toggled; } }

	/// <summary>
	/// These arrays are hidden from the Inspector but still public; CreateEntries fills them and
	/// returns early if the entries already exist.
	/// </summary>
	[HideInInspector]
	public GWListDivider[] GuildWarsRankingBrakectDividers;

	[HideInInspector]
	public GuildWarsRankingEntry[] GuildWarsRankingEntries;
	public GWButtonScrollingList GuildEntries;

	public UIDragScrollView DragScrollViewParent;
	public GWSizer EntriesSizer;

	//Toggles
	public GWToggle ShowTopToggle;

	public GameObject RewardCardHolder;
	public GameObject RewardsHolder;

	TroopCard RewardedTroopCard;

	public GuildWarsGuildResultsMenu GuildResultsMenuPrefab;
	public GuildWarsTopGuildsMenu TopGuildsMenuPrefab;

	public GWButton LastWeekWinnersButton;
	public GWButton LastWeekGuildResultsButton;
	public GWButton LastWeekGuildRewardsButton;

	public GWListDivider ListDividerPrefab;

	public GameObject GuildListParent;
	public GameObject NoDataAvailableObject;

	public GameObject RegisterNowObject;

	public UILabel RankingsTitle;

	//for handling smoothly changing between navigating with controller (rewards, list, top/your guild)
	private GWMenuElement LastMenuItem;
	private GWMenuElement LastGuildWarsItem;

	/// <summary>
	/// Size of the entry pool; rankings past this count are never shown, because
	/// InitialiseGuildRankingData only walks the pool.
	/// </summary>
	const int GUILD_ENTRY_POOL_COUNT = 50;

	/// <summary>
	/// Subscribing here and unsubscribing in OnDestroy keeps one ToggleShowTop handler for the
	/// component's lifetime; the one-argument overload passes updateSelection as true.
	/// </summary>
	public void Awake()
	{
		ShowTopToggle.OnToggle += ToggleShowTop;
	}

	public void OnDestroy()
	{
		ShowTopToggle.OnToggle -= ToggleShowTop;
	}
	
	public override void Init( GWMenuElement parent )
	{
		base.Init( parent );
		if ( GuildWarsData == null )
			return;
		
		// Ids below BASE_TROOP_ID get no card, so RewardedTroopCard stays null and the navigation
		// code that falls back to it gets null.
		if(GuildWarsData.GuildWarsTroopIdReward >= GWTroopData.BASE_TROOP_ID)
		{
			CreateRewardTroopCard(GuildWarsData.GuildWarsTroopIdReward);
		}
		
		CreateEntries( );
	}	
	
	public override void Activate()
	{
		base.Activate();

		// RegisterNowObject is hidden while this tab is active and shown again in Deactivate.
		RegisterNowObject.SetActive(false);
		// Both the scroll view position and the panel clip offset's y are reset, so the list
		// reopens at its top.
		GuildEntries.ScrollView.transform.localPosition = Vector3.zero;
		Vector2 offset = GuildEntries.ScrollView.GetComponent<UIPanel>().clipOffset;
		offset.y = 0;
		GuildEntries.ScrollView.GetComponent<UIPanel>().clipOffset = offset;

		EntriesSizer.ForceRefresh();
	}
	
	public override void Deactivate()
	{
		base.Deactivate();

		RegisterNowObject.SetActive(true);
	}

	public override void RefreshData()
	{
		GuildWarsDataClass gwd = GuildWarsData;

		if (gwd == null)
			return;
		
		// Players outside the current war are forced to the top rankings; otherwise the list is
		// refilled for the current toggle state without moving focus.
		if ( gwd.IsPlayingGuildWars == false )
		{
			ShowTopToggle.Toggled = true;
		}
		else
		{
			ToggleShowTop( ShowingTop, false );
		}

		//rewards
		long currTime = GWGameState.Inst.CurrentServerTime;
		LiveEventsStartEndTime gvMapEventTimes = GWGameState.Inst.GetLiveEventStartEndTime( LiveEventsData.EventType.GuildWars );
		long startTime = 0;
		long stopTime = 0;
		
		if ( gvMapEventTimes != null )
		{
			startTime = gvMapEventTimes.StartDateMilliseconds;
			stopTime = gvMapEventTimes.EndDateMilliseconds;
		}
		
		// The window is strict on both ends, and with no event times both bounds are 0, so
		// currTime > 0 and currTime < 0 can't both hold and the rewards stay hidden.
		bool rewardsActive = currTime > startTime && currTime < stopTime;

		RewardsHolder.SetActive(rewardsActive);

		// The results and rewards buttons need UserResults, while the winners button needs
		// RankingsTop.
		LastWeekGuildResultsButton.Disabled = ((gwd.LastWeekResults == null) || (gwd.LastWeekResults.UserResults == null));
		LastWeekGuildRewardsButton.Disabled = ((gwd.LastWeekResults == null) || (gwd.LastWeekResults.UserResults == null));
		LastWeekWinnersButton.Disabled = ((gwd.LastWeekResults == null) || (gwd.LastWeekResults.RankingsTop == null));

		// Runs after the Disabled states are set, so the reward card's down link matches the
		// winners button's current state.
		UpdateRewardedTroopsLinks();
	}

	public override bool OnControllerEvent( ControllerEvent controllerEvent )
	{
		if(InputBlocked)
			return true;
		
		if(controllerEvent.Button == GameController.Buttons.North)
		{
			ShowTopToggle.Toggled = !ShowTopToggle.Toggled;
			return true;
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			//left
			if (Menu.SelectedElement.GetType() == typeof(GuildWarsRankingEntry))
			{
				if(controllerEvent.Button == GameController.Buttons.DPadLeft)
				{
					//if we dont store anything, ie swapped controllers while focus is in this tab
					//whichever is available gets stored
					if(LastMenuItem == null || (LastMenuItem.GetComponent<GWButton>() && LastMenuItem.GetComponent<GWButton>().Disabled))
					{
						LastMenuItem = RewardedTroopCard;
					}
					
					
					LastGuildWarsItem = Menu.SelectedElement;
					Menu.SelectedElement = LastMenuItem;
					return true;
				}
			}
			//we are in the buttons bit
			else if (controllerEvent.Button == GameController.Buttons.DPadRight && NoDataAvailableObject.activeSelf == false)
			{
				if(Menu.SelectedElement == null || Menu.SelectedElement.LinkRight == null)
				{
					LastMenuItem = Menu.SelectedElement;
					Menu.SelectedElement = LastGuildWarsItem;
					return true;
				}
			}
		}
		else if (controllerEvent.IsConfirmButton && Menu.SelectedElement == RewardedTroopCard)
		{
			// Confirm on the reward card opens that troop's info in inspecting mode.
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(RewardedTroopCard.TroopId, TroopInfoMenu.ButtonFlags.Inspecting);
			return true;
		}
		else if (controllerEvent.Button == GameController.Buttons.West )
		{
			// West opens the weekly rewards from anywhere in the tab.
			ShowWeeklyRewards();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}
	
	/// <summary>
	/// Builds the pool: a divider before every groupSize-th entry, then each entry linked to the
	/// one before through LinkUp and LinkDown for vertical navigation.
	/// </summary>
	public void CreateEntries()
	{
		//If loaded from the prefab ealier don't delete, otherwise the list will be missing all the entries
		if(GuildWarsRankingEntries != null && GuildWarsRankingEntries.Length > 0)
		{
			return;
		}
		
		// Old dividers are destroyed before new ones are made, so the list never holds two sets.
		if(GuildWarsRankingBrakectDividers != null && GuildWarsRankingBrakectDividers.Length > 0)
		{
			for ( int i = 0; i < GuildWarsRankingBrakectDividers.Length; ++i )
			{
				if ( GuildWarsRankingBrakectDividers[i] != null )
				{
					Destroy( GuildWarsRankingBrakectDividers[i].gameObject );
				}
			}
			GuildWarsRankingBrakectDividers = null;
		}

		int groupSize = GWGameState.Inst.EconomyModel.GuildWarsGuildsPerBracket;
		// Rounded-up division: with 50 entries and 8 per bracket this gives 7, matching the
		// dividers made at 0,8,..,48.
		int brackets = (GUILD_ENTRY_POOL_COUNT + groupSize - 1) / groupSize;
		int ind = 0;
		
		// Create the entries
		GuildWarsRankingEntries = new GuildWarsRankingEntry[GUILD_ENTRY_POOL_COUNT];
		GuildWarsRankingBrakectDividers = new GWListDivider[brackets];
		GuildWarsRankingEntry lastEntry = null;
		for ( int i = 0; i < GUILD_ENTRY_POOL_COUNT; ++i )
		{
			//create dividers
			if(i % groupSize == 0)
			{
				GWListDivider divider = Instantiate(ListDividerPrefab);
				if(divider != null)
				{
					divider.gameObject.SetActive(true);
					divider.Init(this);
					
					divider.SetDividerData("icon_guild_bracket", string.Format("{0} {1}", LocalizationMgr.GetText("[BRACKET]"), ind));
					
					GuildEntries.AddNewEntry( divider, true, false, true);
					
					GuildWarsRankingBrakectDividers[ind] = divider;
				}
				
				// ind advances even when Instantiate gives null, so each later divider keeps its
				// slot and the failed slot stays null.
				++ind;
			}
			
			GuildWarsRankingEntry entry = GuildEntries.CreateNewEntry() as GuildWarsRankingEntry;
			if ( entry != null )
			{
				entry.gameObject.SetActive(true);
				entry.Init(this);
				entry.ParentDragScrollView = DragScrollViewParent;
				
				GuildWarsRankingEntries[i] = entry;

				if(lastEntry != null)
				{
					lastEntry.LinkDown = entry;
					entry.LinkUp = lastEntry;
				}
				else
				{
					entry.LinkUp = null;
					entry.LinkDown = null;
				}

				lastEntry = entry;
			}
			else
			{
				// Creation stops at the first failure, leaving the remaining slots null.
				Debug.LogError("Failed to create new guild list entry at index " + i);
				break;
			}
		}

		// Starting focus targets: the first entry on the list side and the tab's initial selection
		// on the control side.
		LastGuildWarsItem = GuildWarsRankingEntries[0];
		LastMenuItem = InitialSelection;
	}

	public void CreateRewardTroopCard(int troopId)
	{
		// The previous card is handed back to TroopCardMgr first, so repeated calls keep a single
		// reward card.
		if (RewardedTroopCard != null)
		{
			TroopCardMgr.ReturnTroopCard(RewardedTroopCard);
		}
		
		RewardedTroopCard = TroopCardMgr.InitTroopCard(RewardCardHolder, troopId, "RewardCard - " + troopId);
		
		if(RewardedTroopCard != null)
		{
			RewardedTroopCard.Init(Menu, troopId, TroopCard.CardStyles.LargeTroop, 0, false, false);
		}
		
		UpdateRewardedTroopsLinks();
	}
	
	private void UpdateRewardedTroopsLinks()
	{
		//update links
		if(RewardedTroopCard != null)
		{
			// The card links down only to an enabled winners button, while the button always links
			// up to the card.
			RewardedTroopCard.LinkDown = LastWeekWinnersButton.Disabled == false ? LastWeekWinnersButton : null;
			LastWeekWinnersButton.LinkUp = RewardedTroopCard;
		}
	}

	#region Event Listeners

	public void ToggleShowTop( bool toggled )
	{
		ToggleShowTop( toggled, true );
	}

	public void ToggleShowTop(bool toggled, bool updateSelection)
	{
		// true loads RankingsTop and forces the top entry; false loads RankingsGuild and targets
		// the player's guild.
		if(toggled)
		{
			InitialiseGuildRankingData( GuildWarsData.GuildWarsData.RankingsTop, updateSelection, true );
		}
		else
		{
			InitialiseGuildRankingData( GuildWarsData.GuildWarsData.RankingsGuild, updateSelection );
		}
	}

	private void InitialiseGuildRankingData(GuildWarsRankingEntryData[] rankingData, bool updateSelection, bool forceSelectTop = false)
	{
		if ( rankingData == null || rankingData.Length == 0 || ( ! GuildWarsData.IsPlayingGuildWars && !ShowingTop ) )
		{
			// With no data, or when a non-player views own rankings, the list is hidden and focus
			// leaves an entry for InitialSelection.
			Menu.SelectedElement = ((Menu.SelectedElement).GetType() == typeof(GuildWarsRankingEntry) ? InitialSelection : Menu.SelectedElement);
			GuildListParent.SetActive( false );
			NoDataAvailableObject.SetActive( true );
			return;
		}
		
		GuildListParent.SetActive( true );
		NoDataAvailableObject.SetActive( false );
		
		int lastGuildIndex = 0;
		int brackets = 0;
		int lastBracket = -1;

		int groupSize = GWGameState.Inst.EconomyModel.GuildWarsGuildsPerBracket;


		for(int i = 0; i < GuildWarsRankingEntries.Length; ++i)
		{
			if(i < rankingData.Length)
			{
				// The last entry flagged UserGuild becomes the scroll and focus target unless top
				// is forced; with no flag the target is index 0.
				if(rankingData[i].UserGuild.GetValueOrDefault(false))
				{
					lastGuildIndex = i;
				}
				
				GuildWarsRankingEntries[i].gameObject.SetActive(true);
				
				GuildWarsRankingEntries[i].SetLabel(rankingData[i]);
				GuildWarsRankingEntries[i].ParentDragScrollView = DragScrollViewParent;
				
				GuildWarsRankingEntries[i].Init(Menu);
				
				//determine if divider should be displayed
				if(rankingData[i].Bracket != lastBracket)
				{
					// A divider is shown at each change of bracket value, so a bracket number that
					// comes back after another gets a second divider.
					lastBracket = rankingData[i].Bracket;
					// Bracket 3 with groupSize 8 gives startRank 17 and endRank 24.
					int startRank = ((lastBracket-1) * groupSize) + 1;
					int endRank = startRank + groupSize - 1;
					
					string bracketText = LocalizationMgr.GetText("[BRACKET]") + " " + HelperFunctions.LocalizeInt(lastBracket);
					string bracketContainText = "(" + LocalizationMgr.GetText("[RANKS]") + " " + HelperFunctions.LocalizeInt(startRank) + "-" + HelperFunctions.LocalizeInt(endRank) + ")";
				
					// Dividers are used in order of appearance, not indexed by bracket number.
					GuildWarsRankingBrakectDividers[brackets].SetDividerData( new string[]{bracketText, bracketContainText});
					GuildWarsRankingBrakectDividers[brackets].gameObject.SetActive(true);		
					
					//increment the index for next time	
					++brackets;
				}
			}
			else
			{
				// Pool entries beyond the ranking data are hidden, not destroyed, so a longer list
				// later reuses them.
				GuildWarsRankingEntries[i].gameObject.SetActive(false);
			}
		}
		
		//hide all non used dividers
		for(int i = brackets; i < GuildWarsRankingBrakectDividers.Length; ++i)
		{
			if(GuildWarsRankingBrakectDividers[i] != null)
			{
				GuildWarsRankingBrakectDividers[i].gameObject.SetActive(false);
			}
		}
		
		EntriesSizer.ForceRefresh();

		// The focus target and the scrolled-to entry share one index; focus itself moves only when
		// updateSelection is true.
		LastGuildWarsItem = forceSelectTop ? GuildWarsRankingEntries[0] : GuildWarsRankingEntries[lastGuildIndex];

		RankingsTitle.TextId(ShowingTop ? "[TOP_RANKINGS]" : "[YOUR_RANKINGS]");

		GuildEntries.ShowEntry( forceSelectTop ? 0 : lastGuildIndex );
		if (updateSelection)
		{
			Menu.SelectedElement = LastGuildWarsItem;
		}
	}

	public void ShowWeeklyRewards()
	{
		GWMenuSuperSystem.Inst.LaunchGuildWarRewardsMenu();
	}

	public void ShowLastWeekWinners()
	{
		GuildWarsDataClass gwd = GuildWarsData;
		
		// The buttons are disabled in these same cases, but each handler checks again before
		// pushing a menu.
		if ( gwd == null || gwd.LastWeekResults == null || gwd.LastWeekResults.RankingsTop == null )
			return;

			
		GuildWarsTopGuildsMenu.InitData initData = new GuildWarsTopGuildsMenu.InitData( gwd.LastWeekResults.RankingsTop );
		
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu( TopGuildsMenuPrefab , null, false, false , initData);
	}

	public void ShowYourResultsLastWeek()
	{
		GuildWarsDataClass gwd = GuildWarsData;
		
		if ( gwd == null || gwd.LastWeekResults == null || gwd.LastWeekResults.UserResults == null )
			return;

			
		GuildWarsGuildResultsMenu.InitData initData = new GuildWarsGuildResultsMenu.InitData( gwd.LastWeekResults.UserResults, true );
		
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu( GuildResultsMenuPrefab , null, false, false , initData);
	}

	public void ShowYourRewardsLastWeek()
	{
		GuildWarsDataClass gwd = GuildWarsData;
		
		if ( gwd == null || gwd.LastWeekResults == null )
			return;
		
		// Only LastWeekResults is needed here; its Rank is passed to the rewards menu.
		GWMenuSuperSystem.Inst.LaunchGuildWarRewardsMenu( gwd.LastWeekResults.Rank, true );
	}

	#endregion
}

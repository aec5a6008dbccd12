/*
 * The guild league tab. Init builds a pool of 50 entry widgets from a hidden prefab. When the
 * player is in a guild and the score result is missing or stale, it also has the guild-score
 * loader reload. Activation takes the guild's own and the top rankings from the league data and
 * shows the player's list; the north button switches between the two lists. Each Show method fills
 * the pooled entries, hides the unused ones and scrolls to a selected entry. It holds a loading
 * screen and IsBusy meanwhile, so input is ignored. RefreshLeagueInfo writes the rank icon and the
 * help text.
 */
using UnityEngine;
using System.Collections;

public class GuildMenuTabLeague : GuildMenuTab
{
	public enum eFilter
	{
		Yours,
		Top
	}
	public eFilter Filter
	{
		get;
		private set;
	}
	public const int MAX_LEADERBOARD_BUTTONS = 50;
	public GuildLeagueEntry EntryPrefab;

	public GWButtonScrollingList ScrollingList;
	public UILabel ShowTopLabel;
	public UITexture RankIcon;
	public UILabel LeagueHelpLabel;
	public UIPanel ScrollPanel;

	public GWSizer GuildLeagueTextSizer;
	
	public GuildLeagueEntryData[] YourGuildData
	{
		get;
		private set;
	}
	public GuildLeagueEntryData[] TopGuildData
	{
		get;
		private set;
	}
	public GuildLeagueEntry[] GuildLeagueDataEntries
	{
		get;
		private set;
	}
	private GWGetGuildScoresLoader GuildScoresLoader;
	private bool IsBusy = false;

	/// <summary>
	/// 1000 × 60 × 20 = 1,200,000, so server time and the loader's timeStamp are compared in
	/// milliseconds.
	/// </summary>
	private const long TWENTY_MINUTES_EPOCH = 1000L*60L*20L;


	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// The prefab stays hidden, so only its clones appear in the list.
		EntryPrefab.gameObject.SetActive(false);
		GuildLeagueDataEntries = new GuildLeagueEntry[MAX_LEADERBOARD_BUTTONS];
		BuildLeagueEntries();
		GuildScoresLoader = GWGetGuildScoresLoader.Inst;
		if (GWGameState.Inst.UserData.IsInGuild)
		{
			// Reload when there is no loaded result, or when it is over twenty minutes old. For
			// example, with server time 11,300,000 and timestamp 10,000,000: 11,300,000 −
			// 1,200,000 = 10,100,000, which is greater than 10,000,000, so the loader reloads.
			if(!GuildScoresLoader.Loaded || 
			   GuildScoresLoader.LoadResult == null || 
			   GWGameState.Inst.CurrentServerTime - TWENTY_MINUTES_EPOCH > GuildScoresLoader.LoadResult.timeStamp)
			{
				GuildScoresLoader.Load();
			}
		}
	}


	public override void RefreshData()
	{
		base.RefreshData();
		RefreshLeagueInfo();
		// Puts the scroll panel one depth above the guild menu's own panel.
		ScrollPanel.depth = GuildMenu.GetComponent<UIPanel>().depth + 1;
	}
	
	public override void Activate()
	{
		base.Activate();
		RefreshLeagueInfo();
		Exiting = false;
		GuildMenu.StartCoroutine(ActivatePanel());
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		Exiting = true;
	}
	
	private IEnumerator ActivatePanel()
	{
		bool firstLoad = false;
		
		YourGuildData = GuildData.LeagueData.RankingsGuild;
		TopGuildData = GuildData.LeagueData.RankingsTop;
		yield return StartCoroutine(ShowYours(firstLoad));
	}

	private IEnumerator WaitForResultsAsync()
	{
		GWMenuSuperSystem.Inst.PushLoadingScreen();
		while ((GWGetGuildScoresLoader.Inst.LoadResult == null || GuildScoresLoader.Loading || GuildScoresLoader.LoadResult.result == null) && !Exiting)
		{
			yield return null;
		}
		GWMenuSuperSystem.Inst.PopLoadingScreen();
	}

	private void BuildLeagueEntries()
	{
		UIDragScrollView dragScroll = ScrollingList.GetComponent<UIDragScrollView>();
		for (int i = 0; i < MAX_LEADERBOARD_BUTTONS; i++)
		{
			GuildLeagueEntry newEntry = (GuildLeagueEntry)Object.Instantiate(EntryPrefab);
			newEntry.Init(Menu);
			ScrollingList.AddNewEntry(newEntry, true, true, true);
			// Stacks entries downward 140 units apart; index 3 sits at y = -420. They start
			// inactive until data is assigned.
			Vector3 newPos = new Vector3(0f, i * -140f, 0f);
			newEntry.transform.localPosition = newPos;
			newEntry.gameObject.SetActive(false);
			newEntry.Selected = false;// clear out selected status
			newEntry.ParentDragScrollView = dragScroll;
			GuildLeagueDataEntries[i] = newEntry;
		}
	}
	
	private IEnumerator InitialiseGuildData(GuildLeagueEntryData[] guildData, bool stutterGuildLoading = false)
	{
		// Capped at the pool size. 60 rankings show the first 50; 12 rankings leave entries 12 to
		// 49 hidden by the loop below.
		int entryCount = Mathf.Min(guildData.Length, GuildLeagueDataEntries.Length);

		if (stutterGuildLoading)
		{
			// Fills one entry per frame instead of all in a single frame.
			yield return StartCoroutine(InitialiseGuildCoroutine(guildData));
		}
		else
		{
			for (int i = 0; i < entryCount; i++)
			{
				GuildLeagueDataEntries[i].InitFromGuildData(guildData[i]);
			}
		}

		// disable entries that are not in the ranking list
		if (entryCount < GuildLeagueDataEntries.Length)
		{
			for (int i = entryCount; i < GuildLeagueDataEntries.Length; i++)
			{
				GuildLeagueDataEntries[i].gameObject.SetActive(false);
			}
		}
	}

	private IEnumerator InitialiseGuildCoroutine(GuildLeagueEntryData[] guildData)
	{
		int entryCount = Mathf.Min(guildData.Length, GuildLeagueDataEntries.Length);
		for (int i = 0; i < entryCount; i++)
		{
			GuildLeagueDataEntries[i].InitFromGuildData(guildData[i]);
			yield return null;
		}
	}
	
	public IEnumerator ShowTop()
	{
		if(TopGuildData == null) { yield break; }
		IsBusy = true;

		GWMenuSuperSystem.Inst.PushLoadingScreen();
		Filter = eFilter.Top;
		ShowTopLabel.TextId("[SHOW_GUILD]");
		
		yield return StartCoroutine(InitialiseGuildData(TopGuildData));

		// The top list always selects the first pooled entry.
		Menu.SelectedElement = GuildLeagueDataEntries[0];
		ScrollingList.DragInstantly = true;
		ScrollingList.ScrollView.UpdateScrollbars(true);
		ScrollingList.SetShownEntry(Menu.SelectedElement);
		ScrollingList.UpdateBounds();
		ScrollingList.KeepShownEntryOnscreen();
		ScrollingList.DragInstantly = false;

		GWMenuSuperSystem.Inst.PopLoadingScreen();
		IsBusy = false;
	}

	public IEnumerator ShowYours(bool firstLoad = false)
	{
		if (YourGuildData == null) { yield break; }
		IsBusy = true;
		Filter = eFilter.Yours;
		ShowTopLabel.TextId("[SHOW_TOP]");
		
		GWMenuSuperSystem.Inst.PushLoadingScreen();
		
		yield return StartCoroutine(InitialiseGuildData(YourGuildData, firstLoad));
		// Without guild data the id is empty. The lookup then falls back to the first entry unless
		// an entry's Data.Id is empty too.
		string yourID = GWGameState.Inst.GuildData == null ? string.Empty : GWGameState.Inst.GuildData.Id;
		Menu.SelectedElement = FindSelectedEntry(yourID);
		if (Menu.SelectedElement == null)
		{
			Menu.SelectedElement = GuildLeagueDataEntries[0];
		}
		// DragInstantly is on only while the list jumps to the selected entry, and is turned off
		// afterwards.
		ScrollingList.DragInstantly = true;
		ScrollingList.ScrollView.UpdateScrollbars(true);
		ScrollingList.SetShownEntry(Menu.SelectedElement);
		ScrollingList.UpdateBounds();
		ScrollingList.KeepShownEntryOnscreen();
		ScrollingList.DragInstantly = false;

		GWMenuSuperSystem.Inst.PopLoadingScreen();
		IsBusy = false;
	}

	private GuildLeagueEntry FindSelectedEntry(string checkId)
	{
		// Returns the first pooled entry whose data id matches, or null.
		for (int i = 0; i < GuildLeagueDataEntries.Length; i++)
		{
			if (GuildLeagueDataEntries[i] != null &&
				GuildLeagueDataEntries[i].Data != null &&
				GuildLeagueDataEntries[i].Data.Id == checkId)
			{
				return GuildLeagueDataEntries[i];
			}
		}
		return null;
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (IsBusy)
		{
			return true;
		}

		// Only a north press toggles the list, but the north release is also answered with true
		// rather than passed to the base handler.
		if (controllerEvent.Button == GameController.Buttons.North)
		{
			if (controllerEvent.IsPressedEvent)
			{
				ToggleShowTopShowYours();
			}
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public void ToggleShowTopShowYours()
	{
		// Filter starts as Yours, the enum's first value, until a Show method sets it.
		if (Filter == eFilter.Top)
		{
			StartCoroutine(ShowYours());
		}
		else
		{
			StartCoroutine(ShowTop());
		}
	}

	private void RefreshLeagueInfo()
	{
		GuildData guildData = GWGameState.Inst.GuildData;
		GuildRank[] guildRanks = GWGameState.Inst.GuildRanks;
		GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;

		int guildRank = guildData.LeagueRank;

		string rankName = LocalizationMgr.GetText("[LEAGUE_RANK_" + guildRank + "]");
		GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSimpleImage(RankIcon, GuildLeagueData.GetGuildLeagueIconName(guildRank), "GuildUI/GuildPVPIcons"));
		// Both indices are clamped into the rank table. With 5 ranks and league rank 4, the
		// current rank and the "next" rank both use index 4.
		GuildRank guildRankRef = guildRanks[Mathf.Clamp(guildRank, 0, guildRanks.Length - 1)];
		GuildRank guildNextRankRef = guildRanks[Mathf.Clamp(guildRank + 1, 0, guildRanks.Length - 1)];
		int promote = guildNextRankRef.Promotion;
		int demote = guildRankRef.Demotion;

		// The text arguments are the rank name, the next rank's promotion value, the current
		// rank's demotion value, and the league rank divided by the bonus-seals divider, floored.
		string rankHelpStr = LocalizationMgr.GetText("[LEAGUE_HELP_TEXT_0_SEALS]", rankName, promote, demote, Mathf.FloorToInt(guildRank / economyModel.GuildLeague_BonusSealsDivider));
		rankHelpStr = LocalizationMgr.GetText("[YOUR_LEAGUE]") + ": " + rankHelpStr;
		
		LeagueHelpLabel.TextId(rankHelpStr);
		// Forces the sizer to re-measure after the label text has changed.
		GuildLeagueTextSizer.ForceRefresh();
	}

}

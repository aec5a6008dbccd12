/*
 * Lists top-ranked guilds using a pool of GUILD_ENTRY_POOL_COUNT entries made once from the
 * scrolling list. InitialiseMenuData only stores the ranking data; OnPush fills the pool, one
 * entry per ranking, and hides the rest.
 */
using UnityEngine;

public class GuildWarsTopGuildsMenu : GWMenu
{
    public class InitData : GWMenuData
    {
        public GuildWarsRankingEntryData[] TopGuildsData;
        
        public InitData(GuildWarsRankingEntryData[] topGuildsRankingData)
        {
            TopGuildsData = topGuildsRankingData;
        }
    }
    
	public GWButtonScrollingList GuildEntries;
	public UIDragScrollView DragScrollViewParent;
	public GWSizer EntriesSizer;
	
	private GuildWarsRankingEntry[] GuildWarsRankingEntries;
	
	private GuildWarsRankingEntryData[] TopGuildsData;
	
	private const int GUILD_ENTRY_POOL_COUNT = 10;
	
	public override void Init(GWMenuElement parent)
	{
		base.Init (parent);
		CreateEntries();
	}
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData data = menuData as InitData;
		
		if(data != null)
		{
            TopGuildsData = data.TopGuildsData;
		}
    }

	public override void OnPush()
	{
		if(GuildWarsRankingEntries == null)
		{
			CreateEntries();
		}
		
		if(TopGuildsData != null)
		{
			InitialiseGuildRankingData(TopGuildsData, true);
		}
	}
	
	public void CreateEntries()
	{
        // Runs from Init and again from OnPush if the pool is still null; returns at once when the
        // pool exists.
        if(GuildWarsRankingEntries != null && GuildWarsRankingEntries.Length > 0)
        {
            return;
        }
		GuildWarsRankingEntries = new GuildWarsRankingEntry[GUILD_ENTRY_POOL_COUNT];
		for(int i = 0; i < GUILD_ENTRY_POOL_COUNT; ++i)
		{
			GuildWarsRankingEntry entry = GuildEntries.CreateNewEntry() as GuildWarsRankingEntry;
			if(entry != null)
			{
				entry.gameObject.SetActive(true);
				entry.Init(this);
				entry.ParentDragScrollView = DragScrollViewParent;
				GuildWarsRankingEntries[i] = entry;
			}
			else
			{
				// Stops at the first entry the list cannot create, leaving later pool slots null.
				Debug.LogError("Failed to create new guild list entry at index "+i);
				break;
			}
		}
        InitialSelectedElement = GuildWarsRankingEntries[0];
		EntriesSizer.ForceRefresh();
	}
	
	private void InitialiseGuildRankingData(GuildWarsRankingEntryData[] rankingData, bool forceSelectTop = false)
	{
		for(int i = 0; i < GuildWarsRankingEntries.Length; ++i)
		{
			// Only the first GUILD_ENTRY_POOL_COUNT rankings show; with 4 rankings, entries 4 to 9
			// are hidden.
			if(i < rankingData.Length)
			{
				GuildWarsRankingEntries[i].gameObject.SetActive(true);
				GuildWarsRankingEntries[i].SetLabel(rankingData[i]);
			}
			else
			{
				GuildWarsRankingEntries[i].gameObject.SetActive(false);
			}
		}
		
		// Selection returns to the top entry on each fill.
		SelectedElement = GuildWarsRankingEntries[0];
	}	
}

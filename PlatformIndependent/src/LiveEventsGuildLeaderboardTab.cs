/*
 * Shows the guild's live event leaderboard in a fixed pool of 30 roster rows built once in Init.
 * Refreshing copies the guild leaderboard into SortedMemberList and redraws. Redrawing fills rows
 * in list order and hides unused ones. Sort reorders the copied list before redrawing. Pressing
 * the North button asks the parent menu for a non-forced data refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LiveEventsGuildLeaderboardTab : LiveEventsMenuTab
{
    /// <summary>
    /// Number of rows built in Init; members beyond this count are never shown, because DrawList
    /// walks only the pooled rows.
    /// </summary>
    public const int MAX_GUILD_MEMBERS = 30;

    public LiveEventsGuildRosterEntry EntryPrefab;
    public UIDragScrollView ScrollView;
    public GWScrollingList ScrollList;
    public GWSizer ListSizer;
    /// <summary>
    /// Working copy of the guild leaderboard; row i shows entry i, and that order fixes the
    /// position numbers.
    /// </summary>
    private List<LiveEventsLeaderboardData> SortedMemberList = new List<LiveEventsLeaderboardData>();
    /// <summary>
    /// Pooled row objects, created once and reused on every redraw.
    /// </summary>
    private List<LiveEventsGuildRosterEntry> GuildRoster = new List<LiveEventsGuildRosterEntry>();

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        UpdateLeaderboardData();

        PopulateRosterEntries();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    public override void RefreshData()
    {
        base.RefreshData();
        RefreshList();
    }

    public void RefreshList()
    {
        UpdateLeaderboardData();
        DrawList();
    }

    private void DrawList()
    {
        GWButton newInitialSelection = null;
        for (int i = 0; i < GuildRoster.Count; i++)
        {
            // Rows with no matching member are hidden, so a guild of 12 shows rows 0 to 11 and
            // hides the other 18.
            if (i < SortedMemberList.Count)
            {
                GuildRoster[i].PopulateMemberData(i, SortedMemberList[i]);
                if (!GuildRoster[i].gameObject.activeInHierarchy)
                {
                    GuildRoster[i].gameObject.SetActive(true);
                }

                if (newInitialSelection == null)
                {
                    newInitialSelection = GuildRoster[i];
                }
            }
            else
            {
                GuildRoster[i].gameObject.SetActive(false);
            } 
        }

        // The first filled row becomes the initial selection; with no members it becomes null.
        InitialSelection = newInitialSelection;
		// The scroll list is returned to the top and its bounds recomputed after rows are shown or
		// hidden.
		ScrollList.ShowEntry(0);
		ScrollList.UpdateBounds();
    }

    protected void UpdateLeaderboardData()
    {
        if (liveEventsData == null || liveEventsData.GuildLeaderboard == null)
        {
            // Missing data leaves the previous list in place rather than emptying it.
            return;
        }

        SortedMemberList.Clear();
        SortedMemberList.AddRange(liveEventsData.GuildLeaderboard);
        SortedMemberList.TrimExcess();
    }

    private void ClearList()
    {
        GuildRoster.Clear();
        ScrollList.ClearEntries();
        ListSizer.ClearSizingList();
    }

    public void Sort()
    {
        UpdateLeaderboardData();
        // Sorts by enemy level, then score, then level, each descending, because each comparison
        // is negated. If a has enemy level 5 and b has 3, CompareTo returns 1 and the negation
        // returns -1, so a comes first.
        SortedMemberList.Sort((a, b) =>
        {
            int comparison = -9;
            comparison = a.EnemyLevel.CompareTo(b.EnemyLevel);
            if (comparison != 0)
            {
                return -comparison;
            }

            comparison = a.Score.CompareTo(b.Score);
            if (comparison != 0)
            {
                return -comparison;
            }

            comparison = a.Level.CompareTo(b.Level);

            return -comparison;
        });
        // The data was reloaded before sorting, so the rows are drawn in this order.
        DrawList();
    }

    private void PopulateRosterEntries()
    {
        float height = -1f;
        bool isFirst = true;
        UIDragScrollView dragScrollView = ScrollView;
        for (int i = 0; i < MAX_GUILD_MEMBERS; i++)
        {
            LiveEventsGuildRosterEntry entry = Instantiate(EntryPrefab);
            entry.Init(Menu);
            entry.ParentDragScrollView = dragScrollView;

            GuildRoster.Add(entry);
            ScrollList.AddNewEntry(entry, true, true, true);

            // Row spacing is measured once from the first row's background with a 20 spacing value
            // and reused for every row.
            height = isFirst ? HelperFunctions.CalculateHeightInterval(entry.Background, 20f, true) : height;
            isFirst = false;

            Vector3 newLocalPos = entry.transform.localPosition;
            newLocalPos.x = 0f;
            // Rows stack downward from the origin, so with a height of 80, row 2 sits at y = -160.
            entry.transform.localPosition = -new Vector3(0, i * height, 0f);
            if (InitialSelection == null)
            {
                InitialSelection = entry;
            }
        }

        int origOnscreenCount = ScrollList.OnscreenElementCount;
        // The on-screen count is set to 1 only while scrolling to entry 0. The original value is
        // then restored.
        ScrollList.OnscreenElementCount = 1;
        ScrollList.SetShownEntryIndex(0);
        ScrollList.KeepShownEntryOnscreen();
        ScrollList.OnscreenElementCount = origOnscreenCount;
        
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While the parent menu blocks input, every controller event is reported as handled and
        // goes no further.
        if (ParentLiveEventsMenu != null && ParentLiveEventsMenu.InputBlocked)
        {
            return true;
        }

        if (controllerEvent.Button == GameController.Buttons.North)
        {
			// The refresh is non-forced, so within the menu's refresh window it only shows a short
			// loading screen. The event still passes to the base handler afterwards.
			RefreshLiveEventsData();
        }
        
        return base.OnControllerEvent(controllerEvent);
    }

    public void RefreshLiveEventsData()
    {
        if (ParentLiveEventsMenu == null)
        {
			return;
        }

        ParentLiveEventsMenu.RefreshDataNoForce();
    }
}

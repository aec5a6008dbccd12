/*
 * Shows an event's global leaderboard as a pool of 100 pre-built rows, plus the player's own name,
 * score, battles won and position. Init copies the event's GlobalLeaderboard into SortedMemberList
 * and creates all rows once. Each RefreshList copies the source list again, fills row i from
 * element i, gives equal scores a shared rank and hides rows past the list's end. RefreshData
 * calls RefreshList and then writes the player labels. The North button asks the parent menu to
 * refresh, and West opens the rewards list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LiveEventsOverallLeaderboardTab : LiveEventsMenuTab
{
	/// <summary>
	/// Sets both the number of rows created and the cutoff for showing an exact position. A
	/// zero-based PlayerRanking of 0 to 99 shows a rank; 100 or more shows a percentile.
	/// </summary>
	public const int MAX_LEADERBOARD_ENTRIES = 100;

	public LiveEventsLeaderboardEntry EntryPrefab;
	public UIDragScrollView ScrollView;
	public GWScrollingList ScrollList;
	public GWSizer ListSizer;
	public UILabel PlayerName;
	public UILabel PlayerBattlesWon;
	public UILabel PlayerScore;
	public UILabel PlayerPosition;

	/// <summary>
	/// Holds a copy of liveEventsData.GlobalLeaderboard in source order. Row i of Leaderboard
	/// always displays element i of this list.
	/// </summary>
	protected List<LiveEventsLeaderboardData> SortedMemberList = new List<LiveEventsLeaderboardData>();
	/// <summary>
	/// Holds rows created once by PopulateRosterEntries. RefreshList reuses these rows and never
	/// creates new ones, so it draws nothing until Init has run.
	/// </summary>
	protected List<LiveEventsLeaderboardEntry> Leaderboard = new List<LiveEventsLeaderboardEntry>();

	protected void UpdateLeaderboardData()
	{
		// If the event data or its leaderboard is null, the previous copy stays as it is.
		if (liveEventsData != null && liveEventsData.GlobalLeaderboard != null)
		{
			SortedMemberList.Clear();
			SortedMemberList.AddRange(liveEventsData.GlobalLeaderboard);

			SortedMemberList.TrimExcess();
		}
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		UpdateLeaderboardData();
		// The rows must exist before any refresh, because RefreshList loops over Leaderboard and
		// not over the member list.
		PopulateRosterEntries(20f);
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void OnPop()
	{
		base.OnPop();
		// Each row that is not null gets OnCloseMenu when the tab is popped.
		if (Leaderboard != null)
		{
			int i;
			for (i = 0; i < Leaderboard.Count; i = i + 1)
			{
				if (Leaderboard[i] != null)
				{
					Leaderboard[i].OnCloseMenu();
				}
			}
		}
	}

	public override void RefreshData()
	{
		base.RefreshData();
		if (liveEventsData == null)
		{
			return;
		}

		RefreshList();
		PlayerName.text = liveEventsData.GetPlayerName();
		// PlayerBattlesWon may be left unassigned. The other player labels are used without a null
		// check.
		if (PlayerBattlesWon != null)
		{
			PlayerBattlesWon.text = HelperFunctions.LocalizeInt(liveEventsData.GetPlayerBattlesWon());
		}
		PlayerScore.text = HelperFunctions.LocalizeInt(liveEventsData.GetPlayerScore());
		// PlayerRanking is zero-based. A ranking of 0 displays 1 and 99 displays 100. A ranking of
		// 100 or more falls to the percentile text.
		if (liveEventsData.PlayerRanking < MAX_LEADERBOARD_ENTRIES)
		{
			PlayerPosition.TextId("[RANK_N]", new object[] { HelperFunctions.LocalizeInt(liveEventsData.PlayerRanking + 1) });
		}
		else
		{
			PlayerPosition.TextId("[TOP_N]", new object[] { HelperFunctions.LocalizeInt(liveEventsData.PlayerPercentile) });
		}
	}

	public void RefreshList()
	{
		UpdateLeaderboardData();

		GWButton firstEntry = null;
		int rank = 0;
		int lastScore = -1;
		// The loop runs over rows, so at most 100 members are shown and any members past that are
		// ignored.
		for (int i = 0; i < Leaderboard.Count; i = i + 1)
		{
			if (i < SortedMemberList.Count)
			{
				// A new rank starts only when the score changes, which gives competition ranking.
				// For example, scores 500, 500, 400 get ranks 1, 1, 3. lastScore starts at -1, so
				// the first member gets rank 1 unless its score is itself -1.
				if (lastScore != SortedMemberList[i].Score)
				{
					lastScore = SortedMemberList[i].Score;
					rank = i + 1;
				}

				LiveEventsReward[] rewardArray = liveEventsData.GlobalLeaderboardRewardArray;

				Leaderboard[i].PopulateMemberData(SortedMemberList[i], rewardArray, rank, liveEventsData.Type);
				if (!Leaderboard[i].gameObject.activeInHierarchy)
				{
					Leaderboard[i].gameObject.SetActive(true);
				}
				// InitialSelection ends up as the first filled row, or null when the list is
				// empty.
				if (firstEntry == null)
				{
					firstEntry = Leaderboard[i];
				}
			}
			else
			{
				// Rows past the end of the member list are hidden but kept for later refreshes.
				Leaderboard[i].gameObject.SetActive(false);
			}
		}
		InitialSelection = firstEntry;
		ScrollList.ShowEntry(0);
		ScrollList.UpdateBounds();
	}

	private void ClearList()
	{
		// After this, the pool is empty and RefreshList shows nothing until rows are created
		// again.
		Leaderboard.Clear();
		ScrollList.ClearEntries();
		ListSizer.ClearSizingList();
	}

	public void Sort()
	{
		// Sorts in descending order by EnemyLevel, then Score, then Level; negating CompareTo
		// reverses the order. For example, EnemyLevel 5 comes before 3, and at equal EnemyLevel a
		// score of 900 comes before 700.
		SortedMemberList.Sort(new Comparison<LiveEventsLeaderboardData>((LiveEventsLeaderboardData first, LiveEventsLeaderboardData second) => {
			int result = -9;
			result = first.EnemyLevel.CompareTo(second.EnemyLevel);
			if (result != 0)
			{
				return -result;
			}

			result = first.Score.CompareTo(second.Score);
			if (result != 0)
			{
				return -result;
			}

			result = first.Level.CompareTo(second.Level);
			return -result;
		}));
		RefreshList();
	}

	private void PopulateRosterEntries(float itemSpacing = 20f)
	{
		bool isFirst = true;
		float heightInterval = -1f;
		UIDragScrollView dragScrollView = this.ScrollView;
		for (int i = 0; i < MAX_LEADERBOARD_ENTRIES; i++)
		{
			LiveEventsLeaderboardEntry entry = UnityEngine.Object.Instantiate<LiveEventsLeaderboardEntry>(this.EntryPrefab);
			entry.Init(Menu);
			entry.ParentDragScrollView = dragScrollView;
			Leaderboard.Add(entry);
			ScrollList.AddNewEntry(entry, true, true, true);
			// The row height is measured once, from the first row's background plus itemSpacing,
			// and reused for every row. Row i sits at y = -i × interval, so with an interval of
			// 80, row 3 sits at -240.
			heightInterval = (isFirst ? HelperFunctions.CalculateHeightInterval(entry.Background, itemSpacing, true) : heightInterval);
			isFirst = false;
			Vector3 position = entry.transform.localPosition;
			position.x = 0f;
			entry.transform.localPosition = -new Vector3(0f, i * heightInterval, 0f);
			if (InitialSelection == null)
			{
				InitialSelection = entry;
			}
		}
		// OnscreenElementCount is set to 1 only while entry 0 is scrolled into view, then restored
		// to its original value.
		int onscreenCount = ScrollList.OnscreenElementCount;
		ScrollList.OnscreenElementCount = 1;
		ScrollList.SetShownEntryIndex(0);
		ScrollList.KeepShownEntryOnscreen();
		ScrollList.OnscreenElementCount = onscreenCount;
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While the parent menu blocks input, returning true consumes every event.
		if (ParentLiveEventsMenu != null && ParentLiveEventsMenu.InputBlocked)
		{
			return true;
		}
		if (controllerEvent.Button == GameController.Buttons.North)
		{
			RefreshLiveEventsData();
			return true;
		}
		if (controllerEvent.Button == GameController.Buttons.West)
		{
			LaunchRewardsListMenu();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	public void RefreshLiveEventsData()
	{
		if (ParentLiveEventsMenu != null)
		{
			ParentLiveEventsMenu.RefreshDataNoForce();
		}
	}

	public void LaunchRewardsListMenu()
	{
		LiveEventsData.EventType eventType;
		if (liveEventsData == null)
		{
			return;
		}

		eventType = this.liveEventsData.Type;
		// Only TowerOfDoom events open a rewards menu. Other event types do nothing here.
		if (eventType == LiveEventsData.EventType.TowerOfDoom)
		{
			GWMenuSuperSystem.Inst.LaunchTowerOfDoomRewardsMenu(this.liveEventsData, false);
		}
	}
}

/*
 * Shows the chat titles the player can equip as a scrolling list, with the default title id -1
 * first. InitData builds one display per released title plus the default, sorts them with
 * TitleDisplaySort, and selects the equipped one. Activate builds the list on first use and
 * afterwards only refreshes task progress and equipped flags. Picking a title sets the user's
 * TitleId at once, and SaveRequired reports whether it differs from the last baseline. Hiding the
 * menu destroys the displays, so the next activation rebuilds them.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetailedChatMenuTabPanelTitles : DetailedChatMenuTabPanel
{
	public GWButtonScrollingList TitleScollView;
	public TitlePackDisplay TitleDisplayPrefab;

	protected TitlePackDisplay[] TitleDisplays;

	protected GWMenuElement[] InitialLinkToLeftElements;

	protected bool IsDataInitialized;

	/// <summary>
	/// Title id recorded when the data was built or last checked; -1 until then.
	/// </summary>
	protected int TitleIdOnPush = -1;

	public override void Init(GWMenuElement parent)
	{
		if (IsInitialized)
		{
			return;
		}
		// Kept so that each InitData starts from these base links before adding the displays.
		InitialLinkToLeftElements = (GWMenuElement[])LeftLinkToSideMenuElements.Clone();

		TitleIdOnPush = GWGameState.Inst.UserData.TitleId;
		base.Init(parent);
	}

	protected void InitData()
	{
		if (IsDataInitialized)
		{
			return;
		}

		TitleIdOnPush = GWGameState.Inst.UserData.TitleId;

		int[] releasedTitleIDs = SocialMgr.Inst.GetReleasedTitleIds();

		GWSizer sizer = TitleScollView.ItemSizer;
		GameObject sizerGO = sizer.gameObject;
		// Reset so that the loop picks the equipped title, or the first display if none matches.
		InitialSelection = null;

		TaskProgress[] chatTasks = GWGameState.Inst.UserData.ChatTasks;
		int index = 0;
		if (FoundTaskProgress == null)
		{
			FoundTaskProgress = new Dictionary<int, TaskProgress>();
		}
		// Must be filled before sorting, because TitleDisplaySort looks up task presence in
		// FoundTaskProgress.
		FoundTaskProgress.Clear();
		List<TaskProgress> foundTaskProgressList = GetTasksWithRewards(chatTasks, RewardType.ChatTitle, FoundTaskProgress);
		List<GWMenuElement> linkToLeftElements = new List<GWMenuElement>(InitialLinkToLeftElements);

		if (releasedTitleIDs != null)
		{
			List<int> titleIds = new List<int>(releasedTitleIDs);
			// Adds -1 for the default title, which the sort always puts first.
			titleIds.Add(-1);
			titleIds.Sort(TitleDisplaySort);

			int iLen = titleIds.Count;
			TitleDisplays = new TitlePackDisplay[iLen];

			UIDragScrollView scrollView = TitleScollView.GetComponent<UIDragScrollView>();
			for (int i = 0; i < iLen; ++i)
			{
				int titleId = titleIds[i];
				string newGameObjectName = null;
				TaskProgress foundTaskProgress = GetTaskWithReward(foundTaskProgressList, RewardType.ChatTitle, titleId);

				TitlePackDisplay display = sizerGO.InstantiateChild<TitlePackDisplay>(TitleDisplayPrefab, newGameObjectName);
				display.Init(Menu);
				// titleId is a fresh copy on each iteration, so each callback captures its own id.
				// The callback sets the title only when it differs, then refreshes every display's
				// equipped mark.
				display.InitData(titleId, foundTaskProgress, titleId == TitleIdOnPush,
				() =>
				{
					GWUserData data = GWGameState.Inst.UserData;
					if (titleId != data.TitleId)
					{
						GWGameState.Inst.UserData.TitleId = titleId;
						UpdateEquippedStatus();
					}
				});

				TitleScollView.AddNewEntry(display, true, true, true);
				display.ParentDragScrollView = scrollView;
				TitleDisplays[i] = display;

				linkToLeftElements.Add(display);

				// The first display acts as a fallback, and any display matching TitleIdOnPush
				// replaces it.
				if (InitialSelection == null || TitleIdOnPush == titleId)
				{
					InitialSelection = display;
					index = i;
				}
			}
			LeftLinkToSideMenuElements = linkToLeftElements.ToArray();

			ForceFocusOnScrollListIndex(TitleScollView, index, 5);
		}
		TitleScollView.ItemSizer.ForceRefresh();
		IsDataInitialized = true;
	}

	public override void Activate()
	{
		if (!IsDataInitialized)
		{
			InitData();
		}
		else if (TitleDisplays != null)
		{
			// title tasks
			int titleId = GWGameState.Inst.UserData.TitleId;
			TaskProgress[] chatTasks = GWGameState.Inst.UserData.ChatTasks;
			if (FoundTaskProgress == null)
			{
				FoundTaskProgress = new Dictionary<int, TaskProgress>();
			}
			FoundTaskProgress.Clear();
			List<TaskProgress> foundTaskProgressList = GetTasksWithRewards(chatTasks, RewardType.ChatTitle, FoundTaskProgress);

			// Each display keeps its earlier task id and is refreshed with the matching task from
			// the new list.
			for (int iEntry = 0; iEntry < TitleDisplays.Length; ++iEntry)
			{
				string taskId = null;
				if (TitleDisplays[iEntry].TaskProgress != null)
				{
					taskId = TitleDisplays[iEntry].TaskProgress.Id;
				}
				TaskProgress foundTaskProgress = GetTaskFromId(foundTaskProgressList, taskId);

				TitleDisplays[iEntry].RefreshData(foundTaskProgress, TitleDisplays[iEntry].TitleIndex == titleId);
			}
		}

		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override bool SaveRequired()
	{
		bool result = false;
		GWUserData data = GWGameState.Inst.UserData;
		if (data.TitleId != TitleIdOnPush)
		{
			result = true;
		}

		// Resets the baseline, so a second call with no change in between returns false.
		TitleIdOnPush = data.TitleId;
		return result;
	}

	public override void OnMenuHidden()
	{
		base.OnMenuHidden();

		// Frees the displays once the menu is hidden; the next Activate rebuilds them through
		// InitData.
		UnloadData();
	}

	protected void UpdateEquippedStatus()
	{
		if (TitleDisplays == null || TitleDisplays.Length <= 0)
		{
			return;
		}

		int titleId = GWGameState.Inst.UserData.TitleId;
		for (int i = 0; i < TitleDisplays.Length; i++)
		{
			TitleDisplays[i].UpdateEquippedStatus(titleId == TitleDisplays[i].TitleIndex);
		}
	}

	protected void UnloadData()
	{
		if (!IsDataInitialized)
		{
			return;
		}

		InitialSelection = null;
		LeftLinkToSideMenuElements = new GWMenuElement[0];

		if (TitleDisplays != null)
		{
			// Removes from the end so the earlier indices stay valid.
			for (int i = TitleDisplays.Length - 1; i >= 0; --i)
			{
				GWMenuChild child = TitleScollView.RetrieveEntryAndRemove(i);
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		// The sizing list is cleared at the end of the frame, after the destroys have processed.
		HelperFunctions.DoActionAtEndOfFrame(TitleScollView.ItemSizer.ClearSizingList);

		TitleDisplays = null;
		IsDataInitialized = false;
	}

	/// <summary>
	/// Order: the default -1 first, then unlocked before locked, then titles with a task before
	/// those without, with tasks ranked by icon priority and then icon name descending, then
	/// purchasable first, then ascending id. Negating CompareTo on bools puts true first; for
	/// example, unlocked 5 against locked 2 gives -1, so 5 comes first.
	/// </summary>
	protected int TitleDisplaySort(int a, int b)
	{
		if (a == -1) // a is default title
		{
			return -1;
		}
		if (b == -1) // b is default title
		{
			return 1;
		}

		bool aIsUnlocked = TempUserData.IsChatTitleUnlocked(a);
		bool bIsUnlocked = TempUserData.IsChatTitleUnlocked(b);

		int difference = -aIsUnlocked.CompareTo(bIsUnlocked);

		if (difference == 0)
		{
			bool aHasTask = FoundTaskProgress.ContainsKey(a);
			bool bHasTask = FoundTaskProgress.ContainsKey(b);

			difference = -aHasTask.CompareTo(bHasTask);

			if (difference == 0 &&
					aHasTask &&
					bHasTask)
			{
				TaskProgress aProgress = FoundTaskProgress[a];
				TaskProgress bProgress = FoundTaskProgress[b];
				UserTask aTask = aProgress != null ? aProgress.UserTask : null;
				UserTask bTask = bProgress != null ? bProgress.UserTask : null;
				string aIcon = aTask != null ? aTask.Icon : string.Empty;
				string bIcon = bTask != null ? bTask.Icon : string.Empty;

				int aPriority = GetTaskIconPriority(aIcon);
				int bPriority = GetTaskIconPriority(bIcon);

				difference = -aPriority.CompareTo(bPriority);

				if (difference == 0)
				{
					difference = -aIcon.CompareTo(bIcon);
				}
			}
		}

		if (difference == 0)
		{
			SocialMgr smgr = SocialMgr.Inst;
			bool aIsPurchasable = smgr.IsTitlePurchasable(a);
			bool bIsPurchasable = smgr.IsTitlePurchasable(b);
			difference = -aIsPurchasable.CompareTo(bIsPurchasable);
		}

		if (difference == 0)
		{
			difference = a.CompareTo(b);
		}

		return difference;
	}
}

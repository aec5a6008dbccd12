/*
 * Shows the guild activity log as a scrolling list of entries, with a slide-up filter panel that
 * narrows it by category and player name. Init clears the filter, then builds one entry per log
 * held by GWGetGuildActivityLoader.Inst, and RefreshLogEntries shows or hides each entry through
 * CheckLogInFilter. Requesting more logs reloads from the date of the last loaded log and appends
 * only the new entries. Filter edits go into LogFilter and are snapshotted when the panel opens,
 * so backing out restores them. IsBusy blocks input while the panel animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// a log of all the actvities one would want to include
public class GuildActivityLog : GWMenu
{
	public enum GuildActivity
	{
		GoldToBlue,
		GoldToGreen,
		GoldToRed,
		GoldToYellow,
		GoldToPurple,
		GoldToBrown,
		GoldToLegendary,
		Join,
		Leave,
		Kick,
		LevelUp,
		InvasionReward,
		RaidBossReward,
		ToDReward,
		StatueLevelUpBlue,
		StatueLevelUpGreen,
		StatueLevelUpRed,
		StatueLevelUpYellow,
		StatueLevelUpPurple,
		StatueLevelUpBrown,
		GuildChestUp,
		TrophyRankUp,
		Rank1Pvp,
		Promoted,
		Demoted,
		GuildWarsDayWin,
		LegendaryComplete,
		BlueComplete,
		GreenComplete,
		RedComplete,
		YellowComplete,
		PurpleComplete,
		BrownComplete,

		Count,
	};

	private const string DEFAULT_CATEGORY_STRING = "All";

	readonly private List<GuildActivityLogEntry> entries = new();
	private GWGetGuildActivityLoader loader;
	private bool FilterIsDisplayed = false;
	public GuildActivityLogEntry EntryPrefab;
	public GWButtonScrollingList ScrollingList;
	public UIDragScrollView DragScrollView;
	public GameObject NoActivity;
	public GWButton Next100EntriesButton;
	public UIWidget FilterAreaGroup;
	public GameObject FilterAreaBlocker;
	public GWMenuElement InitialFilterSelectedElement;
	public UIWidget TabDisplaySprite;
	/// <summary>
	/// Cached size of the filter tab strip; values of zero or less mean it has not been measured
	/// yet.
	/// </summary>
	private int _filterTabBackgroundHeight_ = -1;
	private int FilterTabBackgroundHeight
	{
		get
		{
			if (_filterTabBackgroundHeight_ <= 0)
			{
				// If the tab sprite is turned 90 or 270 degrees around z, its width runs
				// vertically on screen, so width is used instead of height.
				_filterTabBackgroundHeight_ = Mathf.Abs(TabDisplaySprite.transform.localRotation.eulerAngles.z % 180) == 90 ? TabDisplaySprite.width : TabDisplaySprite.height;
			}

			return _filterTabBackgroundHeight_;
		}
	}

	public DropDownOptionsMenu DropDownMenuPrefab;
	public GWButton GuildActivityCategoryFilterButton;
	public GWInputField PlayerNameInputField;

	public UISprite FilterSprite;
	public UISprite FilterControllerIcon;

	public UILabel LogsAvailableLabel;
	public UILabel LastSeenLogTimeLabel;

	private readonly List<DropDownOptionsMenu.Option> GuildActivityCategoryDropDownOptions = new();

	public struct FilterData
	{
		public string Category;
		public string PlayerName;

		/// <summary>
		/// A filter is active when the category is anything other than "All", or when a player name
		/// is set.
		/// </summary>
		public readonly bool IsActive { get { return Category != DEFAULT_CATEGORY_STRING || !string.IsNullOrEmpty(PlayerName); } }

		public void CopyFrom(FilterData other)
		{
			Category = other.Category;
			PlayerName = other.PlayerName;
		}
	}

	/// <summary>
	/// LogFilter is the filter that entries are checked against. OnOpenLogFilter is a snapshot
	/// taken when the panel opens, used to undo edits on back.
	/// </summary>
	private FilterData LogFilter;
	private FilterData OnOpenLogFilter;

	private Features GameFeatures;

	private GWMenuElement ListSelectedElement;

	public override bool InputBlocked
	{
		get
		{
			// Input is also blocked while the filter panel is sliding, so controller events cannot
			// start a second animation or change the selection mid-move.
			return base.InputBlocked || IsBusy;
		}
	}

	private bool IsBusy;

	public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
	{
		GWGetGuildActivityLoader loader = loaders[0] as GWGetGuildActivityLoader;
		if (loader)
		{
			// When the first loader is the activity loader, it is loaded from its LogPredateTime
			// before the shared loader pass runs.
			loader.Load(loader.LogPredateTime);
		}
		yield return GWGameState.Inst.Loaders.Load(loaders);
	}

	public override void Init(GWMenuElement parent)
	{
		GameFeatures = GWGameState.Inst.Features;

		// The panel is snapped hidden with zero duration. ClearFilter must run before
		// CreateLogEntries, because LogFilter.Category starts out null, which fails the "All"
		// check and would make the filter match by category.
		ShowFilter(false, 0, false);
		ClearFilter();

		loader = GWGetGuildActivityLoader.Inst;
		CreateLogEntries();

		// Keys on the loader's latest GuildActivityLog batch. GetNext100EntriesAsync checks the
		// accumulated AllActivityLogs instead.
		NoActivity.SetActive(loader.GuildActivityLog.Length <= 0);

		base.Init(parent);
	}

	public override void OnBackButtonEvent(ControllerEvent controllerEvent)
	{
		if (FilterIsDisplayed)
		{
			// Backing out of an open filter closes it and restores the values from when it was
			// opened.
			ShowFilter(false, duration: .15f, revertFilter: true);
		}
		else
		{
			base.OnBackButtonEvent(controllerEvent);
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			return true;
		}

		if (controllerEvent.IsPressedEvent)
		{
			if (controllerEvent.IsBackButton)
			{
				OnBackButtonEvent(controllerEvent);
				return true;
			}
			else if (controllerEvent.Button == GameController.Buttons.West)
			{
				// West fetches more logs. North applies the filter when the panel is open and
				// opens it otherwise.
				RequestNext100Entries();
				return true;
			}
			else if (controllerEvent.Button == GameController.Buttons.North)
			{
				if (FilterIsDisplayed)
				{
					ApplyFilter();
				}
				else
				{
					ToggleFilterDisplay();
				}
				return true;
			}
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public void RefreshLogEntries()
	{
		int logsAvailable = 0;
		GuildActivityLogEntry lastLog = null;
		// lastLog ends as the last matching entry in list order, and its displayed time fills the
		// last-seen label. With no matches, the label shows the N/A text.
		for (int i = 0; i < entries.Count; i++)
		{
			if (CheckLogInFilter(entries[i]))
			{
				entries[i].gameObject.SetActive(true);
				lastLog = entries[i];
				logsAvailable++;
			}
			else
			{
				entries[i].gameObject.SetActive(false);
			}
		}

		// The scrolling list is rewired and resized after visibility changes, so navigation and
		// layout skip the hidden entries.
		ScrollingList.HookUpAllActiveEntries();
		ScrollingList.ItemSizer.ForceRefresh();

		LogsAvailableLabel.TextId("[GUILD_ACTIVITY_LOGS_SHOWING]", logsAvailable);
		LastSeenLogTimeLabel.TextId("[GUILD_ACTIVITY_LAST_LOG_TIME]", lastLog != null ? lastLog.TimeText.text : LocalizationMgr.GetText("[N_A]"));
	}

	private bool CheckLogInFilter(GuildActivityLogEntry logEntry)
	{
		GuildActivityLogData data = logEntry.thisData;

		// does it match the category dropdown?
		bool passesFilter = LogFilter.Category == DEFAULT_CATEGORY_STRING
			|| LogFilter.Category == GameFeatures.ActivityLogCategories[data.ActivityId];

		// The name test runs only if the category already matched and a name is set. The entry
		// passes if any one of its Data strings contains the name, ignoring case.
		if (passesFilter && !string.IsNullOrEmpty(LogFilter.PlayerName))
		{
			bool containsName = false;
			for (int i = 0; i < data.Data.Length; i++)
			{
				if (data.Data[i].ContainsCaseInsenitive(LogFilter.PlayerName))
				{
					containsName = true;
					break;
				}
			}

			passesFilter &= containsName;
		}

		return passesFilter;
	}

	private void CreateLogEntries()
	{
		// Entries are created only for loader logs beyond the current entry count, so repeated
		// calls append new rows and never rebuild the existing ones.
		int loaderEntries = loader.AllActivityLogs.Count;
		int createdEntries = entries.Count;

		// figuring out how many logs to disable the next entries button based on just host sending 100 per request
		int remainder = loaderEntries - createdEntries;
		// With LogCount 100: 200 loaded and 100 created gives a remainder of 100, so the button
		// stays enabled. 150 loaded gives 50, a short batch, so the button is disabled. A
		// remainder of 0 or less also leaves it enabled.
		bool hasPossibleNextLogs = remainder >= loader.LogCount || remainder <= 0;
		Next100EntriesButton.Disabled = !hasPossibleNextLogs;

		GWMenuChild selected = null;
		for (int i = createdEntries; i < loaderEntries; i++)
		{
			GuildActivityLogEntry entry = Instantiate(EntryPrefab);
			entries.Add(entry);

			ScrollingList.AddNewEntry(entry);

			entry.ParentDragScrollView = DragScrollView;
			entry.Init(this);

			entry.InitData(loader.AllActivityLogs[i]);

			// The first newly created entry becomes the initial selection. If no entries were
			// created, InitialSelectedElement becomes null.
			if (selected == null)
			{
				selected = entry;
			}
		}
		RefreshLogEntries();

		InitialSelectedElement = selected;

		ScrollingList.ShowEntry(ScrollingList.FindFirstActiveEntryIndex());
	}

	public void RequestNext100Entries()
	{
		if (Next100EntriesButton.Disabled)
		{
			return;
		}
		StartCoroutine(GetNext100EntriesAsync());
	}

	protected IEnumerator GetNext100EntriesAsync()
	{
		var log = loader.GuildActivityLog;
		// force it to use the last entry in the log to get the next entries
		loader.GuildActivityLogTime = 0;

		if (log.Length > 0)
		{
			yield return loader.Load(log[log.Length - 1].Date);
		}
		else
		{
			yield return DoWithLoadingScreen(HelperFunctions.DoActionAfterDelay(delay: UnityEngine.Random.Range(0.5f, 1.5f)));
			// With no logs to page from, a loading screen runs for a random 0.5 to 1.5 seconds,
			// then the button is disabled without any request being made.
			Next100EntriesButton.Disabled = true;
			yield break;
		}

		// CreateLogEntries re-evaluates the next-page button from the new counts and applies the
		// current filter to the new rows.
		CreateLogEntries();

		NoActivity.SetActive(loader.AllActivityLogs.Count <= 0);
	}

	private void ShowFilter(bool show, float duration = .15f, bool revertFilter = false)
	{
		// Calls made while a slide is running are dropped, so the snapshot and the restore cannot
		// overlap an animation.
		if (IsBusy)
		{
			return;
		}

		if (show)
		{
			// Opening snapshots the live filter. Closing with revertFilter restores the category
			// (which also relabels the button), the input field text and the name.
			OnOpenLogFilter.CopyFrom(LogFilter);
		}
		else if (revertFilter)
		{
			SetLogCategoryFilter(OnOpenLogFilter.Category);
			PlayerNameInputField.InputField.value = OnOpenLogFilter.PlayerName;
			LogFilter.PlayerName = OnOpenLogFilter.PlayerName;
			UpdateFilterActiveSprite();
		}

		FilterControllerIcon.alpha = show ? 0 : 1;
		GWGameState.Inst.StartCoroutine(ShowFilterAsync(show, duration));
	}

	private IEnumerator ShowFilterAsync(bool show, float duration)
	{
		IsBusy = true;

		FilterAreaBlocker.SetActive(show);

		// The base position puts the group's centre half its height below the window's bottom
		// edge. Opening raises it by the full group height, and closing raises it only by the tab
		// height. Example: window 720, group 300, tab 40 gives a base of -510, an open position of
		// -210 and a closed position of -470.
		float heightTarget = -(Panel.GetWindowSize().y / 2) - (FilterAreaGroup.height / 2f);
		if (show)
		{
			heightTarget = heightTarget + FilterAreaGroup.height;
		}
		else
		{
			heightTarget = heightTarget + FilterTabBackgroundHeight;
		}

		if (duration <= 0)
		{
			FilterAreaGroup.cachedTransform.localPosition = new Vector3(0, heightTarget);
		}
		else
		{
			yield return HelperFunctions.MoveToTransform(FilterAreaGroup.transform, new Vector3(0, heightTarget), duration, easetype: iTween.EaseType.easeInOutCubic);
		}

		// On open, the list's selection is remembered and focus moves into the filter. On close,
		// that list selection is restored, or it is the one ApplyFilter picked.
		if (show)
		{
			ListSelectedElement = SelectedElement;
			SelectedElement = InitialFilterSelectedElement;
		}
		else
		{
			SelectedElement = ListSelectedElement;
		}

		// The displayed flag flips only after the move finishes, so controller routing keeps its
		// old meaning during the slide.
		FilterIsDisplayed = show;

		IsBusy = false;
	}

	private void InitLogCategoryOptions()
	{
		// "All" is added first, followed by one option per key of GuildActivityCategoryIcons, in
		// the dictionary's enumeration order. ShowLogCategories relies on this order.
		AddLogCategoryOption(DEFAULT_CATEGORY_STRING);
		foreach (var category in GWGameState.Inst.Features.GuildActivityCategoryIcons)
		{
			AddLogCategoryOption(category.Key);
		}
	}

	private void AddLogCategoryOption(string activity)
	{
		string localizedCategory = string.Format("[GLOG_{0}]", activity.ToUpperInvariant());
		// Each option's callback captures its own category string and applies it when picked.
		GuildActivityCategoryDropDownOptions.Add(new DropDownOptionsMenu.Option(localizedCategory, () => SetLogCategoryFilter(activity)));
	}

	private void SetLogCategoryFilter(string category)
	{
		// Picking an option calls this method while the dropdown is the top menu, so the dropdown
		// is popped first. Direct calls with no dropdown open skip the pop.
		if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() is DropDownOptionsMenu dropdown)
		{
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
		}
		LogFilter.Category = category;
		GuildActivityCategoryFilterButton.Label.TextId(string.Format("[GLOG_{0}]", category.ToUpperInvariant()));
		UpdateFilterActiveSprite();
	}

	private void UpdateFilterActiveSprite()
	{
		FilterSprite.color = LogFilter.IsActive ? HelperFunctions.COLOR_VICTORY : Color.white;
	}

	public void ToggleFilterDisplay()
	{
		ShowFilter(!FilterIsDisplayed);
	}

	public void ApplyFilter()
	{
		// Only the name is read here, because the category was already written to LogFilter when
		// the dropdown option was picked.
		LogFilter.PlayerName = PlayerNameInputField.InputField.value;
		RefreshLogEntries();
		int firstActive = ScrollingList.FindFirstActiveEntryIndex();
		// If no entry passes the filter, the list selection is cleared and the no-activity notice
		// is shown.
		if (firstActive >= 0 && firstActive < entries.Count)
		{
			ScrollingList.ShowEntry(firstActive);
			ListSelectedElement = entries[firstActive];
			NoActivity.SetActive(false);
		}
		else
		{
			ListSelectedElement = null;
			NoActivity.SetActive(true);
		}

		// Closing without revert keeps the applied values rather than the snapshot.
		ShowFilter(false);
		UpdateFilterActiveSprite();
	}

	public void ClearFilter()
	{
		LogFilter.PlayerName = string.Empty;
		PlayerNameInputField.InputField.Set(string.Empty);
		SetLogCategoryFilter(DEFAULT_CATEGORY_STRING);
		UpdateFilterActiveSprite();
	}

	public void ShowLogCategories()
	{
		// The options are built lazily, once, on the first time the dropdown opens.
		if (GuildActivityCategoryDropDownOptions.Count == 0)
		{
			InitLogCategoryOptions();
		}

		int selectedIndex = 0;
		// selectedIndex counts keys up to the matching category. Because "All" sits at index 0,
		// the second key gives index 2, which lines up with the option order built in
		// InitLogCategoryOptions.
		if (LogFilter.Category != DEFAULT_CATEGORY_STRING)
		{
			foreach (var category in GWGameState.Inst.Features.GuildActivityCategoryIcons)
			{
				selectedIndex++;
				if (LogFilter.Category == category.Key)
				{
					break;
				}
			}
		}

		Vector3 position = HelperFunctions.GetDropMenuPosition(GuildActivityCategoryFilterButton, MenuSystem, useWidthOffset: true);
		var menuStack = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
		var prefab = DropDownMenuPrefab;
		DropDownOptionsMenu.InitData mInitData = new(GuildActivityCategoryDropDownOptions, position, GuildActivityCategoryFilterButton.Background.width, selectedIndex);
		menuStack.PushMenu(prefab, menuData: mInitData);
	}
}

/*
 * Builds and runs a two-tab menu of news and event items. Init, deferred to the end of the first
 * frame, collects the game state's news and events, drops invalid ones, raises unclaimed-reward
 * and tutorial events to the front, and sorts them. It then creates a list button and a content
 * panel for each item. A loading coroutine keeps input blocked and the holder invisible until
 * every element reports loaded. InitTabs then opens the starting tab and may run the tutorial.
 * Controller input, tab toggling and fades all work through currentIndex, which indexes
 * CommunityItems and eventListEntries in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = System.Object;

public class EventsMenu : GWTabPanelMenu {
	/// <summary>
	/// Menu data that picks the tab to open; InitialiseMenuData falls back to News when it is given
	/// anything else.
	/// </summary>
	public class EventsInitData : GWMenuData {
		//default type
		public const TabTypes DEFAULT_TAB = TabTypes.News;

		public TabTypes InitTab;

		public EventsInitData(TabTypes openTab) {
			this.InitTab = openTab;
		}
	}

	/// <summary>
	/// Count is a sentinel; ToggleOnTabType maps it to a menu type that no element has, which hides
	/// every element.
	/// </summary>
	public enum TabTypes {
		News,
		Events,
		Count
	}

	public const int TIME_OUT_SECONDS = 30;
	public const float SLIDE_DURATION = 0.5f;
	public UIWidget EventMenuHolder;
	public EventListItem EventListEntryPrefab;
	public UIScrollView ListView;
	public GameObject ListRoot;
	public GWButtonScrollingList ButtonScrollingList;
	public BaseCommunityItemElement[] ItemPrefabs;

	public GameObject NewsItemHolder;
	public Transform NextItemAnchor;

	//Util Variables
	private List<BaseCommunityData> CommunityDataList;
	public EventListItem[] eventListEntries { get; private set; }
	public BaseCommunityItemElement[] CommunityItems { get; private set; }
	private int currentIndex;
	private bool LoadingComplete;
	/// <summary>
	/// Input stays blocked until the load coroutine sets LoadingComplete, while the current item is
	/// busy, and while the tutorial runs.
	/// </summary>
	public override bool InputBlocked => base.InputBlocked || this.LoadingComplete == false || this.CommunityItems[this.currentIndex].IsBusy || this.IsShowingTutorial;
	public TabTypes InitialTab { get; private set; }
	public TabTypes ActiveTab { get; private set; }
	public override int ActiveTabIndex { get { return (int) this.ActiveTab; } set { this.ActiveTab =  (TabTypes) value; } }
	public override int InitialTabIndex {get { return (int) this.InitialTab; } set { this.InitialTab = (TabTypes) value; } }

	/// <summary>
	/// The running fade for each item, so that a new fade can stop the previous one before both
	/// drive the same alpha.
	/// </summary>
	Dictionary<BaseCommunityItemElement, Coroutine> transitionCoroutineDict = new Dictionary<BaseCommunityItemElement, Coroutine>();
	private bool IsShowingTutorial;

	public List<BaseCommunityData> GetCommunityData() { return this.CommunityDataList; }

	#region Initialisation

	void Awake() {
		// The whole menu starts invisible and is faded in only after every item has loaded.
		this.EventMenuHolder.alpha = 0.0f;
	}

	// Use this for initialization
	void Start() {
		HelperFunctions.DoActionAtEndOfFrame(Init);
	}

	public override void InitialiseMenuData(GWMenuData menuData) {
		EventsInitData initData = menuData as EventsInitData;
		if (initData != null) {
			this.InitialTab = initData.InitTab;
		}
		else {
			this.InitialTab = TabTypes.News;
		}
	}

	/// <summary>
	/// Rebuilds every list and element, so it expects to run once on a fresh menu; the order of
	/// filter, placeholder, reprioritise, tutorial check and sort decides which item comes first.
	/// </summary>
	public void Init() {
		LoadingComplete = false;
		CommunityDataList = new List<BaseCommunityData>();
		currentIndex = 0;

		NewsData[] newsData = GWGameState.Inst.CommunityNews;
		if (newsData != null) {
			for (int i = 0; i < newsData.Length; ++i) {
				if (newsData[i] != null)
					CommunityDataList.Add(newsData[i]);
			}
		}
		EventData[] eventData = GWGameState.Inst.EventList;
		if (eventData != null) {
			for (int i = 0; i < eventData.Length; ++i) {
				if (eventData[i] != null)
					CommunityDataList.Add(eventData[i]);
			}
		}

		//do not show invalid entries
		RemoveInvalidCommunityData(ref this.CommunityDataList);

		// A blank placeholder keeps the arrays non-empty, so that index 0 below and currentIndex
		// stay valid.
		if (CommunityDataList.Count <= 0)
			CommunityDataList.Add(CreateNoNewsData());

		ReprioritiseCommunityData(ref this.CommunityDataList);

		//The tutorial data supercedes all other data, so we change the other data priority here
		ShouldShowTutorial(ref this.CommunityDataList);

		// Sorts ascending, so items whose priority was set to int.MinValue above come first.
		CommunityDataList.Sort(NewsDataComparer);

		CommunityItems = new BaseCommunityItemElement[CommunityDataList.Count];
		eventListEntries = new EventListItem[CommunityDataList.Count];
		var itemDragView = ButtonScrollingList.GetComponent<UIDragScrollView>();
		for (int i = 0; i < CommunityDataList.Count; ++i) {
			// Used as the prefab index, so ItemPrefabs must be ordered to match the menu type
			// values.
			int entryIndex = (int) CommunityDataList[i].GetMenuType();
			EventListItem entry = ListRoot.InstantiateChild(EventListEntryPrefab);
			// Lays the buttons out side by side; with a background width of 200, entry 2 sits at x
			// = 400.
			Vector3 spawnPos = new Vector3((float) i * entry.Background.width, 0.0f, 0.0f);
			entry.transform.localPosition = spawnPos;

			entry.Init(this, CommunityDataList[i], itemDragView);
			entry.Selected = false;
			eventListEntries[i] = entry;

			ButtonScrollingList.AddNewEntry(entry);
			EventDelegate.Set(entry.OnClick, () => GoToTabIndex(entry));
			// Entries stay hidden until ToggleOnTabType shows the ones that match the active tab.
			entry.gameObject.SetActive(false);
			string goName = null;
			CommunityItems[i] = NewsItemHolder.InstantiateChild(ItemPrefabs[entryIndex], goName);
			CommunityItems[i].transform.localRotation = Quaternion.identity;
			CommunityItems[i].transform.localScale = Vector3.one;
			CommunityItems[i].transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			CommunityItems[i].Init(this, CommunityDataList[i]);
			// Content starts transparent and becomes visible only through FadeCommunityItem.
			CommunityItems[i].Frame.alpha = 0.0f;
		}
		//on added entries, we re-ignite the auto focus state 
		//SelectedElement is used to keep track of selected state of current background : DONT REMOVE EVERYTHING WILL BREAK
		SelectedElement = eventListEntries[0];
		StartCoroutine(WaitUntilAllNewsItemsHaveLoaded());

		//CHeck whether we should show the events tab
		bool anyEventsStillHaveUnclaimedRewards = false;
		for (int i = CommunityDataList.Count - 1; i >= 0; i--) {
			EventData data = CommunityDataList[i] as EventData;
			if (data != null && GWGameState.Inst.UserData.HasUnredeemedEventReward(data.Rewards))
				anyEventsStillHaveUnclaimedRewards = true;
		}
		// The menu type number is used directly as the tab index, so NewsItem and EventItem must
		// share their numbers with News and Events.
		BaseCommunityData.MenuType typeToInit = (IsShowingTutorial || anyEventsStillHaveUnclaimedRewards) ? BaseCommunityData.MenuType.EventItem : BaseCommunityData.MenuType.NewsItem;	//initialise the event item if we are in the middle of the tutorial
		StartCoroutine(InitTabs(typeToInit, anyEventsStillHaveUnclaimedRewards));
	}

	/// <summary>
	/// Waits for the load coroutine and then opens the chosen tab and hides the other one. The
	/// current item is faded in at once for unclaimed rewards or the tutorial. Otherwise it is
	/// faded in after 0.1 seconds if it is still at or below 0.01 alpha.
	/// </summary>
	IEnumerator InitTabs(BaseCommunityData.MenuType typeToInit, bool unclaimedRewards) {
		WaitForEndOfFrame waitForEndOfFrame = HelperFunctions.waitForEndOfFrame;
		while (LoadingComplete == false) {
			yield return waitForEndOfFrame;
		}

		ToggleOnTab((int) typeToInit);
		// With two tabs, the other tab is 1 when the chosen one is 0, and 0 otherwise.
		int deactiveTab = ((int) typeToInit == 0) ? 1 : 0;
		bool shouldFadeItem = true;

		TabButtons[(int) typeToInit].ActivatedPanel.Activate();
		TabButtons[deactiveTab].ActivatedPanel.Deactivate();

		if (unclaimedRewards) {
			FadeCommunityItem(CommunityItems[this.currentIndex], true, .25f);
			shouldFadeItem = false;
		}

		ButtonScrollingList.ItemSizer.ForceRefresh();
		HelperFunctions.DoActionAtEndOfFrame(() => {
			ButtonScrollingList.ShowEntry(0);
		});
		if (this.IsShowingTutorial) {
			FadeCommunityItem(CommunityItems[this.currentIndex], true, .25f);
			shouldFadeItem = false;
			yield return StartCoroutine(this.RunEventMenuTutorial());
		}
		if (shouldFadeItem) {
			yield return HelperFunctions.DoActionAfterDelay(() => {
				if (CommunityItems != null && currentIndex >= 0 && currentIndex < CommunityItems.Length && CommunityItems[currentIndex].Frame.alpha <= 0.01f) {
					FadeCommunityItem(CommunityItems[currentIndex], true, .2f);
				}
			}, 0.1f);
		}
	}

	/// <summary>
	/// Calls ShowEntry again on each of several frames while the scroll view still reports that it
	/// should move.
	/// </summary>
	IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5) {
		var waitForEndOfFrame = HelperFunctions.waitForEndOfFrame;
		for (int i = 0; i < frameRepeats; ++i) {
			if (ButtonScrollingList.ScrollView.shouldMove)
				ButtonScrollingList.ShowEntry(focusIndex);
			yield return waitForEndOfFrame;
		}
	}

	/// <summary>
	/// Polls every frame until each content item and each list entry reports HasLoaded. The loading
	/// screen is pushed only once, on the first frame that is not ready.
	/// </summary>
	IEnumerator WaitUntilAllNewsItemsHaveLoaded() {
		//Delay load screen off till all items have loaded
		float timeRemaining = TIME_OUT_SECONDS;
		bool pushedLoadingScreen = false;

		//Co routine waits for server to respond to logging in request, so it is not that critical to have responsive loading

		while (true) {
			bool finishedLoading = true;
			for (int i = 0; i < this.CommunityItems.Length; ++i) {
				if (CommunityItems[i].HasLoaded == false || eventListEntries[i].HasLoaded == false) {
					finishedLoading = false;
					break;
				}
			}
			if (finishedLoading)
				break;

			if (pushedLoadingScreen == false) {
				GWMenuSuperSystem.Inst.PushLoadingScreen();
				pushedLoadingScreen = true;
			}
			yield return null;
			var gwAssetManager = GWAssetManager.Inst;
			// Waits in 0.5 second steps while a bundle downloads; those waits are not taken from
			// the timeout, which only subtracts the frame's deltaTime.
			while (gwAssetManager.DownloadingAssetBundle)
				yield return new WaitForSeconds(0.5f);
			timeRemaining -= Time.deltaTime;
			// On timeout the menu backs out and LoadingComplete stays false, so InitTabs never
			// proceeds.
			if (timeRemaining < 0.0f) {
				GWMenuSuperSystem.Inst.PopLoadingScreen();
				MessageDialog.ShowMessage("[ALERT_1]", "[CONNECTION_TIMEOUT]", "[OK]", null, null, null);
				OnBackButtonEvent(new ControllerEvent());
				yield break;
			}
		}

		GWMenuSuperSystem.Inst.PopLoadingScreen();

		float fadeTime = 0.25f;
		yield return HelperFunctions.FadeWidget(this.EventMenuHolder, this.EventMenuHolder.alpha, 1.0f, fadeTime);
		// Setting this releases InitTabs and lifts the loading part of InputBlocked.
		LoadingComplete = true;
	}

	private void RemoveInvalidCommunityData( ref List<BaseCommunityData> communityDataList ) {
		DateTime currentServerTime = GWGameState.Inst.ServerTime;
		// Iterates backwards so that RemoveAt does not shift entries that are still to be checked.
		for (int i = communityDataList.Count - 1; i >= 0; --i) {
			if ( !communityDataList[i].IsItemValid( currentServerTime ) ) {
				communityDataList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Events whose rewards the user has not redeemed get int.MinValue, so the sort puts them
	/// first.
	/// </summary>
	private void ReprioritiseCommunityData( ref List<BaseCommunityData> communityDataList ) {
		GWUserData userData = GWGameState.Inst.UserData;
		for (int i = communityDataList.Count - 1; i >= 0; --i) {
			EventData data = communityDataList[i] as EventData;
			if (data != null && userData.HasUnredeemedEventReward(data.Rewards))
				data.CurrentPriority = int.MinValue;
		}
	}

	/// <summary>
	/// Placeholder shown when nothing valid is available. Its int.MaxValue priority sorts it last,
	/// and its time window starts just before the current server time.
	/// </summary>
	NewsData CreateNoNewsData() {
		NewsData noNewsData = new NewsData();
		noNewsData.NewsType = NewsItemElement.NewsItemType.BlankEvent;
		noNewsData.CurrentPriority = int.MaxValue;

		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(GWGameState.Inst.UserData.HomeKingdomId);
		noNewsData.HeadingTextLocalised = "[NO_CURRENT_NEWS]";
		noNewsData.SubTitleTextLocalised = "[NO_WORTHY_NEWS_CURRENTLY_AVAILABLE]";
		noNewsData.MessageTextLocalised = string.Empty;
		noNewsData.KingdomId = kingdomData.Id;
		noNewsData.LeftTroopId = GetTroopFromKingdomData(kingdomData);
		noNewsData.RightTroopId = (int?) GetTroopFromKingdomData(kingdomData);
		noNewsData.ButtonTextLocalised = "[TO_BATTLE]";
		noNewsData.StartTime = GWGameState.Inst.CurrentServerTime - 1;
		noNewsData.EndTime = GWGameState.Inst.CurrentServerTime + 600000;
		return noNewsData;
	}

	/// <summary>
	/// Builds a news item with random priority, kingdom, type and time window.
	/// </summary>
	NewsData DebugCreateNewsData(int type) {
		NewsData noNewsData = new NewsData();
		noNewsData.NewsType = (NewsItemElement.NewsItemType) type;
		noNewsData.CurrentPriority = UnityEngine.Random.Range(0, 10);

		KingdomData kingdomData = KingdomDataMgr.Inst.KingdomData[(UnityEngine.Random.Range(0, KingdomDataMgr.Inst.KingdomData.Length - 1))];
		noNewsData.HeadingTextLocalised = kingdomData.Name;
		noNewsData.SubTitleTextLocalised = kingdomData.BannerName;
		noNewsData.MessageTextLocalised = kingdomData.BannerDescription;
		noNewsData.KingdomId = kingdomData.Id;
		noNewsData.LeftTroopId = GetTroopFromKingdomData(kingdomData);
		noNewsData.RightTroopId = (int?) GetTroopFromKingdomData(kingdomData);
		noNewsData.ButtonTextLocalised = noNewsData.NewsType.ToString();
		noNewsData.URL = noNewsData.NewsType == NewsItemElement.NewsItemType.PatchEvent ? "news.example" : null;
		noNewsData.StartTime = GWGameState.Inst.CurrentServerTime + UnityEngine.Random.Range(-1000, 100);
		noNewsData.EndTime = GWGameState.Inst.CurrentServerTime + UnityEngine.Random.Range(100, 100000);
		return noNewsData;
	}

	/// <summary>
	/// Tries up to 100 random troop ids from the kingdom. It returns the first one at or above
	/// MIN_TROOP_NUMBER, or -1 if every try falls below it.
	/// </summary>
	private int GetTroopFromKingdomData(KingdomData kingdomData) {
		const int NUM_ITERATIONS = 100;
		for (int i = 0; i < NUM_ITERATIONS; ++i) {
			int troopId = kingdomData.TroopIds[UnityEngine.Random.Range(0, kingdomData.TroopIds.Length - 1)];
			if (troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)//the player should not have the champions before obtaining them - 6000+
				return troopId;
		}
		return -1;
	}

	#endregion

	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		// While blocked, every event is consumed; back or confirm also pops the loading screen and
		// closes the menu, so a stalled load can be left.
		if (InputBlocked) {
			if (controllerEvent.IsBackButton || controllerEvent.IsConfirmButton) {
				GWMenuSuperSystem.Inst.PopLoadingScreen();
				CloseMenu();
			}
			return true;
		}

		//for first 2 we do dpad left/right. Since no other inputs makes sense for news item but sure to change when we have events
		if (controllerEvent.Button == GameController.Buttons.DPadRight || controllerEvent.Button == GameController.Buttons.DPadLeft) {
			int dir = (controllerEvent.Button == GameController.Buttons.DPadLeft) ? -1 : 1;
			ChangeTabs(dir);
			return true;
		}

		if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton) {
			OnBackButtonEvent(controllerEvent);
			return true;
		}

		// The bumpers swap which of the two tab buttons is toggled; if neither is toggled, nothing
		// changes.
		if (controllerEvent.IsBumperButton) {
			if (TabButtons[0].Toggled) {
				TabButtons[1].Toggled = true;
				TabButtons[0].Toggled = false;
			}
			else if (TabButtons[1].Toggled) {
				TabButtons[0].Toggled = true;
				TabButtons[1].Toggled = false;
			}
			return true;
		}

		//Update the current active news item for any relevant events we want to do
		if (CommunityItems[currentIndex].OnControllerEvent(controllerEvent))
			return true;

		return base.OnControllerEvent(controllerEvent);
	}

	/// <summary>
	/// Steps one item in the given direction, wrapping at both ends, and skips items that are not
	/// active in the hierarchy. For example, with 3 items, currentIndex 2 and dir +1, it goes to 0,
	/// or to 1 if item 0 is inactive. It gives up after 50 steps.
	/// </summary>
	void ChangeTabs(int dir) {
		int potentialNewTabIndex = currentIndex + dir;
		if (potentialNewTabIndex >= CommunityItems.Length)
			potentialNewTabIndex = 0;
		if (potentialNewTabIndex < 0)
			potentialNewTabIndex = CommunityItems.Length - 1;

		int numChecks = 0;
		while (this.CommunityItems[potentialNewTabIndex].gameObject.activeInHierarchy == false) {
			if (dir > 0) {
				++potentialNewTabIndex;
			}
			else {
				--potentialNewTabIndex;
			}
			if (potentialNewTabIndex >= CommunityItems.Length)
				potentialNewTabIndex = 0;
			if (potentialNewTabIndex < 0)
				potentialNewTabIndex = CommunityItems.Length - 1;

			++numChecks;
			if (numChecks >= 50)
				break;
		}
		if (numChecks >= 50)
			Debug.LogWarning("No active elements found");
		GoToTabIndex(potentialNewTabIndex);
	}

	/// <summary>
	/// Looks up the button's position in the list; a button that is not found gives -1, which
	/// GoToTabIndex(int) ignores.
	/// </summary>
	public void GoToTabIndex(EventListItem selectedItem) {
		int bannerIndex = -1;
		for (int i = 0; i < eventListEntries.Length; i++) {
			if (eventListEntries[i] == selectedItem) {
				bannerIndex = i;
				break;
			}
		}
		GoToTabIndex(bannerIndex);
	}

	/// <summary>
	/// An out-of-range index leaves currentIndex unchanged, and an unchanged index returns early,
	/// so no fade or exit/enter calls happen.
	/// </summary>
	protected void GoToTabIndex(int newTabIndex) {
		int oldTabIndex = currentIndex;
		if (newTabIndex >= 0 && newTabIndex < this.CommunityItems.Length) {
			currentIndex = newTabIndex;
		}
		if (currentIndex == oldTabIndex)
			return;

		// Indexes are the same in CommunityItems and eventListEntries, so the selected button
		// follows the shown content.
		BaseCommunityItemElement fadeOutElement = this.CommunityItems[oldTabIndex];
		BaseCommunityItemElement fadeInElement = this.CommunityItems[currentIndex];

		fadeOutElement.OnItemExit();
		fadeInElement.OnItemEnter();
		FadeCommunityItem(fadeOutElement, false);
		FadeCommunityItem(fadeInElement, true);

		//BackGround(SelectedElement) is used to keep track of selected state of current background : DONT REMOVE EVERYTHING WILL BREAK
		SelectedElement = eventListEntries[currentIndex];

		// Stops any iTween running on the content holder.
		iTween.Stop(NewsItemHolder);
	}

	/// <summary>
	/// Stops any fade already running for this item, then fades the item's frame from its current
	/// alpha to 1 or 0. The new coroutine is stored so a later call can stop it. A stored null
	/// entry is removed instead.
	/// </summary>
	protected Coroutine FadeCommunityItem(BaseCommunityItemElement item, bool fadeIn, float duration = 0.25f, float delay = 0f) {
		if (transitionCoroutineDict.ContainsKey(item)) {
			if (transitionCoroutineDict[item] != null) {
				StopCoroutine(transitionCoroutineDict[item]);
			}
			else {
				transitionCoroutineDict.Remove(item);
			}
		}
		if (item != null) {
			Coroutine routine = HelperFunctions.FadeWidget(item.Frame, item.Frame.alpha, fadeIn ? 1.0f : 0.0f, duration, delay);
			transitionCoroutineDict[item] = routine;
			return routine;
		}

		return null;
	}

	/// <summary>
	/// Orders by ascending CurrentPriority. Equal priorities are ordered by GetTypeIndex, so the
	/// result does not depend on which equal item the sort meets first.
	/// </summary>
	private int NewsDataComparer(BaseCommunityData a, BaseCommunityData b) {
		int comparison = a.CurrentPriority.CompareTo(b.CurrentPriority);
		if (comparison == 0)   //A priority is not unique, (also the sort might not be stable)
			comparison = a.GetTypeIndex().CompareTo(b.GetTypeIndex());

		return comparison;
	}

	/// <summary>
	/// The tutorial is shown only to users who have finished the intro step, have not finished the
	/// summary step, and have reached EventMenuTutorial_ShowLevel. Each progress event then gets
	/// int.MinValue so it sorts first. IsShowingTutorial ends up true only if at least one progress
	/// event was found.
	/// </summary>
	private void ShouldShowTutorial(ref List<BaseCommunityData> communityDataList) {
		//The tutorial data supercedes all other data, so we change the other data priority here
		//Check MenuType.EventItem to show if we should even show the pop up
		GWUserData userData = GWGameState.Inst.UserData;
		bool foundProgressEvent = false;
		bool shouldShow = userData.HasCompletedTutorial(TutorialMenu.TutorialStep.EventMenuIntro) &&
		                  !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.EventMenuSummary) &&
		                  !(userData.Level < GWGameState.Inst.EconomyModel.EventMenuTutorial_ShowLevel);
		if (shouldShow) {
			for (int i = communityDataList.Count - 1; i >= 0; --i) {
				EventData data = communityDataList[i] as EventData;
				if (data != null && data.GetEventType == EventData.Type.ProgressEvent) {
					data.CurrentPriority = int.MinValue;
					foundProgressEvent = true;
				}
			}
		}
		this.IsShowingTutorial = foundProgressEvent;
	}

	/// <summary>
	/// Launches three tutorial steps in turn: the summary at the origin, the first progress step
	/// beside the first list entry, and the second progress step at the current event's first
	/// progress item. Finishing marks the summary step complete, which stops ShouldShowTutorial
	/// from showing the tutorial again.
	/// </summary>
	IEnumerator RunEventMenuTutorial() {
		this.IsShowingTutorial = true;
		GWUserData userData = GWGameState.Inst.UserData;

		//presentation of faction progress and news items
		Vector3 tutorialPos = Vector3.zero;
		GWMenuSuperSystem menuSystem = GWMenuSuperSystem.Inst;
		GWMenuSystem overlayMenuSystem = menuSystem.OverlayMenuSystem;
		EventItemElement progressEvent = CommunityItems[this.currentIndex] as EventItemElement;
		progressEvent.OnItemEnter();

		menuSystem.LaunchTutorialMenu(TutorialMenu.TutorialStep.EventMenuSummary, tutorialPos.x, tutorialPos.y, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, false);
		TutorialMenu menu = overlayMenuSystem.GetTopMenu() as TutorialMenu;
		while (menu != null) {
			yield return null;
		}

		tutorialPos = GetPositionOfChildRelativeToMenu(this.eventListEntries[0].gameObject);
		// Moves the tip 30% of the entry's kingdom background width to the right; for a width of
		// 100 that is 30 units.
		tutorialPos.x += (eventListEntries[0].KingdomBackground.width * 0.3f);
		menuSystem.LaunchTutorialMenu(TutorialMenu.TutorialStep.EventMenuProgress1, tutorialPos.x, tutorialPos.y, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, true);
		menu = overlayMenuSystem.GetTopMenu() as TutorialMenu;
		while (menu != null) {
			yield return null;
		}

		if (progressEvent != null) {
			tutorialPos = GetPositionOfChildRelativeToMenu(progressEvent.GetFirstProgressItemGameObject());
			menuSystem.LaunchTutorialMenu(TutorialMenu.TutorialStep.EventMenuProgress2, tutorialPos.x, tutorialPos.y, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, true);
			menu = overlayMenuSystem.GetTopMenu() as TutorialMenu;
			while (menu != null) {
				yield return null;
			}
		}
		userData.SetTutorialComplete(TutorialMenu.TutorialStep.EventMenuSummary);
		this.IsShowingTutorial = false;
	}

	public override void ToggleOnTab(int newActiveTabIndex) {
		base.ToggleOnTab(newActiveTabIndex);
		TabTypes activeType = (TabTypes) newActiveTabIndex;

		ToggleOnTabType(activeType);
	}

	/// <summary>
	/// Shows only the list entries and content items whose menu type matches the tab and hides the
	/// rest. The shown entries fade in one after another: entry i starts after i × 0.05 seconds, so
	/// the third starts at 0.1 seconds.
	/// </summary>
	void ToggleOnTabType(TabTypes type) {
		BaseCommunityData.MenuType newMenu;
		if (type == TabTypes.News)
			newMenu = BaseCommunityData.MenuType.NewsItem;
		else if (type == TabTypes.Events)
			newMenu = BaseCommunityData.MenuType.EventItem;
		else
			newMenu = BaseCommunityData.MenuType.Count; //not found

		List<EventListItem> activelist = new List<EventListItem>();
		bool canActivate = false;
		if (eventListEntries != null && CommunityItems != null) {
			//set only our selected tab objects to active.
			foreach (EventListItem listItem in eventListEntries) {
				canActivate = (newMenu == listItem.GetMenuType());
				listItem.gameObject.SetActive(canActivate);
				if (canActivate) {
					activelist.Add(listItem);
				}
			}
			for (int i = 0; i < activelist.Count; i++) {
				activelist[i].Background.alpha = 0;
				HelperFunctions.FadeWidget(activelist[i].Background, 0, 1, 0.15f, i * 0.05f);
			}
			foreach (BaseCommunityItemElement communityItem in CommunityItems) {
				communityItem.gameObject.SetActive(newMenu == communityItem.GetMenuType());
			}
		}
		// Relinks the scroll list to the entries that are now active and scrolls back to the first
		// one.
		if (ButtonScrollingList.EntryCount > 0) {
			ButtonScrollingList.HookUpAllActiveEntries(false);
			ButtonScrollingList.ResetPosition();
			ButtonScrollingList.ShowEntry(0);
		}
	}
}

/*
 * Builds a scrollable list of reward entries inside a coroutine started by Initialize, using
 * either the game state's cached unlock list or a supplied reward array. Each build spawns entries
 * under ListParent, registers them with ListController and selects the first one. It then slides
 * and fades the entries in, while creatingList keeps InputBlocked true. A loading screen is pushed
 * for the spawning phase and tracked in loadingScreenPushed, so OnPop can stop an unfinished build
 * and pop that screen exactly once. On pop, the raw reward array given to Initialize is passed on
 * to the chaos orb contents menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UnlocksListMenu : GWMenu {

    public GWSizer ListParent;
    public UnlocksListEntry EntryPrefab;
    public UIDragScrollView ListParentDragScrollView;

    public GWButtonScrollingList ListController;

    /// <summary>
    /// Seconds waited between each of the first ten entry animations; with the default 0.1, those
    /// ten take about one second before the rest speed up.
    /// </summary>
    public float DelayBetweenEntries = 0.1f;

    /// <summary>
    /// Local offset each entry starts from before easing back to its laid-out position; the default
    /// shifts it 100 units along x.
    /// </summary>
    public Vector3 EntrySpawnOffset = new Vector3(100, 0);

    private bool creatingList;
    private bool loadingScreenPushed;
	public override bool InputBlocked {
		get {
			return base.InputBlocked || creatingList;
		}
	}
    private Coroutine ListCreationCoroutine;

    /// <summary>
    /// The array exactly as passed to Initialize, possibly null, kept unprocessed for OnPop.
    /// </summary>
    private SimpleReward[] UncollapsedSimpleRewards;

    void Start () {
    }

    public void Initialize(SimpleReward[] simpleRewards = null) {
        UncollapsedSimpleRewards = simpleRewards;
        // A null or empty array falls back to the cached unlock list; otherwise the rewards are
        // turned into a processed list before building.
        if (simpleRewards == null || simpleRewards.Length == 0)
        {
            ListCreationCoroutine = StartCoroutine(CreateListFromUnlockData());
        }
        else
        {
            var simpleRewardList = simpleRewards.CollapseSimpleRewards().ConsolidateChaosOrbs().SortByRarity();
            ListCreationCoroutine = StartCoroutine(CreateListFromSimpleRewards(simpleRewardList));
        }
    }

    IEnumerator CreateListFromUnlockData()
    {
        creatingList = true;

        GWMenuSuperSystem.Inst.PushLoadingScreen();
        loadingScreenPushed = true;

        var unlocks = GWGameState.Inst.CachedUnlockList.ConsolidateChaosOrbs();

        GameObject[] entries = new GameObject[unlocks.Count];

        for (int i = 0; i < unlocks.Count; ++i)
        {
            var unlock = unlocks[i];

            UnlocksListEntry entry = ListParent.gameObject.InstantiateChild(EntryPrefab);

            ListController.AddNewEntry(entry, performSanityChecks: true, force: true);

            entry.ParentSizer = ListParent;
            entry.SetDataFromUnlockData(unlock);

            entry.Init(this);
            entry.ParentDragScrollView = ListParentDragScrollView;

            entries[i] = entry.gameObject;

            // Yields one frame when i is 0, 10, 20 and so on, spreading instantiation across
            // frames; the first yield comes right after the first entry.
            if (i % 10 == 0) { yield return null; }
        }

        // With zero entries nothing is selected and SetShownEntryIndex is not called.
        if (entries.Length > 0) {
            ListController.SetShownEntryIndex(0);

			InitialSelectedElement = entries[0].GetComponent<GWMenuChild>();
			SelectedElement = InitialSelectedElement;
        }

        ListParent.ForceRefresh();

        // Popped only after the whole list is spawned and refreshed; the flag is cleared with it
        // so OnPop does not pop a second time.
        GWMenuSuperSystem.Inst.PopLoadingScreen();
        loadingScreenPushed = false;

        var delayBetweenEntriesDelay = new WaitForSeconds(DelayBetweenEntries);

        for (int i = 0; i < entries.Length; ++i)
        {
            // Entries destroyed while the coroutine was suspended compare equal to null in Unity
            // and are skipped along with their delay.
            if (entries[i] != null) {
                AnimateEntry(entries[i], 0.25f, EntrySpawnOffset);

                // Indices 0 to 9 each wait DelayBetweenEntries; from index 10 the loop yields a
                // single frame only on every fifth index (10, 15, 20...), so later entries start
                // almost together.
                if (i < 10) { yield return delayBetweenEntriesDelay; }
                else if (i % 5 == 0) { yield return null; }
            }
        }

		creatingList = false;
        ListCreationCoroutine = null;
    }

    IEnumerator CreateListFromSimpleRewards(List<SimpleReward> simpleRewards)
    {
        creatingList = true;

        GWMenuSuperSystem.Inst.PushLoadingScreen();
        loadingScreenPushed = true;

        GameObject[] entries = new GameObject[simpleRewards.Count];

        for (int i = 0; i < simpleRewards.Count; ++i)
        {
            var simpleReward = simpleRewards[i];

            UnlocksListEntry entry = ListParent.gameObject.InstantiateChild(EntryPrefab);

            ListController.AddNewEntry(entry, performSanityChecks: true, force: true);

            entry.ParentSizer = ListParent;
            entry.SetDataFromSimpleReward(simpleReward);

            entry.Init(this);
            entry.ParentDragScrollView = ListParentDragScrollView;

            entries[i] = entry.gameObject;

            if (i % 10 == 0) { yield return null; }
        }

        if (entries.Length > 0) {
            ListController.SetShownEntryIndex(0);

			InitialSelectedElement = entries[0].GetComponent<GWMenuChild>();
			SelectedElement = InitialSelectedElement;
        }

        ListParent.ForceRefresh();

        GWMenuSuperSystem.Inst.PopLoadingScreen();
        loadingScreenPushed = false;

        var delayBetweenEntriesDelay = new WaitForSeconds(DelayBetweenEntries);

        for (int i = 0; i < entries.Length; ++i)
        {
            if (entries[i] != null)
            {
                AnimateEntry(entries[i], 0.25f, EntrySpawnOffset);

                if (i < 10) { yield return delayBetweenEntriesDelay; }
                else if(i % 5 == 0) { yield return null; }
            }
        }

        if (GWGameState.Inst.CachedUnlockList != null)
        {

            DebugCompareAllRewards(GWGameState.Inst.CachedUnlockList.ConsolidateChaosOrbs(), simpleRewards);
        }


        creatingList = false;
        ListCreationCoroutine = null;
    }

    public void DebugCompareAllRewards(List<UnlockData> unlocks, List<SimpleReward> simpleRewards)
    {
    }

    /// <summary>
    /// Moves the entry to its final position plus startOffset, then tweens alpha from 0 to 1 and
    /// position back to the recorded local x and y over duration; widgets fade through the helper,
    /// other objects through iTween.
    /// </summary>
    private void AnimateEntry(GameObject entry, float duration, Vector3 startOffset) {
        var destLocalPosition = entry.transform.localPosition;
        entry.transform.localPosition = entry.transform.localPosition + startOffset;

        var entryWidget = entry.GetComponent<UIWidget>();

        if (entryWidget != null) {
            HelperFunctions.FadeWidget(entryWidget, 0, 1, duration);
        }
        else
        {
            iTween.FadeTo(entry, iTween.Hash("alpha", 1f, "time", duration));
        }

        iTween.MoveTo(entry, iTween.Hash("islocal", true, "x", destLocalPosition.x, "y", destLocalPosition.y, "time", duration, "easetype", iTween.EaseType.easeOutCubic));
    }


    /// <summary>
    /// Stops any build still running so it can't keep adding entries after the menu has gone.
    /// creatingList and any loading screen the build pushed are reset here.
    /// </summary>
    public override void OnPop() {
        if(ListCreationCoroutine != null) {
            StopCoroutine(ListCreationCoroutine);
        }

        ListCreationCoroutine = null;
        creatingList = false;
        if (loadingScreenPushed) {
            GWMenuSuperSystem.Inst.PopLoadingScreen();
            loadingScreenPushed = false;
        }

        // Passes the whole cached unlock list and the unprocessed reward array from Initialize.
        GWMenuSuperSystem.Inst.TryLaunchChaosOrbContentsMenu(GWGameState.Inst.CachedUnlockList.ToArray(), UncollapsedSimpleRewards);

        base.OnPop();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		// Consumes every controller event while the list is being built, so the base menu never
		// sees it.
		if (this.InputBlocked) { return true; }

        return base.OnControllerEvent(controllerEvent);
    }

	public void SelectCurrentEntry() {
		// Does nothing when the selection is not an UnlocksListEntry.
		UnlocksListEntry entry = SelectedElement as UnlocksListEntry;

		if (entry != null) {
			entry.OnSelection();
		}
	}
}

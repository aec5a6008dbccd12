/*
 * Keeps an ordered list of menu entries under a scroll view, links neighbouring entries for
 * navigation, and maps entry positions to scroll-bar values. Entries arrive through AddNewEntry or
 * CreateNewEntry, which takes a preallocated pool child first and otherwise instantiates the
 * prefab; either can link the new entry to the previous one. Many helpers work on active indices,
 * which count only entries whose own active flag is set. CalculateScrollPercentage turns such an
 * index into a 0-1 bar value. While DoKeepEntryOnScreen is on, Update scrolls each frame so
 * ShownEntry stays inside the OnscreenElementCount window; the flag is forced off unless input
 * comes from a controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GWScrollingList : MonoBehaviour
{
    public delegate bool ActivationRule(GWMenuChild entry);
    public delegate void EntryAction(GWMenuChild entry);
    /// <summary>
    /// FindEntry passes each entry with the caller's param and returns the first one for which this
    /// is true.
    /// </summary>
    public delegate bool SearchRule(GWMenuChild entry, int param);
    
    public GWMenuChild EntryPrefab;
    public GameObject PreallocatedEntryPool;
    public GameObject EntryParent;
    public UIScrollView ScrollView;
    public GWSizer ItemSizer;
    /// <summary>
    /// Awake saves this designer value as the controller setting; the live flag is set false
    /// whenever the input isn't a controller.
    /// </summary>
    public bool DoKeepEntryOnScreen = true;
    /// <summary>
    /// Number of active entries visible at once; the scroll math works on a window of this size.
    /// </summary>
    public int OnscreenElementCount = 3;
    public UIProgressBar scrollBar;
    protected List<GWMenuChild> Entries = new List<GWMenuChild>();
    /// <summary>
    /// Active index, counting only entries with activeSelf, of the first visible entry.
    /// </summary>
    protected int FirstOnscreenElement;
    /// <summary>
    /// Raw index into Entries of the entry to keep visible; -1 after SetShownEntry gets an entry
    /// not in the list.
    /// </summary>
    protected int ShownEntry;
    /// <summary>
    /// Value DoKeepEntryOnScreen takes while a controller is the input.
    /// </summary>
    bool controllerDoKeepEntryOnScreen = true;
    /// <summary>
    /// Non-null while a reset is pending, so repeated ResetPosition calls share one coroutine.
    /// </summary>
    protected Coroutine resetPositionCoroutine;

    public List<GWMenuChild> ListEntries
    { get { return Entries; } }
    public int EntryCount
    { get { return Entries.Count; } }
    /// <summary>
    /// Reads -1 when there is no bar, and writes are dropped when there is none.
    /// </summary>
    public float ScrollBarValue { get { return scrollBar != null ? scrollBar.value : -1f; } set { if(scrollBar != null) { scrollBar.value = value; } } }
    /// <summary>
    /// Without a scroll view, the list is treated as movable.
    /// </summary>
    public bool ShouldMove { get { return ScrollView != null ? ScrollView.shouldMove : true; } }
    // Use this for initialization
    protected virtual void Awake()
    {
        // Saved before the scheme callback below, which may overwrite DoKeepEntryOnScreen with
        // false.
        controllerDoKeepEntryOnScreen = DoKeepEntryOnScreen;
        GameController.OnPrimaryControlMethodChanged += OnControllerSchemeChanged;
        OnControllerSchemeChanged(GameController.PrimaryController.CurrentInputType);

        // Starts the content at drag amount 0, the beginning of its range.
        ScrollView.SetDragAmount(0f, 0f, false);
        ScrollView.UpdateScrollbars();
    }

    void OnEnable()
    {
        // Prefers the vertical bar and falls back to the horizontal one, which may be null.
        scrollBar = ScrollView.verticalScrollBar != null ? ScrollView.verticalScrollBar : ScrollView.horizontalScrollBar;
    }

    void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControllerSchemeChanged;
    }

    void Update()
    {
        if(DoKeepEntryOnScreen)
        {
            KeepShownEntryOnscreen();
        }
    }

    public void UpdateBounds()
    {
        // Bounds are recalculated first, because the position and bar updates that follow depend
        // on them.
        ScrollView.InvalidateBounds();
        ScrollView.UpdatePosition();
        ScrollView.UpdateScrollbars();
    }

    /// <summary>
    /// A null element is ignored. With hookUpEntries the new entry is linked to the one added
    /// before it. recenter resets the list's position as resetPosition does; tween scales the entry
    /// in; makeEntryPositionSelected makes it the list's shown entry; canBeRemoved false keeps
    /// RemoveEntry from dropping it; performSanityChecks skips an entry the list holds already;
    /// force false leaves an entry that has a parent under it.
    /// </summary>
    public virtual void AddNewEntry(GWMenuChild newElement, bool resetPosition = true, bool hookUpEntries = true, bool adjustScale = true,
        bool makeEntryPositionSelected = false, bool tween = false, bool recenter = false, bool canBeRemoved = true, bool performSanityChecks = false, bool force = true)
    {
        if (newElement == null)
            return;
        if (performSanityChecks && Entries.Contains(newElement))
            return;

        resetPosition |= recenter;
        // moved this to the start of the function to prevent null reference being thrown in HookupNewEntry().
        if (resetPosition)
        {
            ResetPosition();
        }
        Entries.Add(newElement);
        if (force || newElement.transform.parent == null)
        {
            newElement.transform.parent = EntryParent.transform;
        }
        if (adjustScale)
        {
            newElement.transform.localScale = Vector3.one;
        }
        if (hookUpEntries)
        {
            HookUpNewEntry();
        }
        if (tween)
        {
            iTween.ScaleFrom(newElement.gameObject, Vector3.zero, 0.25f);
        }
        if (!canBeRemoved)
        {
            FixedEntries.Add(newElement);
        }
        if (makeEntryPositionSelected)
        {
            SetShownEntry(newElement);
        }
    }

    /// <summary>
    /// Holds entries added with canBeRemoved false. RemoveEntry skips them, but ClearEntries and
    /// RetrieveEntryAndRemove do not check this set.
    /// </summary>
    private HashSet<GWMenuChild> FixedEntries = new HashSet<GWMenuChild>();

    public virtual GWMenuElement CreateNewEntry()
    {
        // Queues an end-of-frame reset before adding, as AddNewEntry does by default.
        ResetPosition();
        GWMenuChild newElement = TransferPreallocatedElement();
        if(newElement == null)
            newElement = EntryParent.InstantiateChild<GWMenuChild>(EntryPrefab, null);
        Entries.Add(newElement);
        // The name counts the new entry; e.g. the third entry made from a prefab named Row is
        // called "Row 3".
        newElement.name = EntryPrefab.name + " " + Entries.Count;
        HookUpNewEntry();
        return newElement;
    }

    public Coroutine ResetPosition()
    {
        // Started on the game-state object, so the coroutine is tied to that object's lifetime
        // rather than this list's.
        if(resetPositionCoroutine == null)
            resetPositionCoroutine = GWGameState.Inst.StartCoroutine(ResetPositionAsync());
        return resetPositionCoroutine;
    }

    protected IEnumerator ResetPositionAsync()
    {
        // Waiting until end of frame lets several adds in one frame share a single reset, done
        // after all of them.
        yield return HelperFunctions.waitForEndOfFrame;
        if(ScrollView != null)
            ScrollView.ResetPosition();

        resetPositionCoroutine = null;
    }

    public GWMenuChild TransferPreallocatedElement()
    {
        if(PreallocatedEntryPool == null || PreallocatedEntryPool.transform.childCount < 1)
            return null;
        // Always takes the pool's first child; moving it under EntryParent takes it out of the
        // pool, so the next call gets the following child.
        GWMenuChild result = PreallocatedEntryPool.transform.GetChild(0).GetComponent<GWMenuChild>();
        result.transform.parent = EntryParent.transform;
        return result;
    }

    public virtual void ClearEntries()
    {
        for (int i = 0; i < Entries.Count; ++i)
        {
            // The prefab itself is never destroyed, even if it was added as an entry.
            if(Entries[i] == EntryPrefab)
                continue;
            UnityEngine.Object.Destroy(Entries[i].gameObject);
        }
        Entries.Clear();
    }

    public int GetEntryCount()
    {
        return Entries.Count;
    }

    /// <summary>
    /// Only drops the list reference; the GameObject and its neighbour links stay as they are.
    /// </summary>
    public void RemoveEntry(int entryIndex)
    {
        if(entryIndex < 0 || entryIndex >= Entries.Count)
        {
            return;
        }
        if(FixedEntries.Contains(Entries[entryIndex]))
        {
            return;
        }

        Entries.RemoveAt(entryIndex);
    }

    /// <summary>
    /// Unlike RemoveEntry, this ignores FixedEntries and hands the entry back to the caller.
    /// </summary>
    public GWMenuChild RetrieveEntryAndRemove(int entryIndex)
    {
        if(entryIndex < 0 || entryIndex >= Entries.Count)
        {
            return null;
        }

        GWMenuChild entry = Entries[entryIndex];
        Entries.RemoveAt(entryIndex);

        return entry;
    }

    public GWMenuChild GetEntry(int entryIndex)
    {
        if(entryIndex < 0 || entryIndex >= Entries.Count)
        {
            return null;
        }
        
        return Entries[entryIndex];
    }

    /// <summary>
    /// Counts only entries with activeSelf; e.g. for [on, off, on], active index 1 returns the
    /// third entry. The bounds check uses the full count, so an index past the active count falls
    /// through the loop to null.
    /// </summary>
    public GWMenuChild GetEntryByActiveIndex(int activeIndex)
    {
        if(activeIndex < 0 || activeIndex >= Entries.Count)
        {
            return null;
        }

        int activeCounter = 0;

        for(int i = 0; i < Entries.Count; i++)
        {
            if(Entries[i].gameObject.activeSelf)
            {
                if(activeCounter == activeIndex)
                {
                    return Entries[i];
                }
                ++activeCounter;
            }
        }

        return null;
    }

    /// <summary>
    /// Links only the last two entries, so it must run right after each append to build a complete
    /// chain.
    /// </summary>
    public virtual void HookUpNewEntry()
    {
        if (Entries.Count < 2)
        {
            return;
        }
        GWMenuElement newEntry = Entries[Entries.Count - 1];
        GWMenuElement previousEntry = Entries[Entries.Count - 2];
        previousEntry.LinkRight = newEntry;
        newEntry.LinkLeft = previousEntry;
    }

    /// <summary>
    /// Rebuilds links across active entries and skips inactive ones; e.g. [A on, B off, C on] links
    /// A and C directly. Links on the skipped entries and at the two ends are left untouched.
    /// </summary>
    public virtual void HookUpAllActiveEntries(bool checkActiveSelfElements = false)
    {
        int firstActiveIndex = FindFirstActiveEntryIndex(0, checkActiveSelfElements);
        while(firstActiveIndex >= 0)    //could happen to not exexute due to -1.
        {
            GWMenuElement entry = Entries[firstActiveIndex];
            // This later search uses the same checkActiveSelfElements rule as the first one.
            firstActiveIndex = FindFirstActiveEntryIndex(firstActiveIndex + 1, checkActiveSelfElements);    //if firstActiveIndex hits the end, it will return -1 and end loop.
            if(firstActiveIndex >= 0)
            {
                GWMenuElement nextEntry = Entries[firstActiveIndex];
                entry.LinkRight = nextEntry;
                nextEntry.LinkLeft = entry;
            }
        }
    }

    public int FindFirstActiveEntryIndex(int startIndex = 0, bool checkActiveSelf = false)
    {
        for (int i = startIndex; i < Entries.Count; ++i)
        {
            // activeInHierarchy also needs every parent active. checkActiveSelf additionally
            // accepts entries that are switched on themselves under an inactive parent.
            if (Entries[i].gameObject.activeInHierarchy || (checkActiveSelf && Entries[i].gameObject.activeSelf))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Uses the same test as FindFirstActiveEntryIndex but returns the entry itself.
    /// </summary>
    public GWMenuChild FindFirstActiveEntry(int startIndex, bool checkActiveSelf = false)
    {
        for (int i = startIndex; i < Entries.Count; ++i)
        {
            if (Entries[i].gameObject.activeInHierarchy || (checkActiveSelf && Entries[i].gameObject.activeSelf))
            {
                return Entries[i];
            }
        }
        return null;
    }

    public GWMenuChild GetFirstOnscreenElement()
    {
        // FirstOnscreenElement is an active index, so it is mapped back to a raw index first.
        int index = GetIndexFromActiveIndex(FirstOnscreenElement);
        if(index < 0)
        { return null; }
        return Entries[index];
    }

    public int GetFirstOnscreenElementIndex()
    {
        return FirstOnscreenElement;
    }

    public void SetFirstOnscreenElement(int index)
    {
        FirstOnscreenElement = index;
    }

    public void SetShownEntry(GWMenuChild entry)
    {
        // IndexOf gives -1 for an entry that is not in the list.
        ShownEntry = Entries.IndexOf(entry);
    }

    /// <summary>
    /// An element that is not one of the list's children is not among its entries.
    /// </summary>
    public void SetShownEntry(GWMenuElement entry)
    {
        SetShownEntry(entry as GWMenuChild);
    }

    public void SetShownEntryIndex(int index)
    {
        ShownEntry = index;
    }

    public virtual void KeepShownEntryOnscreen()
    {
        ScrollToEntry(ShownEntry);
    }

    /// <summary>
    /// Moves the window only as far as needed: the first visible active index is clamped to
    /// [active-(count-1), active]. E.g. with OnscreenElementCount 3, shown active index 5 and first
    /// visible 1, the minimum is 3, so the first visible becomes 3 and the bar goes to
    /// CalculateScrollPercentage(3).
    /// </summary>
    protected virtual void ScrollToEntry(int index)
    {
        int activeIndex = GetActiveIndexFromIndex(index);
        int visibleCount = OnscreenElementCount - 1;
        // Clamping keeps the lower bound at 0 near the start of the list.
        int minClamp = Mathf.Clamp(activeIndex - visibleCount, 0, activeIndex);
        int maxClamp = activeIndex;
        int newFirstOnscreen = FirstOnscreenElement;
        if (newFirstOnscreen < minClamp)
        {
            newFirstOnscreen = minClamp;
        }
        else if (newFirstOnscreen > maxClamp)
        {
            newFirstOnscreen = maxClamp;
        }

        float newValue = CalculateScrollPercentage(newFirstOnscreen);

        // The bar is only pushed when its value differs, so the per-frame call from Update does
        // nothing once the view is in place.
        if (!HelperFunctions.FloatsEqualWithTolerance(ScrollBarValue, newValue, float.Epsilon))
        {
            ScrollView.SetDragAmount(newValue, 0f, false);
            ScrollView.UpdateScrollbars();
        }

        FirstOnscreenElement = newFirstOnscreen;
    }

    /// <summary>
    /// Treats the bar value as the first visible position, with a window of OnscreenElementCount-1
    /// steps plus the tolerance. The index is used as given, with no conversion from a raw index.
    /// With no bar at all, it reports true.
    /// </summary>
    public virtual bool IsEntryOnScreen(int index, float tolerance = 0.001f)
    {
        // E.g. with 10 active entries and 3 onscreen, each step is 1/7, so the window is 2/7 plus
        // the tolerance.
        float sizePerElement = CalculateScrollPercentage(OnscreenElementCount - 1) + tolerance;
        float currentValue = CalculateScrollPercentage(index);
        if (ScrollView.horizontalScrollBar != null)
        {
            return ((ScrollView.horizontalScrollBar.value + sizePerElement >= currentValue) &&
                  (Mathf.Max(0, ScrollView.horizontalScrollBar.value - tolerance)) <= currentValue);
        }

        if (ScrollView.verticalScrollBar != null)
        {
            return ((ScrollView.verticalScrollBar.value + sizePerElement >= currentValue) &&
                  (Mathf.Max(0, ScrollView.verticalScrollBar.value - tolerance)) <= currentValue);
        }

        return true;
    }

    protected int GetActiveIndexFromIndex(int entryIndex)
    {
        int activeCount = 0;
        // Counts active entries before entryIndex; e.g. [on, off, on, on] with entryIndex 3 gives
        // 2, and entryIndex -1 gives 0.
        for (int i = 0; i < entryIndex && i < Entries.Count; i++)
        {
            if (Entries[i].gameObject.activeSelf)
            {
                activeCount++;
            }
        }
        return activeCount;
    }

    protected int GetIndexFromActiveIndex(int activeIndex)
    {
        int activeCounter = 0;

        for(int i = 0; i < Entries.Count; i++)
        {
            if(Entries[i].gameObject.activeSelf)
            {
                if(activeCounter == activeIndex)
                { return i; }
                ++activeCounter;
            }
        }

        // Returns -1 when there are fewer active entries than activeIndex needs.
        return -1;
    }

    /// <summary>
    /// Maps the first visible active index to 0-1 over the scrollable range of active count minus
    /// OnscreenElementCount; e.g. 8 active, 3 onscreen and index 5 give 5/5 = 1. When every entry
    /// fits, it returns 1 or 0 by the content pivot's y offset and ignores the index.
    /// </summary>
    public virtual float CalculateScrollPercentage(int leftmostIndex)
    {
        int activeEntryCount = GetActiveEntryCount();

        Vector2 pivotOffset = NGUIMath.GetPivotOffset(ScrollView.contentPivot);
        if (activeEntryCount <= OnscreenElementCount)
        {
            return pivotOffset.y == 0 ? 1.0f : 0f;
        }
        float sizePerElement = (float)leftmostIndex / (float)(activeEntryCount - OnscreenElementCount);
        return sizePerElement;
    }

    public int GetActiveEntryCount()
    {
        int activeCount = 0;
        for(int i = 0; i < Entries.Count; ++i)
        {
            if(Entries[i].gameObject.activeSelf)
            {
                activeCount++;
            }
        }
        return activeCount;
    }

    public void ActOnEntries(EntryAction action)
    {
        // Runs the action on every entry, active or not.
        for(int i = 0; i < Entries.Count; ++i)
        {
            action(Entries[i]);
        }
    }

    //returns true if the entry should stay active
    public void FilterEntries(ActivationRule rule)
    {
        for(int i = 0; i < Entries.Count; ++i)
        {
            // Inactive entries are evaluated too, so a filter can switch entries back on.
            Entries[i].gameObject.SetActive(rule(Entries[i]));
        }
    }

    //returns true if this is the desired entry.  Stops searching immediately when found.
    public GWMenuChild FindEntry(SearchRule rule, int param)
    {
        for(int i = 0; i < Entries.Count; ++i)
        {
            if(rule(Entries[i], param))
            {
                return Entries[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the last active entry before fromEntry, or null if there is none. If fromEntry isn't
    /// in the list, the last active entry overall is returned.
    /// </summary>
    public GWMenuChild GetPreviousActiveEntry(GWMenuChild fromEntry)
    {
        int previousIndex = -1;
        for(int i = 0; i < Entries.Count; ++i)
        {
            if(Entries[i] == fromEntry)
            {
                break;
            }
            if(Entries[i].gameObject.activeSelf)
            {
                previousIndex = i;
            }
        }
        return previousIndex != -1 ? Entries[previousIndex] : null;
    }

    /// <summary>
    /// Returns the first active entry after fromEntry, or null if fromEntry is absent or no active
    /// entry follows it. fromEntry itself isn't checked for being active.
    /// </summary>
    public GWMenuChild GetNextActiveEntry(GWMenuChild fromEntry)
    {
        int nextIndex = -1;
        bool startLooking = false;
        for(int i = 0; i < Entries.Count; ++i)
        {
            if(Entries[i] == fromEntry)
            {
                startLooking = true;
            }
            else if(startLooking && Entries[i].gameObject.activeSelf)
            {
                nextIndex = i;
                break;
            }
        }
        return nextIndex != -1 ? Entries[nextIndex] : null;
    }

    public virtual void OnControllerSchemeChanged(GameController.InputType newControlScheme)
    {
        // Non-controller input always turns auto-scrolling off; controller input restores the
        // saved setting.
        DoKeepEntryOnScreen = newControlScheme == GameController.InputType.Controller ? controllerDoKeepEntryOnScreen : false;
    }

    /// <summary>
    /// The saved controller value is always updated, but the live flag changes only while a
    /// controller is in use.
    /// </summary>
    public void OverrideKeepItemOnScreen(bool setValue)
    {
        if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller)
        {
            DoKeepEntryOnScreen = setValue;
        }
        controllerDoKeepEntryOnScreen = setValue;
    }

    public void ShowEntry(int index = -1)
    {
        // NOTE: you MUST wait until social list is resized, BUT you don't need to wait until end of frame.
        // When you wait until end of frame, the ScrollingList repositions itself after you have called ShowEntry, which means the content is not where it is expected to be
        HelperFunctions.DoActionAtEndOfFrame(()=>ShowEntryEndOfFrame(index));
    }

    void ShowEntryEndOfFrame(int index)
    {
        if (ItemSizer != null)
        {
            ItemSizer.ForceRefresh();
        }

        if (index >= 0)
        {
            SetShownEntryIndex(index);
        }
        // Bounds are refreshed after the sizer, so setting the bar below moves the content within
        // the resized bounds.
        UpdateBounds();

        // Uses the shown entry's active index, so the default index of -1 keeps the current shown entry.
        float newScrollBarValue = CalculateScrollPercentage(GetActiveIndexFromIndex(ShownEntry));
        scrollBar.value = newScrollBarValue;
    }

    /// <summary>
    /// Reads the D-pad and sticks along the scroll view's axis and nudges the bar. E.g. a full
    /// stick push at speed 1 and 60 fps moves the bar 1*1*0.1/60, about 0.0017 per frame.
    /// </summary>
    public void UpdateControllerScrolling(float scrollSpeed, bool rightStickOnly = false)
    {
        float yInput = 0;
        switch(ScrollView.movement)
        {
            case UIScrollView.Movement.Vertical:
                if(rightStickOnly)
                {
                    yInput = -GameInput.Inst.PrimaryController.RightStick.y;
                }
                else
                {
                    // The D-pad gives a fixed plus or minus 1, and stick values are then added on
                    // top, so a combined push can exceed 1. Down raises the value, and stick y is
                    // negated to match.
                    if(GameController.PrimaryController.ButtonPressed(GameController.Buttons.DPadDown))
                    {
                        yInput = 1f;
                    }
                    else if(GameController.PrimaryController.ButtonPressed(GameController.Buttons.DPadUp))
                    {
                        yInput = -1f;
                    }

                    yInput += -(GameInput.Inst.PrimaryController.LeftStick.y + GameInput.Inst.PrimaryController.RightStick.y);
                }
                break;
            case UIScrollView.Movement.Horizontal:
                if(rightStickOnly)
                {
                    yInput = -GameInput.Inst.PrimaryController.RightStick.x;
                }
                else
                {
                    if (GameController.PrimaryController.ButtonPressed(GameController.Buttons.DPadLeft))
                    {
                        yInput = 1f;
                    }
                    else if (GameController.PrimaryController.ButtonPressed(GameController.Buttons.DPadRight))
                    {
                        yInput = -1f;
                    }

                    yInput += -(GameInput.Inst.PrimaryController.LeftStick.x + GameInput.Inst.PrimaryController.RightStick.x);
                }
                break;
            default:
                Debug.LogWarning(String.Format("Movement {0} not implemented", ScrollView.movement));
                break;
        }

        // Dead zone: input with a magnitude of 0.08 or less is ignored.
        if (Mathf.Abs(yInput) > 0.08f)
        {
            UpdateBounds();
            UpdateScrollList(yInput * scrollSpeed * 0.1f * Time.deltaTime);
        }
    }

    public void UpdateScrollList(float scrollDelta)
    {
        // No clamp is applied here, and the setter does nothing when there is no bar.
        ScrollBarValue += scrollDelta;
    }
}

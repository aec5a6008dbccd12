/*
 * Implements a tab toggle for a news/events menu. Awake subscribes the overridden ToggleTab to its
 * own OnToggle event, and OnDestroy removes it again. When the tab turns on, the base toggle logic
 * runs first. The scroll view's scrollbars are then updated and the sizer is forced to re-measure.
 */
using UnityEngine;

public class GWNewsEventTabToggle : GWTabToggle
{
    public GameObject ListRoot;
    public GameObject DisplayHolder;
    public BaseCommunityData.MenuType menuType;
    public EventsMenu baseMenu;
    public GWSizer sizer;
    public UIScrollView scrollView;
    public GWScrollingList scrollList;
    public UIScrollBar scrollBar;

    public override bool Disabled {
        get {
            return _Disabled;
        }
        set {
            // Only a real change updates the disabled sprite, so setting the same value again does
            // nothing.
            if (value != _Disabled) {
                _Disabled = value;
                if (DisabledSprite != null) {
                    DisabledSprite.gameObject.SetActive(_Disabled);
                }
            }
        }
    }

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        this.OnToggle += ToggleTab;
    }

    protected override void OnDestroy()
    {
        this.OnToggle -= ToggleTab;
        base.OnDestroy();
    }

    protected override void ToggleTab(bool toggledOn)
    {
        Debug.Log(gameObject.name + " Toggling = " + toggledOn + " MenuType = " + menuType);
        base.ToggleTab(toggledOn);
        if (toggledOn)
        {
            scrollView.UpdateScrollbars();
            sizer.ForceRefresh();
        }
    }

    /// <summary>
    /// Returns the first EventListItem under ListRoot whose own active flag is set, in
    /// GetComponentsInChildren order, or null when none is found.
    /// </summary>
    GWMenuChild GetFirstEnabled()
    {
        EventListItem[] itemRefs = ListRoot.GetComponentsInChildren<EventListItem>();
        foreach (EventListItem item in itemRefs)
        {
            if (item.gameObject.activeSelf)
            {
                return item;
            }
        }
        return null;
    }
}

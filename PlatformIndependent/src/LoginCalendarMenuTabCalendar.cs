/*
 * Fills one calendar tab. SetCalendarData lays the reward items out on a grid that fits the scroll
 * panel's width and flags each day as reached or past the calendar's end. It also wires controller
 * links that wrap around rows and columns, and shows the complete, in-progress or expired state.
 * Activate puts the calendar subtitle on the parent menu's help label and starts a countdown to
 * the next daily bonus; Deactivate stops it. Init must run before SetCalendarData so that Parent
 * is set.
 */
using System;
using UnityEngine;

public class LoginCalendarMenuTabCalendar : GWTabPanel
{
    protected int CalendarIndex;
    protected LoginCalendarData CalendarData;
    protected LoginCalendarMenu ParentCalendarMenu;
    protected LoginCalendarDailyRewardItem[] DailyRewardItems;

    public GWButtonScrollingList ScrollingList;
    public UIDragScrollView ItemDragScrollView;
    public LoginCalendarDailyRewardItem DailyRewardItemPrefab;
    public UILabel DaysRemainingHelpLabel;

    public UILabel TimeToNextItemHelpLabel;

    public UISprite CalendarTypeSprite;

    public UIPanel ScrollAreaPanel;

    public GameObject CalendarCompleteObject;
    public GameObject CalendarInProgressObject;
    public GameObject CalendarExpiredObject;

    public GWSizer[] RefreshSizers;

    Coroutine UpdateTimeRemainingCoroutine = null;

    private bool _InProgress = false;
    /// <summary>
    /// Setting this shows exactly one of the complete and in-progress objects.
    /// </summary>
    public bool InProgress
    {
        get { return _InProgress; }
        set { 
            _InProgress = value;
            CalendarCompleteObject.SetActive(!value);
            CalendarInProgressObject.SetActive(value);
        }
    }

    protected override int TabIndex { get { return CalendarIndex; } }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        ParentCalendarMenu = parent as LoginCalendarMenu;
    }

    public void SetCalendarData(LoginCalendarData calendarData, int calendarTabIndex)
    {
        CalendarIndex = calendarTabIndex;
        CalendarData = calendarData;

        // Returning here skips the whole grid and leaves DailyRewardItems null.
        if(CalendarData.DailyRewards == null)
        {
            Debug.LogError("No calendar rewards?");
            return;
        }

        //Special Case - Changing icon
        if(!string.IsNullOrEmpty(CalendarData.SpriteNameOverride))
        {
            CalendarTypeSprite.spriteName = CalendarData.SpriteNameOverride;
        }

        DaysRemainingHelpLabel.TextId("[N_DAYS_REMAINING]", HelperFunctions.ColourString(GemColor.Green, HelperFunctions.LocalizeInt(CalendarData.DaysRemaining)));

        //Sort panel depth to be above background panel
        UIPanel panel = Parent.GetComponent<UIPanel>();
        if(panel != null)
        {
            ScrollAreaPanel.depth = panel.depth + 1;
        }

        int itemWidth, itemHeight;
        // Each cell is the item background enlarged by 5 percent. E.g. a 100x80 background gives
        // 105x84 cells.
        itemWidth = Mathf.RoundToInt(DailyRewardItemPrefab.Background.width * 1.05f);
        itemHeight = Mathf.RoundToInt(DailyRewardItemPrefab.Background.height * 1.05f);

        float calendarWidth = ScrollAreaPanel.width;

        // Width left over after whole cells is split evenly per item, and that same gap is used
        // between rows. E.g. a panel 500 wide with 105-wide cells fits 4 per row, leaving 80
        // spare, which is 20 per item.
        int itemsPerRow = Mathf.FloorToInt(calendarWidth / (itemWidth));

        int spacing = Mathf.FloorToInt(calendarWidth - (itemsPerRow * itemWidth));
        float spacingPerItem = (float)spacing/(float)itemsPerRow;

        SimpleReward[] dailyRewards = CalendarData.DailyRewards;

        LoginCalendarDailyRewardItem lastSpawnedRewardItem = null;
        DailyRewardItems = new LoginCalendarDailyRewardItem[dailyRewards.Length];

        int currentDay = calendarData.CurrentDay;
        // Widened to long because DaysRemaining can be int.MaxValue when neither limit is set.
        // E.g. currentDay 3 with 2 days remaining gives lastDay 5, so items from index 6 on get
        // the third argument true.
        long lastDay = (long)currentDay + calendarData.DaysRemaining;

        for(int rewardIndex = 0; rewardIndex < dailyRewards.Length; rewardIndex++)
        {
            lastSpawnedRewardItem = Instantiate(DailyRewardItemPrefab) as LoginCalendarDailyRewardItem;

            lastSpawnedRewardItem.Init(Parent);
            lastSpawnedRewardItem.ParentDragScrollView = ItemDragScrollView;

            // The second argument is true for indices up to and including currentDay, and the
            // displayed day number is one-based.
            lastSpawnedRewardItem.SetData(dailyRewards[rewardIndex],
                                          rewardIndex <= currentDay,
                                          lastDay < rewardIndex,
                                          HelperFunctions.LocalizeInt(rewardIndex + 1),
                                          CalendarData,
                                          rewardIndex);

            DailyRewardItems[rewardIndex] = lastSpawnedRewardItem;

            ScrollingList.AddNewEntry(lastSpawnedRewardItem, false, false, true);
            
            // Row and column come from integer division and modulo. E.g. with 4 per row, index 6
            // is row 1, column 2, placed right of and below the origin.
            int currentRow = Mathf.FloorToInt(rewardIndex / itemsPerRow);
            int currentColumn = rewardIndex % itemsPerRow;

            lastSpawnedRewardItem.transform.localPosition = new Vector3((itemWidth * currentColumn) + (spacingPerItem * currentColumn),
                                                                        -((itemHeight * currentRow) + (spacingPerItem * currentRow)));

            int prevItemIndex = rewardIndex - 1;
            int aboveItemIndex = rewardIndex - itemsPerRow;

            //set left right
            if(prevItemIndex >= 0 && (rewardIndex%itemsPerRow) != 0)
            {
                lastSpawnedRewardItem.LinkLeft = DailyRewardItems[prevItemIndex];
                DailyRewardItems[prevItemIndex].LinkRight = lastSpawnedRewardItem;
            }

            //set up down
            if(aboveItemIndex >= 0)
            {
                lastSpawnedRewardItem.LinkUp = DailyRewardItems[aboveItemIndex];
                DailyRewardItems[aboveItemIndex].LinkDown = lastSpawnedRewardItem;
            }

            //last item in row get first link right, first item in row get last link left
            if( rewardIndex % itemsPerRow == itemsPerRow - 1
                || rewardIndex == dailyRewards.Length - 1)
            {
                // For the last cell of a full row the right link wraps to that row's first cell;
                // e.g. with 4 per row, index 7 links to 4. For the final item, when it is not at a
                // row's end, the right link goes to index 0.
                int startRowINdex = rewardIndex % itemsPerRow == itemsPerRow - 1 ? rewardIndex - (itemsPerRow - 1) : rewardIndex - (dailyRewards.Length - 1);

                if(startRowINdex >= 0)
                {
                    lastSpawnedRewardItem.LinkRight = DailyRewardItems[startRowINdex];
                    DailyRewardItems[startRowINdex].LinkLeft = lastSpawnedRewardItem; 
                }
                else
                {
                    Debug.Log("startRowINdex is less than 0?!");
                }
            }
            
            //link column bottom with index modded by itemsPerRow
            lastSpawnedRewardItem.LinkDown = DailyRewardItems[rewardIndex % itemsPerRow];
            // Together with the line above, this wraps each column. An item first links down to
            // its column's top cell. Each later item in the column then overwrites the top cell's
            // LinkUp, and its predecessor's LinkDown is set when the next item is linked. In the
            // end the bottom item wraps down to the top, and the top wraps up to the bottom.
            DailyRewardItems[rewardIndex % itemsPerRow].LinkUp = lastSpawnedRewardItem;
        }

        CalendarExpiredObject.SetActive(false);
        // In progress means the current day is before the last reward. If that holds and no days
        // remain, the expired object replaces the in-progress one.
        InProgress = currentDay < dailyRewards.Length - 1;
        if (InProgress && calendarData.DaysRemaining <= 0)
        {
            CalendarExpiredObject.SetActive(true);
            CalendarInProgressObject.SetActive(false);
        }

        if(DailyRewardItems.Length > 0)
        {
            InitialSelection = DailyRewardItems[0];
        }

        foreach(var sizer in RefreshSizers)
            sizer.ForceRefresh();
    }

    public override void Activate()
    {
        base.Activate();

        ParentCalendarMenu.CalendarHelpLabel.TextId(CalendarData.Subtitle.GetLocalisedString());

        StartNextItemLabelUpdateCoroutine();
    }

    public override void Deactivate()
    {
        base.Deactivate();

        StopNextItemLabelUpdateCoroutine();
    }

    private void StartNextItemLabelUpdateCoroutine()
    {
        // Needs an active hierarchy because Unity cannot start a coroutine on an inactive object.
        // Any earlier countdown is stopped first so only one runs at a time.
        if(gameObject.activeInHierarchy
            && CalendarData != null)
        {
            DateTime nextStartDayTime = TimeUtil.EpochToDateTime(GWGameState.Inst.UserData.NextStartDayTime, true);
            StopNextItemLabelUpdateCoroutine();
            UpdateTimeRemainingCoroutine = StartCoroutine(HelperFunctions.SetShortenedTimeRemainingLabel(TimeToNextItemHelpLabel, nextStartDayTime, "[WITH_DAILY_BONUS]"));

            foreach(var sizer in RefreshSizers)
                sizer.ForceRefresh();
        }
    }

    private void StopNextItemLabelUpdateCoroutine()
    {
        if(UpdateTimeRemainingCoroutine != null)
        {
            StopCoroutine(UpdateTimeRemainingCoroutine);
        }

        UpdateTimeRemainingCoroutine = null;
    }
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lists one summary tile per login calendar from the game state and links controller navigation
/// through them. After half a second it plays each tile's claimed animation in turn. The calendar
/// data is also handed on when the full calendar menu is opened.
/// </summary>
public class LoginCalendarDailyRewardMenu : GWMenu
{
	public LoginCalendarMenu LoginCalendarMenuPrefab;
    public LoginCalendarDailyRewardItem DailyRewardSummaryPrefab;
    public GWButtonScrollingList DailyLoginScrollingList;
    public UIDragScrollView ItemDragScrollView;

    protected LoginCalendarData[] DailyLoginCalendarData;

    private List<LoginCalendarDailyRewardItem> DailyRewardSummaryItems = new List<LoginCalendarDailyRewardItem>();

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

    	InitializeCalendarData(GWGameState.Inst.DailyLoginCalendarData);
    }

    private void InitializeCalendarData(LoginCalendarData[] loginData)
    {
    	DailyLoginCalendarData = loginData;

		// Without calendar data the menu closes itself at once.
		if (DailyLoginCalendarData == null)
		{
    		Debug.LogWarning("No daily login calendar data");
			CloseMenu();
			return;
		}

		for (int i = 0; i < DailyLoginCalendarData.Length; ++i)
		{
    		// A calendar whose current day is past its last reward gets no tile.
    		if (DailyLoginCalendarData[i].CurrentDay >= DailyLoginCalendarData[i].DailyRewards.Length)
    		{
    			continue;
    		}
    		
    		var summaryItem = Instantiate<LoginCalendarDailyRewardItem>(DailyRewardSummaryPrefab);
			summaryItem.Init(Parent);
    		summaryItem.SetData(DailyLoginCalendarData[i]);
    		summaryItem.ParentDragScrollView = ItemDragScrollView;

			DailyLoginScrollingList.AddNewEntry(summaryItem, makeEntryPositionSelected:false);
			DailyRewardSummaryItems.Add(summaryItem);
		}

		if (InitialSelectedElement != null && DailyRewardSummaryItems.Count > 0)
		{
			// The initial element and the list ends are linked into a loop: up from it goes to the
			// last tile, and down from the last tile returns to it.
			InitialSelectedElement.LinkUp = DailyRewardSummaryItems[DailyRewardSummaryItems.Count - 1];
			InitialSelectedElement.LinkDown = DailyRewardSummaryItems[0];

			DailyRewardSummaryItems[DailyRewardSummaryItems.Count - 1].LinkDown = InitialSelectedElement;
			DailyRewardSummaryItems[0].LinkUp = InitialSelectedElement;
		}

		DailyLoginScrollingList.ItemSizer.ForceRefresh();

		StartCoroutine(ShowClaimedAsync());
    }

    public void ShowLoginCalendar()
    {
	    GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(LoginCalendarMenuPrefab, null, false, false, new LoginCalendarMenu.InitData(DailyLoginCalendarData));
    }

    IEnumerator ShowClaimedAsync()
    {
    	// Tiles animate one after another, a tenth of a second apart. With three tiles they start
    	// at about 0.5, 0.6 and 0.7 s.
    	yield return new WaitForSeconds(0.5f);

    	for (int i = 0; i < DailyRewardSummaryItems.Count; ++i)
		{
			DailyRewardSummaryItems[i].PlayClaimedAnimation();
    		yield return HelperFunctions.WaitTenthSecond;
		}
    }
}

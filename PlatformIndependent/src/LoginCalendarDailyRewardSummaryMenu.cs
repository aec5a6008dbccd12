/*
 * Shows a summary popup for one day of a login calendar. InitialiseMenuData reads the calendar and
 * a zero-based reward day from InitData, fills the labels and the reward item, and picks one of
 * three states: claimed, unavailable, or a countdown to the day's unlock. OnPush then plays the
 * open animation, and the West controller button launches the reward item.
 */
using System.Collections;
using UnityEngine;

public class LoginCalendarDailyRewardSummaryMenu : GWMenu
{
	#region InitData

	/// <summary>
	/// RewardDay is zero-based; the labels show RewardDay + 1, so day 0 reads as day 1.
	/// </summary>
	public class InitData : GWMenuData
	{
		public LoginCalendarData LoginCalendar;
		public int RewardDay;

		public InitData(LoginCalendarData loginCalendarData, int rewardDay)
		{
			LoginCalendar = loginCalendarData;
			RewardDay = rewardDay;
		}
	}

	#endregion

	public UILabel TitleLabel;
	public UILabel SubtitleLabel;
	public UILabel ItemAvailableInTimeLabel;
	public UILabel ItemNameLabel;
	public UILabel ItemSubtitleLabel;
	public UISprite LoginCalendarTypeSprite;
	public RewardCycleDisplayItem RewardItem;
	public UISprite BackgroundSprite;
	public UIWidget ContentParentWidget;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// If the data is missing or of another type, an error is logged and nothing is filled in.
		var initData = menuData as InitData;

		if (initData == null)
		{
			Debug.LogError("No menu data!");
			return;
		}

		ItemNameLabel.text = initData.LoginCalendar.Name.GetLocalisedString(useFallbackLanguage: false);

		TitleLabel.TextId("[DAY_N]", initData.RewardDay + 1);
		ItemSubtitleLabel.TextId("[DAY_N]", initData.RewardDay + 1);

		if (!string.IsNullOrEmpty(initData.LoginCalendar.SpriteNameOverride))
		{
			LoginCalendarTypeSprite.spriteName = initData.LoginCalendar.SpriteNameOverride;
		}

		// RewardDay is used as an index without a range check, so it must be within the bounds of
		// DailyRewards.
		RewardItem.Init(initData.LoginCalendar.DailyRewards[initData.RewardDay]);

		if (RewardItem.IsButtonSelectable)
		{
			RewardItem.InitControllerIcon(GameController.Buttons.West);
		}

		string description = "[LOGIN_CALENDAR_DAILY_REWARD_SUMMARY_SUBTITLE]";

		// Days up to and including CurrentDay count as claimed.
		if (initData.RewardDay <= initData.LoginCalendar.CurrentDay)
		{
			ItemAvailableInTimeLabel.TextId("[CLAIMED]");
		}
		else if ((long)initData.LoginCalendar.CurrentDay + initData.LoginCalendar.DaysRemaining < initData.RewardDay)
		{
			// Reached when even the last remaining day is before RewardDay: with CurrentDay 2 and
			// DaysRemaining 1, day 4 is unavailable but day 3 still gets a countdown.
			ItemAvailableInTimeLabel.TextId("[UNAVAILABLE]");
			ItemAvailableInTimeLabel.color = HelperFunctions.GemColorToColor(GemColor.Red);
			description = "[LOGIN_CALENDAR_DAILY_REWARD_SUMMARY_SUBTITLE_UNAVAILABLE]";
		}
		else
		{
			var dt = TimeUtil.EpochToDateTime(GWGameState.Inst.UserData.NextStartDayTime, isUTC: true);
			// NextStartDayTime is when day CurrentDay + 1 starts. With CurrentDay 2 and RewardDay
			// 5, two days are added.
			dt = dt.AddDays(initData.RewardDay - initData.LoginCalendar.CurrentDay - 1);

			// The coroutine runs on this menu and fills the label after this method returns.
			StartCoroutine(HelperFunctions.SetShortenedTimeRemainingLabel(ItemAvailableInTimeLabel, dt, "[WITH_DAILY_BONUS]"));
		}

		SubtitleLabel.TextId(description);
	}

    public override void OnPush()
    {
	    base.OnPush();
	    StartCoroutine(AnimateMenuOpen());
    }

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Any West event, pressed or not, launches the reward item and is consumed before the base
		// handling.
		if( controllerEvent.Button == GameController.Buttons.West )
		{
			RewardItem.LaunchSelectedItem();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

    protected virtual IEnumerator AnimateMenuOpen(float duration = 0.4f, float contentFadeDuration = 0.2f)
    {
		// Content is hidden first, so it stays invisible until the delayed fade starts.
		ContentParentWidget.alpha = 0f;
	    
	    // The background starts with zero height and scales back to its current scale.
	    iTween.ScaleFrom(BackgroundSprite.gameObject, new Vector3(1.0f, 0, 0), duration );
        
        // Content starts fading in at 80% of the background scale: 0.32s into the default 0.4s
        // animation.
        yield return HelperFunctions.FadeWidget(ContentParentWidget, 0.0f, 1.0f, contentFadeDuration, duration * 0.8f);
    }
}

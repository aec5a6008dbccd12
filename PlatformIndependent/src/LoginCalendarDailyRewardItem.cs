/*
 * One reward tile used both in the daily login summary list and per day in a calendar. Which
 * SetData overload is called decides the mode. The summary overload shows the calendar's current
 * day. The per-day overload records a day, shows claimed or unavailable state, and enables
 * ShowDetails to open the reward summary menu for that day.
 */
using UnityEngine;

public class LoginCalendarDailyRewardItem : GWButtonDraggable
{
	public UISprite SummaryIcon;
	public UILabel Name;
	public UILabel Subtitle;
	public UIWidget ClaimedGroup;
	public RewardCycleDisplayItem RewardItem;
	public Transform ClaimedIconTransform;

	public LoginCalendarDailyRewardSummaryMenu RewardSummaryMenu;

	private LoginCalendarData CalendarData;
	/// <summary>
	/// Stays -1 unless the per-day SetData runs, which makes ShowDetails fall back to the reward
	/// item.
	/// </summary>
	private int RewardDay = -1;

	private void Awake()
	{
		// Starts transparent so PlayClaimedAnimation can fade the claimed overlay in from 0.
		ClaimedGroup.alpha = 0.0f;
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		if(RewardItem != null)
			RewardItem.Init(parent);
	}

	public void SetData(LoginCalendarData loginCalendarData)
	{
		CalendarData = loginCalendarData;
		Name.TextId(loginCalendarData.Name.GetLocalisedString(useFallbackLanguage: false));
		// CurrentDay is zero-based, so day 0 is shown as "Day 1".
		Subtitle.TextId("[DAY_N]", loginCalendarData.CurrentDay + 1);

		if (SummaryIcon != null)
		{
			if (!string.IsNullOrEmpty(loginCalendarData.SpriteNameOverride))
			{
				SummaryIcon.spriteName = loginCalendarData.SpriteNameOverride;
			}
			else
			{
				SummaryIcon.SetDirty();
			}
		}

		// The current day's reward is shown only when the rewards array exists and has a non-null
		// entry at that index; otherwise the reward item is hidden.
		if (loginCalendarData.DailyRewards != null && loginCalendarData.DailyRewards.Length > loginCalendarData.CurrentDay && loginCalendarData.DailyRewards[loginCalendarData.CurrentDay] != null)
		{
			var rewardForDisplay = loginCalendarData.DailyRewards[loginCalendarData.CurrentDay];
			RewardItem.Init(rewardForDisplay);
		}
		else
		{
			RewardItem.gameObject.SetActive(false);
		}
	}

	public void SetData(SimpleReward rewardForDisplay, bool claimed, bool cannotClaim, string name, LoginCalendarData loginCalendarData, int day)
	{
		CalendarData = loginCalendarData;
		RewardDay = day;

		Name.TextId(name);
		if (RewardItem != null)
		{
			RewardItem.Init(rewardForDisplay);
		}

		// Unclaimable days show the overlay without the claimed icon, and the overlay is made
		// fully visible at once.
		ClaimedGroup.gameObject.SetActive(claimed || cannotClaim);
		ClaimedIconTransform.gameObject.SetActive(!cannotClaim);
		ClaimedGroup.alpha = 1.0f;
	}

	public void PlayClaimedAnimation(float duration = 0.25f)
	{
		HelperFunctions.FadeWidget(ClaimedGroup, ClaimedGroup.alpha, 1.0f, duration);
		// The icon starts at 1.5 scale and shrinks to 1 over the duration.
		ClaimedIconTransform.localScale = new Vector3(1.5f, 1.5f);
		HelperFunctions.ScaleTransform(ClaimedIconTransform, 1.0f, duration);
	}

	public void ShowDetails()
	{
		if (CalendarData != null && RewardDay >= 0 && RewardSummaryMenu != null)
		{
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(RewardSummaryMenu, null, false, false, new LoginCalendarDailyRewardSummaryMenu.InitData(CalendarData, RewardDay));
		}
		else if (RewardItem != null)
		{
			RewardItem.LaunchSelectedItem();
		}
	}
}

/*
 * Fills one activity log row from a GuildActivityLogData: the localized description, the
 * background texture, the category icon, a marker for the local player's own rows, and a relative
 * time whose detail level comes from the game features. The row's data is kept so that OpenProfile
 * can open the matching player profile, or the guild profile when the row has no user id.
 */
using UnityEngine;

public class GuildActivityLogEntry : GWButtonDraggable
{
	public UILabel InfoText;
	public UILabel TimeText;
	public UITexture BackgroundTexture;
	public UISprite PlayerEntry;
	public UISprite CategoryIcon;

	public GuildActivityLogData thisData;

	public enum TimeDetailLevel
	{
		ActualTime = 0,
		VagueTime,
		NoTime
	}

	private string GetSpriteNameFromGuildActivityId(int activityId)
	{
		try
		{
			// The ActivityId maps to a category, and the category maps to a sprite. If either
			// lookup throws, the exception is logged and a fixed gold icon name is returned.
			return GWGameState.Inst.Features.GuildActivityCategoryIcons[GWGameState.Inst.Features.ActivityLogCategories[activityId]];
		}
		catch (System.Exception e)
		{
			Debug.Log(e.SafeToString());
			return "icon_gold_flat";
		}
	}

	public void InitData(GuildActivityLogData data)
	{
		thisData = data;

		var textureFilePath = string.IsNullOrEmpty(data.BackgroundFileBase)
			? GWGameState.Inst.Features.GuildActivityLogBackgrounds[data.ActivityId]
			: data.BackgroundFileBase; // use override if needed

		// The id is padded to three digits, so 7 gives "[GLOG_ACTIVITY_007]", and the localized
		// Data strings are passed as its arguments.
		InfoText.text = LocalizationMgr.GetText(string.Format("[GLOG_ACTIVITY_{0}]", data.ActivityId.ToString("000")), LocalizationMgr.GetText(data.Data));
		HelperFunctions.SetTextureAndOffset(BackgroundTexture, HelperFunctions.GetBackgroundTextureFilePath(textureFilePath), textureFilePath, xOffset: 0.25f);

		CategoryIcon.spriteName = GetSpriteNameFromGuildActivityId(data.ActivityId);

		PlayerEntry.gameObject.SetActive(data.NameCode == GWGameState.Inst.UserData.NameCode);

		// Date is multiplied by 1000 before the epoch conversion and then subtracted from server
		// time.
		var timeAgo = GWGameState.Inst.ServerTime - TimeUtil.EpochToDateTime(data.Date * 1000);

		switch ((TimeDetailLevel)GWGameState.Inst.Features.GuildActivityTimeDetail)
		{
			case TimeDetailLevel.VagueTime:
				// Vague mode: more than 7 days shows the week text, 1 to 7 days shows the day
				// text, and anything under a day shows the hour text.
				if (timeAgo.Days > 7)
					TimeText.TextId("[ROSTER_VAGUE_WEEK]");
				else if (timeAgo.Days > 0)
					TimeText.TextId("[ROSTER_VAGUE_DAY]");
				else
					TimeText.TextId("[ROSTER_VAGUE_HOUR]");
				break;
			case TimeDetailLevel.NoTime:
				TimeText.text = string.Empty;
				break;
			case TimeDetailLevel.ActualTime:
			default:
				// Example: 1 day 5 hours shows "[ROSTER_DAY_AGO]" with 1, and 3 hours shows
				// "[ROSTER_HOURS_AGO]" with 3. A negative span, such as a date ahead of server
				// time, clamps the minutes to 0. Unknown detail values fall through to this case.
				if (timeAgo.Days > 0)
					TimeText.TextId(timeAgo.Days > 1 ? "[ROSTER_DAYS_AGO]" : "[ROSTER_DAY_AGO]", timeAgo.Days);
				else if (timeAgo.Hours > 0)
					TimeText.TextId(timeAgo.Hours > 1 ? "[ROSTER_HOURS_AGO]" : "[ROSTER_HOUR_AGO]", timeAgo.Hours);
				else
					TimeText.TextId("[ROSTER_MINUTES_AGO]", Mathf.Max(timeAgo.Minutes, 0));
				break;
		}
	}

	public void OpenProfile()
	{
		if (thisData.UserId != null)
		{
			GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(thisData.UserId);
		}
		else
		{
			GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(GWGameState.Inst.GuildData.Id);
		}
	}
}

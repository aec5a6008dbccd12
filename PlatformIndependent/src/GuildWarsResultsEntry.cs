/*
 * Fills one row of the guild wars results list: member name, localized points, a marker when the
 * row's NameCode matches the current user's, win/loss text per day and tinted sentinel level
 * badges. SetEntryData also stores the UserId that LaunchHeroProfile needs.
 */
using UnityEngine;

public class GuildWarsResultsEntry : GWButtonDraggable
{
	public static Color SENTINEL_COLOR_ATTACK = new Color(0.6745f, 0.2314f, 0.2314f);
	public static Color SENTINEL_COLOR_ARMOUR = new Color(0.2706f, 0.4550f, 0.6549f);
	public static Color SENTINEL_COLOR_LIFE = new Color(0.3804f, 0.6078f, 0.3255f);
	public static Color SENTINEL_COLOR_MAGIC = new Color(0.5137f, 0.2706f, 0.6549f);
	public static Color SENTINEL_COLOR_DEFAULT = new Color(0.3686f, 0.3686f, 0.3686f);
	
	public UILabel MemberNameLabel;
	public UILabel[] DayResultsLabels;
	public UILabel TotalPointsLabel;
	public UILabel[] SentinelLevelLabels;
	public UISprite[] SentinelLevelBackgrounds;
	public UISprite MyEntryIndicator;
	
	/// <summary>
	/// Ordered like SentinelType (attack, life, armour, magic), so badge index i takes the color of
	/// sentinel i.
	/// </summary>
	private static Color[] SentinelSpriteColors = new Color[]
	{
		SENTINEL_COLOR_ATTACK, 
		SENTINEL_COLOR_LIFE, 
		SENTINEL_COLOR_ARMOUR,
		SENTINEL_COLOR_MAGIC,
	};
	
	private string UserId = string.Empty;
	
	public void SetEntryData(GuildWarsUserResultData memberResultData)
	{
		MemberNameLabel.text = memberResultData.Name;
		TotalPointsLabel.text = LocalizationMgr.GetText("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(memberResultData.Points));
		MyEntryIndicator.enabled = (memberResultData.NameCode == GWGameState.Inst.UserData.NameCode);
		UserId = memberResultData.UserId;
		
		int attempts = 0;
		int wins = 0;
		string resultsString = "-";
		for(int i = 0; i < DayResultsLabels.Length; ++i)
		{
			// Reset for each day, so a missing Wins or Losses entry leaves -1 and the label falls
			// back to "-"; with Wins of length 2 and three labels, the third day shows "-".
			wins = -1;
			attempts = -1;
			if(memberResultData.Wins != null && memberResultData.Wins.Length > i)
			{
				wins = memberResultData.Wins[i];
			}
			if(memberResultData.Losses != null && memberResultData.Losses.Length > i)
			{
				attempts = memberResultData.Losses[i];
			}
			
			resultsString = "-";
			if(wins != -1 && attempts != -1)
			{
				resultsString = LocalizationMgr.GetText("[WIN_LOSS_COMPARISON]",wins,attempts);
			}
			
			DayResultsLabels[i].text = resultsString;
		}

		int sentinalLevel = 0;
		for(int i = 0; i < SentinelLevelLabels.Length; ++i)
		{
			
			// A null or short SentinelLevels reads as 0, which gives empty text on the grey
			// default; level 3 shows ToRoman(3) on its own color.
			sentinalLevel = memberResultData.SentinelLevels != null && i < memberResultData.SentinelLevels.Length ? memberResultData.SentinelLevels[i] : 0;
			string sentinelDisplayText = sentinalLevel > 0 ? HelperFunctions.ToRoman(memberResultData.SentinelLevels[i]) : string.Empty;
			SentinelLevelLabels[i].text = sentinelDisplayText;
			SentinelLevelBackgrounds[i].color = sentinalLevel > 0 ? SentinelSpriteColors[i] : SENTINEL_COLOR_DEFAULT;
		}
	}
	
	public void LaunchHeroProfile()
	{
		// UserId stays empty until SetEntryData runs, and then no profile opens.
		if(!string.IsNullOrEmpty(UserId))
		{
			GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(UserId);
		}
	}
}

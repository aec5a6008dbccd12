/*
 * Shows one war of the guild wars schedule: our statue level and bonus for that war's color, the
 * opponent's name, the score pair and a victory or defeat icon. SetEntryData stores the opponent's
 * GuildId, which disables the button when empty and lets LaunchGuildProfile open that guild.
 */
using UnityEngine;

public class GuildWarsScheduleEntry : GWButton
{
	public UILabel WarLabel;
	public UILabel LabelGuildName;
	public UILabel LabelStatueLevel;
	public UISprite SpriteStatueIcon;
	public UILabel LabelStatueBonusesPercent;
	public UILabel LabelStatueBonusesText;
	public UILabel LabelPoints;
	public UISprite SpriteResult;
	public UISprite SpriteWarBackground;
	
	public GemColor StatueColor;
	
	/// <summary>
	/// Setting the index also writes the one-based number to WarLabel, e.g. index 0 shows "1".
	/// </summary>
	public int WarIndex
	{
		get
		{
			return _WarIndex;
		}
		set
		{
			_WarIndex = value;
			WarLabel.text = HelperFunctions.LocalizeInt(_WarIndex+1);
		}
	}
	private int _WarIndex;
	
	public GuildWarsScheduleEntry(){}
	
	private string GuildId;
	
	public void SetEntryData(GemColor color, GuildData ourGuildData, GuildWarsDataClass guildWarsData, GuildWarsGuildData guildScheduleData, int warIndex, bool isCurrentDay)
	{
		WarIndex = warIndex;
		// The clamped color's integer value indexes StatueLevels, GuildWarsStatueBonuses and the
		// "[PERCENT_PER_COLOR{n}_TROOP]" key, so all three must cover every value the clamp can
		// return.
		StatueColor = GuildStatue.ClampToGuardianStatueColor(color);
		
		Color colorInt = HelperFunctions.GemColorToColor(StatueColor, true);
		int colorIndex = (int)StatueColor;
		LabelStatueBonusesPercent.color = colorInt;
		LabelStatueBonusesText.color = colorInt;
		
		LabelGuildName.text = guildScheduleData != null ? guildScheduleData.Name : string.Empty;
		GuildId = guildScheduleData != null ? guildScheduleData.Id : null;
		Disabled = string.IsNullOrEmpty(GuildId);
		
		LabelStatueLevel.text = HelperFunctions.LocalizeInt(ourGuildData.StatueLevels[colorIndex]);
		SpriteStatueIcon.color = colorInt;
		
		LabelStatueBonusesPercent.text = string.Format("+{0}%", guildWarsData.GuildWarsStatueBonuses[colorIndex]);
		LabelStatueBonusesText.TextId(string.Format("[PERCENT_PER_COLOR{0}_TROOP]", colorIndex));
		
		// Cleared first so an entry with no result for this war shows no score.
		LabelPoints.text = string.Empty;
		if(SpriteWarBackground != null)
		{
			SpriteWarBackground.spriteName = isCurrentDay ? "group_inner_neg" : "group_inner_pos";
		}
		
		// Our result comes from our own GuildWarsResults at warIndex; the opponent's score falls
		// back to 0 when their data or that slot is missing, giving e.g. "120 vs 0".
		GuildWarsResultsData ourResult = guildWarsData.GuildWarsResults != null && guildWarsData.GuildWarsResults.Length > warIndex ? guildWarsData.GuildWarsResults[warIndex] : null;
		
		if(ourResult != null)
		{
			int ourScore = ourResult.S;
			
			int theirScore = 0;
			if(guildScheduleData != null 
				&& guildScheduleData.GuildWarsResults != null 
				&& guildScheduleData.GuildWarsResults.Length > warIndex 
				&& guildScheduleData.GuildWarsResults[warIndex] != null)
			{
				theirScore = guildScheduleData.GuildWarsResults[warIndex].S;
			}
			
			LabelPoints.text = string.Format("{0} vs {1}", HelperFunctions.LocalizeInt(ourScore), HelperFunctions.LocalizeInt(theirScore));
			
			SpriteResult.enabled = true;
			
			// R of "W" or "L" picks the victory or defeat icon; any other value hides it.
			switch(ourResult.R)
			{
				case "W":
				{
					SpriteResult.spriteName = "icon_victory";
					SpriteResult.color  = HelperFunctions.COLOR_VICTORY;
					break;
				}
				case "L":
				{
					SpriteResult.spriteName = "icon_defeat";
					SpriteResult.color = HelperFunctions.COLOR_DEFEAT;
					break;
				}
				default:
				{
					SpriteResult.enabled = false;
					break;
				}
			}
		}
		else
		{
			SpriteResult.enabled = false;
		}
	}
	
	public void LaunchGuildProfile()
	{
		if(string.IsNullOrEmpty(GuildId))
		{
			return;
		}
		GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(GuildId);
	}
}

/*
 * Fills one sentinel row of the breakdown: icon, a "+" value per guildmate slot, the player's own
 * bonus and the total, recoloring the slot at the player's rank to MyBonusLabel's color.
 */
using UnityEngine;

public class GuildWarsSentinelBonusesRow : MonoBehaviour
{
	public UILabel[] GuildMateBonusesLabels;
	public UILabel MyBonusLabel;
	public UILabel TotalBonusLabel;
	public UISprite IconSprite;
	
	public void SetData(string iconSpriteName, int guildWarMyRank, float[] guildMateBonuses, float myBonus, float totalBonus)
	{
		IconSprite.spriteName = iconSpriteName;
		
		//Shade my spot as a different colour
		if(guildWarMyRank < GuildMateBonusesLabels.Length)
		{
			GuildMateBonusesLabels[guildWarMyRank].color = MyBonusLabel.color;
		}
		
		MyBonusLabel.text = string.Format("+{0}", HelperFunctions.LocalizeFloat(myBonus, '#'));
		TotalBonusLabel.text = string.Format("{0}", HelperFunctions.LocalizeFloat(totalBonus, '#'));
		
		float labelVal = 0f;
		for(int i = 0; i < GuildMateBonusesLabels.Length; ++i)
		{
			// Slots past the end of guildMateBonuses show +0.
			labelVal = i < guildMateBonuses.Length ? guildMateBonuses[i] : 0f;
			GuildMateBonusesLabels[i].text = string.Format("+{0}", HelperFunctions.LocalizeFloat(labelVal, '#'));
		}
	}
}

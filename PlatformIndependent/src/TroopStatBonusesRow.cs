/*
 * Fills one breakdown row: it sets the name through TextId, writes each stat as "+N" into the four
 * labels, and hides the icon unless a sprite name is given.
 */
using UnityEngine;


public class TroopStatBonusesRow : MonoBehaviour 
{
	// 0 = attack, 1 = armor, 2 = health, 3 = spell power
	public UILabel[] BonusesLabels; 
	public UILabel BonusName;
	public UISprite IconSprite;
	
	public void SetData(TeamBonusData bonusData, string iconSpriteName = "")
	{
		if (iconSpriteName != string.Empty)
		{
			IconSprite.spriteName = iconSpriteName;
		}
		else 
		{
			IconSprite.gameObject.SetActive(false);
		}
		
		BonusName.TextId(bonusData.Name);
		BonusesLabels[0].text = string.Format("+{0}", bonusData.Attack);
		BonusesLabels[1].text = string.Format("+{0}", bonusData.Armor);
		BonusesLabels[2].text = string.Format("+{0}", bonusData.Health);
		BonusesLabels[3].text = string.Format("+{0}", bonusData.SpellPower);
	}
}

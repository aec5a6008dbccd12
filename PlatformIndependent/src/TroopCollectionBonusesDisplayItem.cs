/*
 * Fills one team bonus card: the heading, description and icon, four stat values, an optional pet
 * image and a kingdom background. SetData hands each stat to SetSkillValue, which shows "+N" with
 * a white icon for positive values. For zero or below it greys the icon and hides the label. When
 * the bonus reports an active pet multiplier, the pet texture is loaded and positive stats turn
 * green.
 */
using UnityEngine;

public class TroopCollectionBonusesDisplayItem : GWMenuChild
{
	public UILabel Title;
	public UILabel Description;
	public UISprite BonusIcon;

	public UILabel AttackLabel;
	public UISprite AttackIcon;
	public UILabel ArmorLabel;
	public UISprite ArmorIcon;
	public UILabel MagicLabel;
	public UISprite MagicIcon;
	public UILabel LifeLabel;
	public UISprite LifeIcon;
	public GameObject SkillValuesParent;
	public GameObject NoSkillsMessage;

	public UITexture BackgroundTexture;
	public UITexture PetDisplayTexture;


	private const string NO_BONUS_STRING = "-";
	
	private const float StartXOffset = 0.25f;

	/// <summary>
	/// A null bonus logs an error and destroys this object. Callers must not use the object
	/// afterwards.
	/// </summary>
	public void SetData(TeamBonus bonusData, int backgroundUsageIndex = 1)
	{
		if (bonusData == null)
		{
			Debug.LogError("No bonuses data?!");
			Destroy(gameObject);
			return;
		}

		Title.TextId(bonusData.Heading);
		Description.TextId(bonusData.Description);
		BonusIcon.spriteName = bonusData.Icon;

		TeamBonusData teamBonusData = bonusData.Data;
		// With no stat data, all four stats show as greyed icons with hidden labels, and the pet
		// texture is left as it was.
		if (teamBonusData == null)
		{
			SetSkillValue(0, ref ArmorLabel, ref ArmorIcon);
			SetSkillValue(0, ref AttackLabel, ref AttackIcon);
			SetSkillValue(0, ref LifeLabel, ref LifeIcon);
			SetSkillValue(0, ref MagicLabel, ref MagicIcon);
		}
		else
		{
			SetSkillValue(teamBonusData.Armor, ref ArmorLabel, ref ArmorIcon);
			SetSkillValue(teamBonusData.Attack, ref AttackLabel, ref AttackIcon);
			SetSkillValue(teamBonusData.Health, ref LifeLabel, ref LifeIcon);
			SetSkillValue(teamBonusData.SpellPower, ref MagicLabel, ref MagicIcon);

			string imageFileName;
			string imageFilePath;
			if (bonusData.IsPetMultiplierActive(out imageFileName, out imageFilePath))
			{
				// The pet texture object is activated and fitted, centred and bottom-anchored,
				// only inside the load callback.
				PetDisplayTexture.SetTextureName(imageFilePath, imageFileName, false, true, default(Rect), delegate
				{
					PetDisplayTexture.gameObject.SetActive(true);
					PetDisplayTexture.FitInWidget(imageFilePath, imageFileName, horizAnchor: GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, vertAnchor: GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, fitStretched: true);
				});
				if (teamBonusData.Armor > 0)
				{
					ArmorLabel.color = TroopCard.StatColorGreen;
				}
				if (teamBonusData.Attack > 0)
				{
					AttackLabel.color = TroopCard.StatColorGreen;
				}
				if (teamBonusData.Health > 0)
				{
					LifeLabel.color = TroopCard.StatColorGreen;
				}
				if (teamBonusData.SpellPower > 0)
				{
					MagicLabel.color = TroopCard.StatColorGreen;
				}
			}
			else
			{
				PetDisplayTexture.gameObject.SetActive(false);
			}
		}

		// The horizontal offset is StartXOffset times the usage index, so index 1 gives 0.25 and
		// index 2 gives 0.5. The vertical value is fixed at 0.5.
		float offset = (StartXOffset * backgroundUsageIndex);
		BackgroundTexture.SetTextureAndOffset(
			HelperFunctions.GetBackgroundTextureFilePath(bonusData.DisplayKingdomFileBase),
			bonusData.DisplayKingdomFileBase, offset, 0.5f);
	}

	/// <summary>
	/// Shows a positive value as a localized "+N", for example 5 becomes "+5", with a white icon. A
	/// value of zero or below greys the icon and disables the label.
	/// </summary>
	private void SetSkillValue(int value, ref UILabel skillValueLabel, ref UISprite skillSprite)
	{
		if (value > 0)
		{
			skillSprite.color = Color.white;
			skillValueLabel.enabled = true;
			skillValueLabel.text = string.Format("+{0}", HelperFunctions.LocalizeInt(value));
		}
		else
		{
			skillSprite.color = Color.grey;
			skillValueLabel.enabled = false;
		}
	}

	private void ShowNoSkillsMessage(bool show)
	{
		NoSkillsMessage.SetActive(show);
		SkillValuesParent.SetActive(!show);
	}
}

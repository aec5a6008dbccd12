/*
 * Fills one ascension row. A zero cost switches the row from its cost view to its ascended view,
 * and the subtitle and the rarity title, colour and shield icon are set to match.
 */
using UnityEngine;

public class UpgradeMenuAscensionButton : GWButtonDraggable
{
	public UITexture BackgroundTexture;
	public GameObject CostParent;
	public GameObject AscendedParent;
	public UITexture AscensionIcon;
	public UILabel RarityLevelTitle;
	public UILabel RarityLevelSubtitle;
	public UILabel CostLabel;

	private string RarityShieldAtlasEntryName;

	public void SetData(TroopRarity rarityLevel, int cardCost, bool currentRarity, string rarityTitleString = null, string raritySubtitleString = "[INCREASE_SKILLS]")
	{
		bool ascended = cardCost == 0;

		CostParent.SetActive(!ascended);
		AscendedParent.SetActive(ascended);

		UILabelExtensionEx.TextId(CostLabel, "[COST_N]", HelperFunctions.LocalizeInt(cardCost));
		// Subtitle choice: an ascended current level shows "[CURRENT_RARITY]", an ascended earlier
		// level shows nothing, and a level not yet ascended shows raritySubtitleString.
		UILabelExtensionEx.TextId(RarityLevelSubtitle, ascended ? (currentRarity ? "[CURRENT_RARITY]" : string.Empty) : raritySubtitleString);
		int rarityNum = (int)rarityLevel;
		rarityTitleString = string.IsNullOrEmpty(rarityTitleString) ? string.Format("[RARITY_{0}]", rarityNum) : rarityTitleString;
		UILabelExtensionEx.TextId(RarityLevelTitle, rarityTitleString);
		RarityLevelTitle.color = HelperFunctions.RarityToColor(rarityNum);

		// Kept in a field, so the load callback below reads the name from the latest SetData call.
		RarityShieldAtlasEntryName = string.Format("RarityShield{0}", rarityNum);

		AscensionIcon.SetTextureName
		(
			HelperFunctions.GetShieldTextureFilePath(true, 0), RarityShieldAtlasEntryName, 
			false,
			true,
			default(Rect), 
			delegate
			{
				// Runs after the shield texture loads, fitting the icon into its widget.
				AscensionIcon.FitInWidget(HelperFunctions.GetShieldTextureFilePath(true, 0), RarityShieldAtlasEntryName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
			}
		);
	}
}

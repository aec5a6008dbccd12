/*
 * Shows one delve level choice: Start sets the background and skull icon art, and InitData fills
 * in the level number and treasure multiplier.
 */
using UnityEngine;

public class DelveChoiceButton : GWButton
{
	// Loaded Components
	public UITexture BackgroundImage;
	public UITexture IconImage;
	public UILabel TreasureMultiplier;
	public GameObject CostGroup;

	// settings
	public string BackgroundImageFileBase;

	public int DelveLevel { get; private set; }

	#region Unity Methods
	#endregion
	#region member functions
	void Start()
	{
		// Setup important display variables

		BackgroundImage.ClearAnchors();
		BackgroundImage.SetTextureName(HelperFunctions.GetDelveChoiceFilePath(), BackgroundImageFileBase);
		IconImage.SetTextureName(GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "Delve/Chests/DelveChests.png","delve_choice_skull");
	}

	/// <summary>
	/// A disabled choice hides its level label and cost group; the multiplier label is filled
	/// either way.
	/// </summary>
	public void InitData(int delveLevel, bool disabled, float startTreasureMultiplier)
	{
		DelveLevel = delveLevel;
		Label.gameObject.SetActive(!disabled);
		Label.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(DelveLevel));
		Disabled = disabled;
		CostGroup.SetActive(!Disabled);
		TreasureMultiplier.TextId("[TREASURE_MULTIPLIER_N]", HelperFunctions.LocalizeFloat(startTreasureMultiplier, '#', 2));
	}

	#endregion
}

/*
 * Shows the mastery breakdown for one gem color from the current user data: the total and the
 * hero, guild, kingdom and pet shares, plus the mana surge chance. It then loads that color's
 * mastery icon and tints the icon background and surge background by color. Init just forwards to
 * SetValueFromManaColor, which can be called again to switch colors.
 */
using UnityEngine;
using System;

public class GemMasteryDisplay : MonoBehaviour {

	public UILabel ManaSurgeChanceValue;
	public UILabel TotalMasteryValue;
	public UILabel HeroMasteryValue;
	public UILabel GuildMasteryValue;
	public UILabel KingdomMasteryValue;
	public UILabel PetMasteryValue;
	public UISprite SurgeBackground;
	public UITexture MasteryIconBackground;
	public UITexture MasteryIcon;

	public void Init( GemColor color ) {
		SetValueFromManaColor( color );
	}

	public void SetValueFromManaColor( GemColor color ) {
		GWUserData userData = GWGameState.Inst.UserData;

		int totalMastery = userData.GetGemMastery( color, true );
		// The hero share is read straight from the per-color array, while the other shares come
		// from dedicated contribution getters.
		int heroMastery = userData.GemMastery[(int)color];
		int guildMastery = userData.GetGemMasteryContributionFromGuild( color );
		int kingdomsMastery = userData.GetGemMasteryContributionFromKingdoms( color );
		int petsMastery = userData.GetGemMasteryContributionFromPets( color );
		float surgeChance = userData.ManaSurgeChance( color );

		// The surge chance is truncated, not rounded, before display, so 37.9 shows as 37.
		ManaSurgeChanceValue.TextId("[N_PERCENT]", ((int)surgeChance).ToString());
		TotalMasteryValue.text = HelperFunctions.LocalizeInt( totalMastery );
		HeroMasteryValue.TextId("[HERO_N]", HelperFunctions.LocalizeInt( heroMastery ));
		GuildMasteryValue.TextId("[GUILD_N]", HelperFunctions.LocalizeInt( guildMastery ));
		KingdomMasteryValue.TextId("[KINGDOMS_N]", HelperFunctions.LocalizeInt( kingdomsMastery ));
		PetMasteryValue.TextId("[PETS_N]", HelperFunctions.LocalizeInt( petsMastery ));

		// The icon and its background come from one texture file, chosen by the asset quality
		// setting.
		string masteryTextureName = String.Format( "Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
		if (MasteryIcon != null)
		{
			int colorId = (int)color;
			// Built from the color index without padding: color 3 gives icon_sm_03, while color 12
			// would give icon_sm_012.
			string iconNameInAtlas = "icon_sm_0" + colorId.ToString();
			// The callback passed to SetTextureName fits the icon centred within its widget.
			MasteryIcon.SetTextureName(masteryTextureName, iconNameInAtlas, false, true, 
				new Rect(), () => 
				{
					MasteryIcon.FitInWidget( masteryTextureName, iconNameInAtlas, 
						GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, 
						GWTextureManager_UITextureExtensions.VerticalAnchor.Center );
				});
		}
		if (MasteryIconBackground != null)
		{
			string backgroundIcon = "spell_mastery_circle_small";
			MasteryIconBackground.SetTextureName(masteryTextureName, backgroundIcon, false, true,
				new Rect());
			MasteryIconBackground.color = HelperFunctions.GemColorToColor( color, true );
		}
		if (SurgeBackground != null)
		{
			SurgeBackground.color = HelperFunctions.GemColorToColor( color, false );
		}
	}
}

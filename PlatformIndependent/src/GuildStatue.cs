/*
 * Runs a guild statue button showing a guardian background chosen by colour, an XP bar, a level
 * label and a tier plaque. Start clamps GuardianColor and loads the "statue_{n}" texture;
 * Initialise updates the XP, level and plaque.
 */
using System.Linq;
using UnityEngine;

public class GuildStatue : GWButton
{
	[Tooltip ("This will be clamped between Blue-Brown")]
	public GemColor GuardianColor;
	public UITexture StatueBackground;
	public UISlider XPSlider;
	public UILabel LevelLabel;
	public UISprite LevelPlaque;

	const int STATUE_UPGRADE_INTERVAL = 20;
	const int MAX_STATUE_TIER = 5;
	const int STATUE_SPRITE_UPGRADE_LEVEL_5 = 100;
	const string STATUE_SPRITE_NAME_LEVEL_0 = "guardian_{0}_00";
	const string STATUE_SPRITE_NAME_LEVEL_5 = "guardian_{0}_05";
	const string STATUE_PLAQUE_SPRITE_NAME = "lvl_plaque_{0}";
	const string STATUE_BACKGROUND_NAME = "statue_{0}";

	const int PARTICLE_EMISSION_MIN = 5;
	const int PARTICLE_EMISSION_MAX = 100;

	// simple wrapper helper function to make sure statue colour is always within valid range
	public static GemColor ClampToGuardianStatueColor(GemColor statueColor)
	{
		// Clamps the colour's integer value to 0 to 5, so six colours are accepted.
		return (GemColor)Mathf.Clamp((int)statueColor, 0, 5);
	}

	public void Start()
	{
		// do this just in case it got set to a value outside the range
		GuardianColor = ClampToGuardianStatueColor(GuardianColor);

		var backgroundName = string.Format(STATUE_BACKGROUND_NAME, ((int)GuardianColor).ToString());
		var backgroundPath = HelperFunctions.GetGuildStatuePath();
		StatueBackground.SetTextureName(backgroundPath, backgroundName);
	}

	public void Initialise(int statueLevel, int xpCurrent, int xpToLevel)
	{
		UpdateStatueLevel(statueLevel, xpCurrent, xpToLevel);
	}

	private void UpdateGuardianPlaqueImage(int statueLevel)
	{
		// Integer division already floors the value. The tier is then capped at 5: level 47 gives
		// tier 2 and "lvl_plaque_02", and level 130 gives 6, capped to 5.
		var plaqueLevel = Mathf.FloorToInt(statueLevel / STATUE_UPGRADE_INTERVAL);
		plaqueLevel = Mathf.Min(plaqueLevel, MAX_STATUE_TIER);
		LevelPlaque.spriteName = string.Format(STATUE_PLAQUE_SPRITE_NAME, plaqueLevel.ToString("00"));
	}

	private void UpdateStatueLevel(int statueLevel, int xpCurrent, int xpToLevel)
	{
		// The fill is a float fraction, so 30 of 120 gives 0.25. An xpToLevel of 0 yields infinity
		// or NaN rather than throwing.
		XPSlider.value = (float)xpCurrent / (float)xpToLevel;
		LevelLabel.text = string.Format("{0} {1}", LocalizationMgr.GetText("[LEVEL_ABBREVIATED]"), statueLevel.LocalizeInt());
		UpdateGuardianPlaqueImage(statueLevel);
	}
}

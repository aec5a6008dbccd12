/*
 * Manages the orb tab of the troop upgrade screen, where each orb button applies an orb to the
 * current troop or hero. Using an orb first shows a confirmation built from localized keys and
 * economy values. A confirmed use starts a coroutine on the upgrade menu that runs the matching
 * action behind the connecting overlay. Growth and Power orbs capture stats before and after the
 * action and open the level-up screen to compare them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the orbs being displayed and used on the troop upgrade screen
/// </summary>
public class UpgradeMenuTabPanelOrbs : UpgradeMenuTabPanel
{
	public UIWidget BackgroundDisplayArea;
	public UITexture[] ButtonBackgroundTextures;

	public UpgradeMenuOrbButton[] OrbButtons;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE),
			null, null, false, false, new Rect(), () =>
		{
			HelperFunctions.SetTextureCutout(ButtonBackgroundTextures, BackgroundDisplayArea,
				HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE, true, null);
		}, false);
	}
	
	public override void RefreshData()
	{
		base.RefreshData();

		for (int i = 0; i < OrbButtons.Length; i++)
		{
			// Each orb button is given the current troop so it can update its own state.
			OrbButtons[i].RefreshData(Troop);
		}
	}

	public void UseOrb(OrbType orbType)
	{
		MessageDialog.ShowMessage(
			orbType.GetLocalizedName(false, false, 0),
			GetOrbUseConfirmMessageText(orbType),
			"[NO]",
			"[YES]",
			(int results) =>
				{
					// Result 1 is the second button, labelled "[YES]".
					if (results == 1)
					{
						UpgradeMenu.StartCoroutine(UseOrbAsync(orbType));
					}
				},
			null,
			null,
			null
		);
	}

	private IEnumerator UseOrbAsync(OrbType orbType)
	{
		IsBusy = true;

		// Orb types not listed here only toggle IsBusy.
		switch (orbType)
		{
			case OrbType.Ascension:
			case OrbType.AscensionMajor:
				// The effect plays only when an ActionEffect is assigned.
				yield return LaunchConnectingMenu(Troop.Ascend(0, orbType), "[FUSING]", ActionEffect != null);
				break;
			case OrbType.Growth:
			case OrbType.GrowthMajor:
				// Heroes read stats from their class level and troops from their progress, giving
				// a baseline before the level-up.
				LevelUpMenu.StatGroup growthOldStats = Troop.IsHero ? LevelUpMenu.GetStatGroupFromClassLevel((Troop as GWHeroDataProgress).ClassData, Troop.GetHeroClassLevel()) : LevelUpMenu.GetStatGroupFromTroopProgress(Troop);
				yield return LaunchConnectingMenu(Troop.LevelUp(0, 0, orbType), "[LEVELLING_UP]", ActionEffect != null);
				LevelUpMenu.StatGroup growthNewStats = Troop.IsHero ? LevelUpMenu.GetStatGroupFromClassLevel((Troop as GWHeroDataProgress).ClassData, Troop.GetHeroClassLevel()) : LevelUpMenu.GetStatGroupFromTroopProgress(Troop);
				// Compares the stats captured before and after the action.
				GWMenuSuperSystem.Inst.LaunchLevelUp(growthOldStats, growthNewStats, false, false, false, Troop.GetHeroClassLevel());
				break;
			case OrbType.Wisdom:
			case OrbType.WisdomMajor:
				yield return LaunchConnectingMenu(Troop.UnlockTrait(0, orbType), "[UPGRADING]", ActionEffect != null);
				break;
			case OrbType.Power:
				Dictionary<string, object> powerOrbArgs = new Dictionary<string, object>();
				if (Troop.IsHero)
				{
					// Heroes are identified by class code and troops by troop id.
					powerOrbArgs.Add("ProgressId", (Troop as GWHeroDataProgress).ClassCode);
				}
				else
				{
					powerOrbArgs.Add("ProgressId", Troop.GetTroopId());
				}
				powerOrbArgs.Add("OrbUsed", (int)orbType);
				// Sends how many orbs of this type the user holds at the moment of the request.
				powerOrbArgs.Add("OrbUsedCount", UserData.GetNumOrbs(orbType));
				LevelUpMenu.StatGroup powerOldStats = Troop.IsHero ? LevelUpMenu.GetStatGroupFromClassLevel((Troop as GWHeroDataProgress).ClassData, Troop.GetHeroClassLevel()) : LevelUpMenu.GetStatGroupFromTroopProgress(Troop);
				yield return LaunchConnectingMenu(GWSimpleLoader.LoadAction("use_power_orb", powerOrbArgs, null), "[POWERING_UP]", ActionEffect != null);
				LevelUpMenu.StatGroup powerNewStats = Troop.IsHero ? LevelUpMenu.GetStatGroupFromClassLevel((Troop as GWHeroDataProgress).ClassData, Troop.GetHeroClassLevel()) : LevelUpMenu.GetStatGroupFromTroopProgress(Troop);
				GWMenuSuperSystem.Inst.LaunchLevelUp(powerOldStats, powerNewStats, false, false, false, Troop.GetHeroClassLevel());
				break;
		}

		IsBusy = false;
	}
	
	private string GetOrbUseConfirmMessageText(OrbType orbType)
	{
		// The orb's enum index is formatted with two digits, for example "[ORB_03_USE_CONFIRM]".
		string messageKey = string.Format("[ORB_{0}_USE_CONFIRM]", orbType.ToStringIndex("00"));
		List<string> confirmParams = new List<string>();

		// The default increment is indexed by the orb's enum value; the hero Ascension branch
		// replaces it.
		var amount = GWGameState.Inst.EconomyModel.OrbPowerIncrements[(int)orbType];

		switch (orbType)
		{
			case OrbType.Ascension:
			case OrbType.AscensionMajor:
				if (IsHeroClass)
				{
					amount = orbType == OrbType.AscensionMajor ?
						GWGameState.Inst.EconomyModel.OrbPowerIncrementAscensionHeroMajor :
						GWGameState.Inst.EconomyModel.OrbPowerIncrementAscensionHero;
					messageKey = string.Format("[ORB_{0}_USE_CONFIRM_HERO]", orbType.ToStringIndex("00"));
					var heroChar = ((GWHeroDataProgress)Troop).ClassProgress;
					confirmParams.Add(HelperFunctions.LocalizeInt(amount));
					// Hero parameters are the increment and the class wins after applying it.
					confirmParams.Add(HelperFunctions.LocalizeInt(heroChar.Wins + amount));
				}
				else
				{
					confirmParams.Add(HelperFunctions.ColourString(HelperFunctions.RarityToColor(Troop.CurrentRarity),
						LocalizationMgr.GetText(string.Format("[RARITY_{0}]", Troop.CurrentRarity)), false));

					// The next rarity is capped, so current 3 plus 1 with a cap of 5 shows rarity
					// 4.
					var nextRarity = Mathf.Min(Troop.CurrentRarity + amount,
						GWGameState.Inst.EconomyModel.TroopFusion_MaxRarity);
					confirmParams.Add(HelperFunctions.ColourString(HelperFunctions.RarityToColor(nextRarity),
						LocalizationMgr.GetText(string.Format("[RARITY_{0}]", nextRarity)), false));
				}
				break;
			case OrbType.Growth:
			case OrbType.GrowthMajor:
				var currentLevel = Troop.GetHeroClassLevel();
				confirmParams.Add(HelperFunctions.LocalizeInt(currentLevel));
				
				// The next level is capped at the maximum, so level 18 plus 5 with a maximum of 20
				// shows 20.
				var nextLevel = Mathf.Min(currentLevel + amount, Troop.GetMaxLevel());
				confirmParams.Add(HelperFunctions.LocalizeInt(nextLevel));
				break;
			case OrbType.Wisdom:
			case OrbType.WisdomMajor:
				// Only the regular Wisdom orb names the trait it would unlock; the Major variant
				// adds no parameters.
				if (orbType == OrbType.Wisdom)
				{
					// The trait index is TraitsOwned - 1 + amount, capped at the total trait
					// count; an empty name adds no parameter.
					var nextTrait = Troop.GetTrait(Mathf.Min(Troop.TraitsOwned - 1 + amount, Troop.GetTotalTraits()));
					if (!string.IsNullOrEmpty(nextTrait))
					{
						confirmParams.Add(LocalizationMgr.GetText("[TRAIT_" + nextTrait.ToUpperInvariant() + "]"));
					}
				}
				break;
			case OrbType.Power:
				if (IsHeroClass)
				{
					// For heroes the Power orb only switches to the hero message key and adds no
					// parameters.
					messageKey = string.Format("[ORB_{0}_USE_CONFIRM_HERO]", orbType.ToStringIndex("00"));
				}
				break;
		}

		return LocalizationMgr.GetText(messageKey, confirmParams.ToArray());
	}
}

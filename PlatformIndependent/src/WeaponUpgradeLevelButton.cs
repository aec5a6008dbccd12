/*
 * Shows one tempering level of a weapon as a draggable button: what that level grants, what it
 * costs, and whether it is affordable or already done. The owning menu calls SetData for every
 * level on each refresh. The first call builds the bonus text and icons; later calls only update
 * cost and state through RefreshData. OnTryLevel asks for confirmation, unless a tutorial is
 * running, and then sends the upgrade request behind a loading screen. The cost icon,
 * affordability check, cost text and request are virtual, so a subclass can charge a different
 * currency.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeaponUpgradeLevelButton : GWButtonDraggable
{
	/// <summary>
	/// The base class pairs this with the rarity index in SetCost, so the icon matches the ingot
	/// type being spent.
	/// </summary>
	public RewardType CostType = RewardType.Ingots;
	public UITexture BackgroundTexture;
	public UITexture IngotTexture;
	public GameObject CostParent;
	public GameObject UpgradedParent;
	public UITexture TemperIcon;
	public UILabel TemperLevelTitle;
	public UILabel TemperLevelSubtitle;
	public UILabel CostLabel;
	public UILabel TemperLevel;
	public GWSizer TitleSubtitleSizer;
	private string TemperShieldAtlasEntryName;

	/// <summary>
	/// Set at the end of the first SetData; after that, only cost and upgraded state change.
	/// </summary>
	protected bool Initialised;
	/// <summary>
	/// Replaced on every RefreshData and read by the affordability check, the confirmation text and
	/// the upgrade request.
	/// </summary>
	protected int LevelCost;
	/// <summary>
	/// One-based level this button stands for; the menu passes its loop index plus one.
	/// </summary>
	protected int WeaponLevel;
	protected int WeaponRarityIndex;
	protected Weapon WeaponData;
	private WeaponUpgradeMenu ParentWeaponUpgradeMenu;

	public virtual void SetData(Weapon weapon, int cost, int level, bool alreadyUpgraded, WeaponUpgradeMenu parentWeaponUpgradeMenu)
	{
		// Repeat calls keep the weapon, level and menu from the first call; only cost and
		// alreadyUpgraded are used.
		if (Initialised)
		{
			RefreshData(cost, alreadyUpgraded);
			return;
		}

		ParentWeaponUpgradeMenu = parentWeaponUpgradeMenu;

		WeaponData = weapon;
		WeaponRarityIndex = WeaponData.GetRarityIndex();

		WeaponLevel = level;

		// SetCost reads WeaponRarityIndex, so the rarity must be set first.
		SetCost();

		// Both labels start visible; each branch below either fills them or hides them when there
		// is nothing to show.
		TemperLevelTitle.gameObject.SetActive(true);
		TemperLevelSubtitle.gameObject.SetActive(true);

		TemperLevel.text = HelperFunctions.ToRoman(WeaponLevel);

		// Levels below the affix start level show a flat stat bonus. Each array is indexed by
		// WeaponLevel after a length check, and the first positive entry in the order armor,
		// attack, life, magic wins. For example, at level 2 with ArmorIncrease[2] = 0 and
		// AttackIncrease[2] = 5, the button shows +5 attack.
		if (WeaponLevel < GWGameState.Inst.EconomyModel.WeaponAffixAbilityStartLevel)
		{
			if (WeaponData.ArmorIncrease != null && WeaponData.ArmorIncrease.Length > WeaponLevel && WeaponData.ArmorIncrease[WeaponLevel] > 0)
			{
				TemperLevelTitle.TextId("[ARMOR_BONUS]");
				TemperLevelSubtitle.TextId("[PLUS_N_ARMOR]", WeaponData.ArmorIncrease[WeaponLevel]);
			}
			else if (WeaponData.AttackIncrease != null && WeaponData.AttackIncrease.Length > WeaponLevel && WeaponData.AttackIncrease[WeaponLevel] > 0)
			{
				TemperLevelTitle.TextId("[ATTACK_BONUS]");
				TemperLevelSubtitle.TextId("[PLUS_N_ATTACK]", WeaponData.AttackIncrease[WeaponLevel]);
			}
			else if (WeaponData.HealthIncrease != null && WeaponData.HealthIncrease.Length > WeaponLevel && WeaponData.HealthIncrease[WeaponLevel] > 0)
			{
				TemperLevelTitle.TextId("[LIFE_BONUS]");
				TemperLevelSubtitle.TextId("[PLUS_N_LIFE]", WeaponData.HealthIncrease[WeaponLevel]);
			}
			else if (WeaponData.SpellPowerIncrease != null && WeaponData.SpellPowerIncrease.Length > WeaponLevel && WeaponData.SpellPowerIncrease[WeaponLevel] > 0)
			{
				TemperLevelTitle.TextId("[MAGIC_BONUS]");
				TemperLevelSubtitle.TextId("[PLUS_N_MAGIC]", WeaponData.SpellPowerIncrease[WeaponLevel]);
			}
			else
			{
				TemperLevelTitle.gameObject.SetActive(false);
				TemperLevelSubtitle.gameObject.SetActive(false);
			}
		}
		else
		{
			// Affix slots count from the start level: with a start level of 5, level 5 uses
			// Affixes[0] and level 6 uses Affixes[1].
			int affixIndex = WeaponLevel - GWGameState.Inst.EconomyModel.WeaponAffixAbilityStartLevel;
			if (WeaponData.Affixes != null && affixIndex < WeaponData.Affixes.Length)
			{
				Spell spell = GWGameState.Inst.WorldData.GetSpell(WeaponData.Affixes[affixIndex]);
				if (spell != null)
				{
					TemperLevelTitle.TextId(spell.Name);
					TemperLevelSubtitle.TextId(spell.Description);
				}
				else
				{
					TemperLevelTitle.gameObject.SetActive(false);
					TemperLevelSubtitle.gameObject.SetActive(false);
				}
			}
			else
			{
				TemperLevelTitle.gameObject.SetActive(false);
				TemperLevelSubtitle.gameObject.SetActive(false);
			}
		}

		TemperShieldAtlasEntryName = "AnvilIcon";
		string filePath = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "Ingots/Ingots.png";
		TemperIcon.SetTextureName(filePath, TemperShieldAtlasEntryName, false, true, new Rect(), () =>
		{
			TemperIcon.FitInWidget(filePath, TemperShieldAtlasEntryName);
		});

		// Re-lays out the labels after they have been filled or hidden.
		TitleSubtitleSizer.ForceRefresh();

		// Cost and state go through the same path as later refreshes. Initialised is set only
		// after all setup above has run.
		RefreshData(cost, alreadyUpgraded);

		Initialised = true;
	}

	public virtual void SetCost()
	{
		IconTextureHelper.SetTextureFromType(CostType, WeaponRarityIndex, IngotTexture);
	}

	protected virtual bool CanAffordUpgrade()
	{
		return GWGameState.Inst.UserData.Ingots[WeaponRarityIndex] >= LevelCost;
	}

	protected virtual string GetUpgradeCostString()
	{
		// A single unit uses the singular name, as "x1 name"; larger amounts pass "xN" into the
		// plural entry. The key embeds the two-digit rarity, so rarity 3 gives [INGOT03_NAME].
		string costString = LevelCost > 1 ? LocalizationMgr.GetText("[INGOT" + WeaponRarityIndex.ToString("00") + "_NAME_PLURAL]", "x" + HelperFunctions.LocalizeInt(LevelCost)) : string.Format("x{0} {1}", HelperFunctions.LocalizeInt(LevelCost), LocalizationMgr.GetText("[INGOT" + WeaponRarityIndex.ToString("00") + "_NAME]"));		
		return HelperFunctions.ColourString(HelperFunctions.RarityToColor(WeaponRarityIndex), costString);
	}

	public void RefreshData(int cost, bool alreadyUpgraded)
	{
		LevelCost = cost;
		// Exactly one of the cost group and the upgraded group is shown.
		CostParent.SetActive(!alreadyUpgraded);
		UpgradedParent.SetActive(alreadyUpgraded);
		// CanAffordUpgrade reads LevelCost, so LevelCost must be assigned first. Already-upgraded
		// levels are disabled even when the player can afford them.
		Disabled = alreadyUpgraded || !CanAffordUpgrade();
		CostLabel.TextId("[COST_N]", HelperFunctions.ColourString(Disabled ? HelperFunctions.COLOR_DEFEAT : HelperFunctions.COLOR_VICTORY, HelperFunctions.LocalizeInt(LevelCost)));
	}

	public void OnTryLevel()
	{
		// While the parent menu runs a tutorial, the dialog is skipped and the upgrade proceeds as
		// if confirmed.
		if (ParentWeaponUpgradeMenu != null && ParentWeaponUpgradeMenu.RunTutorial != TutorialMenu.TutorialStep.Unset)
		{
			OnTryLevelConfirm(1);
			return;
		}
		
		string costString = GetUpgradeCostString();
		// OnTryLevelConfirm acts only on result 1; any other value does nothing.
		MessageDialog.ShowMessage("[UPGRADE_WEAPON]", LocalizationMgr.GetText("[UPGRADE_WEAPON_CONFIRM]", costString, LocalizationMgr.GetText(WeaponData.LocalizedName), WeaponLevel), "[CANCEL]", "[CONFIRM]", OnTryLevelConfirm);
	}

	public void OnTryLevelConfirm(int results)
	{
		if (results == 1)
		{
			// The coroutine runs on GWGameState.Inst, so it keeps going even if this button is
			// disabled or destroyed.
			GWGameState.Inst.StartCoroutine(LevelWeaponAsync());
		}
	}

	protected virtual IEnumerator LevelWeaponAsync()
	{
		Dictionary<string, object> weaponLevelArgs = new Dictionary<string, object>();
		weaponLevelArgs.Add("WeaponId", WeaponData.Id);
		weaponLevelArgs.Add("IngotCost", LevelCost);
		weaponLevelArgs.Add("TargetLevel", WeaponLevel);
		weaponLevelArgs.Add("WeaponRarity", WeaponData.GetRarityIndex());
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("upgrade_weapon", weaponLevelArgs));
		// On failure, the tutorial follow-up below is skipped.
		if (GWSimpleLoader.Inst.GetFailed())
		{
			yield break;
		}

		if (ParentWeaponUpgradeMenu != null)
		{
			// Only the general upgrade tutorial advances to its completion step after a successful
			// upgrade.
			if (ParentWeaponUpgradeMenu.RunTutorial == TutorialMenu.TutorialStep.WeaponUpgradeMenuGeneral)
			{
				GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WeaponUpgradeMenuComplete, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null, null, true);
			}
		}
	}
}

/*
 * Level button for weapons paid with forge scrolls instead of ingots. It captures the weapon's
 * scroll id before the base setup runs. That id then replaces the rarity index in the cost icon,
 * the affordability check, the cost text and the upgrade request.
 */
using System.Collections;
using System.Collections.Generic;

public class WeaponUpgradeLevelButtonForgeScroll : WeaponUpgradeLevelButton
{
	private int ScrollCostId;

	public override void SetData(Weapon weapon, int cost, int level, bool alreadyUpgraded, WeaponUpgradeMenu parentWeaponUpgradeMenu)
	{
		// Must be set before base.SetData, whose SetCost and RefreshData read ScrollCostId. Later
		// calls keep the first weapon's id.
		if (!Initialised)
		{
			ScrollCostId = weapon.GetForgeScrollUpgradeId();
		}

		base.SetData(weapon, cost, level, alreadyUpgraded, parentWeaponUpgradeMenu);
	}

	public override void SetCost()
	{
		IconTextureHelper.SetTextureFromType(CostType, ScrollCostId, IngotTexture);
	}

	protected override bool CanAffordUpgrade()
	{
		// A missing ForgeScrolls entry counts as none owned, as in the menu's count label.
		var forgeScrolls = GWGameState.Inst.UserData.ForgeScrolls;
		int owned = (forgeScrolls == null || ScrollCostId >= forgeScrolls.Length) ? 0 : forgeScrolls[ScrollCostId];
		return owned >= LevelCost;
	}

	protected override string GetUpgradeCostString()
	{
		// Uses the same singular/plural wording as the base class with FORGESCROLL keys, so id 2
		// gives [FORGESCROLL02_NAME]. The colour comes from the id read as a GemColor.
		string costString = LevelCost > 1 ? LocalizationMgr.GetText("[FORGESCROLL" + ScrollCostId.ToString("00") + "_NAME_PLURAL]", "x" + HelperFunctions.LocalizeInt(LevelCost)) : string.Format("x{0} {1}", HelperFunctions.LocalizeInt(LevelCost), LocalizationMgr.GetText("[FORGESCROLL" + ScrollCostId.ToString("00") + "_NAME]"));		
		return HelperFunctions.ColourString(HelperFunctions.GemColorToColor((GemColor)ScrollCostId, true), costString);
	}

	protected override IEnumerator LevelWeaponAsync()
	{
		Dictionary<string, object> weaponLevelArgs = new Dictionary<string, object>();
		weaponLevelArgs.Add("WeaponId", WeaponData.Id);
		weaponLevelArgs.Add("ForgeScrollCost", LevelCost);
		weaponLevelArgs.Add("TargetLevel", WeaponLevel);
		weaponLevelArgs.Add("WeaponRarity", WeaponData.GetRarityIndex());
		// Sends ForgeScrollCost and the scroll id instead of IngotCost. No tutorial step follows a
		// success here.
		weaponLevelArgs.Add("ScrollId", ScrollCostId);
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("upgrade_weapon", weaponLevelArgs));
		if (GWSimpleLoader.Inst.GetFailed())
		{
			yield break;
		}
	}
}

/*
 * Tracks one player's progress with one pet: its level, XP, ascension level, copies owned and
 * custom name. From these and the economy model's tables it computes rarity, effect bonus, level
 * caps, the food needed to reach a level, and the ascension cost. Methods that read PetData need
 * it set first through Init or cloning. Feeding and ascending send "feed_pet" and "fuse_pet"
 * actions behind a loading screen and change none of this object's fields.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Dalnorex.Utility;

public class PetDataProgress
{
	public int PetId;
	public string CustomName;
	public int Amount;
	public int Level;
	public int XP;
	public int AscensionLevel;

	/// <summary>
	/// Stays null after the parameterless constructor or an unknown id. GetPetName, the bonus
	/// methods and GetFoodRequiredForXP dereference it.
	/// </summary>
	public PetData PetData { get; set; }
	public int Rarity { get { return GetRarityForLevel(Level); } }

	public PetDataProgress(PetDataProgress petDataProgress)
	{
		ClonePetDataProgress(petDataProgress);
	}

	public PetDataProgress(int petId)
	{
		// Init ignores a null lookup, so an unknown id leaves PetId at 0 rather than the requested
		// id.
		PetData petData = PetDataMgr.Inst.GetPetData(petId);
		Init(petData);
	}

	public PetDataProgress(PetData petData)
	{
		Init(petData);
	}

	public PetDataProgress()
	{
	}

	public void Init(PetData petData)
	{
		if (petData == null)
		{
			return;
		}

		PetData = petData;
		PetId = petData.Id;
	}

	public void ClonePetDataProgress(PetDataProgress otherProgress)
	{
		if (otherProgress == null)
		{
			return;
		}

		PetId = otherProgress.PetId;
		// The catalogue entry is shared with the source, not copied.
		PetData = otherProgress.PetData;
		Amount = otherProgress.Amount;
		Level = otherProgress.Level;
		XP = otherProgress.XP;
		AscensionLevel = otherProgress.AscensionLevel;
		CustomName = otherProgress.CustomName;
	}

	public string GetPetName()
	{
		if (string.IsNullOrEmpty(CustomName))
		{
			return PetData.LocalizedName;
		}

		return CustomName;
	}

	public int GetRarityForLevel(int level)
	{
		int[] levelList = GWGameState.Inst.EconomyModel.PetEffect_Levels;
		// Scans the thresholds from the highest down and returns the matched index plus one,
		// capped at 5. With thresholds 1, 10, 20, level 12 matches index 1 and returns 2, and
		// level 0 returns 0.
		for (int i = levelList.Length - 1; i >= 0; i--)
		{
			if (level >= levelList[i])
			{
				return Mathf.Clamp(i + 1, 0, 5);
			}
		}

		return 0;
	}

	public float GetEffectBonus()
	{
		return GetEffectBonus(Level);
	}

	public float GetEffectBonus(int level)
	{
		float bonus = 0f;

		// Rarity 1 reads Bonuses[0]. Rarity 0, no matching effect entry, or a rarity past the end
		// of the array all give 0.
		int rarity = GetRarityForLevel(level) - 1;
		if (rarity >= 0)
		{
			GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;
			int effectBonusIndex = System.Array.FindIndex(economyModel.PetEffects, el => el.EffectName == PetData.Effect);
			if (effectBonusIndex >= 0)
			{
				PetEffectBonus effectBonus = economyModel.PetEffects[effectBonusIndex];
				if (effectBonus.Bonuses != null && rarity < effectBonus.Bonuses.Length)
				{
					bonus = effectBonus.Bonuses[rarity];
				}
			}
		}

		return bonus;
	}

	public float[] GetBonusArray()
	{

		GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;
		int effectBonusIndex = System.Array.FindIndex(economyModel.PetEffects, el => el.EffectName == PetData.Effect);
		if (effectBonusIndex >= 0)
		{
			PetEffectBonus effectBonus = economyModel.PetEffects[effectBonusIndex];
			if (effectBonus.Bonuses != null)
			{
				// The returned array is the economy model's own, so changing it changes the shared
				// table.
				return effectBonus.Bonuses;
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}

	}
    

	public int GetCurrentMaxLevel()
	{
		return GetMaxLevelForAscension(AscensionLevel);
	}

	public int GetMaxLevelForAscension(int ascensionLevel)
	{
		int[] maxLevelRarity = GWGameState.Inst.EconomyModel.PetMaxLevelPerRarity;
		// Out-of-range ascension levels are clamped: -1 reads the first cap, and a value past the
		// end reads the last.
		ascensionLevel = Mathf.Clamp(ascensionLevel, 0, maxLevelRarity.Length - 1);
		return maxLevelRarity[ascensionLevel];
	}

	public bool IsMaxAscension()
	{
		// Maximum ascension is the last index of the cap table.
		return AscensionLevel >= GWGameState.Inst.EconomyModel.PetMaxLevelPerRarity.Length - 1;
	}

	public bool IsMaxLevel()
	{
		// Compares against the overall cap, not the cap for the current ascension level, which
		// IsAtCurrentMaxLevel checks.
		return Level >= GWGameState.Inst.EconomyModel.PetMaxLevel_WithAscension;
	}

	public bool IsAtCurrentMaxLevel()
	{
		return Level >= GetCurrentMaxLevel();
	}

	public bool OwnsPet()
	{
		return Level > 0 && Amount > 0;
	}

	public List<KeyValuePair<PetData.FoodType, int>> GetFoodRequiredForLevel(int targetLevel, bool showOnlyOwnedFood = true, int maxColors = 4, bool noAffordNullIgnore = false)
	{
		int petLevelXP = GetXPAmountForLevel(targetLevel);

		return GetFoodRequiredForXP(petLevelXP, showOnlyOwnedFood, maxColors, noAffordNullIgnore);
	}

	public List<KeyValuePair<PetData.FoodType, int>> GetFoodRequiredForXP(int targetXP, bool showOnlyOwnedFood = true, int maxColors = 4, bool noAffordNullIgnore = false)
	{
		// Already at or past the target XP, there is no food plan and null comes back.
		if (targetXP <= XP)
		{
			return null;
		}

		List<KeyValuePair<PetData.FoodType, int>> calcNeededList = new List<KeyValuePair<PetData.FoodType, int>>(maxColors);
		int currentXP = XP;
		PetData.FoodType bonusType = PetData.GetBonusFoodType();

		// Food is tried bonus color first, then Generic, then the other colors, with larger stocks
		// first within each rank.
		List<KeyValuePair<PetData.FoodType, int>> sortedAmounts = GetSortedFoodAmounts(bonusType, showOnlyOwnedFood);

		bool foundAffordable = false;
		for (int i = 0; i < sortedAmounts.Count; i++)
		{
			int neededCount = 0;
			KeyValuePair<PetData.FoodType, int> pair = sortedAmounts[i];
			if (pair.Value <= 0)
			{
				continue;
			}
			int amount = PetData.GetFoodColorXPAmount(pair.Key);
			// Greedy fill: adds one item at a time until the target is reached or the stock runs
			// out. Example: XP 0, target 250, one bonus Red worth 150 and plenty of Generic worth
			// 100 gives Red 1, then Generic 1, reaching 250.
			for (int j = 0; j < sortedAmounts[i].Value; j++)
			{
				neededCount++;
				currentXP += amount;
				if (currentXP >= targetXP)
				{
					break;
				}
			}

			calcNeededList.Add(new KeyValuePair<PetData.FoodType, int>(pair.Key, neededCount));
			if (currentXP >= targetXP)
			{
				foundAffordable = true;
				break;
			}

			// Limits how many food types the plan may use; the loop stops once maxColors types are
			// listed, even if XP is still short.
			if (calcNeededList.Count >= maxColors)
			{
				break;
			}
		}

		// If it's not enough!
		if (!foundAffordable && !noAffordNullIgnore)
		{
			// When noAffordNullIgnore is set, the partial plan is returned instead, listing what
			// the stock covers.
			return null;
		}

		return calcNeededList;
	}

	protected List<KeyValuePair<PetData.FoodType, int>> GetSortedFoodAmounts(PetData.FoodType bonusColor = PetData.FoodType.Count, bool usePlayerFood = true)
	{
		GWUserData userData = GWGameState.Inst.UserData;

		List<KeyValuePair<PetData.FoodType, int>> sortedAmounts = new List<KeyValuePair<PetData.FoodType, int>>((int)PetData.FoodType.Count);
		for (PetData.FoodType type = PetData.FoodType.Blue; type < PetData.FoodType.Count; type++)
		{
			// With usePlayerFood false, each type gets int.MaxValue, so stock never limits the
			// plan and only the ordering matters.
			sortedAmounts.Add(new KeyValuePair<PetData.FoodType, int>(type, usePlayerFood ? userData.GetPetFoodColorAmount(type) : int.MaxValue));
		}

		sortedAmounts.Sort((a, b) =>
		{
			int valueA = GetGradableComparisionValue(a.Key, bonusColor);
			int valueB = GetGradableComparisionValue(b.Key, bonusColor);

			int compare = valueB.CompareTo(valueA);
			if (compare == 0)
			{
				// The negated comparison puts larger stocks first among types of equal rank.
				compare = -a.Value.CompareTo(b.Value);
			}

			return compare;
		});

		return sortedAmounts;
	}

	public static int GetGradableComparisionValue(PetData.FoodType type, PetData.FoodType bonusType)
	{
		// Bonus food ranks 2 and Generic ranks 1. Passing Count as bonusType means no type ranks
		// 2.
		if (type == bonusType)
		{
			return 2;
		}
		else if (type == PetData.FoodType.Generic)
		{
			return 1;
		}

		return 0;
	}

	public static int GetAscensionLevelRequiredForLevel(int level)
	{
		int[] maxLevelRarity = GWGameState.Inst.EconomyModel.PetMaxLevelPerRarity;
		// Returns the first ascension level whose cap reaches the level. With caps 10, 20, 30,
		// level 15 needs 1, and any level above 30 returns the last index, 2.
		for (int i = 0; i < maxLevelRarity.Length; i++)
		{
			if (level <= maxLevelRarity[i])
			{
				return i;
			}
		}

		return maxLevelRarity.Length - 1;
	}

	public int GetUpgradeCostForPet(int petTargetAscensionLevel)
	{
		int[] arr = GWGameState.Inst.EconomyModel.PetFusionCost_Cards;
		int totalAccumulatedCost = 0;

		for (int i = AscensionLevel; i < petTargetAscensionLevel; i++)
		{
			// Costs are indexed by the destination level: going from 0 to 2 adds arr[1] and
			// arr[2]. Steps past the end of the table add nothing.
			if (i >= 0 && i < arr.Length - 1)
			{
				totalAccumulatedCost += arr[i + 1];
			}
		}

		return Mathf.Max(totalAccumulatedCost, 0);
	}

	public static int GetLevelFromXPAmount(int xpAmount, bool showNextLevel = true)
	{		
		int[] levelArray = GWGameState.Inst.EconomyModel.PetLevelCost_Food;
		if (levelArray == null)
		{
			return 0;
		}

		int currentLevel = 0;
		int count = 0;
		// Keeps a running sum of per-level food costs. With costs 100, 200, 300, an XP of 150
		// first falls under the sum 300 at index 1 and returns 2, or 1 when showNextLevel is
		// false. XP beyond the total returns the table length.
		for (currentLevel = 0; currentLevel < levelArray.Length; currentLevel++)
		{
			count += levelArray[currentLevel];
			if (xpAmount < count)
			{
				return currentLevel + (showNextLevel ? 1 : 0);
			}
		}

		return currentLevel;
	}

	public static int GetXPAmountForLevel(int level)
	{
		int[] levelArray = GWGameState.Inst.EconomyModel.PetLevelCost_Food;
		if (levelArray == null)
		{
			return 0;
		}

		int count = 0;
		int len = Mathf.Min(level, levelArray.Length);
		// Adds the first level costs, clamped to the table length. With costs 100, 200, 300, level
		// 2 needs 300 and level 9 needs 600; a level at or below 0 gives 0.
		for (int i = 0; i < len; i++)
		{
			count += levelArray[i];
		}

		return count;
	}

	public string GetBonusString()
	{
		return GetBonusString(Level);
	}

	public string GetBonusString(int level)
	{
		if (level <= 0)
		{
			// Levels at or below 0 are treated as 1, so the text uses the bonus for level 1.
			level = 1;
		}

		float bonus = GetEffectBonus(level);
		string subTerm = string.Empty;
		string subParam = string.Empty;
		switch (PetData.Effect)
		{
			case PetData.EffectType.BuffGemMastery:
			case PetData.EffectType.BuffTeamColor:
				subTerm = PetData.Effect == PetData.EffectType.BuffGemMastery ? "[PET_MASTERY_BONUS]" : "[PET_TEAM_BONUS]";
				int effectData = PetData.EffectData;
				// Values 0 to 5 are read as a gem color key; any other value, such as -1, shows
				// the all-colors mastery key.
				if (effectData >= 0 && effectData < 6)
				{
					subParam = string.Format("[{0}]", ((GemColor)effectData).SafeToString().ToUpperInvariant());
				}
				else
				{
					subParam = "[PET_ALL_MASTERY_BONUS]";
				}
				break;
			case PetData.EffectType.BuffTeamKingdom:
				subTerm = "[PET_TEAM_BONUS]";
				KingdomData kingdom = KingdomDataMgr.Inst.GetKingdomData(PetData.EffectData);
				subParam = kingdom != null ? kingdom.Name : string.Empty;
				break;
			case PetData.EffectType.BuffTeamTroopType:
				subTerm = "[PET_TEAM_BONUS]";
				subParam = "[TROOPTYPE_" + PetData.EffectTroopType.SafeToString().ToUpperInvariant() + "]";
				break;
			case PetData.EffectType.LootGold:
				subTerm = "[PET_LOOT_BONUS]";
				subParam = "[GOLD]";
				break;
			case PetData.EffectType.LootSouls:
				subTerm = "[PET_LOOT_BONUS]";
				subParam = "[SOULS]";
				break;
			case PetData.EffectType.LootXP:
				subTerm = "[PET_LOOT_BONUS]";
				subParam = "[XP]";
				break;
			default:
				subTerm = "[PET_NO_BONUS]";
				break;
		}

		// The bonus prints with up to two decimals, so 2.5 shows as 2.5 and 3.0 shows as 3.
		return LocalizationMgr.GetText(subTerm, bonus.ToString("0.##"), LocalizationMgr.GetText(subParam));
	}

	public bool CanLevel()
	{
		if (!OwnsPet())
		{
			return false;
		}

		// Checks only the next level against owned food, using up to four food types.
		List<KeyValuePair<PetData.FoodType, int>> features = GetFoodRequiredForLevel(Level + 1, true, 4, false);
		bool listExists = features != null;
		return listExists && Level < GetCurrentMaxLevel();
	}

	public bool CanAscend()
	{
		// Amount must exceed the cost, not merely equal it, so a pet holding exactly the cost in
		// copies cannot ascend.
		return AscensionLevel < GWGameState.Inst.EconomyModel.PetFusion_MaxRarity && Amount > GetUpgradeCostForPet(AscensionLevel + 1);
	}

	public Coroutine Ascend(int sacrificeCount, OrbType orbUsed = OrbType.None)
	{
		// Starts the routine on GWGameState, so it runs with that object rather than with the
		// caller.
		return GWGameState.Inst.StartCoroutine(AscendAsync(sacrificeCount, orbUsed));
	}

	protected virtual IEnumerator AscendAsync(int sacrificeCount, OrbType orbUsed)
	{
		Dictionary<string, object> ascendArgs = new Dictionary<string, object>();
		ascendArgs.Add("PetId", PetId);
		ascendArgs.Add("FuseAmount", sacrificeCount);
		ascendArgs.Add("Amount", Amount);

		// The server call runs behind a loading screen. Whether it succeeds or fails, the routine
		// then ends without changing any local field.
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("fuse_pet", ascendArgs));
		if (GWSimpleLoader.Inst.GetFailed())
		{
			yield break;
		}
	}

	public Coroutine FeedPet(int[] foodUsed, int newPetXP, OrbType orbUsed = OrbType.None)
	{
		return GWGameState.Inst.StartCoroutine(FeedPetAsync(foodUsed, newPetXP, orbUsed));
	}

	protected virtual IEnumerator FeedPetAsync(int[] foodUsed, int newPetXP, OrbType orbUsed)
	{
		Dictionary<string, object> ascendArgs = new Dictionary<string, object>();
		ascendArgs.Add("PetId", PetId);
		ascendArgs.Add("Food", foodUsed);
		ascendArgs.Add("NewPetXP", newPetXP);

		// Sends the food list and the caller-computed XP unchanged as the action's arguments.
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("feed_pet", ascendArgs));
		if (GWSimpleLoader.Inst.GetFailed())
		{
			yield break;
		}
	}
}

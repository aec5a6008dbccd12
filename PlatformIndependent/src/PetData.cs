/*
 * Describes one catalogue pet, read with Newtonsoft.Json, whose attributes mark default values and
 * fields the serializer skips. It also derives display keys, art links and feeding rules from the
 * pet's mana colors and effect. The pet type is not stored; it is inferred lazily from the effect
 * name and cached in _petType, where Type.Count means "not yet inferred". The food helpers tie
 * FoodType to GemColor by numeric value: GetFoodColorXPAmount builds on IsFoodColorBonus, and both
 * read from the economy model. Per-user state is reached through LocalUserProgress.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Newtonsoft.Json;

public class PetData
{
	public const int START_PET_ID_INDEX = 13000;

	public enum Type
	{
		Event = 0,
		/// <summary>
		/// ONE_TIME is an alias of Event with the same value 0, so the two compare equal.
		/// </summary>
		ONE_TIME = Event,
		Buff,
		Loot,
		Count
	}

	public enum EffectType
	{
		All = -1,
		BuffTeamColor = 0,
		BuffGemMastery,
		BuffTeamKingdom,
		BuffTeamTroopType,
		LootSouls,
		LootGold,
		LootXP,
		NoEffect,
		Count,
		/// <summary>
		/// CardLootMaxPowerCount shares its value with Count, so it is not a separate effect.
		/// </summary>
		CardLootMaxPowerCount = Count
	}

	public enum FoodType
	{
		Blue = 0,
		Green,
		Red,
		Yellow,
		Purple,
		Brown,
		Generic,
		Count
	}

	/// <summary>
	/// Public fields
	/// </summary>
	public EffectType Effect;
	[DefaultValue(0)]
	public int EffectData;
	[DefaultValue(false)]
	public bool Exclusive;
	public string FileBase;
	public int Id;
	public int KingdomId;
	[DefaultValue(null)]
	public string LockedHelpText;
	public ManaColors ManaColors;
	public string Name;
	public string ReferenceName;
	[JsonIgnore]
	public string ReleaseDate;

	/// <summary>
	/// Public properties
	/// </summary>
	[DefaultValue("None")]
	public string EffectTroopType = "None";
	[DefaultValue("")]
	public string EventName = string.Empty;
	[JsonIgnore]
	public string LocalizedName { get; private set; }
	[JsonIgnore]
	public bool IsReleased = true;

	[JsonIgnore]
	public PetDataProgress LocalUserProgress { get { return GWGameState.Inst.UserData.GetPetProgress(Id); } }
	[JsonIgnore]
	public PetData.Type PetType
	{
		get
		{
			// Count serves as the "not yet derived" marker, so the scan runs once per instance
			// unless Count is assigned back.
			if (_petType == Type.Count)
			{
				bool bAssigned = false;
				string effectStringLower = Effect.SafeToString();
				// Picks the first Type, in the order Event, Buff, Loot, whose name appears in the
				// effect name, ignoring case. For example, LootGold matches Loot, while NoEffect
				// matches none and falls back to Event.
				for (int i = 0; i < (int)Type.Count; i++)
				{
					PetData.Type eventType = (PetData.Type)i;
					string typeString = eventType.SafeToString();
					if (effectStringLower.ContainsCaseInsenitive(typeString, System.StringComparison.CurrentCultureIgnoreCase))
					{
						_petType = eventType;
						bAssigned = true;
						break;
					}
				}

				if (!bAssigned)
				{
					_petType = PetData.Type.Event; // Default to event
				}
			}

			return _petType;
		}
		protected set { _petType = value; }
	}

	[JsonIgnore]
	public PetData.Type _petType = Type.Count;

	public void UpdateLocalizedName()
	{
		LocalizedName = LocalizationMgr.GetTextNonParams(Name);
	}

	public string GetPetTypeString()
	{
		// Builds a bracketed key in the form [PET_<colors>_<TYPE>] from the upper-cased colors
		// string and the pet type.
		return string.Format("[PET_{0}_{1}]", ManaColors.GetColorsString(true).ToUpperInvariant(), PetType.ToString().ToUpperInvariant());
	}

	public PetData.FoodType GetBonusFoodType()
	{
		// Returns the first bonus food in enum order, so a pet with several colors gets only the
		// lowest-numbered one. Count means no color matched.
		for (PetData.FoodType type = PetData.FoodType.Blue; type < PetData.FoodType.Count; type++)
		{
			if (IsFoodColorBonus(type))
			{
				return type;
			}
		}

		return PetData.FoodType.Count;
	}

	public bool IsFoodColorBonus(PetData.FoodType type)
	{
		// Generic is excluded before the cast because it has no gem color. The cast relies on the
		// color FoodType values matching the GemColor numbering.
		if (type == FoodType.Generic)
		{
			return false;
		}
		return ManaColors.HasColor((GemColor)type);
	}

	public int GetFoodColorXPAmount(PetData.FoodType type)
	{
		int amount = GWGameState.Inst.EconomyModel.PetFoodXPValue;
		
		if (IsFoodColorBonus(type))
		{
			// The int cast truncates. With a base of 10, a multiplier of 1.5 gives 15, and a
			// multiplier of 1.25 gives 12, not 12.5.
			amount = (int)(amount * GWGameState.Inst.EconomyModel.PetFoodColorMultiplier);
		}
		else if (type != FoodType.Generic)
		{
			// Generic food falls through both branches and keeps the unscaled base value.
			amount = (int)(amount * GWGameState.Inst.EconomyModel.PetFoodNonMatchColorMultiplier);
		}

		return amount;
	}

	public static AssetBundleLink GetBackgroundColorName(ManaColors colors)
	{
		string petColorString = string.Empty;
		// With null colors the suffix stays empty, giving the name pet_background_.
		if (colors != null)
		{
			petColorString = colors.GetColorsString(true);
		}

		return new AssetBundleLink(HelperFunctions.GetPetFilePath(true), string.Format("pet_background_{0}", petColorString.ToLowerInvariant()));
	}

	public static AssetBundleLink GetBackgroundColorName(PetData.FoodType type)
	{
		return new AssetBundleLink(HelperFunctions.GetPetFilePath(true), string.Format("pet_background_{0}", type.SafeToString().ToLowerInvariant()));
	}

	public static AssetBundleLink GetTypeIconName(PetData.Type type, PetData.EffectType effect = PetData.EffectType.Count)
	{
		string path = HelperFunctions.GetPetFilePath(false);
		switch (type)
		{
			// Only loot pets use the common rewards bundle and a per-resource icon. The default
			// effect of Count falls to the generic icon_ name built from the type.
			case PetData.Type.Loot:
				path = HelperFunctions.GetCommonRewardsFilePath();
				string name;
				switch (effect)
				{
					case EffectType.LootSouls:
						name = "icon_soul";
						break;
					case EffectType.LootGold:
						name = "icon_gold";
						break;
					case EffectType.LootXP:
						name = "icon_xp";
						break;
					default:
						name = string.Format("icon_{0}", type.SafeToString().ToLowerInvariant());
						break;
				}
				return new AssetBundleLink(path, name);
			default:
				return new AssetBundleLink(path, string.Format("icon_{0}", type.SafeToString().ToLowerInvariant()));
		}
	}

	public int GetColourKingdom()
	{
		int[] kingdomIds = GWGameState.Inst.EconomyModel.PetColorKingdomIds;
		// 3000 is returned both when the table is missing or empty and when no gem color indexes
		// into it.
		if (kingdomIds == null || kingdomIds.Length <= 0)
		{
			return 3000;
		}

		List<GemColor> gemList = ManaColors.GetGemColorList();
		// Gem color values serve as table indexes. The first in-range color wins, and out-of-range
		// colors are skipped.
		for (int i = 0; i < gemList.Count; i++)
		{
			int index = (int)gemList[i];
			if (index < 0 || index >= kingdomIds.Length)
			{
				continue;
			}

			return kingdomIds[index];
		}

		return 3000;
	}
}

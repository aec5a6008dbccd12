/*
 * Describes one reward as a type string, an amount and a data value, and answers questions about
 * it for display. The Type and Data pair is converted once into a typed container through
 * RewardTypeConverters and cached. GetRarity reads that container to produce a ranking value.
 * SupportsCardDisplay and GetNumberOfResourcePlayerAlreadyOwns switch on the raw Type string
 * instead. The ownership count reads the current player's data from the GWGameState singleton.
 */
using System.ComponentModel;

public class SimpleReward
{
	public string Type;
	
	public int Amount;
	
	[DefaultValue(0)]
	public int Data;
	
	[DefaultValue(false)]
	public bool New;

	[DefaultValue(0)]
	public int TreasureTroopId;

	/// <summary>
	/// Cache behind AsRewardTypeContainer. The flag below marks it as filled, so the conversion
	/// runs at most once per instance.
	/// </summary>
	private RewardTypeConverters.RewardTypeContainer _rewardTypeContainer;
	private bool _rewardTypeContainerInitted = false;

	public SimpleReward()
	{
	}

	/// <summary>
	/// Copies only the five public fields. The copy's cache starts unset, so it converts its own
	/// Type and Data on first use.
	/// </summary>
	public SimpleReward(SimpleReward other)
	{
		Type = other.Type;
		Data = other.Data;
		Amount = other.Amount;
		New = other.New;
        TreasureTroopId = other.TreasureTroopId;
	}

	/// <summary>
	/// JsonIgnore keeps this derived value out of Newtonsoft.Json output. The value is built on
	/// first read, so changing Type or Data afterwards does not refresh it.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public RewardTypeConverters.RewardTypeContainer AsRewardTypeContainer
	{
		get
		{
			if (!_rewardTypeContainerInitted)
			{
				_rewardTypeContainer = RewardTypeConverters.ConvertSimpleRewardToRewardType(Type, Data);
				_rewardTypeContainerInitted = true;
			}
			return _rewardTypeContainer;
		}
	}

	public bool SupportsCardDisplay()
	{
		return Type == "troop" || Type == "weapon" || Type == "summons" || Type == "pet";
	}

	/// <summary>
	/// Returns a ranking number in bands: 8 to 10 for glory, gold and souls; about 100 to 106 for
	/// items; 1000 and up for troops; 1100 and up for potions; 1500 and up for weapons; and 0 when
	/// nothing matches. The checks run in order, and the first match wins.
	/// </summary>
	public int GetRarity()
	{
		if (AsRewardTypeContainer.RewardType == RewardType.Troop)
		{
			var troop = GWGameState.Inst.WorldData.GetTroop(AsRewardTypeContainer.Id);
			if (troop != null)
			{
				return 1000 + troop.GetRarityIndex();
			}
			return 1000;
		}
		if (AsRewardTypeContainer.RewardType == RewardType.Weapon)
		{
			var weapon = GWGameState.Inst.WorldData.GetWeapon(AsRewardTypeContainer.Id);
			if (weapon != null)
			{
				return 1500 + weapon.GetRarityIndex();
			}
			return 1500;
		}
		// This check comes after troop and weapon but before every other type. Any other reward
		// whose TreasureTroopId reaches BASE_TROOP_ID therefore ranks 103, whatever its type.
		if (TreasureTroopId >= GWTroopData.BASE_TROOP_ID)
		{
			return 103;
		}
		if (AsRewardTypeContainer.RewardType == RewardType.Rune)
		{
            // Rune id bands: below 6 gives 100, 6 to 11 gives 101, 12 to 17 gives 102, 18 to 38
            // gives 103, and 39 or more gives 104. For example, Id 7 gives 101.
            if (AsRewardTypeContainer.Id < 6)
				return 100;
            if (AsRewardTypeContainer.Id < 12)
                return 101;
            if (AsRewardTypeContainer.Id < 18)
                return 102;
            if (AsRewardTypeContainer.Id < 39)
                return 103;
            return 104;
        }
		if (AsRewardTypeContainer.RewardType == RewardType.Orb)
		{
			var orb = (OrbType)AsRewardTypeContainer.Id;
			if (orb == OrbType.AscensionMajor || orb == OrbType.ClansMajor || orb == OrbType.ChaosMajor || orb == OrbType.GrowthMajor || orb == OrbType.WisdomMajor)
				return 102;
			if (orb == OrbType.Power)
				return 103;
			return 104;
		}
		if (AsRewardTypeContainer.RewardType == RewardType.Glory)
			return 10;
		if (AsRewardTypeContainer.RewardType == RewardType.Gold)
			return 9;
		if (AsRewardTypeContainer.RewardType == RewardType.Souls)
			return 8;
		if (AsRewardTypeContainer.RewardType == RewardType.Pet)
			return 102;
		if (AsRewardTypeContainer.RewardType == RewardType.PetFood)
			return 100;
		if (AsRewardTypeContainer.RewardType == RewardType.Ingots)
			return 100 + UnityEngine.Mathf.FloorToInt(AsRewardTypeContainer.Id);
		if (AsRewardTypeContainer.RewardType == RewardType.ChampionXP)
			return 100;
		if (AsRewardTypeContainer.RewardType == RewardType.ChaosShards)
			return 100;
		if (AsRewardTypeContainer.RewardType == RewardType.ForgeScroll)
			return 106;
		// Two scroll ids share each step. For example, Id 5 gives 100 + floor(2.5) = 102.
		if (AsRewardTypeContainer.RewardType == RewardType.LiveEventScroll)
			return 100 + UnityEngine.Mathf.FloorToInt(AsRewardTypeContainer.Id / 2f);
		if (AsRewardTypeContainer.RewardType == RewardType.LiveEventPotion)
			return 1100 + AsRewardTypeContainer.Id;
		return 0;
	}

	/// <summary>
	/// Returns -1 when there is no user data. Otherwise it returns the player's current holding for
	/// Type, indexed by Data. It returns 0 for an unmatched type or for an entry that is absent or
	/// out of range.
	/// </summary>
	public int GetNumberOfResourcePlayerAlreadyOwns()
	{
		var userData = GWGameState.Inst.UserData;
		if (userData == null)
			return -1;

		switch(Type)
		{
			case "soul":
				return userData.Souls;
			case "gem":
				return userData.Gems;
			case "glory":
				return userData.Glory;
			case "gold":
				return userData.Gold;
			case "diamond":
				return userData.Diamonds;
			case "shard":
				return userData.JewelShards;
			case "jewel":
				if (userData.Jewels.Length > Data)
				{
					return userData.Jewels[Data];
				}
				break;
			case "rune":
				if (userData.Runes.ContainsKey(Data))
				{
					return userData.Runes[Data];
				}
				break;
			case "troop":
				var troop = userData.GetTroopProgress(Data, false, string.Empty);
				if (troop != null)
				{
					return troop.Amount;
				}
				break;
			case "weapon":
				// A weapon is owned or not, so the count is 1 or 0.
				return userData.OwnsWeapon(Data) ? 1 : 0;
			case "orb":
				return userData.GetNumOrbs(Data);
			case "vaultkey":
				return userData.VaultKeys;
			case "key":
				if(userData.KeyTypes != null && Data >= 0 && Data < userData.KeyTypes.Length)
					return userData.KeyTypes[Data];
				break;
			case "treasuremap":
				return userData.TreasureMaps;
			case "pet":
				var pet = userData.GetPetProgress(Data);
				if (pet != null)
				{
					return pet.Amount;
				}
				break;
			case "petfood":
				if (userData.PetFood != null && userData.PetFood.Length > Data)
					return userData.PetFood[Data];
				break;
			case "ingot":
			case "ingots":
				if (userData.Ingots != null && userData.Ingots.Length > Data)
					return userData.Ingots[Data];
				break;
			case "championxp":
				// Looks up class progress by the class code derived from Data. A negative
				// ChampionXP falls through to 0.
				if (userData.GetClassProgress(GWUserData.GetClassCodeFromId(Data)) != null && userData.GetClassProgress(GWUserData.GetClassCodeFromId(Data)).ChampionXP >= 0)
					return userData.GetClassProgress(GWUserData.GetClassCodeFromId(Data)).ChampionXP;
				break;
			case "chaosshard":
				return userData.ChaosShards;
			case "gift":
				return userData.Gifts != null && userData.Gifts.ContainsKey(Data) ? userData.Gifts[Data] : 0;
            case "scroll":
                UnityEngine.Debug.Log("TODO: Get number of scrolls of type: " + Data);
                break;
            case "forgescroll":
                if (userData.ForgeScrolls != null && userData.ForgeScrolls.Length > Data) {
                    return userData.ForgeScrolls[Data];
                }
                break;
        }
		return 0;
	}
}

/// <summary>
/// Maps reward identifiers from several sources onto the RewardType enum: shop reward types, reward
/// type strings, shop cost types and unlock list types. The shop and string converters return a
/// RewardTypeContainer that pairs the type with an Id. Each starts from a (RewardType)(-1) marker,
/// which is returned unchanged when nothing matches, and copies the caller's data into Id unless a
/// case sets its own. The string converter's fallback searches the lazily built lower-case name
/// table RewardTypeStringArrayLower. The SimpleReward overload only unpacks its argument and hands
/// it to the string overload.
/// </summary>
public static class RewardTypeConverters
{
	/// <summary>
	/// Backing cache for RewardTypeStringArrayLower; it stays null until the property is first
	/// read.
	/// </summary>
	private static string[] _RewardTypeStringArrayLower = null;
	/// <summary>
	/// Lower-case enum names indexed by enum value: index i holds the name of (RewardType)i, for
	/// every value from 0 up to but not including RewardType.Count.
	/// </summary>
	public static string[] RewardTypeStringArrayLower
	{
		get
		{
			// Built on the first read only; later reads return the same array, so a change made to
			// it by one caller is seen by every other caller.
			if (_RewardTypeStringArrayLower == null)
			{
				_RewardTypeStringArrayLower = new string[(int)RewardType.Count];
				for (RewardType rewardType = 0; rewardType < RewardType.Count; rewardType++)
				{
					// Invariant lower-casing keeps the table independent of the current culture
					// and matches the ToLowerInvariant applied to the search string in the string
					// converter's fallback.
					_RewardTypeStringArrayLower[(int)rewardType] = rewardType.SafeToString().ToLowerInvariant();
				}
			}
			return _RewardTypeStringArrayLower;
		}
	}

	/// <summary>
	/// RewardType/Id pair returned by the converters; Id carries the caller's data unless a case
	/// overrides it, as the Keys cases and the chaos orb cases do.
	/// </summary>
	public struct RewardTypeContainer
	{
		public RewardType RewardType;
		public int Id;

		public RewardTypeContainer(RewardType type, int id = 0)
		{
			RewardType = type;
			Id = id;
		}
	}

	/// <summary>
	/// old system of converting types to rewardtype.
	/// </summary>
	/// <param name="type"> GWShopData.RewardTypes</param>
	/// <param name="data"></param>
	/// <returns>RewardTypeContainer RewardType/id pair</returns>
	public static RewardTypeContainer ConvertRewardTypesToRewardType(GWShopData.RewardTypes type, int data = 0)
	{
		// The -1 marker lies outside the 0 to Count-1 range that the name table covers, so callers
		// can tell that a type was not mapped; data goes into Id unless a case below replaces it.
		RewardTypeContainer conversion = new RewardTypeContainer((RewardType)(-1), data);
		// the idea is to eventually not need this method.  because we want all the reward types to be consistently named.
		switch (type)
		{
			case GWShopData.RewardTypes.Gems:
				conversion.RewardType = RewardType.Gems;
				break;
			case GWShopData.RewardTypes.Gold:
				conversion.RewardType = RewardType.Gold;
				break;
			case GWShopData.RewardTypes.Glory:
				conversion.RewardType = RewardType.Glory;
				break;
			case GWShopData.RewardTypes.Souls:
				conversion.RewardType = RewardType.Souls;
				break;
			case GWShopData.RewardTypes.TreasureMaps:
				conversion.RewardType = RewardType.TreasureMaps;
				break;
			case GWShopData.RewardTypes.GuildSeals:
				conversion.RewardType = RewardType.GuildSeals;
				break;
			case GWShopData.RewardTypes.Orbs:
				conversion.RewardType = RewardType.Orb;
				break;
			case GWShopData.RewardTypes.LiveEventEnergy:
				conversion.RewardType = RewardType.LiveEventEnergy;
				break;
			case GWShopData.RewardTypes.VaultKeys:
				conversion.RewardType = RewardType.VaultKeys;
				break;
			case GWShopData.RewardTypes.PetFood:
				conversion.RewardType = RewardType.PetFood;
				break;
			case GWShopData.RewardTypes.Ingots:
				conversion.RewardType = RewardType.Ingots;
				break;
			case GWShopData.RewardTypes.ChaosShards:
				conversion.RewardType = RewardType.ChaosShards;
				break;
			case GWShopData.RewardTypes.TraitStones:
				conversion.RewardType = RewardType.Rune;
				break;
			case GWShopData.RewardTypes.Diamonds:
				conversion.RewardType = RewardType.JewelDiamond;
				break;
			case GWShopData.RewardTypes.Shards:
				conversion.RewardType = RewardType.JewelShard;
				break;
			case GWShopData.RewardTypes.Jewels:
				conversion.RewardType = RewardType.Jewel;
				break;
			case GWShopData.RewardTypes.Weapon:
				conversion.RewardType = RewardType.Weapon;
				break;
			case GWShopData.RewardTypes.Troop:
				conversion.RewardType = RewardType.Troop;
				break;
			case GWShopData.RewardTypes.Pet:
				conversion.RewardType = RewardType.Pet;
				break;
			case GWShopData.RewardTypes.ChampionXP:
				conversion.RewardType = RewardType.ChampionXP;
				break;
			case GWShopData.RewardTypes.ChampionLevelUp:
				conversion.RewardType = RewardType.ChampionLevelUp;
				break;
			case GWShopData.RewardTypes.ChampionTraitsUnlocked:
				conversion.RewardType = RewardType.ChampionTraitsUnlocked;
				break;
			case GWShopData.RewardTypes.DelveChestUpgrade:
				conversion.RewardType = RewardType.DelveChestUpgrade;
				break;
			case GWShopData.RewardTypes.DelveAttempts:
				conversion.RewardType = RewardType.DelveAttempts;
				break;
			// All six key kinds collapse into RewardType.Keys and differ only by Id, 0 through 5,
			// which replaces the data passed in.
			case GWShopData.RewardTypes.GoldKeys:
				conversion.RewardType = RewardType.Keys;
				conversion.Id = 0;
				break;
			case GWShopData.RewardTypes.GloryKeys:
				conversion.RewardType = RewardType.Keys;
				conversion.Id = 1;
				break;
			case GWShopData.RewardTypes.GemKeys:
				conversion.RewardType = RewardType.Keys;
				conversion.Id = 2;
				break;
			case GWShopData.RewardTypes.EventKeys:
				conversion.RewardType = RewardType.Keys;
				conversion.Id = 3;
				break;
			case GWShopData.RewardTypes.VIPKeys:
				conversion.RewardType = RewardType.Keys;
				conversion.Id = 4;
				break;
			case GWShopData.RewardTypes.GuildKeys:
				conversion.RewardType = RewardType.Keys;
				conversion.Id = 5;
				break;
			// Uses its own RewardType but the same fixed Id 5 as GuildKeys.
			case GWShopData.RewardTypes.GuildKeysForAll:
				conversion.RewardType = RewardType.GuildKeysForAll;
				conversion.Id = 5;
				break;
			case GWShopData.RewardTypes.Race:
				conversion.RewardType = RewardType.Avatar; // this isn't really correct, but now is the only place that this is being used.
				break;
			case GWShopData.RewardTypes.Skin:
				conversion.RewardType = RewardType.Skin;
				break;
			// PathToGlory1, PathToGlory2, Bundle and Subscription all end up as
			// RewardType.Subscription, so the result no longer tells them apart.
			case GWShopData.RewardTypes.PathToGlory1:
			case GWShopData.RewardTypes.PathToGlory2:
				conversion.RewardType = RewardType.Subscription;
				break;
			case GWShopData.RewardTypes.GrowthPack:
				conversion.RewardType = RewardType.GrowthPack;
				break;
			case GWShopData.RewardTypes.Bundle:
				conversion.RewardType = RewardType.Subscription; // currently only the PtG bundled is supported
				break;
			case GWShopData.RewardTypes.Subscription:
				conversion.RewardType = RewardType.Subscription;
				break;
			case GWShopData.RewardTypes.LiveEventPoolTroop:
				conversion.RewardType = RewardType.LiveEventPoolTroop;
				break;
			case GWShopData.RewardTypes.LiveEventTroop:
				conversion.RewardType = RewardType.LiveEventTroop;
				break;
			case GWShopData.RewardTypes.RandomTroop:
				conversion.RewardType = RewardType.RandomTroop;
				break;
			case GWShopData.RewardTypes.ChatPortrait:
				conversion.RewardType = RewardType.ChatPortrait;
				break;
			case GWShopData.RewardTypes.ChatTitle:
				conversion.RewardType = RewardType.ChatTitle;
				break;
			case GWShopData.RewardTypes.ChatEmoji:
				conversion.RewardType = RewardType.ChatEmoji;
				break;
			case GWShopData.RewardTypes.ChatSticker:
				conversion.RewardType = RewardType.ChatSticker;
				break;
			default:
				// Any other shop type is matched by exact, case-sensitive enum name through
				// Enum.Parse; when no name matches, the exception is swallowed and the -1 marker
				// is returned with data still in Id.
				try
				{
					conversion.RewardType = (RewardType)System.Enum.Parse(typeof(RewardType), type.SafeToString());
				}
				catch
				{
				}
				break;
		}

		return conversion;
	}

	/// <summary>
	/// A null reward becomes an empty string with data 0, which reaches the string fallback,
	/// matches no name and yields RewardType -1 with Id 0.
	/// </summary>
	public static RewardTypeContainer ConvertSimpleRewardToRewardType(SimpleReward simpleReward)
	{
		string rewardString = string.Empty;
		int data = 0;
		if (simpleReward != null)
		{
			rewardString = simpleReward.Type;
			data = simpleReward.Data;
		}

		return ConvertSimpleRewardToRewardType(rewardString, data);
	}

	/// <summary>
	/// Cases are matched exactly and case-sensitively; for example "gem" hits its case, but "Gem"
	/// misses every case and reaches the substring fallback as "gem".
	/// </summary>
	public static RewardTypeContainer ConvertSimpleRewardToRewardType(string type, int data)
	{
		RewardTypeContainer conversion = new RewardTypeContainer((RewardType)(-1), data);
		switch (type)
		{
			case "challenge":
				conversion.RewardType = RewardType.NewChallenges;
				break;
			case "championLevelUp":
				conversion.RewardType = RewardType.ChampionLevelUp;
				break;
			case "championTraitUnlocked":
				conversion.RewardType = RewardType.ChampionTraitsUnlocked;
				break;
			case "championXp":
				conversion.RewardType = RewardType.ChampionXP;
				break;
			// Both chaos orb strings become Orb with fixed Ids 8 and 9, and the data passed in is
			// discarded.
			case "chaosOrb":
				conversion.RewardType = RewardType.Orb;
				conversion.Id = 8;
				break;
			case "chaosOrbMajor":
				conversion.RewardType = RewardType.Orb;
				conversion.Id = 9;
				break;
			case "chaosShard":
				conversion.RewardType = RewardType.ChaosShards;
				break;
			case "chatEmoji":
				conversion.RewardType = RewardType.ChatEmoji;
				break;
			case "chatPortrait":
				conversion.RewardType = RewardType.ChatPortrait;
				break;
			case "chatSticker":
				conversion.RewardType = RewardType.ChatSticker;
				break;
			case "chatTitle":
				conversion.RewardType = RewardType.ChatTitle;
				break;
			case "classUnlock":
				conversion.RewardType = RewardType.HeroClass;
				break;
			case "delveAttempts":
				conversion.RewardType = RewardType.DelveAttempts;
				break;
			case "delveChestUpgrade":
				conversion.RewardType = RewardType.DelveChestUpgrade;
				break;
			case "diamond":
				conversion.RewardType = RewardType.JewelDiamond;
				break;
			case "eventPoint":
				conversion.RewardType = RewardType.EventPoints;
				break;
			case "exp":
				conversion.RewardType = RewardType.XP;
				break;
			case "gem":
				conversion.RewardType = RewardType.Gems;
				break;
			case "glory":
				conversion.RewardType = RewardType.Glory;
				break;
			case "gold":
				conversion.RewardType = RewardType.Gold;
				break;
			// goldIncome and income are two spellings that both map to Income.
			case "goldIncome":
				conversion.RewardType = RewardType.Income;
				break;
			case "growthPack":
				conversion.RewardType = RewardType.GrowthPack;
				break;
			case "guildWarsScore":
				conversion.RewardType = RewardType.GuildWarsPoints;
				break;
			case "income":
				conversion.RewardType = RewardType.Income;
				break;
			case "ingot":
				conversion.RewardType = RewardType.Ingots;
				break;
			case "jewel":
				conversion.RewardType = RewardType.Jewel;
				break;
			// Here the key kind stays in Id as the caller's data, whereas the shop converter fixes
			// Id per key kind.
			case "key":
				conversion.RewardType = RewardType.Keys;
				break;
			case "liveEventEnergy":
				conversion.RewardType = RewardType.LiveEventEnergy;
				break;
			case "liveEventPool":
				conversion.RewardType = RewardType.LiveEventPoolTroop;
				break;
			case "liveEventScore":
				conversion.RewardType = RewardType.LiveEventPoints;
				break;
			case "liveEventTroop":
				conversion.RewardType = RewardType.LiveEventTroop;
				break;
			case "miniGame":
				conversion.RewardType = RewardType.Minigame;
				break;
			case "pet":
				conversion.RewardType = RewardType.Pet;
				break;
			case "orb":
				conversion.RewardType = RewardType.Orb;
				break;
			case "petFood":
				conversion.RewardType = RewardType.PetFood;
				break;
			case "pvpRank":
				conversion.RewardType = RewardType.PvPRankChange;
				break;
			case "pvpScore":
				conversion.RewardType = RewardType.PVPPoints;
				break;
			// Matches the shop converter, which also maps its Race type to Avatar.
			case "race":
				conversion.RewardType = RewardType.Avatar;
				break;
			case "randomTroop":
				conversion.RewardType = RewardType.RandomTroop;
				break;
			case "rune":
				conversion.RewardType = RewardType.Rune;
				break;
			// Five seal variants collapse into GuildSeals, with data kept in Id.
			case "seal":
			case "sealClaimed":
			case "sealMailed":
			case "sealPurchased":
			case "sealSupport":
				conversion.RewardType = RewardType.GuildSeals;
				break;
			case "shard":
				conversion.RewardType = RewardType.JewelShard;
				break;
			case "skin":
				conversion.RewardType = RewardType.Skin;
				break;
			case "soul":
				conversion.RewardType = RewardType.Souls;
				break;
			case "subscription":
				conversion.RewardType = RewardType.Subscription;
				break;
			case "subscriptionGem":
				conversion.RewardType = RewardType.SubscriptionGem;
				break;
			case "subscriptionGold":
				conversion.RewardType = RewardType.SubscriptionGold;
				break;
			case "subscriptionPathToGlory":
				conversion.RewardType = RewardType.SubscriptionPathToGlory;
				break;
			case "subscriptionRingOfWonder":
				conversion.RewardType = RewardType.SubscriptionRingOfWonder;
				break;
			case "subscriptionSoul":
				conversion.RewardType = RewardType.SubscriptionSoul;
				break;
			case "subscriptionTreasureMap":
				conversion.RewardType = RewardType.SubscriptionTreasureMap;
				break;
			case "summons":
				conversion.RewardType = RewardType.SummonStone;
				break;
			case "treasureMap":
				conversion.RewardType = RewardType.TreasureMaps;
				break;
			case "teamSlot":
				conversion.RewardType = RewardType.TeamSlot;
				break;
			case "troop":
				conversion.RewardType = RewardType.Troop;
				break;
			case "trophy":
				conversion.RewardType = RewardType.Trophies;
				break;
			case "vaultKey":
				conversion.RewardType = RewardType.VaultKeys;
				break;
			case "vipPoint":
				conversion.RewardType = RewardType.VIPPoints;
				break;
			case "weapon":
				conversion.RewardType = RewardType.Weapon;
				break;
			case "xpBonus":
				conversion.RewardType = RewardType.XPBonus;
				break;
			// Fallback: the first enum name that contains the lower-cased type wins. An empty
			// string matches nothing and keeps the -1 marker; a short or common
			// string can also match an unrelated name, so order in the enum matters. A null type
			// throws here.
			default:

				// Reading the property here builds the name table the first time any fallback
				// runs.
				string typeLower = type.ToLowerInvariant();
				for (int i = 0; i < RewardTypeStringArrayLower.Length; i++)
				{
					if (typeLower.Length > 0 && RewardTypeStringArrayLower[i].Contains(typeLower))
					{
						conversion.RewardType = (RewardType)i;
						break;
					}
				}
				break;
		}

		return conversion;
	}

	/// <summary>
	/// Extension method that knows only Gems and Glory; any other cost type returns
	/// RewardType.Count, which is a different no-match marker from the -1 used by the container
	/// converters, so callers must compare against Count.
	/// </summary>
	public static RewardType ConvertCostTypeToRewardType(this GWShopData.CostTypes costType)
	{
		switch (costType)
		{
			case GWShopData.CostTypes.Gems:
				return RewardType.Gems;
			case GWShopData.CostTypes.Glory:
				return RewardType.Glory;
			default:
				return RewardType.Count;
		}
	}

	/// <summary>
	/// The Gold starting value is overwritten on every path, so it is never returned by itself;
	/// list types outside the four special cases go through ToRewardType on their name.
	/// </summary>
	public static RewardType ConvertListTypeToRewardType(UnlocksListEntry.ListTypes listType)
	{
		RewardType rewardType = RewardType.Gold;

		switch (listType)
		{
			case UnlocksListEntry.ListTypes.Race:
				rewardType = RewardType.Avatar;
				break;
			case UnlocksListEntry.ListTypes.VIP:
				rewardType = RewardType.VIPPoints;
				break;
			case UnlocksListEntry.ListTypes.Subscription:
				rewardType = RewardType.Subscription;
				break;
			case UnlocksListEntry.ListTypes.VaultKeys:
				rewardType = RewardType.VaultKeys;
				break;
			default:
				rewardType = listType.SafeToString().ToRewardType();
				break;
		}

		return rewardType;
	}
}

/*
 * Reward accumulates a player's gains per category through Add methods that increment public
 * counters, which Newtonsoft.Json serializes apart from the two JsonIgnore guild properties.
 * GetSmallRewards turns positive gem, soul, key and map counts into SmallReward items, and each
 * item looks up its localization key and icon sprite name from static arrays indexed by its enum
 * value. HasRewards tells whether any of a chosen set of counters is nonzero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class SmallReward
{
	public SmallReward(int amount, SmallRewardType rewardType)
	{
		Amount = amount;
		RewardType = rewardType;
	}

	public int Amount { get; set; }

	public enum SmallRewardType
	{
		Gems,
		Keys,
		Souls,
		TreasureMaps,
	}

	public SmallRewardType RewardType { get; set; }

	/// <summary>
	/// Returns the localization key, and a single soul gets the singular key: Souls with Amount 1
	/// gives "[SOUL]", while Amount 2 gives "[SOULS]".
	/// </summary>
	public string LocID
	{
		get
		{
			if (RewardType == SmallRewardType.Souls &&
				Amount == 1)
			{
				return "[SOUL]";
			}

			// The enum value is used as the array index, so LocStrings and IconStrings must keep
			// the enum's order: Keys is 1, which gives "[KEYS]" and "Key".
			return LocStrings[(int)RewardType];
		}
	}

	public string IconSpriteName { get { return IconStrings[(int)RewardType]; } }
	public static string[] IconStrings = {"crystal_gained_icon", "Key", "Soul", "treasure_map"};

	public static string[] LocStrings = {"[GEMS]", "[KEYS]", "[SOULS]", "[TREASURE_MAP]"};
}

public class Reward
{
	public int Glory;
	public int Gold;
	public int Gems;
	public int Souls;
	public int Keys;
	public int TreasureMaps;
	public int Kills;
	public int FourOfAKinds;
	public int FiveOfAKinds;
	public int Trophies;
	public int Runes;
	public int Tokens;
	public int EventPoints;
	public int GuildWarsScore;
	public int LiveEventScore;

	[JsonIgnore]
	public bool GuildReward { get; private set; }
	[JsonIgnore]
	public int GuildTokens { get; private set; }

	public LootTable.RewardData FactionRenown;

	public Reward()
	{
		Glory = 0;
		Gold = 0;
		Gems = 0;
		Souls = 0;
		Keys = 0;
		TreasureMaps = 0;
		Kills = 0;
		FourOfAKinds = 0;
		FiveOfAKinds = 0;
		GuildReward = false;
		GuildTokens = 0;
		EventPoints = 0;
		LiveEventScore = 0;
	}

	public Reward(int glory) : this()
	{
		Glory = glory;
	}

	public void AddGlory(int amount)
	{
		Glory += amount;
	}

	public void AddGold(int amount)
	{
		Gold += amount;
	}

	public void AddGems(int amount)
	{
		Gems += amount;
	}

	public void AddSouls(int amount)
	{
		Souls += amount;
	}

	public void AddKeys(int amount)
	{
		Keys += amount;
	}

	public void AddMaps(int amount)
	{
		TreasureMaps += amount;
	}

	public void AddTroopsKilled(int amount)
	{
		Kills += amount;
	}

	public void AddFourOfAKinds(int amount)
	{
		FourOfAKinds += amount;
	}

	public void AddFiveOfAKinds(int amount)
	{
		FiveOfAKinds += amount;
	}

	public void SetGuildReward()
	{
		GuildReward = true;
	}

	public void AddGuildTokens(int amount)
	{
		GuildTokens += amount;
	}

	public void AddEventPoints(int amount)
	{
		EventPoints += amount;
	}

	/// <summary>
	/// Builds items in the fixed order gems, souls, keys, maps and skips zero or negative counts,
	/// so Gems 0 with Souls 3 yields a single Souls item of 3.
	/// </summary>
	public List<SmallReward> GetSmallRewards()
	{
		List<SmallReward> returnList = new List<SmallReward>();
		if(Gems > 0)
		{
			returnList.Add(new SmallReward(Gems, SmallReward.SmallRewardType.Gems));
		}
		if (Souls > 0)
		{
			returnList.Add(new SmallReward(Souls, SmallReward.SmallRewardType.Souls));
		}
		if (Keys > 0)
		{
			returnList.Add(new SmallReward(Keys, SmallReward.SmallRewardType.Keys));
		}
		if (TreasureMaps > 0)
		{
			returnList.Add(new SmallReward(TreasureMaps, SmallReward.SmallRewardType.TreasureMaps));
		}
		return returnList;
	}

	/// <summary>
	/// Tests for nonzero, so negative counts also count as rewards; Kills, four and five of a
	/// kinds, Trophies, Runes, Tokens, GuildWarsScore and FactionRenown do not affect the result.
	/// </summary>
	public bool HasRewards()
	{
		if (Glory != 0)
		{
			return true;
		}
		if (Gold != 0)
		{
			return true;
		}
		if (Gems != 0)
		{
			return true;
		}
		if (Souls != 0)
		{
			return true;
		}
		if (Keys != 0)
		{
			return true;
		}
		if (TreasureMaps != 0)
		{
			return true;
		}
		if (GuildReward)
		{
			return true;
		}
		if (GuildTokens != 0)
		{
			return true;
		}
		if (EventPoints != 0)
		{
			return true;
		}
		if (LiveEventScore != 0)
		{
			return true;
		}
		return false;
	}
}

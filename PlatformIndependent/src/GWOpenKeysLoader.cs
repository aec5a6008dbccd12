/*
 * Sends "open_key" requests with a key type, count and faction, then applies the returned hero
 * data and queues any unlock data in GWGameState. DoRequest waits out any load in progress and
 * sets KeyType, KeyCount and FactionId before Load, so SetupRequestData sends the values for this
 * call. The static dump helpers group reward or unlock entries by an id string and sum amounts per
 * group. They then log the groups sorted by rarity with a grand total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Port;
using UnityEngine;

public class GWOpenKeysLoader : GWParseLoader<GWOpenKeysLoader.Data>
{
	public static void DumpSimpleRewards(SimpleReward[] rewards)
	{
		if (rewards == null)
		{
			return;
		}
		Dictionary<string, GWOpenKeysLoader.DumpData> groups = new Dictionary<string, GWOpenKeysLoader.DumpData>();
		foreach (SimpleReward simpleReward in rewards)
		{
			// A reward of type X with Id 7 gives the key "X : 7", and its Tag is the text before
			// the first colon, "X " with a trailing space.
			string key = simpleReward.AsRewardTypeContainer.RewardType.ToString() + " : " + simpleReward.AsRewardTypeContainer.Id;
			if (!groups.ContainsKey(key))
			{
				groups.Add(key, new GWOpenKeysLoader.DumpData
				{
					Amount = 0,
					Id = simpleReward.AsRewardTypeContainer.Id,
					Description = key,
					Rarity = simpleReward.GetRarity(),
					Tag = key.Substring(0, (key.IndexOf(":") != -1) ? key.IndexOf(":") : key.Length)
				});
			}
			// Amounts of matching entries add up. For example, two entries of 5 and 3 under one
			// key log as 8.
			groups[key].Amount += simpleReward.Amount;
		}
		GWOpenKeysLoader.LogRewardDump(groups);
	}

	public static void DumpUnlockData(UnlockData[] unlockData)
	{
		if (unlockData == null)
		{
			return;
		}
		Dictionary<string, GWOpenKeysLoader.DumpData> groups = new Dictionary<string, GWOpenKeysLoader.DumpData>();
		foreach (UnlockData unlockEntry in unlockData)
		{
			string idString = unlockEntry.GetIdString();
			if (!groups.ContainsKey(idString))
			{
				groups.Add(idString, new GWOpenKeysLoader.DumpData
				{
					Amount = 0,
					Id = unlockEntry.GetId(),
					Description = unlockEntry.GetDescription(),
					Rarity = unlockEntry.GetRarity(),
					Tag = idString.Substring(0, (idString.IndexOf(":") != -1) ? idString.IndexOf(":") : idString.Length)
				});
			}
			groups[idString].Amount += unlockEntry.GetAmount();
		}
		GWOpenKeysLoader.LogRewardDump(groups);
	}

	private static void LogRewardDump(Dictionary<string, GWOpenKeysLoader.DumpData> booty)
	{
		string log = "----- Unlock Data -----\n";
		List<GWOpenKeysLoader.DumpData> entries = booty.Values.ToList<GWOpenKeysLoader.DumpData>();
		// Orders by rarity, highest first, and breaks ties by description in ascending order.
		entries.Sort(delegate(GWOpenKeysLoader.DumpData a, GWOpenKeysLoader.DumpData b)
		{
			int comparison = a.Rarity.CompareTo(b.Rarity);
			if (comparison != 0)
			{
				return -comparison;
			}
			return a.Description.CompareTo(b.Description);
		});
		int count = 0;
		foreach (GWOpenKeysLoader.DumpData dumpData in entries)
		{
			log += string.Format("{0}: {1}\n", dumpData.Description, dumpData.Amount);
			// The logged count is the sum of amounts across all groups, not the number of groups.
			count += dumpData.Amount;
		}
		Debug.Log(log + "----- Count: " + count + " -----\n");
	}

	public static GWOpenKeysLoader Inst
	{
		get
		{
			return (GWOpenKeysLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWOpenKeysLoader);
		}
	}

	public override string FunctionName
	{
		get
		{
			return "open_key";
		}
	}

	/// <summary>
	/// factionId defaults to -1, and that value is sent as is.
	/// </summary>
	public static Coroutine DoRequest(int keyType, int keyCount, int factionId = -1)
	{
		GWOpenKeysLoader loader = GWOpenKeysLoader.Inst;
		return loader.StartCoroutine(loader.DoRequestAsync(keyType, keyCount, factionId));
	}

	private IEnumerator DoRequestAsync(int keyType, int keyCount, int factionId)
	{
		while (Loading)
		{
			yield return null;
		}
		this.KeyType = keyType;
		this.KeyCount = keyCount;
		this.FactionId = factionId;
		yield return this.Load();
		yield break;
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Type", this.KeyType);
		pData.Set("Amount", this.KeyCount);
		pData.Set("FactionId", this.FactionId);
	}

	protected override IEnumerator OnLoadFinished(GWOpenKeysLoader.Data loadResult)
	{
		// A missing result leaves hero data and unlocks unchanged.
		if (loadResult.result == null)
		{
			yield break;
		}
		if (loadResult.result.NewHeroData != null)
		{
			// Hero data and unlock data are applied independently, so a reply may carry either
			// one.
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
		if (loadResult.result.UnlockData != null)
		{
			GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
		}
		yield break;
	}

	public int KeyType;

	public int KeyCount;

	public int FactionId;

	private class DumpData
	{
		public int Amount;

		public int Id;

		public string Tag;

		public string Description;

		public int Rarity;
	}

	public class Data
	{
		public string error;

		public GWOpenKeysLoader.Result result;
	}

	public class Result
	{
		public GWOpenKeysLoader.EventData EventData;

		public object NewHeroData;

		public UnlockData[] UnlockData;

		public SimpleReward[] SimpleRewardArray;
	}

	public class EventData
	{
		public int GemsSpent;

		public int GlorySpent;

		public int GoldSpent;

		public int KeysSpent;
	}
}

// Stand-in for the game's server: the chests (open_key), paid with the hero's keys or the chest's currency (the week's glory for Glory), giving troops drawn by the chests' rarity weights.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Opens Amount chests of the key type Type. The hero's keys pay when there are enough of
		/// them; otherwise the chest's currency pays for all of them (gems with the economy's
		/// discount for 10 and 50), as ChestsMenu prices them. Each chest gives one troop of the
		/// chest's troops: a rarity drawn by the chest's weights, then one of its troops of that rarity.
		/// A faction's chaos portal (FactionId) is its own chest, paid with chaos shards.
		/// </summary>
		private JToken OpenKey(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);

			int keyType = call.GetInt("Type", -1);
			int amount = call.GetInt("Amount");
			int factionId = call.GetInt("FactionId", -1);
			JObject chest = Data.ChestsJson["ChestInfo"][(factionId >= 0 ? factionId : keyType).ToString()] as JObject;
			if (chest == null || amount < 1)
				throw FunctionError.Recoverable("There is no such chest to open.");

			JArray keyTypes = (JArray)call.Record.Hero["KeyTypes"].DeepClone();
			int keys = keyTypes.Count > keyType ? (int)keyTypes[keyType] : 0;
			int keysSpent = 0, goldSpent = 0, gemsSpent = 0;
			if (keys >= amount)
			{
				keysSpent = amount;
				keyTypes[keyType] = keys - amount;
				call.Changes.Set("KeyTypes", keyTypes);
			}
			else
			{
				string currency = (string)chest["Type"];
				int cost = (int)chest["Cost"] * amount;
				if (currency == "Gems")
				{
					int discount = amount >= 50 ? Data.Economy.Chest50_Discount : amount >= 10 ? Data.Economy.Chest10_Discount : 0;
					cost = (int)Math.Round(cost * (100 - discount) / 100f + 0.01f);
				}
				string field = currency == "Gold" || currency == "Gems" || currency == "ChaosShards" || currency == "Seals" ? currency : null;
				int owned = currency == "Glory" ? (int?)call.Changes.Hero["WeeklyTokens"]?["Amount"] ?? 0 : field != null ? call.Changes.GetInt(field) : -1;
				if (owned < cost)
					throw FunctionError.Recoverable("Not enough keys or " + currency + " to open the chests.");
				if (currency == "Glory")
					call.Changes.SetEntry("WeeklyTokens", "Amount", owned - cost);
				else
					call.Changes.Add(field, -cost);
				if (field == "Gold")
					goldSpent = cost;
				else if (field == "Gems")
					gemsSpent = cost;
			}

			JArray rewards = new JArray(), unlocks = new JArray();
			for (int i = 0; i < amount; i++)
			{
				int troopId = DrawTroop(chest, (JArray)Data.ChestsJson["TroopWeights"][keyType.ToString()]);
				JObject owned = call.Record.Hero["Troops"]?[troopId.ToString()] as JObject;
				JObject entry = owned != null
					? (JObject)owned.DeepClone()
					: new JObject(new JProperty("TroopId", troopId), new JProperty("Level", 1), new JProperty("Amount", 0));
				entry["Amount"] = (int)entry["Amount"] + 1;
				call.Changes.SetEntry("Troops", troopId.ToString(), entry);
				rewards.Add(new JObject(
					new JProperty("Type", "troop"),
					new JProperty("Data", troopId),
					new JProperty("Amount", 1),
					new JProperty("New", owned == null)));
			}
			if (chest["ChaosOrbs"] is JArray orbs)
				GiveChaosOrbs(call, orbs, amount, rewards, unlocks);
			call.Log("  opened " + amount + " chests of key type " + keyType + ": " + rewards.ToString(Newtonsoft.Json.Formatting.None));

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("SimpleRewardArray", rewards),
				new JProperty("UnlockData", unlocks),
				new JProperty("EventData", new JObject(
					new JProperty("KeysSpent", keysSpent),
					new JProperty("GoldSpent", goldSpent),
					new JProperty("GemsSpent", gemsSpent),
					new JProperty("GlorySpent", 0))));
		}

		/// <summary>
		/// A troop of the chest: its rarity drawn by the weights (index = rarity index), among the
		/// rarities the chest holds, then one of the chest's troops of that rarity.
		/// </summary>
		private int DrawTroop(JObject chest, JArray weights)
		{
			Dictionary<int, List<int>> byRarity = new Dictionary<int, List<int>>();
			foreach (int troopId in chest["DisplayTroopIds"].ToObject<int[]>())
			{
				int rarity = Hero.GetRarityIndex(Data.World.GetTroop(troopId).TroopRarity);
				if (!byRarity.ContainsKey(rarity))
					byRarity[rarity] = new List<int>();
				byRarity[rarity].Add(troopId);
			}

			int total = 0;
			foreach (int rarity in byRarity.Keys)
				total += WeightOf(weights, rarity);
			int draw = Random.Shared.Next(Math.Max(total, 1));
			foreach (KeyValuePair<int, List<int>> troops in byRarity)
			{
				draw -= WeightOf(weights, troops.Key);
				if (draw < 0 || total == 0)
					return troops.Value[Random.Shared.Next(troops.Value.Count)];
			}
			throw FunctionError.Recoverable("The chest holds no troops.");
		}

		private static int WeightOf(JArray weights, int rarity)
		{
			return weights != null && rarity < weights.Count ? (int)weights[rarity] : 0;
		}
	}
}

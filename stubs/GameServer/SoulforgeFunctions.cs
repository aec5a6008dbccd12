// Stand-in for the game's server: the soulforge (its levels and recipes from Soulforge.json), answered from the user's record.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The hero's count of a reward's kind (SimpleReward's types: "soul", "gem", "gold", "troop" ...),
		/// and where it is kept.
		/// </summary>
		private static int OwnedOf(JObject hero, JObject reward)
		{
			string type = (string)reward["Type"];
			string key = ((int?)reward["Data"] ?? 0).ToString();
			switch (type)
			{
				case "troop":
					JToken troop = hero["Troops"]?[key];
					return troop == null ? 0 : ((int?)troop["Amount"] ?? 0);
				case "rune":
				case "orb":
					return (int?)hero[type == "rune" ? "Runes" : "Orbs"]?[key] ?? 0;
				case "jewel":
					return (int?)hero["Jewels"]?[int.Parse(key)] ?? 0;
				default:
					string field = ScalarRewardField(type);
					return field == null ? 0 : ((int?)hero[field] ?? 0);
			}
		}

		private static string ScalarRewardField(string type)
		{
			switch (type)
			{
				case "soul": return "Souls";
				case "gem": return "Gems";
				case "gold": return "Gold";
				case "glory": return "Glory";
				case "diamond": return "Diamonds";
				case "shard": return "JewelShards";
				default: return null;
			}
		}

		/// <summary>Adds (or with a negative amount takes) a reward's kind to the hero.</summary>
		private static void AddReward(HeroChanges changes, JObject reward, int amount)
		{
			string type = (string)reward["Type"];
			int data = (int?)reward["Data"] ?? 0;
			int owned = OwnedOf(changes.Hero, reward);
			switch (type)
			{
				case "troop":
					JObject troop = (changes.Hero["Troops"]?[data.ToString()] as JObject) ?? new JObject(new JProperty("TroopId", data), new JProperty("Level", 1));
					troop["Amount"] = owned + amount;
					changes.SetEntry("Troops", data.ToString(), troop);
					break;
				case "rune":
				case "orb":
					changes.SetEntry(type == "rune" ? "Runes" : "Orbs", data.ToString(), owned + amount);
					break;
				case "jewel":
					JArray jewels = (JArray)changes.Hero["Jewels"].DeepClone();
					jewels[data] = owned + amount;
					changes.Set("Jewels", jewels);
					break;
				default:
					string field = ScalarRewardField(type);
					if (field == null)
						throw FunctionError.Recoverable("This server does not offer " + type + ".");
					changes.Add(field, amount);
					break;
			}
		}

		/// <summary>
		/// How many times the hero can forge a recipe now: what its sources pay for, up to the recipe's
		/// ForgeLimit where the data gives one.
		/// </summary>
		private static int ForgeLimit(JObject hero, JToken recipe)
		{
			int limit = (int?)recipe["ForgeLimit"] ?? int.MaxValue;
			foreach (JObject source in recipe["Source"])
				limit = Math.Min(limit, OwnedOf(hero, source) / Math.Max(1, (int)source["Amount"]));
			return limit;
		}

		/// <summary>
		/// The soulforge as the hero sees it at its level: a new token, the cost of the next level (none
		/// at the last), every level's cost and recipes (each with how many times the hero can forge it),
		/// and the recipes up to the next level.
		/// </summary>
		private JObject SoulforgeInfo(FunctionCall call)
		{
			JArray levels = (JArray)Data.SoulforgeJson["Levels"];
			int level = call.Changes.GetInt("SoulforgeLevel");
			JArray levelArray = new JArray();
			foreach (JToken entry in levels)
			{
				levelArray.Add(new JObject(
					new JProperty("pUpgradeCost", entry["UpgradeCost"].DeepClone()),
					new JProperty("sRecipeDescriptionArray", entry["Descriptions"].DeepClone())));
			}
			JArray recipes = new JArray();
			foreach (JToken recipe in Data.SoulforgeJson["Recipes"])
			{
				if ((int)recipe["Level"] <= level + 1)
				{
					JObject offered = (JObject)recipe.DeepClone();
					offered["ForgeLimit"] = ForgeLimit(call.Changes.Hero, recipe);
					recipes.Add(offered);
				}
			}
			call.Record.SoulforgeToken = NewToken();
			return new JObject(
				new JProperty("sSoulforgeToken", call.Record.SoulforgeToken),
				new JProperty("pUpgradeCost", level < levels.Count ? levels[level]["UpgradeCost"].DeepClone() : null),
				new JProperty("pLevelArray", levelArray),
				new JProperty("pRecipeArray", recipes),
				new JProperty("pSummonTroopArray", new JArray()));
		}

		private JToken SoulforgeGetInfo(FunctionCall call)
		{
			Authenticate(call);
			return SoulforgeInfo(call);
		}

		/// <summary>A forge or an upgrade must bring the token of the soulforge's last answer.</summary>
		private static void CheckSoulforgeToken(FunctionCall call)
		{
			if (call.Record.SoulforgeToken == null || call.GetString("sSoulforgeToken") != call.Record.SoulforgeToken)
				throw FunctionError.Recoverable("The soulforge has changed; open it again.");
		}

		/// <summary>
		/// Forges a recipe of the hero's soulforge level nQuantity times, as many as its sources pay for (up
		/// to its limit in the data): its sources are taken from the hero and its target given.
		/// </summary>
		private JToken SoulforgeForge(FunctionCall call)
		{
			Authenticate(call);
			CheckSoulforgeToken(call);
			int quantity = call.GetInt("nQuantity");
			int recipeId = call.GetInt("nRecipeId");
			JObject recipe = null;
			foreach (JToken entry in Data.SoulforgeJson["Recipes"])
			{
				if ((int)entry["RecipeId"] == recipeId && (int)entry["Level"] <= call.Changes.GetInt("SoulforgeLevel") + 1)
					recipe = (JObject)entry;
			}
			if (recipe == null || quantity <= 0 || quantity > ((int?)recipe["ForgeLimit"] ?? int.MaxValue))
				throw FunctionError.Recoverable("The soulforge has no such recipe.");
			if (quantity > ForgeLimit(call.Record.Hero, recipe))
				throw FunctionError.Recoverable("[SOULFORGE_NOT_ENOUGH_RESOURCES]");
			foreach (JObject source in recipe["Source"])
				AddReward(call.Changes, source, -(int)source["Amount"] * quantity);
			JObject target = (JObject)recipe["Target"].DeepClone();
			target["Amount"] = (int)target["Amount"] * quantity;
			AddReward(call.Changes, target, (int)target["Amount"]);

			JObject result = SoulforgeInfo(call);
			result["NewHeroData"] = call.Changes.NewHeroData(call.Now);
			result["SimpleRewardArray"] = new JArray(target);
			return result;
		}

		/// <summary>
		/// Raises the soulforge a level, for the gems and the troops defeated its level asks.
		/// </summary>
		private JToken SoulforgeUpgrade(FunctionCall call)
		{
			Authenticate(call);
			CheckSoulforgeToken(call);
			JArray levels = (JArray)Data.SoulforgeJson["Levels"];
			int level = call.Changes.GetInt("SoulforgeLevel");
			JObject cost = level < levels.Count ? levels[level]["UpgradeCost"] as JObject : null;
			if (cost == null)
				throw FunctionError.Recoverable("The soulforge is at its last level.");
			if (call.Changes.GetInt("Gems") < (int)cost["nNumGem"] || call.Changes.GetInt("SoulforgeNumTroopDefeated") < (int)cost["nNumTroopDefeated"])
				throw FunctionError.Recoverable("[SOULFORGE_NOT_ENOUGH_RESOURCES]");
			call.Changes.Add("Gems", -(int)cost["nNumGem"]);
			call.Changes.Set("SoulforgeLevel", level + 1);

			JObject result = SoulforgeInfo(call);
			result["NewHeroData"] = call.Changes.NewHeroData(call.Now);
			return result;
		}
	}
}

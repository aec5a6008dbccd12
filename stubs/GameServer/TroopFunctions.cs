// Stand-in for the game's server: the troop collection's functions (training a troop to a level), ruled by the world data and the economy's cost tables.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The record's progress of a troop the hero owns (GWTroopDataProgress's format), and the
		/// world's troop.
		/// </summary>
		private JObject OwnedTroop(FunctionCall call, int troopId, out GWTroopData troop)
		{
			troop = Data.World.GetTroop(troopId);
			JObject troops = call.Record.Hero["Troops"] as JObject;
			JObject progress = (troops == null) ? null : troops[troopId.ToString()] as JObject;
			if (troop == null || progress == null || ((int?)progress["Amount"] ?? 0) <= 0)
				throw FunctionError.Recoverable("The hero owns no troop " + troopId + ".");
			return progress;
		}

		/// <summary>The troop's rarity now: its ascended rarity, or the world's while it has none.</summary>
		private static int CurrentRarity(JObject progress, GWTroopData troop)
		{
			int rarity = (int?)progress["CurrentRarity"] ?? 0;
			return rarity == 0 ? Hero.GetRarityIndex(troop.TroopRarity) : rarity;
		}

		/// <summary>Takes an orb of the given type from the hero's orbs.</summary>
		private static void SpendOrb(FunctionCall call, OrbType orb)
		{
			JObject orbs = call.Record.Hero["Orbs"] as JObject;
			string key = ((int)orb).ToString();
			int owned = (orbs == null) ? 0 : ((int?)orbs[key] ?? 0);
			if (owned <= 0)
				throw FunctionError.Recoverable("The hero has no such orb.");
			call.Changes.SetEntry("Orbs", key, owned - 1);
		}

		/// <summary>
		/// train_troop_v2 for a troop: souls buy the levels from the troop's level to TargetLevel, at the
		/// economy's cost for the troop's base rarity, up to the level its rarity allows; a growth orb
		/// gives its levels instead. With ClassCode, the class's level, at the hero's cost, up to the
		/// economy's MaxHeroClassLevel.
		/// </summary>
		private JToken TrainTroop(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int troopId = call.GetInt("TroopId");
			string classCode = call.GetString("ClassCode");
			GWTroopData troop = null;
			JObject progress = string.IsNullOrEmpty(classCode) ? OwnedTroop(call, troopId, out troop) : OwnedClass(call, classCode);
			int level = (int?)progress["Level"] ?? 1;
			int maxLevel = troop == null ? Data.Economy.MaxHeroClassLevel : Data.Economy.GetTroopMaxLevel(CurrentRarity(progress, troop));
			OrbType orb = (OrbType)call.GetInt("OrbUsed", -1);
			int targetLevel;
			if (orb == OrbType.Growth || orb == OrbType.GrowthMajor)
			{
				SpendOrb(call, orb);
				targetLevel = Math.Min(level + Data.Economy.OrbPowerIncrements[(int)orb], maxLevel);
			}
			else
			{
				targetLevel = call.GetInt("TargetLevel");
				if (targetLevel > maxLevel)
					throw FunctionError.Recoverable("The troop cannot go past level " + maxLevel + ".");
				int[][] costs = { Data.Economy.TroopLevelCost_Souls, Data.Economy.TroopLevelCost_Souls_R1, Data.Economy.TroopLevelCost_Souls_R2,
					Data.Economy.TroopLevelCost_Souls_R3, Data.Economy.TroopLevelCost_Souls_R4, Data.Economy.TroopLevelCost_Souls_R5 };
				int[] levelCosts = troop == null ? Data.Economy.TroopLevelCost_Souls_Hero : costs[Math.Min(Hero.GetRarityIndex(troop.TroopRarity), costs.Length - 1)];
				int cost = Hero.GetSoulsToLevelUp(levelCosts, level, targetLevel);
				if (call.Changes.GetInt("Souls") < cost)
					throw FunctionError.Recoverable("Not enough souls to train the troop.");
				call.Changes.Add("Souls", -cost);
			}
			if (targetLevel <= level)
				throw FunctionError.Recoverable("The troop is at level " + level + " already.");
			progress["Level"] = targetLevel;
			if (troop == null)
				call.Changes.SetEntry("ClassData", classCode, progress);
			else
				call.Changes.SetEntry("Troops", troopId.ToString(), progress);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}
	}
}

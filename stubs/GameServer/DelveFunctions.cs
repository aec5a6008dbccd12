// Stand-in for the game's server: the underworld factions' treasure hoard, answered from the record and the economy data.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// levelup_treasure_hoard (GWLevelupTreasureHoardLoader): KingdomId, CardsUsed (troop id to count). The
		/// treasures (the economy's TreasureHoardTreasureData) leave the collection and add their XP to the owned
		/// faction's hoard; its level is the one that XP reaches (GetLevelForXP), up to TreasureHoardMaxLevel. Their
		/// upgrade chances added up to TreasureHoardMaxChancePercentage raise its quality by one. The gold cost is the
		/// economy's GetTreasureHoardUpgradeCost at the hoard's level. More than TreasureHoardMaxSacrifices cards, a
		/// card that is no treasure or not owned, or gold short, is refused.
		/// </summary>
		private JToken LevelupTreasureHoard(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			GWEconomyModel economy = Data.Economy;
			int kingdomId = call.GetInt("KingdomId");
			KingdomData kingdom = Data.GetKingdom(kingdomId);
			JObject entry = ProgressEntry(call.Changes.Hero, kingdomId);
			if (kingdom == null || kingdom.MapIndex != 1 || entry == null || (int?)entry["Status"] < (int)global::KingdomStatus.Owned)
				throw FunctionError.Recoverable("Only an owned faction has a treasure hoard.");
			JObject cards = call.Request["CardsUsed"] as JObject;
			int count = 0, xp = 0, chance = 0;
			foreach (JProperty card in cards?.Properties() ?? Enumerable.Empty<JProperty>())
			{
				int used = (int)card.Value;
				JObject owned = (call.Changes.Hero["Troops"] as JObject)?[card.Name] as JObject;
				if (!int.TryParse(card.Name, out int troopId) || economy.TreasureHoardTreasureData == null || !economy.TreasureHoardTreasureData.TryGetValue(troopId, out GWEconomyModel.TreasureValueData value)
					|| used <= 0 || owned == null || ((int?)owned["Amount"] ?? 0) < used)
					throw FunctionError.Recoverable("There are not " + card.Value + " treasures " + card.Name + " to give.");
				owned = (JObject)owned.DeepClone();
				owned["Amount"] = (int)owned["Amount"] - used;
				call.Changes.SetEntry("Troops", card.Name, owned);
				count += used;
				xp += value.XP * used;
				chance += value.UpgradeChance * used;
			}
			if (count <= 0 || count > economy.TreasureHoardMaxSacrifices)
				throw FunctionError.Recoverable("A hoard takes 1 to " + economy.TreasureHoardMaxSacrifices + " treasures.");
			int level = (int?)entry["TreasureHoardLevel"] ?? 1;
			int quality = (int?)entry["TreasureHoardQuality"] ?? 1;
			if (level >= economy.TreasureHoardMaxLevel)
				throw FunctionError.Recoverable("The hoard is at its highest level.");
			int cost = economy.GetTreasureHoardUpgradeCost(level, count);
			TakeGold(call, cost);

			entry = (JObject)entry.DeepClone();
			int total = ((int?)entry["TreasureHoardXP"] ?? 0) + xp;
			entry["TreasureHoardXP"] = total;
			entry["TreasureHoardLevel"] = Math.Clamp(FactionTreasureHoardMenuTab.GetLevelForXP(total), 1, economy.TreasureHoardMaxLevel);
			if (Math.Min(chance, economy.TreasureHoardMaxChancePercentage) >= economy.TreasureHoardMaxChancePercentage && quality < economy.TreasureHoardMaxQuality)
				quality++;
			entry["TreasureHoardQuality"] = quality;
			call.Changes.SetEntry("Progress", kingdomId.ToString(), entry);
			call.Log("  hoard of " + kingdomId + ": " + count + " treasures for " + cost + " gold, level " + entry["TreasureHoardLevel"] + ", quality " + quality);
			return SimpleResult(call);
		}
	}
}

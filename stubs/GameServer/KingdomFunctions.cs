// Stand-in for the game's server: the kingdom functions (unlock_kingdom, set_home_kingdom, levelup_kingdom, kingdom_power_rankup_viewed) and the kingdoms' power ranks, the tribute (collect_gold) and the retreat from a battle (submit_retreat), ruled by the record and the economy data.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		#region Kingdoms

		/// <summary>
		/// Buys an unlocked kingdom: it becomes owned for the economy's UnlockKingdom_Gold price, by
		/// the count of kingdoms already owned (the price the conquest screen shows), once the hero
		/// has the kingdom's level.
		/// </summary>
		private JToken UnlockKingdom(FunctionCall call)
		{
			Authenticate(call);
			int kingdomId = call.GetInt("KingdomId");
			KingdomData kingdom = Data.GetKingdom(kingdomId);
			if (kingdom == null)
				throw FunctionError.Recoverable("There is no kingdom " + kingdomId + ".");
			if (KingdomStatusOf(call.Record.Hero, kingdomId) != (int)global::KingdomStatus.Unlocked)
				throw FunctionError.Recoverable("The kingdom cannot be unlocked.");
			if (call.Changes.GetInt("Level") < kingdom.LevelRequired)
				throw FunctionError.Recoverable("The kingdom unlocks at level " + kingdom.LevelRequired + ".");

			int[] costs = Data.Economy.UnlockKingdom_Gold;
			int cost = (costs == null || costs.Length == 0) ? 0 : costs[Math.Clamp(CountOwnedKingdoms(call.Record.Hero) - 1, 0, costs.Length - 1)];
			TakeGold(call, cost);
			OwnKingdom(call, kingdomId);
			call.Log("  kingdom " + kingdomId + " unlocked for " + cost + " gold");
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Makes an owned kingdom the home kingdom for the economy's SetHomeKingdom_Gold.
		/// </summary>
		private JToken SetHomeKingdom(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int kingdomId = call.GetInt("KingdomId");
			if (Data.GetKingdom(kingdomId) == null || KingdomStatusOf(call.Record.Hero, kingdomId) < (int)global::KingdomStatus.Owned)
				throw FunctionError.Recoverable("Only an owned kingdom can be home.");
			if (call.Changes.GetInt("HomeKingdomId") == kingdomId)
				throw FunctionError.Recoverable("The kingdom is home already.");

			TakeGold(call, Data.Economy.SetHomeKingdom_Gold);
			call.Changes.Set("HomeKingdomId", kingdomId);
			call.Log("  home kingdom " + kingdomId);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Raises an owned kingdom by one level, for the economy's KingdomLevelCost of that level.
		/// </summary>
		private JToken LevelupKingdom(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int kingdomId = call.GetInt("KingdomId");
			if (Data.GetKingdom(kingdomId) == null || KingdomStatusOf(call.Record.Hero, kingdomId) < (int)global::KingdomStatus.Owned)
				throw FunctionError.Recoverable("Only an owned kingdom can level up.");

			int level = KingdomLevelOf(call.Record.Hero, kingdomId) + 1;
			int[] costs = Data.Economy.KingdomLevelCost;
			if (costs == null || level >= costs.Length)
				throw FunctionError.Recoverable("The kingdom is at its highest level.");
			if (call.GetInt("Level", level) != level)
				throw FunctionError.Recoverable("The kingdom is not at the level before " + call.GetInt("Level") + ".");

			TakeGold(call, costs[level]);
			call.Changes.SetEntry("KingdomLevels", kingdomId.ToString(), level);
			call.Log("  kingdom " + kingdomId + " level " + level + " for " + costs[level] + " gold");
			return SimpleResult(call);
		}

		/// <summary>
		/// The kingdom's power rank has been shown: the rank seen is the rank now.
		/// </summary>
		private JToken KingdomPowerRankupViewed(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int kingdomId = call.GetInt("KingdomId");
			JObject entry = ProgressEntry(call.Record.Hero, kingdomId);
			if (Data.GetKingdom(kingdomId) == null || entry == null)
				throw FunctionError.Recoverable("There is no kingdom " + kingdomId + ".");
			entry = (JObject)entry.DeepClone();
			entry["PowerRankViewed"] = (int?)entry["PowerRank"] ?? 0;
			call.Changes.SetEntry("Progress", kingdomId.ToString(), entry);
			return SimpleResult(call);
		}

		/// <summary>
		/// The owned kingdoms' power ranks, after each call: a kingdom's points are its troops owned,
		/// their levels and their traits, at the economy's KingdomPower_PointsPer... each, and its rank
		/// is the count of KingdomPower_Ranks whose points they reach. A rank gained is kept beside the
		/// rank last seen (PowerRankViewed, from the first reckoning on), so the map shows the rank-up
		/// until kingdom_power_rankup_viewed. Returns whether a kingdom changed.
		/// </summary>
		private bool UpdateKingdomPower(HeroChanges changes)
		{
			GWEconomyModel economy = Data.Economy;
			JObject troops = changes.Hero["Troops"] as JObject;
			bool changed = false;
			if (economy.KingdomPower_Ranks == null || troops == null)
				return false;
			foreach (int kingdomId in OwnedKingdoms(changes.Hero))
			{
				int points = 0;
				foreach (int troopId in Data.GetKingdom(kingdomId).TroopIds ?? new int[0])
				{
					JObject troop = troops[troopId.ToString()] as JObject;
					if (troop != null && ((int?)troop["Amount"] ?? 0) > 0)
						points += economy.KingdomPower_PointsPerTroop + ((int?)troop["Level"] ?? 0) * economy.KingdomPower_PointsPerLevel
							+ ((int?)troop["TraitsOwned"] ?? 0) * economy.KingdomPower_PointsPerTrait;
				}
				int rank = Array.FindAll(economy.KingdomPower_Ranks, r => r.Points <= points).Length;
				JObject entry = ProgressEntry(changes.Hero, kingdomId);
				int was = (int?)entry["PowerRank"] ?? 0;
				if (rank <= was && entry["PowerRankViewed"] != null)
					continue;
				entry = (JObject)entry.DeepClone();
				entry["PowerRank"] = Math.Max(rank, was);
				entry["PowerRankViewed"] = entry["PowerRankViewed"] ?? entry["PowerRank"];
				changes.SetEntry("Progress", kingdomId.ToString(), entry);
				changed = true;
			}
			return changed;
		}

		private static JObject ProgressEntry(JObject hero, int kingdomId)
		{
			JObject progress = hero["Progress"] as JObject;
			return (progress == null) ? null : progress[kingdomId.ToString()] as JObject;
		}

		private static int KingdomLevelOf(JObject hero, int kingdomId)
		{
			JObject levels = hero["KingdomLevels"] as JObject;
			return (levels == null) ? 0 : ((int?)levels[kingdomId.ToString()] ?? 0);
		}

		private List<int> OwnedKingdoms(JObject hero)
		{
			List<int> owned = new List<int>();
			foreach (KingdomData kingdom in Data.World.Kingdoms)
			{
				if (KingdomStatusOf(hero, kingdom.Id) >= (int)global::KingdomStatus.Owned)
					owned.Add(kingdom.Id);
			}
			return owned;
		}

		private int CountOwnedKingdoms(JObject hero)
		{
			return OwnedKingdoms(hero).Count;
		}

		private static void TakeGold(FunctionCall call, int cost)
		{
			if (call.Changes.GetInt("Gold") < cost)
				throw FunctionError.Recoverable("[NOT_ENOUGH_GOLD]");
			if (cost > 0)
				call.Changes.Add("Gold", -cost);
		}

		#endregion

		#region Tribute

		/// <summary>
		/// Collects the gold the owned kingdoms have paid since the last collection, at their daily
		/// income (DailyIncomeCitadel_Gold once, DailyIncomeKingdom_Gold, the income bonus and the
		/// power rank's gold a kingdom), for at most a day, once GoldCollectionWait minutes have
		/// passed. Each owned kingdom's tribute chance (its level's KingdomLevelEffect.Tribute, raised
		/// by its power rank) adds up over the collections; a kingdom whose chances reach a hundred
		/// pays its KingdomTributeData, doubled at home. The honours received since the last collection come with it.
		/// The factions' total renown rewards' income (RenownRewards) is paid with the other kingdoms' gold.
		/// </summary>
		private JToken CollectGold(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			HeroChanges changes = call.Changes;
			GWEconomyModel economy = Data.Economy;
			long last = (long?)call.Record.Hero["LastCollectTime"] ?? 0;
			if (call.Now - last <= economy.GoldCollectionWait * 60L * 1000)
				throw FunctionError.Recoverable("There is no gold to collect yet.");

			int home = changes.GetInt("HomeKingdomId");
			double share = Math.Min(1.0, (call.Now - last) / (double)DayMilliseconds);
			int homeGold = economy.DailyIncomeCitadel_Gold;
			int otherGold = 0;
			int tributeGold = 0, tributeGlory = 0, tributeSouls = 0;
			JArray tributeKingdoms = new JArray();
			JObject detailed = new JObject();
			foreach (int kingdomId in OwnedKingdoms(call.Record.Hero))
			{
				if (kingdomId == GWDataConstants.KINGDOM_ID_TUTORIAL_1)
					continue;
				JObject entry = ProgressEntry(call.Record.Hero, kingdomId);
				int powerRank = (int?)entry["PowerRank"] ?? 0;
				int income = (int?)entry["Income"] ?? 0;
				int gold = economy.DailyIncomeKingdom_Gold + Math.Max(0, income - 1) * economy.DailyIncomePerBonus_Gold
					+ ForRank(economy.KingdomPowerGoldIncrease, economy.KingdomPowerGoldIncreaseLevel, powerRank, 0);
				if (kingdomId == home)
					homeGold += gold;
				else
					otherGold += gold;

				KingdomTributeData tribute = null;
				if (economy.KingdomTributeData == null || !economy.KingdomTributeData.TryGetValue(kingdomId, out tribute))
					continue;
				int credit = call.Record.TributeChances.GetValueOrDefault(kingdomId) + TributeChance(economy, KingdomLevelOf(call.Record.Hero, kingdomId), powerRank);
				call.Record.TributeChances[kingdomId] = credit % 100;
				if (credit < 100)
					continue;
				float modifier = (kingdomId == home ? 2 : 1) * Math.Max(1f, ForRank(economy.KingdomPowerTributeRewardIncrease, economy.KingdomPowerTributeRewardIncreaseLevel, powerRank, 1f));
				KingdomTributeData paid = new KingdomTributeData
				{
					Gold = (int)Math.Round(tribute.Gold * modifier),
					Glory = (int)Math.Round(tribute.Glory * modifier),
					Souls = (int)Math.Round(tribute.Souls * modifier),
				};
				tributeKingdoms.Add(kingdomId);
				detailed[kingdomId.ToString()] = JObject.FromObject(paid);
				tributeGold += paid.Gold;
				tributeGlory += paid.Glory;
				tributeSouls += paid.Souls;
			}
			otherGold += RenownRewards(call.Record.Hero).GetValueOrDefault("income");
			homeGold = (int)Math.Round(homeGold * share);
			otherGold = (int)Math.Round(otherGold * share);

			changes.Add("Gold", homeGold + otherGold + tributeGold);
			changes.Add("Souls", tributeSouls);
			AddGlory(changes, tributeGlory);
			changes.Set("LastCollectTime", call.Now);
			int[] honors = call.Record.HonorsReceived.Select((count, type) => count - call.Record.HonorsCollected[type]).ToArray();
			call.Record.HonorsCollected = (int[])call.Record.HonorsReceived.Clone();
			call.Log("  collected " + (homeGold + otherGold) + " gold" + (tributeKingdoms.Count > 0 ? ", tribute from " + tributeKingdoms.ToString(Newtonsoft.Json.Formatting.None) : string.Empty));

			return new JObject(
				new JProperty("GoldToCollect", homeGold + otherGold),
				new JProperty("HomeGoldToCollect", homeGold),
				new JProperty("OtherGoldToCollect", otherGold),
				new JProperty("Tribute", tributeKingdoms.Count > 0),
				new JProperty("TributeGoldToCollect", tributeGold),
				new JProperty("TributeGloryToCollect", tributeGlory),
				new JProperty("TributeSoulsToCollect", tributeSouls),
				new JProperty("TributeGemsToCollect", 0),
				new JProperty("TributeKeysToCollect", 0),
				new JProperty("TributeKingdoms", tributeKingdoms),
				new JProperty("DetailedTributeData", detailed),
				new JProperty("HelpfulHonorCount", honors[(int)HonorType.Helpful]),
				new JProperty("FunHonorCount", honors[(int)HonorType.Fun]),
				new JProperty("HighFiveHonorCount", honors[(int)HonorType.HighFive]),
				new JProperty("HonorRankUpRewarded", false),
				new JProperty("NewHeroData", changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// A kingdom's tribute chance in percent: its level's, times its power rank's raise.
		/// </summary>
		private static int TributeChance(GWEconomyModel economy, int level, int powerRank)
		{
			List<KingdomLevelEffect> effects = economy.KingdomLevelEffect;
			if (effects == null || effects.Count == 0)
				return 0;
			int chance = effects[Math.Clamp(level, 0, effects.Count - 1)].Tribute;
			return (int)Math.Round(chance * ForRank(economy.KingdomPowerTributeChanceIncrease, economy.KingdomPowerTributeChanceIncreaseLevel, powerRank, 1f));
		}

		/// <summary>
		/// The value of the highest power rank threshold reached, as the game reads these tables.
		/// </summary>
		private static T ForRank<T>(T[] values, int[] ranks, int powerRank, T fallback)
		{
			if (values == null || ranks == null)
				return fallback;
			for (int i = Math.Min(values.Length, ranks.Length) - 1; i >= 0; i--)
			{
				if (powerRank >= ranks[i])
					return values[i];
			}
			return fallback;
		}

		#endregion

		#region submit_retreat

		/// <summary>
		/// Gives up the battle the token was handed out for: it counts as lost, with no reward.
		/// </summary>
		private JToken SubmitRetreat(FunctionCall call)
		{
			Authenticate(call);
			UserRecord record = call.Record;
			BattleTicket ticket = record.Battle;
			if (ticket == null || ticket.Token != call.GetString("BattleToken"))
				throw FunctionError.Recoverable("This battle was not started on this server, or its result is in already.");
			record.Results.Add(new BattleResult { Result = 0, Time = call.Now });
			record.Battle = null;
			call.Log("  retreat from battle " + ticket.BattleId);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		#endregion
	}
}

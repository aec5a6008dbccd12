// Stand-in for the game's server: the daily bonus and the login calendar (do_daily_bonus), once a UTC day.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The loyalty days DailyBonusMenu shows, days 2 to 7; from the seventh day in a row on, the
		/// bonus stays at the seventh day's.
		/// </summary>
		private const int LoyaltyDays = 6;

		/// <summary>
		/// The day's bonus, once a day: the economy's daily gold plus its loyalty gold for each day in
		/// a row before today, the factions' total renown rewards' daily ingots (as the first ingot),
		/// and the login calendar's reward for its next day. A second call on the same day is refused.
		/// </summary>
		private JToken DoDailyBonus(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);

			UserRecord record = call.Record;
			long startDay = call.Now - call.Now % DayMilliseconds;
			if (record.LastDailyBonusTime >= startDay)
				throw FunctionError.Recoverable("Today's bonus has been taken already.");
			record.DaysLoggedIn = record.LastDailyBonusTime >= startDay - DayMilliseconds ? Math.Min(record.DaysLoggedIn + 1, LoyaltyDays + 1) : 1;
			record.LastDailyBonusTime = call.Now;

			GWEconomyModel economy = Data.Economy;
			int gold = economy.DailyBonus_Gold + economy.LoyaltyBonusPerDay_Gold * (record.DaysLoggedIn - 1);
			call.Changes.Add("Gold", gold);
			int ingots = RenownRewards(call.Changes.Hero).GetValueOrDefault("dailyIngotIncome");
			if (ingots > 0)
				AddToList(call.Changes, "Ingots", 0, ingots);
			// The day is seen, in this session and at the next sign-in (which hands out the record's LastLoginTime): the
			// map shows no more daily bonus today.
			call.Changes.Set("LastLoginTime", call.Now);
			record.LastLoginTime = call.Now;

			JArray rewards = (JArray)Data.LoginCalendarJson["DailyRewards"];
			if (record.CalendarDays < rewards.Count)
			{
				GiveReward(call.Changes, (JObject)rewards[record.CalendarDays]);
				record.CalendarDays++;
			}

			JArray goldPerDay = new JArray();
			for (int day = 2; day <= LoyaltyDays + 1; day++)
				goldPerDay.Add(economy.DailyBonus_Gold + economy.LoyaltyBonusPerDay_Gold * (day - 1));
			call.Log("  daily bonus, day " + record.DaysLoggedIn + " in a row: " + gold + " gold, " + ingots + " ingots; calendar day " + record.CalendarDays);

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("DailyBonusData", new JObject(
					new JProperty("EventName", string.Empty),
					new JProperty("DaysLoggedIn", record.DaysLoggedIn),
					new JProperty("EndTime", startDay + DayMilliseconds),
					new JProperty("GoldPerDay", goldPerDay),
					new JProperty("GuildRank", -1),
					new JProperty("GoldBonus", gold),
					new JProperty("FlatGoldBonus", economy.DailyBonus_Gold),
					new JProperty("GoldWithoutBonus", gold),
					new JProperty("IngotsBonus", new JArray(ingots, 0, 0, 0, 0, 0)),
					new JProperty("SealsBonus", 0),
					new JProperty("WeeklyTokensToday", 0),
					new JProperty("WeeklyTokensGained", 0),
					new JProperty("WeeklyRank", new JObject(new JProperty("Rank", (int?)record.Hero["Rank"] ?? 0))))),
				new JProperty("DailyLoginCalendarData", LoginCalendar(record)));
		}

		/// <summary>
		/// The login calendar with the player's day: CurrentDay is the last day taken (-1 before the
		/// first).
		/// </summary>
		private JArray LoginCalendar(UserRecord record)
		{
			JObject calendar = (JObject)Data.LoginCalendarJson.DeepClone();
			calendar["CurrentDay"] = record.CalendarDays - 1;
			return new JArray(calendar);
		}

		/// <summary>
		/// Gives a reward in SimpleReward's format: keys of a key type (Data), gold, gems or souls.
		/// </summary>
		private static void GiveReward(HeroChanges changes, JObject reward)
		{
			int amount = (int)reward["Amount"];
			switch ((string)reward["Type"])
			{
				case "key":
					JArray keyTypes = (JArray)changes.Hero["KeyTypes"].DeepClone();
					int keyType = (int?)reward["Data"] ?? 0;
					keyTypes[keyType] = (int)keyTypes[keyType] + amount;
					changes.Set("KeyTypes", keyTypes);
					break;
				case "gold":
					changes.Add("Gold", amount);
					break;
				case "gem":
					changes.Add("Gems", amount);
					break;
				case "soul":
					changes.Add("Souls", amount);
					break;
				default:
					throw new InvalidOperationException("The server cannot give a reward of type " + reward["Type"] + ".");
			}
		}
	}
}

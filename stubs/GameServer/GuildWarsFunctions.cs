// Stand-in for the game's server: guild wars (guild_wars_register, guild_wars_team_change, guild_wars_upgrade_sentinel, guild_wars_skip, guild_wars_progress, and start_battle/submit_result as a guild war). The war's week is kept in the data folder's guildwars.json; each guild's part of it in its record, each hero's in the hero.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		#region Guild wars

		/// <summary>A war's days; on each a guild fights one other registered guild.</summary>
		private const int GuildWarsDays = 5;

		private string GuildWarsFile => Path.Combine(Users.DataDir, "guildwars.json");

		private int GuildWarsDailyBattles => (int?)Data.FeaturesJson["DailyGuildWarsBattles"] ?? 5;

		/// <summary>
		/// The war's week: its Day (-1 while guilds register, then 0 to 4), StartTime (the registration's end, then
		/// the war's start) and NextDayTime (the current step's end), in server milliseconds. A step whose time has
		/// passed is taken, as the cheat takes it.
		/// </summary>
		private JObject GuildWarsWeek(long now)
		{
			JObject week = File.Exists(GuildWarsFile) ? JObject.Parse(File.ReadAllText(GuildWarsFile)) : null;
			if (week == null)
			{
				week = new JObject(new JProperty("Week", 1), new JProperty("Day", -1), new JProperty("StartTime", now + DayMilliseconds), new JProperty("NextDayTime", now + DayMilliseconds));
				File.WriteAllText(GuildWarsFile, week.ToString());
			}
			while ((long)week["NextDayTime"] <= now)
				week = GuildWarsStep(week, (long)week["NextDayTime"]);
			return week;
		}

		/// <summary>
		/// The week's next step: the registration's end starts the war (the registered guilds paired for each day,
		/// each day's gem colour given; they stay registered while it runs); a day's end starts the next; the last
		/// day's end keeps the week's results as each guild's last week's and opens the next registration, for which
		/// the guilds register again.
		/// </summary>
		private JObject GuildWarsStep(JObject week, long now)
		{
			int day = (int)week["Day"] + 1;
			List<JObject> guilds = AllGuilds().ToList();
			if (day == 0)
			{
				List<JObject> registered = guilds.Where(g => (bool?)g["GuildWarsRegistered"] == true).OrderBy(g => (string)g["Id"], StringComparer.Ordinal).ToList();
				foreach (JObject guild in guilds)
				{
					int index = registered.FindIndex(g => (string)g["Id"] == (string)guild["Id"]);
					guild["GuildWarsSchedule"] = index < 0 || registered.Count < 2 ? new JArray()
						: new JArray(Enumerable.Range(0, GuildWarsDays).Select(d => registered[(index + 1 + d % (registered.Count - 1)) % registered.Count]["Id"]));
					guild["GuildWarsResults"] = new JArray(Enumerable.Range(0, GuildWarsDays).Select(d => new JObject(new JProperty("W", 0), new JProperty("L", 0), new JProperty("S", 0), new JProperty("R", ""))));
					SaveGuild(guild);
				}
				week["Bonuses"] = new JArray(Enumerable.Range(0, GuildWarsDays).Select(d => ((int)week["Week"] + d) % 6));
				week["StartTime"] = now;
			}
			else if (day == GuildWarsDays)
			{
				List<JObject> ranked = GuildWarsRanked(guilds);
				foreach (JObject guild in guilds)
				{
					int rank = ranked.FindIndex(g => (string)g["Id"] == (string)guild["Id"]) + 1;
					// The guild's rank and score, and its members' results, as the next week shows them as last week's (none
					// for a guild not ranked this week).
					guild["GuildWarsLastWeek"] = rank == 0 ? null : new JObject(new JProperty("Rank", rank), new JProperty("GuildWarsScoreTotal", GuildWarsScore(guild)),
							new JProperty("UserResults", new JArray { new JArray(Users.Heroes(r => (string)r.Hero["GuildId"] == (string)guild["Id"]).Select(m => GuildWarsUserResult(m, m.Hero["GuildWarsProgress"] as JObject, week))) }));
					guild["GuildWarsSchedule"] = new JArray();
					guild["GuildWarsRegistered"] = false;
					SaveGuild(guild);
				}
				// The week's top guilds, as the next week shows them as last week's.
				week["LastWeekTop"] = new JArray(ranked.Take(GuildLeagueTop).Select((g, i) => new JObject(new JProperty("Name", g["Name"]), new JProperty("Id", g["Id"]), new JProperty("Rank", i + 1),
					new JProperty("GuildWarsScoreTotal", GuildWarsScore(g)), new JProperty("Bracket", i / Data.Economy.GuildWarsGuildsPerBracket + 1))));
				week["Week"] = (int)week["Week"] + 1;
				week["StartTime"] = now + GuildWarsStepTime(week);
				day = -1;
			}
			week["Day"] = day;
			week["NextDayTime"] = now + GuildWarsStepTime(week);
			File.WriteAllText(GuildWarsFile, week.ToString());
			return week;
		}

		private const long HourMilliseconds = 60L * 60 * 1000;

		/// <summary>How long each step of the week lasts: a day, or an hour in the debug menu's timed test.</summary>
		private static long GuildWarsStepTime(JObject week)
		{
			return (long?)week["StepTime"] ?? DayMilliseconds;
		}

		private static int GuildWarsScore(JObject guild)
		{
			return (guild["GuildWarsResults"] as JArray)?.Sum(r => (int)r["S"]) ?? 0;
		}

		/// <summary>The guilds at war this week, the highest score first.</summary>
		private static List<JObject> GuildWarsRanked(IEnumerable<JObject> guilds)
		{
			return guilds.Where(g => g["GuildWarsSchedule"] is JArray s && s.Count > 0).OrderByDescending(GuildWarsScore).ToList();
		}

		/// <summary>The hero's part of the week (battles fought, won and points for each day's guild), new for a new week.</summary>
		private static JObject HeroGuildWars(HeroChanges changes, JObject week)
		{
			JObject mine = changes.Hero["GuildWarsProgress"] as JObject;
			if (mine == null || (int)mine["Week"] != (int)week["Week"])
			{
				JArray Zeros() => new JArray(new int[GuildWarsDays]);
				mine = new JObject(new JProperty("Week", week["Week"]), new JProperty("Fought", Zeros()), new JProperty("Wins", Zeros()), new JProperty("Points", Zeros()));
			}
			return mine;
		}

		/// <summary>Whether the hero fights in this week's war: its guild was paired, and it was in the guild when the war began.</summary>
		private static bool PlaysGuildWars(JObject hero, JObject guild, JObject week)
		{
			return (int)week["Day"] >= 0 && guild["GuildWarsSchedule"] is JArray schedule && schedule.Count > 0 && ((long?)hero["GuildJoinTime"] ?? 0) <= (long)week["StartTime"];
		}

		/// <summary>The guild the hero fights now: the first of the days so far whose battles it has not all fought.</summary>
		private int GuildWarsCurrentGuild(JObject mine, JObject week)
		{
			int day = 0;
			while (day < (int)week["Day"] && (int)mine["Fought"][day] >= GuildWarsDailyBattles)
				day++;
			return day;
		}

		/// <summary>The hero's battles left: the daily battles of each day so far, less those fought.</summary>
		private int GuildWarsTokens(JObject mine, JObject week)
		{
			return (int)week["Day"] < 0 ? 0 : GuildWarsDailyBattles * ((int)week["Day"] + 1) - mine["Fought"].Sum(f => (int)f);
		}

		/// <summary>The members of the guild that defend in the war, by rank: those with a full team for the day.</summary>
		private List<UserRecord> GuildWarsDefenders(string guildId, int day)
		{
			return Users.Heroes(r => (string)r.Hero["GuildId"] == guildId && GuildWarsTeam(r.Hero, day) != null)
				.OrderBy(r => (int?)r.Hero["GuildRank"] ?? 0).ThenBy(r => r.Username, StringComparer.Ordinal).ToList();
		}

		/// <summary>The hero's team for the day's defence (its GuildWarsTeams, else its defence team), if all four troops are in it.</summary>
		private static JArray GuildWarsTeam(JObject hero, int day)
		{
			int index = hero["GuildWarsTeams"] is JArray days && day < days.Count ? (int)days[day] : (int?)hero["DefenseTeam"] ?? 0;
			JArray teams = hero["Teams"] as JArray;
			JArray troops = teams != null && index >= 0 && index < teams.Count ? teams[index]["Troops"] as JArray : null;
			return troops != null && troops.Count(t => t.Type == JTokenType.Integer) == 4 ? troops : null;
		}

		/// <summary>The defender of the hero's next battle, or null when the day's guild has none.</summary>
		private UserRecord GuildWarsDefender(JObject guild, JObject mine, JObject week)
		{
			int current = GuildWarsCurrentGuild(mine, week);
			List<UserRecord> defenders = GuildWarsDefenders((string)guild["GuildWarsSchedule"][current], current);
			return defenders.Count == 0 ? null : defenders[(int)mine["Fought"][current] % defenders.Count];
		}

		/// <summary>A member's results in the week (its points, its wins and losses each day, given its part of the week) and its sentinels.</summary>
		private static JObject GuildWarsUserResult(UserRecord member, JObject theirs, JObject week)
		{
			bool thisWeek = theirs != null && (int)theirs["Week"] == (int)week["Week"];
			JArray Counts(string field) => thisWeek ? (JArray)theirs[field].DeepClone() : new JArray(new int[GuildWarsDays]);
			JArray wins = Counts("Wins"), fought = Counts("Fought");
			return new JObject(new JProperty("Name", member.Hero["Name"]), new JProperty("NameCode", member.Hero["NameCode"]), new JProperty("UserId", member.Username),
				new JProperty("Points", Counts("Points").Sum(p => (int)p)), new JProperty("Wins", wins),
				new JProperty("Losses", new JArray(fought.Select((f, i) => (int)f - (int)wins[i]))),
				new JProperty("SentinelLevels", member.Hero["GuildWarsSentinelLevels"]?.DeepClone() ?? new JArray(new int[(int)GuildWarsSentinelDisplay.SentinelType.Count])));
		}

		/// <summary>The week's reward troop: the world's troops a player sees, in turn by the week's number.</summary>
		private int GuildWarsRewardTroop(int week)
		{
			GWTroopData[] troops = Data.World.Troops.Where(t => !t.Invisible).ToArray();
			return troops[week % troops.Length].Id;
		}

		/// <summary>The guild's war as the game's GuildWarsDataClass reads it, for the caller.</summary>
		private JObject GuildWarsAnswer(FunctionCall call, JObject guild)
		{
			JObject week = GuildWarsWeek(call.Now);
			JObject hero = call.Record.Hero;
			if (!(hero["GuildWarsTeams"] is JArray))
				call.Changes.Set("GuildWarsTeams", new JArray(new int[GuildWarsDays]));
			if (!(hero["GuildWarsStatBonuses"] is JArray))
				call.Changes.Set("GuildWarsStatBonuses", new JArray(new int[(int)GuildWarsSentinelDisplay.SentinelType.Count]));
			JObject mine = HeroGuildWars(call.Changes, week);
			bool playing = PlaysGuildWars(hero, guild, week);
			int current = playing ? GuildWarsCurrentGuild(mine, week) : 0;
			JArray scheduleIds = guild["GuildWarsSchedule"] as JArray ?? new JArray();
			List<UserRecord> members = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["GuildId"] == (string)guild["Id"]);
			members.Add(call.Record);

			JObject ScheduleEntry(JToken id)
			{
				JObject other = FindGuild((string)id);
				// A guild disbanded since the war began: a day with no opponent.
				if (other == null)
					return new JObject(new JProperty("Name", string.Empty), new JProperty("GuildWarsResults", new JArray()));
				JObject data = GuildAnswer(other, call.Record);
				return new JObject(new JProperty("Id", other["Id"]), new JProperty("Name", other["Name"]), new JProperty("Level", other["Level"]),
					new JProperty("TotalMembers", data["TotalMembers"]), new JProperty("Trophies", (int?)other["Trophies"] ?? 0),
					new JProperty("GuildWarsResults", other["GuildWarsResults"]?.DeepClone() ?? new JArray()), new JProperty("GuildWarsScoreTotal", GuildWarsScore(other)),
					new JProperty("StatueLevels", other["StatueLevels"]?.DeepClone()));
			}
			JObject UserResult(UserRecord member) => GuildWarsUserResult(member, member == call.Record ? mine : member.Hero["GuildWarsProgress"] as JObject, week);
			JObject Ranking(JObject g, int rank) => new JObject(new JProperty("Name", g["Name"]), new JProperty("Id", g["Id"]), new JProperty("Rank", rank),
				new JProperty("Trophies", (int?)g["Trophies"] ?? 0), new JProperty("GuildWarsScoreTotal", GuildWarsScore(g)), new JProperty("UserGuild", (string)g["Id"] == (string)guild["Id"]),
				new JProperty("Bracket", (rank - 1) / Data.Economy.GuildWarsGuildsPerBracket + 1));

			List<JObject> ranked = GuildWarsRanked(AllGuilds());
			int ownRank = ranked.FindIndex(g => (string)g["Id"] == (string)guild["Id"]) + 1;
			JObject defender = null;
			UserRecord defenderRecord = playing && GuildWarsTokens(mine, week) > 0 ? GuildWarsDefender(guild, mine, week) : null;
			if (defenderRecord != null)
			{
				defender = (JObject)defenderRecord.Hero.DeepClone();
				defender["Id"] = defenderRecord.Username;
			}
			JObject lastWeek = guild["GuildWarsLastWeek"] as JObject;
			// Each colour's statue bonus is the guild's statue's: its data's bonus for the range its level is in.
			JArray statueData = GuildAnswer(guild, call.Record)["StatueData"] as JArray;
			int[] statueLevels = guild["StatueLevels"]?.ToObject<int[]>() ?? new int[global::GuildData.STATUE_COUNT];
			JArray statueBonuses = new JArray(statueLevels.Select((level, i) => (int?)(statueData?.ElementAtOrDefault(i)?["BonusAmount"] as JArray)?
				.FirstOrDefault(b => level >= (int)b["LevelMin"] && level <= (int)b["LevelMax"])?["Data"] ?? 0));
			return new JObject(
				new JProperty("GuildWarsStatueBonuses", statueBonuses),
				new JProperty("GuildWarsRegistered", (bool?)guild["GuildWarsRegistered"] ?? false),
				new JProperty("IsPlayingGuildWars", playing),
				new JProperty("GuildWarsCurrentDay", week["Day"]),
				new JProperty("GuildWarsStartTime", week["StartTime"]),
				new JProperty("GuildWarsSetupTime", week["StartTime"]),
				new JProperty("GuildWarsNextDayTime", week["NextDayTime"]),
				new JProperty("GuildWarsBonuses", week["Bonuses"]?.DeepClone() ?? new JArray(new int[GuildWarsDays])),
				new JProperty("GuildWarsSchedule", new JArray(scheduleIds.Select(ScheduleEntry))),
				new JProperty("GuildWarsResults", guild["GuildWarsResults"]?.DeepClone() ?? new JArray()),
				new JProperty("GuildWarsScoreTotal", GuildWarsScore(guild)),
				new JProperty("GuildWarsRank", 0),
				new JProperty("GuildWarsTroopIdReward", GuildWarsRewardTroop((int)week["Week"])),
				new JProperty("GuildWarsTroopIdRewardLastWeek", GuildWarsRewardTroop((int)week["Week"] - 1)),
				new JProperty("GuildWarsCurrentGuild", current),
				new JProperty("GuildWarsCurrentBattle", playing ? (int)mine["Fought"][current] : 0),
				new JProperty("GuildWarsBattlesPlayedForGuild", playing ? (int)mine["Fought"][current] : 0),
				new JProperty("UserGuildWarsTokens", playing ? GuildWarsTokens(mine, week) : 0),
				new JProperty("UserGuildWarsScore", mine["Points"].DeepClone()),
				new JProperty("UserGuildWarsScoreTotal", mine["Points"].Sum(p => (int)p)),
				new JProperty("UserGuildWarsSentinelLevels", hero["GuildWarsSentinelLevels"]?.DeepClone() ?? new JArray(new int[(int)GuildWarsSentinelDisplay.SentinelType.Count])),
				new JProperty("GuildWarsOpponent", defender),
				new JProperty("OpponentGuildTotalMembers", playing && FindGuild((string)scheduleIds[current]) is JObject opponent ? GuildAnswer(opponent, call.Record)["TotalMembers"] : 0),
				new JProperty("NoBattlesText", playing && defender == null && GuildWarsTokens(mine, week) > 0 ? "[NO_OPPONENTS_FOUND]" : null),
				new JProperty("GuildWarsUserResults", new JArray { new JArray(members.Select(UserResult)) }),
				new JProperty("GuildWarsBattleResults", new JArray(Enumerable.Range(0, GuildWarsDays).Select(d => new JArray(
					(mine["Battles"]?[d] as JArray ?? new JArray()).Select(b => b.DeepClone()))))),
				new JProperty("GuildWarsData", new JObject(new JProperty("Rank", ownRank), new JProperty("GuildWarsScoreTotal", GuildWarsScore(guild)), new JProperty("Time", week["NextDayTime"]),
					new JProperty("RankingsTop", new JArray(ranked.Take(GuildLeagueTop).Select((g, i) => Ranking(g, i + 1)))),
					new JProperty("RankingsGuild", ownRank > 0 ? new JArray(Ranking(guild, ownRank)) : new JArray()))),
				new JProperty("LastWeekResults", lastWeek == null ? null : new JObject(new JProperty("Rank", lastWeek["Rank"]), new JProperty("GuildWarsScoreTotal", lastWeek["GuildWarsScoreTotal"]),
					new JProperty("MyPoints", (int?)lastWeek["UserResults"]?.SelectMany(results => results).FirstOrDefault(r => (string)r["UserId"] == call.Record.Username)?["Points"] ?? 0),
					new JProperty("RankingsTop", new JArray((week["LastWeekTop"] ?? new JArray()).Select(e => { JObject entry = (JObject)e.DeepClone(); entry["UserGuild"] = (string)e["Id"] == (string)guild["Id"]; return entry; }))),
					new JProperty("UserResults", lastWeek["UserResults"]?.DeepClone() ?? new JArray()))));
		}

		/// <summary>
		/// The war as the events hub reads it (a live event of the GuildWars type, in seconds): from the war's start (the
		/// registration's end while guilds register) to the end of its last day.
		/// </summary>
		private JObject GuildWarsLiveEvent(long now)
		{
			JObject week = GuildWarsWeek(now);
			long end = (long)week["NextDayTime"] + (GuildWarsDays - 1 - (int)week["Day"]) * GuildWarsStepTime(week);
			return new JObject(new JProperty("Id", week["Week"]), new JProperty("Type", (int)LiveEventsData.EventType.GuildWars),
				new JProperty("StartDate", (long)week["StartTime"] / 1000), new JProperty("EndDate", end / 1000));
		}

		/// <summary>The guild's record with the end of the war's current step (CurrentEventEndTime, in seconds).</summary>
		private JObject GuildWarsGuildAnswer(FunctionCall call, JObject guild)
		{
			JObject data = GuildAnswer(guild, call.Record);
			data["CurrentEventEndTime"] = (long)GuildWarsWeek(call.Now)["NextDayTime"] / 1000;
			return data;
		}

		/// <summary>A guild registers for the next war, while the registration is open, by a member of the rank the features allow.</summary>
		private JToken GuildWarsRegister(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			if (call.Changes.GetInt("GuildRank") > ((int?)Data.FeaturesJson["MinGuildRankRequiredForGuildWarsRegister"] ?? 3))
				throw FunctionError.Recoverable("[ERROR_GUILD_PERMISSION]");
			if ((int)GuildWarsWeek(call.Now)["Day"] >= 0)
				throw FunctionError.Recoverable("[GUILD_WARS_JUST_STARTING]");
			guild["GuildWarsRegistered"] = true;
			SaveGuild(guild);
			call.Log("  guild " + guild["Name"] + " registered for the guild war");
			return new JObject(
				new JProperty("GuildData", GuildWarsGuildAnswer(call, guild)),
				new JProperty("GuildWarsRegistered", true),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>The hero's defence team for each of the war's days: an index of one of its teams each.</summary>
		private JToken GuildWarsTeamChange(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			JArray teams = call.Request["GuildWarsTeams"] as JArray;
			int count = (call.Record.Hero["Teams"] as JArray)?.Count ?? 0;
			if (teams == null || teams.Count != GuildWarsDays || teams.Any(t => t.Type != JTokenType.Integer || (int)t < 0 || (int)t >= count))
				throw FunctionError.Recoverable("Those are not the hero's teams.");
			call.Changes.Set("GuildWarsTeams", teams.DeepClone());
			return new JObject(
				new JProperty("GuildData", GuildWarsGuildAnswer(call, guild)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// A sentinel raised to a higher level, each level paid for from the economy's sentinels (their Cost in their
		/// Resource, then GuildWarsSentinelsGemsCost in gems); the hero's stat bonuses in a guild war are its sentinels'.
		/// </summary>
		private JToken GuildWarsUpgradeSentinel(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			int type = call.GetInt("SentinelType", -1), target = call.GetInt("TargetLevel");
			GuildWarsSentinelData sentinel = Data.Economy.GuildWarsSentinels?.FirstOrDefault(s => (int)s.BonusType == type);
			int[] levels = call.Record.Hero["GuildWarsSentinelLevels"]?.ToObject<int[]>() ?? new int[(int)GuildWarsSentinelDisplay.SentinelType.Count];
			if (sentinel == null || target <= levels[type] || target > Data.Economy.GuildWarsSentinelsGemsCost.Length)
				throw FunctionError.Recoverable("That sentinel level can't be bought.");
			for (int level = levels[type]; level < target; level++)
			{
				if (level < sentinel.Cost.Length)
					Pay(call.Changes, sentinel.Resource == "Souls" ? "Souls" : "Gold", sentinel.Cost[level]);
				else
					Pay(call.Changes, "Gems", Data.Economy.GuildWarsSentinelsGemsCost[level]);
			}
			levels[type] = target;
			call.Changes.Set("GuildWarsSentinelLevels", new JArray(levels));
			call.Changes.Set("GuildWarsStatBonuses", new JArray(levels.Select((l, t) => l == 0 ? 0
				: Data.Economy.GuildWarsSentinels.First(s => (int)s.BonusType == t).BonusAmount.Take(l).Last())));
			call.Log("  sentinel " + (GuildWarsSentinelDisplay.SentinelType)type + " to level " + target + " for " + call.Record.Username);
			return new JObject(
				new JProperty("GuildData", GuildWarsGuildAnswer(call, guild)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>The hero passes on the rest of its battles against the guild it fights now (each a loss), for the next.</summary>
		private JToken GuildWarsSkip(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			JObject week = GuildWarsWeek(call.Now);
			JObject mine = HeroGuildWars(call.Changes, week);
			if (!PlaysGuildWars(call.Record.Hero, guild, week) || GuildWarsTokens(mine, week) <= GuildWarsDailyBattles)
				throw FunctionError.Recoverable("[NOT_ENOUGH_GUILDWAR_TOKENS]");
			int current = GuildWarsCurrentGuild(mine, week);
			int skipped = GuildWarsDailyBattles - (int)mine["Fought"][current];
			mine["Fought"][current] = GuildWarsDailyBattles;
			call.Changes.Set("GuildWarsProgress", mine);
			JObject results = (JObject)guild["GuildWarsResults"][current];
			results["L"] = (int)results["L"] + skipped;
			SaveGuild(guild);
			return SimpleResult(call);
		}

		/// <summary>
		/// The debug menu's guild war steps (a development build's, as its cheats): guildwars_nextstep takes the
		/// week's next step now, guildwars_endweek its steps to the week's end, guildwars_reset starts the
		/// registration over, guildwars_timedtest_start makes each step an hour long and guildwars_timedtest_end a day again.
		/// </summary>
		private JToken GuildWarsProgress(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject week = GuildWarsWeek(call.Now);
			string name = call.GetString("Name");
			if (name == "guildwars_nextstep")
				GuildWarsStep(week, call.Now);
			else if (name == "guildwars_endweek")
				while ((int)week["Day"] >= 0)
					week = GuildWarsStep(week, call.Now);
			else if (name == "guildwars_reset")
			{
				File.Delete(GuildWarsFile);
				GuildWarsWeek(call.Now);
			}
			else if (name == "guildwars_timedtest_start" || name == "guildwars_timedtest_end")
			{
				// The steps last an hour while the timed test runs, a day again after it; the current step from now.
				week["StepTime"] = name == "guildwars_timedtest_start" ? HourMilliseconds : DayMilliseconds;
				week["NextDayTime"] = call.Now + GuildWarsStepTime(week);
				if ((int)week["Day"] < 0)
					week["StartTime"] = week["NextDayTime"];
				File.WriteAllText(GuildWarsFile, week.ToString());
			}
			else
				throw FunctionError.Recoverable("This server does not offer " + name + ".");
			call.Log("  guild wars: " + name);
			return SimpleResult(call);
		}

		/// <summary>A battle against the defender of the hero's next guild war battle, for one of its battles left.</summary>
		private JToken StartGuildWarBattle(FunctionCall call)
		{
			JObject guild = CallersGuild(call);
			JObject week = GuildWarsWeek(call.Now);
			JObject mine = HeroGuildWars(call.Changes, week);
			UserRecord defender = PlaysGuildWars(call.Record.Hero, guild, week) && GuildWarsTokens(mine, week) > 0 ? GuildWarsDefender(guild, mine, week) : null;
			if (defender == null || defender.Username != call.GetString("OpponentId"))
				throw FunctionError.Recoverable("[NOT_ENOUGH_GUILDWAR_TOKENS]");
			call.Record.Battle = new BattleTicket { Token = NewToken(), KingdomId = call.GetInt("KingdomId"), OpponentId = defender.Username, GuildWar = true };
			call.Log("  guild war battle against " + defender.Username);
			return BattleStarted(call);
		}

		/// <summary>
		/// A guild war battle's result: it counts as fought against the day's guild; a victory wins the economy's
		/// GuildWarsBattlePoints for the battle's place, for the hero and its guild.
		/// </summary>
		private JToken SubmitGuildWarResult(FunctionCall call, BattleTicket ticket)
		{
			bool victory = call.GetInt("Result") > 0;
			JObject guild = CallersGuild(call);
			JObject week = GuildWarsWeek(call.Now);
			JObject mine = HeroGuildWars(call.Changes, week);
			int current = GuildWarsCurrentGuild(mine, week);
			int battle = (int)mine["Fought"][current];
			int[] points = Data.Economy.GuildWarsBattlePoints ?? new int[0];
			int won = victory && points.Length > 0 ? points[Math.Min(battle, points.Length - 1)] : 0;
			mine["Fought"][current] = battle + 1;
			mine["Wins"][current] = (int)mine["Wins"][current] + (victory ? 1 : 0);
			mine["Points"][current] = (int)mine["Points"][current] + won;
			JArray battles = mine["Battles"] as JArray ?? new JArray(Enumerable.Range(0, GuildWarsDays).Select(d => new JArray()));
			((JArray)battles[current]).Add(new JObject(new JProperty("N", Users.Find(ticket.OpponentId)?.Hero["Name"]), new JProperty("W", victory ? 1 : 0), new JProperty("L", victory ? 0 : 1)));
			mine["Battles"] = battles;
			call.Changes.Set("GuildWarsProgress", mine);
			JObject results = (JObject)guild["GuildWarsResults"][current];
			results[victory ? "W" : "L"] = (int)results[victory ? "W" : "L"] + 1;
			results["S"] = (int)results["S"] + won;
			SaveGuild(guild);
			call.Record.Results.Add(new BattleResult { Result = victory ? 1 : 0, Time = call.Now });
			call.Record.Battle = null;
			call.Log("  guild war " + (victory ? "victory" : "defeat") + " against " + ticket.OpponentId + ": " + won + " points");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("RewardData", new JObject(new JProperty("GuildWarsScore", won))),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray()),
				new JProperty("BasicLiveEventArray", new JArray()));
		}

		#endregion
	}
}

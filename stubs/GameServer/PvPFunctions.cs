// Stand-in for the game's server: PvP (get_pvp_data, its battles, set_defenders, scout_opponent, collect_pvp_rewards), its opponents the other players in the data folder with their defence teams.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private const int PvPOpponentsShown = 3;
		private const int PvPLeaderboardShown = 10;

		/// <summary>
		/// The hero's PvP standing: its opponents (ranked and casual alike: the other named players
		/// whose defence team is full, the nearest in PvP score first), the leaderboard of all named
		/// players by PvP score (each behind those with as many points), its own entry and stats. A refresh of a list costs the economy's
		/// PvPRankedRefresh_Cost gems or PvPCasualRefresh_Cost gold.
		/// </summary>
		private JToken GetPvPData(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			HeroChanges changes = call.Changes;
			if (call.GetBool("RefreshRanked"))
				Pay(changes, "Gems", Data.Economy.PvPRankedRefresh_Cost);
			if (call.GetBool("RefreshCasual"))
				Pay(changes, "Gold", Data.Economy.PvPCasualRefresh_Cost);
			changes.Set("ScoutCost", Data.PvPJson["ScoutCost"]);
			changes.Set("HasPvPRewards", call.Record.PvPDefenseRewards != null || RankRewardDue(call.Record.Hero, call.Now) != null);

			List<UserRecord> players = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["Name"] != "unknown");
			players.Add(call.Record);
			players = players.OrderByDescending(r => ((int?)r.Hero["PvPScore"] ?? 0)).ThenBy(r => r == call.Record).ToList();
			int score = changes.GetInt("PvPScore");
			JArray opponents = new JArray(players
				.Where(r => r != call.Record && DefenseTroops(r.Hero).Count(t => t != null) == 4)
				.OrderBy(r => Math.Abs(((int?)r.Hero["PvPScore"] ?? 0) - score))
				.Take(PvPOpponentsShown)
				.Select(r => Opponent(r.Hero)));
			JArray leaderboard = new JArray(players.Take(PvPLeaderboardShown).Select(r => LeaderboardEntry(r, players.IndexOf(r) + 1)));
			call.Log("  PvP: " + opponents.Count + " opponents, rank " + (players.IndexOf(call.Record) + 1) + " of " + players.Count);

			return new JObject(
				new JProperty("NewHeroData", changes.NewHeroData(call.Now)),
				new JProperty("Opponents", opponents),
				new JProperty("OpponentsCasual", opponents.DeepClone()),
				new JProperty("BattleLogs", new JArray()),
				new JProperty("Leaderboard", leaderboard),
				new JProperty("MyRank", LeaderboardEntry(call.Record, players.IndexOf(call.Record) + 1)),
				new JProperty("Stats", call.Record.Hero["PvPStats"]?.DeepClone() ?? new JObject()),
				new JProperty("PvPScore", score),
				new JProperty("PvPTier", changes.GetInt("PvPTier")),
				new JProperty("EventName", string.Empty),
				new JProperty("EventEndTime", (call.Now / DayMilliseconds + 7 - (call.Now / DayMilliseconds + 3) % 7) * DayMilliseconds / 1000),
				new JProperty("RankingRewards", Data.PvPJson["RankRewards"].DeepClone()),
				new JProperty("WeeklyRewards", new JArray()),
				new JProperty("DefensePreference", call.Record.Hero["DefenseTeamPreferences"]?.DeepClone()));
		}

		/// <summary>An opponent's hero with what an invasion of it wins or loses (PvP.json).</summary>
		private JObject Opponent(JObject hero)
		{
			JObject opponent = (JObject)hero.DeepClone();
			opponent["GoldToWin"] = Data.PvPJson["InvadeWinGold"].DeepClone();
			opponent["GloryToWin"] = Data.PvPJson["InvadeWinGlory"].DeepClone();
			opponent["TrophiesToWin"] = 0;
			opponent["PointsToWin"] = Data.PvPJson["InvadeWinScore"].DeepClone();
			opponent["PointsToLose"] = 0;
			opponent["TeamScoreDefense"] = DefenseTeamScore(hero);
			return opponent;
		}

		/// <summary>
		/// The hero's defence team's score as the game's Team.GetTeamScore reckons it: each owned troop's level, traits and
		/// rarity, the hero's level, weapon and class where the team has the hero, and the bonuses of its level, stats and guild.
		/// </summary>
		private int DefenseTeamScore(JObject hero)
		{
			int Field(string name) => (int?)hero[name] ?? 0;
			int?[] team = DefenseTroops(hero);
			string classCode = (string)hero["Teams"][Field("DefenseTeam")]["Class"];
			JObject heroClass = string.IsNullOrEmpty(classCode) ? null : hero["ClassData"]?[classCode] as JObject;
			// The team's members, as GWUserData.GetTroops lists them: the hero (its id or a weapon's), then the troops owned.
			bool IsHero(int? id) => id == GWDataConstants.Troop_Hero_ID || (id >= GWDataConstants.Weapon_ID_Min && id < GWDataConstants.Weapon_ID_Max);
			List<int?> members = team.Where(t => t > 0 && (IsHero(t) || hero["Troops"]?[t.ToString()] is JObject)).ToList();
			int score = 0;
			for (int i = 0; i < members.Count; i++)
			{
				if (!IsHero(members[i]))
				{
					JObject troop = (JObject)hero["Troops"][members[i].ToString()];
					GWTroopData data = Data.World.GetTroop(members[i].Value);
					int traits = (int?)troop["TraitsOwned"] ?? 0;
					score += ((int?)troop["Level"] ?? 0) * 35 + traits * traits * 50 + (data == null ? (int?)troop["CurrentRarity"] ?? 0 : CurrentRarity(troop, data)) * 25;
				}
				else if (team[i] >= 1000 && team[i] <= 2000)
				{
					int weaponLevel = (int?)hero["ProgressWeapons"]?[team[i].ToString()]?["Level"] ?? 0;
					int classTraits = (int?)heroClass?["TraitsOwned"] ?? 0;
					score += 60 + Math.Min(Field("Level"), 100) * 4 + weaponLevel * weaponLevel * 3 + classTraits * classTraits * 50 + ((int?)heroClass?["Level"] ?? 0) * 17
						+ (heroClass?["ChampionTraits"] as JArray ?? new JArray()).Select((t, j) => (int)t > 0 ? Math.Max(j * 30, 30) : 0).Sum();
				}
			}
			int statues = Math.Min((hero["GuildStatueLevels"] as JArray)?.Sum(l => (int)l) ?? 0, 500);
			int Bonuses(string prefix) => (Field(prefix + "ArmorBonus") + Field(prefix + "HealthBonus")) * 40 + Field(prefix + "AttackBonus") * 60 + Field(prefix + "MagicBonus") * 80;
			return score + Field("Level") * 2250 / (Field("Level") + 140) + Bonuses("Troop") + Bonuses("RenownTroop") + statues + Bonuses("GuildTroop");
		}

		private static void Pay(HeroChanges changes, string currency, int cost)
		{
			if (changes.GetInt(currency) < cost)
				throw FunctionError.Recoverable("Not enough " + currency + ".");
			changes.Add(currency, -cost);
		}

		/// <summary>The troops of the hero's defence team (its DefenseTeam'th team), four slots.</summary>
		private static int?[] DefenseTroops(JObject hero)
		{
			JArray teams = hero["Teams"] as JArray;
			int index = (int?)hero["DefenseTeam"] ?? 0;
			JArray troops = teams != null && index >= 0 && index < teams.Count ? teams[index]["Troops"] as JArray : null;
			int?[] slots = new int?[4];
			for (int i = 0; troops != null && i < troops.Count && i < slots.Length; i++)
				slots[i] = troops[i].Type == JTokenType.Integer ? (int?)troops[i] : null;
			return slots;
		}

		private static JObject LeaderboardEntry(UserRecord record, int rank)
		{
			return new JObject(
				new JProperty("Name", record.Hero["Name"]),
				new JProperty("UserId", record.Username),
				new JProperty("Level", record.Hero["Level"]),
				new JProperty("Rank", rank),
				new JProperty("Score", (int?)record.Hero["PvPScore"] ?? 0),
				new JProperty("Stats", record.Hero["PvPStats"]?.DeepClone() ?? new JObject()),
				new JProperty("GuildName", record.Hero["GuildName"]));
		}

		/// <summary>
		/// Hands out a token for an invasion of another player (OpponentId) whose defence team is full,
		/// fought in the opponent's home kingdom; it costs the economy's BattleCostInvade_Gold.
		/// </summary>
		private JToken StartPvPBattle(FunctionCall call)
		{
			UserRecord opponent = Users.Find(call.GetString("OpponentId") ?? string.Empty);
			if (opponent == null || opponent.Username == call.Record.Username || DefenseTroops(opponent.Hero).Count(t => t != null) != 4)
				throw FunctionError.Recoverable("There is no such opponent.");
			if (call.GetInt("KingdomId") != ((int?)opponent.Hero["HomeKingdomId"] ?? 0))
				throw FunctionError.Recoverable("The battle is fought in the opponent's home kingdom.");
			Pay(call.Changes, "Gold", Data.Economy.BattleCostInvade_Gold);

			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = call.GetInt("KingdomId"),
				OpponentId = opponent.Username,
			};
			call.Log("  PvP battle against " + opponent.Username);
			return BattleStarted(call);
		}

		/// <summary>
		/// The result of an invasion: a victory gives the invader the PvP data's InvadeWinScore points,
		/// InvadeWinGold gold and InvadeWinGlory glory, and counts in both players' PvP stats (the invader's invasions, the defender's defences).
		/// The new rank is the invader's place among all named players by PvP score.
		/// </summary>
		private JToken SubmitPvPResult(FunctionCall call, BattleTicket ticket)
		{
			bool victory = call.GetInt("Result") > 0;
			UserRecord record = call.Record;
			UserRecord opponent = Users.Find(ticket.OpponentId);
			int scoreOld = call.Changes.GetInt("PvPScore");
			int rankOld = PvPRank(record);
			call.Changes.Set("PvPScore", scoreOld + (victory ? (int)Data.PvPJson["InvadeWinScore"] : 0));
			int gold = victory ? (int)Data.PvPJson["InvadeWinGold"] : 0, glory = victory ? (int)Data.PvPJson["InvadeWinGlory"] : 0;
			call.Changes.Add("Gold", gold);
			AddGlory(call.Changes, glory);
			call.Changes.Set("PvPStats", CountPvP(record.Hero, victory ? "InvadesWon" : "InvadesLost"));
			int rankNew = PvPRank(record);
			call.Changes.Set("Rank", rankNew);
			call.Changes.Set("HasPvPRewards", record.PvPDefenseRewards != null || RankRewardDue(record.Hero, call.Now) != null);
			if (opponent != null)
			{
				opponent.Hero["PvPStats"] = CountPvP(opponent.Hero, victory ? "DefendsLost" : "DefendsWon");
				AddDefenseReward(opponent, !victory);
				Users.Save(opponent);
			}
			record.Results.Add(new BattleResult { Result = victory ? 1 : 0, Time = call.Now });
			record.Battle = null;
			call.Log("  PvP " + (victory ? "victory" : "defeat") + " against " + ticket.OpponentId + ": rank " + rankOld + " to " + rankNew);

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("NewRankData", new JObject(
					new JProperty("RankOld", rankOld),
					new JProperty("RankNew", rankNew),
					new JProperty("PvPScoreOld", scoreOld),
					new JProperty("PvPScoreNew", call.Changes.GetInt("PvPScore")),
					new JProperty("Result", victory ? "win" : "loss"))),
				new JProperty("RewardData", new JObject(new JProperty("Gold", gold), new JProperty("Glory", glory))),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray()),
				new JProperty("BasicLiveEventArray", new JArray()));
		}

		/// <summary>The hero's PvP stats with one more of the count and of its weekly count.</summary>
		private static JObject CountPvP(JObject hero, string count)
		{
			JObject stats = (hero["PvPStats"] as JObject)?.DeepClone() as JObject ?? new JObject();
			stats[count] = ((int?)stats[count] ?? 0) + 1;
			stats[count + "Weekly"] = ((int?)stats[count + "Weekly"] ?? 0) + 1;
			return stats;
		}

		/// <summary>The hero's place among all named players by PvP score, behind those with as many points.</summary>
		private int PvPRank(UserRecord record)
		{
			int score = (int?)record.Hero["PvPScore"] ?? 0;
			return 1 + Users.Heroes(r => r.Username != record.Username && (string)r.Hero["Name"] != "unknown").Count(r => ((int?)r.Hero["PvPScore"] ?? 0) >= score);
		}

		/// <summary>Makes the hero's Team'th team, a full one, its PvP defence team.</summary>
		private JToken SetDefenders(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JArray teams = call.Record.Hero["Teams"] as JArray;
			int team = call.GetInt("Team", -1);
			if (teams == null || team < 0 || team >= teams.Count || (teams[team]["Troops"] as JArray ?? new JArray()).Count(t => t.Type == JTokenType.Integer) != 4)
				throw FunctionError.Recoverable("Only a full team defends.");
			call.Changes.Set("DefenseTeam", team);
			call.Log("  defence team " + team);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>Shows an opponent's team for the hero's ScoutCost gold.</summary>
		private JToken ScoutOpponent(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			Pay(call.Changes, "Gold", call.Changes.GetInt("ScoutCost"));
			call.Log("  scouted for " + call.Changes.GetInt("ScoutCost") + " gold");
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Pays the defence rewards other players' invasions earned the hero's defence team since the last
		/// collection (DefenseData: its victories, defeats and the PvP data's DefendWinGold and DefendWinGlory
		/// for each victory), and the reward of the rank tier its last PvP battle reached (TierData), once a
		/// week for each better tier.
		/// </summary>
		private JToken CollectPvPRewards(FunctionCall call)
		{
			Authenticate(call);
			JObject rewards = call.Record.PvPDefenseRewards;
			if (rewards != null)
			{
				call.Changes.Add("Gold", (int)rewards["Gold"]);
				AddGlory(call.Changes, (int)rewards["Glory"]);
			}
			JObject tier = RankRewardDue(call.Record.Hero, call.Now);
			if (tier != null)
			{
				call.Changes.Add("Gold", (int?)tier["Gold"] ?? 0);
				call.Changes.Add("Gems", (int?)tier["Gems"] ?? 0);
				AddGlory(call.Changes, (int?)tier["Glory"] ?? 0);
				call.Record.Hero["PvPTierRewardCollected"] = (int)tier["Rank"];
				call.Record.Hero["PvPTierRewardWeek"] = PvPWeek(call.Now);
			}
			call.Record.PvPDefenseRewards = null;
			call.Changes.Set("HasPvPRewards", false);
			call.Log("  PvP defence rewards " + (rewards?.ToString(Newtonsoft.Json.Formatting.None) ?? "none") + ", rank reward " + (tier?.ToString(Newtonsoft.Json.Formatting.None) ?? "none"));
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("DefenseData", rewards),
				new JProperty("TierData", tier),
				new JProperty("PvPTierRewardCollected", (int?)tier?["Rank"] ?? 0));
		}

		/// <summary>The PvP week (its end is get_pvp_data's EventEndTime).</summary>
		private static long PvPWeek(long now)
		{
			return (now / DayMilliseconds + 3) / 7;
		}

		/// <summary>
		/// The PvP data's rank tier (RankRewards, the best first: a tier holds the ranks down to its Rank) of the
		/// rank the hero's last PvP battle gave it, if its reward is not yet collected this week: neither it nor
		/// a better tier's.
		/// </summary>
		private JObject RankRewardDue(JObject hero, long now)
		{
			int rank = (int?)hero["Rank"] ?? 0;
			JObject tier = rank > 0 ? Data.PvPJson["RankRewards"].Cast<JObject>().FirstOrDefault(t => rank <= (int)t["Rank"]) : null;
			int collected = (long?)hero["PvPTierRewardWeek"] == PvPWeek(now) ? (int?)hero["PvPTierRewardCollected"] ?? 0 : 0;
			return tier != null && (collected == 0 || (int)tier["Rank"] < collected) ? (JObject)tier.DeepClone() : null;
		}

		/// <summary>Counts a defence in the defender's rewards to collect.</summary>
		private void AddDefenseReward(UserRecord defender, bool won)
		{
			JObject rewards = defender.PvPDefenseRewards ?? new JObject(new JProperty("Victories", 0), new JProperty("Defeats", 0), new JProperty("Gold", 0), new JProperty("Glory", 0));
			rewards[won ? "Victories" : "Defeats"] = (int)rewards[won ? "Victories" : "Defeats"] + 1;
			rewards["Gold"] = (int)rewards["Gold"] + (won ? (int)Data.PvPJson["DefendWinGold"] : 0);
			rewards["Glory"] = (int)rewards["Glory"] + (won ? (int)Data.PvPJson["DefendWinGlory"] : 0);
			defender.PvPDefenseRewards = rewards;
			defender.Hero["HasPvPRewards"] = true;
		}
	}
}

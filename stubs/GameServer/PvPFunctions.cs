// Stand-in for the game's server: PvP (get_pvp_data, get_invade_player_v2), its opponents the other players in the data folder with their defence teams.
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
		/// players by PvP score, its own entry and stats. A refresh of a list costs the economy's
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

			List<UserRecord> players = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["Name"] != "unknown");
			players.Add(call.Record);
			players = players.OrderByDescending(r => ((int?)r.Hero["PvPScore"] ?? 0)).ToList();
			int score = changes.GetInt("PvPScore");
			JArray opponents = new JArray(players
				.Where(r => r != call.Record && DefenseTroops(r.Hero).Count(t => t != null) == 4)
				.OrderBy(r => Math.Abs(((int?)r.Hero["PvPScore"] ?? 0) - score))
				.Take(PvPOpponentsShown)
				.Select(r => r.Hero.DeepClone()));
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
				new JProperty("RankingRewards", new JArray()),
				new JProperty("WeeklyRewards", new JArray()),
				new JProperty("DefensePreference", call.Record.Hero["DefenseTeamPreferences"]?.DeepClone()));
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
	}
}

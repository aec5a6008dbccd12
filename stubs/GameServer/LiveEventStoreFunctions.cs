// Stand-in for the game's server: the live events' store (its steps, the event's GachaItems, sold as the shop's items are) and their leaderboards (the players, or for the Tower of Doom the guilds, ranked by their event points), from the records.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>How many entries the overall leaderboard lists (LiveEventsOverallLeaderboardTab's MAX_LEADERBOARD_ENTRIES).</summary>
		private const int LiveEventLeaderboardTop = 100;

		/// <summary>A record's points in the event, as its ProgressArray counts them: the class and delve events' own, the others' battles won.</summary>
		private static int LiveEventPoints(UserRecord record, string eventId)
		{
			return (int?)record.LiveEvents[eventId]?["Points"] ?? (int?)record.LiveEvents[eventId]?["Wins"] ?? 0;
		}

		/// <summary>A player's leaderboard entry (LiveEventsLeaderboardData's format): its points, and its battles won, in EnemyLevel too, as the game reads them there for all events but the class event.</summary>
		private static JObject LiveEventPlayerEntry(UserRecord record, string eventId)
		{
			int wins = (int?)record.LiveEvents[eventId]?["Wins"] ?? 0;
			return new JObject(new JProperty("DisplayName", record.Hero["Name"]), new JProperty("Id", record.Username), new JProperty("GuildName", record.Hero["GuildName"] ?? "none"),
				new JProperty("Level", record.Hero["Level"]), new JProperty("EnemyLevel", wins), new JProperty("BattlesWon", wins), new JProperty("Score", LiveEventPoints(record, eventId)));
		}

		/// <summary>
		/// The event's store step the hero has reached (GachaProgress), its leaderboards and the caller's own place:
		/// GlobalLeaderboard the players (the Tower of Doom's: the guilds, by their members' points) by their points,
		/// PlayerLeaderboardEntry, PlayerRanking (from 0; entries of equal points share it) and PlayerPercentile
		/// the caller's (or the caller's guild's); GuildLeaderboard the members of the caller's guild. The rank rewards
		/// (GlobalLeaderboardRewardArray) and the store's steps (GachaItems) are the event's own.
		/// </summary>
		private void AddLiveEventStandings(FunctionCall call, JObject data, JObject progress)
		{
			string id = (string)data["Id"];
			data["GachaProgress"] = (int?)progress["GachaProgress"] ?? 0;
			List<UserRecord> players = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["Name"] != "unknown");
			players.Add(call.Record);
			string guildId = (string)call.Record.Hero["GuildId"];
			List<JObject> entries;
			string ownId = call.Record.Username;
			if ((int)data["Type"] == (int)LiveEventsData.EventType.TowerOfDoom)
			{
				ownId = guildId;
				entries = AllGuilds().Select(g =>
				{
					UserRecord[] members = players.Where(r => (string)r.Hero["GuildId"] == (string)g["Id"]).ToArray();
					JObject entry = new JObject(new JProperty("DisplayName", g["Name"]), new JProperty("Id", g["Id"]), new JProperty("Level", g["Level"]),
						new JProperty("Score", members.Sum(r => LiveEventPoints(r, id))), new JProperty("TotalMembers", members.Length));
					foreach (string field in new[] { "Shield", "ShieldColor", "ShieldMask", "ShieldMaskColor", "ShieldFrame", "ShieldFrameColor", "ShieldEmblem", "ShieldEmblemColor" })
						entry[field] = g[field]?.DeepClone();
					return entry;
				}).ToList();
			}
			else
				entries = players.Select(r => LiveEventPlayerEntry(r, id)).ToList();
			entries = entries.OrderByDescending(e => (int)e["Score"]).ToList();
			JObject own = entries.FirstOrDefault(e => (string)e["Id"] == ownId);
			int ranking = own == null ? entries.Count : entries.Count(e => (int)e["Score"] > (int)own["Score"]);
			data["GlobalLeaderboard"] = new JArray(entries.Take(LiveEventLeaderboardTop));
			data["PlayerLeaderboardEntry"] = own?.DeepClone();
			data["PlayerRanking"] = ranking;
			data["PlayerPercentile"] = (int)Math.Ceiling((ranking + 1) * 100.0 / Math.Max(entries.Count, ranking + 1));
			data["GuildLeaderboard"] = new JArray(players.Where(r => !string.IsNullOrEmpty(guildId) && (string)r.Hero["GuildId"] == guildId)
				.Select(r => LiveEventPlayerEntry(r, id)).OrderByDescending(e => (int)e["Score"]));
		}

		/// <summary>
		/// A shop item bought (complete_purchase, paid already) that is a step of a running live event's store (its
		/// GachaItems) is the hero's next step there: it moves GachaProgress on by one. A step bought out of turn,
		/// or more than one at a time, is refused.
		/// </summary>
		private void BuyLiveEventStoreStep(FunctionCall call, JObject item, int count)
		{
			string name = ((string)item["ReferenceName"]).Replace(" ", string.Empty);
			foreach (JObject ev in RunningLiveEvents(call.Now).Children<JObject>())
			{
				int step = (ev["GachaItems"] as JArray)?.Values<string>().ToList().FindIndex(s => string.Equals(s.Replace(" ", string.Empty), name, StringComparison.OrdinalIgnoreCase)) ?? -1;
				if (step < 0)
					continue;
				JObject progress = LiveEventProgress(call, ev);
				if (step != ((int?)progress["GachaProgress"] ?? 0) || count != 1)
					throw FunctionError.Recoverable("This step of the event's store is not the next one.");
				progress["GachaProgress"] = step + 1;
				call.Log("  live event " + ev["Id"] + " store step " + step + " bought");
			}
		}
	}
}

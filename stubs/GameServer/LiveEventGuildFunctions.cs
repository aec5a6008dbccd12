// Stand-in for the game's server: the guild's live events, the raid boss and the invasion (opened from the guild hub), their guild's points and the hero's own entry.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// For the guild's events, LiveEventData's ProgressArray gains the guild's points (GuildTotalScore): the
		/// sum of its members' battles won in the event, from their records (the caller's as it is before it is
		/// saved); and the hero's own entry (PlayerLeaderboardEntry: its points, and its battles won in EnemyLevel),
		/// which the overview's damage or towers destroyed shows.
		/// </summary>
		private void AddGuildEventProgress(FunctionCall call, JObject data)
		{
			LiveEventsData.EventType type = (LiveEventsData.EventType)(int)data["Type"];
			if (type != LiveEventsData.EventType.RaidBoss && type != LiveEventsData.EventType.Invasion)
				return;
			string id = ((int)data["Id"]).ToString();
			int wins = (int)data["ProgressArray"][(int)LiveEventsData.ScoreType.IndividualBattlesWon];
			JObject guild = FindGuild((string)call.Record.Hero["GuildId"]);
			if (guild != null)
			{
				int others = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["GuildId"] == (string)guild["Id"])
					.Sum(r => (int?)r.LiveEvents[id]?["Wins"] ?? 0);
				data["ProgressArray"][(int)LiveEventsData.ScoreType.GuildTotalScore] = others + wins;
			}
			data["PlayerLeaderboardEntry"] = new JObject(
				new JProperty("DisplayName", call.Record.Hero["Name"]),
				new JProperty("Id", call.Record.Username),
				new JProperty("GuildName", call.Record.Hero["GuildName"]),
				new JProperty("Level", call.Record.Hero["Level"]),
				new JProperty("EnemyLevel", wins),
				new JProperty("Score", data["ProgressArray"][(int)LiveEventsData.ScoreType.IndividualScore]));
		}
	}
}

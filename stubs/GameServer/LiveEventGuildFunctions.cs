// Stand-in for the game's server: the guild's live events, the raid boss and the invasion (opened from the guild hub), and their guild's points.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// For the guild's events, LiveEventData's ProgressArray gains the guild's points (GuildTotalScore): the
		/// sum of its members' points in the event, from their records (the caller's as it is before it is saved).
		/// </summary>
		private void AddGuildEventProgress(FunctionCall call, JObject data)
		{
			LiveEventsData.EventType type = (LiveEventsData.EventType)(int)data["Type"];
			JObject guild = FindGuild((string)call.Record.Hero["GuildId"]);
			if ((type != LiveEventsData.EventType.RaidBoss && type != LiveEventsData.EventType.Invasion) || guild == null)
				return;
			string id = ((int)data["Id"]).ToString();
			int others = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["GuildId"] == (string)guild["Id"]).Sum(r => LiveEventPoints(r, id));
			data["ProgressArray"][(int)LiveEventsData.ScoreType.GuildTotalScore] = others + LiveEventPoints(call.Record, id);
		}
	}
}

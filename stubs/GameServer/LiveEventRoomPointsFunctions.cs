// Stand-in for the game's server: the delve event's points, which each room of its floor cleared earns as the room's card offers them.
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// A delve event's room cleared earns the points its card offers: the economy's DelveEventRoomPointsBoss for the
		/// floor's end room, DelveEventRoomPointsBase for the others, times the floor's level (its battle's).
		/// </summary>
		private void AddDelveEventRoomPoints(JObject ev, JObject progress, int room)
		{
			if (!IsLiveEventType(ev, LiveEventsData.EventType.Delve))
				return;
			GWEconomyModel economy = Data.Economy;
			int points = room == (int)progress["Floor"]["EndRoomIndex"] ? economy.DelveEventRoomPointsBoss : economy.DelveEventRoomPointsBase;
			progress["Points"] = ((int?)progress["Points"] ?? 0) + points * (int)ev["BattleArray"][(int?)progress["FloorIndex"] ?? 0]["Level"];
		}

		/// <summary>
		/// The delve event's points earned (its IndividualScore, which its overview shows): its rooms' points.
		/// </summary>
		private static void DelveEventPointsData(JObject ev, JObject progress, JObject data)
		{
			if (IsLiveEventType(ev, LiveEventsData.EventType.Delve))
				data["ProgressArray"][(int)LiveEventsData.ScoreType.IndividualScore] = (int?)progress["Points"] ?? 0;
		}
	}
}

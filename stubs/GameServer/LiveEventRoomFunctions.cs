// Stand-in for the game's server: the rooms of a live event's floor, the Tower of Doom's and the delve event's, fought as a delve's rooms are.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private static bool IsLiveEventFloorType(JObject ev)
		{
			return IsLiveEventType(ev, LiveEventsData.EventType.Delve) || IsLiveEventType(ev, LiveEventsData.EventType.TowerOfDoom);
		}

		/// <summary>
		/// The room a tower's or a delve event's start_battle fights: the room card's (CurrentBattleId, the room's index
		/// on the floor, as a delve's), an open room of the hero's floor.
		/// </summary>
		private static int LiveEventRoomIndex(FunctionCall call, JObject progress)
		{
			int room = call.GetInt("CurrentBattleId", -1);
			JArray rooms = (progress["Floor"] as JObject)?["Rooms"] as JArray;
			if (rooms == null || room < 0 || room >= rooms.Count || (int)rooms[room]["Status"] != (int)DelveRoomData.RoomStatus.Unlocked)
				throw FunctionError.Recoverable("The event's room " + room + " is not open.");
			return room;
		}

		/// <summary>
		/// The hero's floor stays until submit_delve leaves it, however the battles won move the stage on; the next
		/// floor, the event's Floor anew, is the current battle's (CurrentBattleIndex, its FloorIndex). A floor starts as
		/// a delve at its current level does: its treasure multiplier the economy's CurrentDelveStartTreasureMultiplier,
		/// no chest. The delve event's floor is in progress with the hero's selected team, as a delve started is
		/// (DelveTeam, which its team screen fights with).
		/// </summary>
		private void LiveEventFloorForBattle(FunctionCall call, JObject ev, JObject progress, int battle)
		{
			if (progress["Floor"] is JObject started && started["TreasureMultiplier"] == null)
			{
				progress["FloorIndex"] = battle;
				started["TreasureMultiplier"] = Data.Economy.CurrentDelveStartTreasureMultiplier;
				started["ChestLevel"] = 0;
				started["ChestChance"] = 0f;
			}
			if (progress["Floor"] is JObject floor && IsLiveEventType(ev, LiveEventsData.EventType.Delve) && floor["DelveTeam"] == null)
			{
				JObject hero = call.Record.Hero;
				JObject team = (JObject)hero["Teams"][(int?)hero["LastSelectedTeam"] ?? 0].DeepClone();
				team["Name"] = string.Empty;
				floor["DelveTeam"] = team;
			}
		}

		/// <summary>
		/// A won battle of a tower's or a delve event's room clears it and opens the rooms it leads to, as a delve's does.
		/// </summary>
		private void AddLiveEventRoomWin(FunctionCall call, BattleTicket ticket, JObject progress)
		{
			JObject ev = Data.EventsJson["LiveEvents"].Children<JObject>().FirstOrDefault(e => (int)e["Id"] == ticket.LiveEventId);
			if (ev == null || !IsLiveEventFloorType(ev) || !(progress["Floor"]?["Rooms"] is JArray rooms))
				return;
			ClearLiveEventRoom(progress, ticket.BattleId);
			AddDelveEventRoomPoints(ev, progress, ticket.BattleId);
			call.Log("  live event " + ticket.LiveEventId + " room " + ticket.BattleId + " cleared");
		}
	}
}

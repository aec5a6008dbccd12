// Stand-in for the game's server: what the minigames' live events, the pet rescue and the class event, answer beyond the bounty's (LiveEventFunctions.cs).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private static bool IsLiveEventType(JObject ev, LiveEventsData.EventType type)
		{
			return (int)ev["Type"] == (int)type;
		}

		/// <summary>
		/// The energy a battle of the event takes: none for the pet rescue (its fights tab starts them without any),
		/// one for the others.
		/// </summary>
		private static int LiveEventBattleEnergy(JObject ev)
		{
			return IsLiveEventType(ev, LiveEventsData.EventType.PetRescue) ? 0 : 1;
		}

		/// <summary>
		/// The battle a start_battle fights: the class event's one its stage sends (LiveEventBattleIndex), open to a
		/// hero of the event's class and not won in this round yet; a tower's or a delve event's room (LiveEventRoomIndex);
		/// the other events' current battle.
		/// </summary>
		private int LiveEventBattleIndex(FunctionCall call, JObject ev, JObject data)
		{
			if (IsLiveEventFloorType(ev))
				return LiveEventRoomIndex(call, LiveEventProgress(call, ev));
			if (!IsLiveEventType(ev, LiveEventsData.EventType.Class))
				return (int)data["CurrentBattleIndex"];
			int index = call.GetInt("LiveEventBattleIndex", -1);
			JArray battles = (JArray)data["BattleArray"];
			string classCode = Data.World.HeroClasses?.FirstOrDefault(c => c.Id == (int)ev["GachaTroop"])?.Code;
			if (classCode == null || (call.Record.Hero["ClassData"] as JObject)?[classCode] == null)
				throw FunctionError.Recoverable("The class event's battles are for the heroes of its class.");
			if (index < 0 || index >= battles.Count || (int)battles[index]["State"] == (int)LiveEventsReward.RewardState.Complete)
				throw FunctionError.Recoverable("The class event's battle " + index + " is not open.");
			return index;
		}

		/// <summary>
		/// The class event's battles (its fights tab's stages), each complete once won in this round, and its points
		/// (IndividualScore), the levels of the battles won, which its stages show as their points.
		/// </summary>
		private static void MinigameEventData(JObject ev, JObject progress, JObject data)
		{
			if (!IsLiveEventType(ev, LiveEventsData.EventType.Class))
				return;
			JArray round = progress["Round"] as JArray ?? new JArray();
			JArray battles = (JArray)data["BattleArray"];
			for (int i = 0; i < battles.Count; i++)
				battles[i]["State"] = (int)(round.Values<int>().Contains(i) ? LiveEventsReward.RewardState.Complete : LiveEventsReward.RewardState.Active);
			data["ProgressArray"][(int)LiveEventsData.ScoreType.IndividualScore] = (int?)progress["Points"] ?? 0;
		}

		/// <summary>
		/// A won class event battle scores its level in points and is won for this round; once each battle is, the
		/// next round opens them again.
		/// </summary>
		private void AddMinigameEventWin(BattleTicket ticket, JObject progress)
		{
			JObject ev = Data.EventsJson["LiveEvents"].Children<JObject>().FirstOrDefault(e => (int)e["Id"] == ticket.LiveEventId);
			if (ev == null || !IsLiveEventType(ev, LiveEventsData.EventType.Class))
				return;
			JArray battles = (JArray)ev["BattleArray"];
			JArray round = progress["Round"] as JArray ?? new JArray();
			round.Add(ticket.BattleId);
			progress["Round"] = round.Count < battles.Count ? round : new JArray();
			progress["Points"] = ((int?)progress["Points"] ?? 0) + (int)battles[ticket.BattleId]["Level"];
		}
	}
}

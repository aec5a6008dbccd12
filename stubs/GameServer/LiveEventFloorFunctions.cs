// Stand-in for the game's server: a live event's floor cleared (its rooms, by a battle won or a scroll) and left (submit_delve with the event's id), the Tower of Doom's and the delve event's.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// A room of the hero's floor cleared, by its battle won or a scroll: it is complete and opens the rooms it leads
		/// to, and adds its values to the floor's multiplier and chest, as a delve's; its end room cleared completes the
		/// floor, as a delve's end room does.
		/// </summary>
		private void ClearLiveEventRoom(JObject progress, int room)
		{
			JObject floor = (JObject)progress["Floor"];
			AddDelveRoomValues(floor, ClearDelveRoom((JArray)floor["Rooms"], room));
			if (room == (int)floor["EndRoomIndex"])
				floor["Status"] = (int)DelveDataProgress.ProgressStatus.Complete;
		}

		/// <summary>
		/// submit_delve with a running tower's or delve event's id (DelveId): the hero leaves its floor, complete or not.
		/// The floor's chest pays as a delve's does (none before a chest level is reached), and the event's floor is
		/// the hero's anew, answered in DelveDataProgress for the map to show in place.
		/// </summary>
		private JToken SubmitLiveEventFloor(FunctionCall call, JObject ev)
		{
			JObject progress = LiveEventProgress(call, ev);
			JArray rewards = DelveChestRewards(call, (JObject)progress["Floor"]);
			progress["Floor"] = ev["Floor"].DeepClone();
			call.Log("  live event " + ev["Id"] + " floor left, chest rewards " + rewards.Count);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("DelveDataProgress", LiveEventData(call, ev)["DelveDataProgress"]),
				new JProperty("ChestRewards", new JArray()),
				new JProperty("ChestSimpleRewards", rewards),
				new JProperty("ActiveDelveIdArray", ActiveDelveIds(call.Record)));
		}

		/// <summary>The running tower or delve event whose id the delve's is, or none.</summary>
		private JObject LiveEventWithFloor(FunctionCall call, int delveId)
		{
			return RunningLiveEvents(call.Now).Children<JObject>().FirstOrDefault(ev => (int)ev["Id"] == delveId && IsLiveEventFloorType(ev));
		}
	}
}

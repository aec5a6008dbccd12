// Stand-in for the game's server: the events (pEvents at login, their points from battles, claim_event_reward), from the data's Events.json.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The data's events that run now (EventData's times are in seconds).
		/// </summary>
		private JArray RunningEvents(long now)
		{
			JArray running = new JArray();
			foreach (JObject ev in Data.EventsJson["Events"].Children<JObject>())
			{
				if ((long)ev["StartTime"] * 1000 < now && now < (long)ev["EndTime"] * 1000)
					running.Add(ev.DeepClone());
			}
			return running;
		}

		/// <summary>
		/// The progress event that runs now; the hero's points and claimed tiers start over when it
		/// is another than the one they were earned in.
		/// </summary>
		private JObject RunningProgressEvent(FunctionCall call)
		{
			foreach (JObject ev in RunningEvents(call.Now).Children<JObject>())
			{
				if ((string)ev["EventType"] != "ProgressEvent")
					continue;
				if (call.Record.EventStartTime != (long)ev["StartTime"])
				{
					call.Record.EventStartTime = (long)ev["StartTime"];
					call.Changes.Set("EventPoints", 0);
					call.Changes.Set("EventRewardsCollected", new JArray());
				}
				return ev;
			}
			return null;
		}

		/// <summary>
		/// A won battle of the event's BattleType ("all", or "quest" for a quest battle) earns the
		/// event's "win" points.
		/// </summary>
		private void AddEventPoints(FunctionCall call, bool victory, bool isQuest)
		{
			JObject ev = RunningProgressEvent(call);
			string battleType = ev == null ? null : (string)ev["BattleType"];
			if (!victory || battleType == null || !(battleType == "all" || (isQuest && battleType.Contains("quest"))))
				return;
			int points = 0;
			foreach (JToken each in (JArray)ev["Points"])
			{
				if ((string)each["Type"] == "win")
					points += (int)each["Amount"];
			}
			call.Changes.Add("EventPoints", points);
		}

		/// <summary>
		/// claim_event_reward: pays every tier of the running event that the hero's points reach
		/// and that is not claimed yet, and marks it claimed (EventRewardsCollected[tier] = 1).
		/// </summary>
		private JToken ClaimEventReward(FunctionCall call)
		{
			Authenticate(call);
			JObject ev = RunningProgressEvent(call);
			if (ev == null)
				throw FunctionError.Recoverable("No event runs now.");

			int points = call.Changes.GetInt("EventPoints");
			List<int> collected = call.Record.Hero["EventRewardsCollected"] is JArray done ? done.ToObject<List<int>>() : new List<int>();
			JArray rewards = new JArray();
			JArray tiers = (JArray)ev["Rewards"];
			for (int tier = 0; tier < tiers.Count; tier++)
			{
				if ((int)tiers[tier]["Points"] > points || (tier < collected.Count && collected[tier] == 1))
					continue;
				string field;
				string type = (string)tiers[tier]["Type"];
				if (TaskRewardFields.TryGetValue(type, out field))
					call.Changes.Add(field, (int)tiers[tier]["Amount"]);
				while (collected.Count <= tier)
					collected.Add(0);
				collected[tier] = 1;
				rewards.Add(new JObject(new JProperty("Type", type), new JProperty("Amount", (int)tiers[tier]["Amount"])));
			}
			if (rewards.Count == 0)
				throw FunctionError.Recoverable("No event reward to claim.");

			call.Changes.Set("EventRewardsCollected", new JArray(collected));
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", rewards));
		}
	}
}

// Stand-in for the game's server: the live events (live_event_get_info, live_event_save_team, live_event_collect_rewards, live_event_use_scroll, their battles), from the data's Events.json and the record's progress.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The data's live events that run now (LiveEventsData's dates are in seconds).
		/// </summary>
		private JArray RunningLiveEvents(long now)
		{
			JArray running = new JArray();
			foreach (JObject ev in Data.EventsJson["LiveEvents"].Children<JObject>())
			{
				if ((long)ev["StartDate"] * 1000 < now && now < (long)ev["EndDate"] * 1000)
					running.Add(ev);
			}
			return running;
		}

		/// <summary>
		/// BasicLiveEventArray at login (LiveEventsStartEndTime's format), with the guild war's; an event the hero has
		/// finished is Completed.
		/// </summary>
		private JArray BasicLiveEvents(UserRecord record, long now)
		{
			JArray basic = new JArray(GuildWarsLiveEvent(now));
			foreach (JObject ev in RunningLiveEvents(now).Children<JObject>())
			{
				basic.Add(new JObject(
					new JProperty("Id", ev["Id"]),
					new JProperty("Type", ev["Type"]),
					new JProperty("StartDate", ev["StartDate"]),
					new JProperty("EndDate", ev["EndDate"]),
					new JProperty("GachaTroop", ev["GachaTroop"]),
					new JProperty("Completed", LiveEventCompleted(record, ev))));
			}
			return basic;
		}

		/// <summary>
		/// Whether the hero has finished the event: every stage won (StageArray, battles won each, as LiveEventData
		/// judges them) and every reward stage collected.
		/// </summary>
		private static bool LiveEventCompleted(UserRecord record, JObject ev)
		{
			JObject progress = record.LiveEvents[((int)ev["Id"]).ToString()] as JObject;
			return progress != null && (int)progress["Wins"] >= ((JArray)ev["StageArray"]).Sum(stage => (int)stage["Total"])
				&& ((JArray)progress["Collected"]).Count >= ((JArray)ev["RewardStageArray"]).Count;
		}

		/// <summary>
		/// The running live event with the field's value (its Type or its Id), or a refusal.
		/// </summary>
		private JObject RunningLiveEvent(FunctionCall call, string field, int value)
		{
			foreach (JObject ev in RunningLiveEvents(call.Now).Children<JObject>())
			{
				if ((int)ev[field] == value)
					return ev;
			}
			throw FunctionError.Recoverable("This live event does not run now.");
		}

		/// <summary>
		/// The hero's progress in the event: its battles won, energy (EnergyPerDay again each day),
		/// team, the reward stages collected, and its floor's rooms and the event scrolls it starts
		/// with (the event's Floor and Scrolls).
		/// </summary>
		private JObject LiveEventProgress(FunctionCall call, JObject ev)
		{
			string id = ((int)ev["Id"]).ToString();
			JObject progress = call.Record.LiveEvents[id] as JObject;
			if (progress == null)
			{
				progress = new JObject(new JProperty("Wins", 0), new JProperty("Team", null), new JProperty("Collected", new JArray()),
					new JProperty("Floor", ev["Floor"]?.DeepClone()), new JProperty("Scrolls", ev["Scrolls"]?.DeepClone() ?? new JObject()));
				call.Record.LiveEvents[id] = progress;
			}
			long startDay = call.Now - call.Now % DayMilliseconds;
			if ((long?)progress["EnergyDay"] != startDay)
			{
				progress["EnergyDay"] = startDay;
				progress["Energy"] = ev["EnergyPerDay"];
			}
			return progress;
		}

		/// <summary>
		/// LiveEventData: the event with the hero's progress. The stages (StageArray, battles won
		/// each) before the battles won are complete and the next one is active; a reward stage
		/// (RewardStageArray, battles won in all, or the score of its type) is ready once reached, complete once collected.
		/// </summary>
		private JObject LiveEventData(FunctionCall call, JObject ev)
		{
			JObject progress = LiveEventProgress(call, ev);
			int wins = (int)progress["Wins"];
			JObject data = (JObject)ev.DeepClone();
			data["Energy"] = progress["Energy"];
			data["EventTeam"] = progress["Team"].DeepClone();
			data["ProgressArray"] = new JArray(wins, wins, 0);
			AddGuildEventProgress(call, data);
			MinigameEventData(ev, progress, data);
			DelveEventPointsData(ev, progress, data);
			data["NextResetDate"] = ((long)progress["EnergyDay"] + DayMilliseconds) / 1000;

			int before = 0;
			int current = -1;
			JArray stages = (JArray)data["StageArray"];
			for (int i = 0; i < stages.Count; i++)
			{
				int total = (int)stages[i]["Total"];
				bool done = wins >= before + total;
				if (!done && current < 0)
					current = i;
				stages[i]["State"] = (int)(done ? LiveEventsReward.RewardState.Complete : i == current ? LiveEventsReward.RewardState.Active : LiveEventsReward.RewardState.Locked);
				stages[i]["Current"] = Math.Clamp(wins - before, 0, total);
				before += total;
			}
			data["CurrentBattleIndex"] = Math.Min(current < 0 ? stages.Count - 1 : current, ((JArray)data["BattleArray"]).Count - 1);
			// A tower's or a delve event's floor is a delve of the event's id at the current battle's level
			// (DelveDataProgress' format), with the hero's event scrolls.
			LiveEventFloorForBattle(call, ev, progress, (int)data["CurrentBattleIndex"]);
			if (progress["Floor"]?.DeepClone() is JObject floor)
			{
				floor["Id"] = data["Id"];
				floor["UniqueId"] = data["Id"] + "_" + data["CurrentBattleIndex"];
				floor["Level"] = data["BattleArray"][(int)data["CurrentBattleIndex"]]["Level"];
				floor["CurrentRoomIndex"] = floor["StartRoomIndex"];
				data["DelveDataProgress"] = floor;
				data["UserEventScrolls"] = progress["Scrolls"].DeepClone();
			}

			bool active = false;
			JArray rewards = (JArray)data["RewardStageArray"];
			for (int i = 0; i < rewards.Count; i++)
			{
				LiveEventsReward.RewardState state = LiveEventsReward.RewardState.Locked;
				int score = (int)data["ProgressArray"][(int)rewards[i]["Type"]];
				if (((JArray)progress["Collected"]).Values<int>().Contains(i))
					state = LiveEventsReward.RewardState.Complete;
				else if (score >= (int)rewards[i]["Total"])
					state = LiveEventsReward.RewardState.Ready;
				else if (!active)
				{
					state = LiveEventsReward.RewardState.Active;
					active = true;
				}
				rewards[i]["State"] = (int)state;
				rewards[i]["Current"] = Math.Min(score, (int)rewards[i]["Total"]);
			}
			AddLiveEventStandings(call, data, progress);
			return data;
		}

		private JToken LiveEventGetInfo(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject ev = RunningLiveEvent(call, "Type", call.GetInt("EventType", -1));
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("LiveEventData", LiveEventData(call, ev)));
		}

		/// <summary>
		/// Keeps the team the event's battles are fought with: one to four of the hero's own troops.
		/// </summary>
		private JToken LiveEventSaveTeam(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject ev = RunningLiveEvent(call, "Id", call.GetInt("EventId", -1));
			JObject team = call.Request["Team"] as JObject;
			JArray troops = team == null ? null : team["Troops"] as JArray;
			JObject owned = call.Record.Hero["Troops"] as JObject;
			if (troops == null || !troops.Any(troop => (int?)troop > 0) || troops.Count > 4)
				throw FunctionError.Recoverable("A team has one to four troops.");
			// An empty slot (0) holds none.
			foreach (JToken troop in troops)
			{
				if ((int?)troop > 0 && (owned == null || owned[troop.ToString()] == null))
					throw FunctionError.Recoverable("The team has a troop the hero does not own.");
			}
			LiveEventProgress(call, ev)["Team"] = team.DeepClone();
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("LiveEventData", LiveEventData(call, ev)));
		}

		/// <summary>
		/// Pays every reward stage the hero's battles won (or the score of its type) have reached and that is not collected
		/// yet, once.
		/// </summary>
		private JToken LiveEventCollectRewards(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject ev = RunningLiveEvent(call, "Id", call.GetInt("EventId", -1));
			if ((int)ev["Type"] != call.GetInt("EventType", -1))
				throw FunctionError.Recoverable("This live event is of another type.");
			JObject progress = LiveEventProgress(call, ev);
			JArray collected = (JArray)progress["Collected"];
			JArray paid = new JArray();
			JArray rewards = (JArray)ev["RewardStageArray"];
			JArray scores = (JArray)LiveEventData(call, ev)["ProgressArray"];
			for (int i = 0; i < rewards.Count; i++)
			{
				if ((int)scores[(int)rewards[i]["Type"]] < (int)rewards[i]["Total"] || collected.Values<int>().Contains(i))
					continue;
				foreach (JToken reward in (JArray)rewards[i]["RewardArray"])
				{
					string field;
					if (TaskRewardFields.TryGetValue((string)reward["Type"], out field))
						call.Changes.Add(field, (int)reward["Amount"]);
					else if ((string)reward["Type"] == "pet")
						AddPets(call.Changes, (int)reward["Data"], (int)reward["Amount"]);
					paid.Add(reward.DeepClone());
				}
				collected.Add(i);
			}
			if (paid.Count == 0)
				throw FunctionError.Recoverable("No live event reward to collect.");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("LiveEventData", LiveEventData(call, ev)),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", paid));
		}

		/// <summary>
		/// live_event_use_scroll (GWLiveEventUseScrollLoader): DelveId (the event), ScrollId, RoomIndex. One of the
		/// hero's event scrolls clears an open room of the event's floor in place of its battle, and counts for the
		/// floor's stage as the battle won would: the end room takes the scroll 8, the others the scroll 9, as the room
		/// card offers them. A room not open, another scroll or none left is refused.
		/// </summary>
		private JToken LiveEventUseScroll(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject ev = RunningLiveEvent(call, "Id", call.GetInt("DelveId", -1));
			JObject progress = LiveEventProgress(call, ev);
			JArray rooms = (progress["Floor"] as JObject)?["Rooms"] as JArray;
			int room = call.GetInt("RoomIndex", -1), scroll = call.GetInt("ScrollId", -1);
			if (rooms == null || room < 0 || room >= rooms.Count || (int)rooms[room]["Status"] != (int)DelveRoomData.RoomStatus.Unlocked)
				throw FunctionError.Recoverable("The event's room " + room + " is not open.");
			int held = (int?)progress["Scrolls"][scroll.ToString()] ?? 0;
			if (scroll != (room == (int)progress["Floor"]["EndRoomIndex"] ? 8 : 9) || held <= 0)
				throw FunctionError.Recoverable("The hero has no scroll " + scroll + " for this room.");
			progress["Scrolls"][scroll.ToString()] = held - 1;
			progress["Wins"] = (int)progress["Wins"] + 1;
			ClearLiveEventRoom(progress, room);
			AddDelveEventRoomPoints(ev, progress, room);
			call.Log("  live event " + ev["Id"] + " room " + room + " cleared with the scroll " + scroll);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("DelveDataProgress", LiveEventData(call, ev)["DelveDataProgress"]));
		}

		/// <summary>
		/// start_battle in LiveEvents mode: the event's battle (LiveEventBattleIndex), fought in its
		/// kingdom, for its energy.
		/// </summary>
		private JToken StartLiveEventBattle(FunctionCall call)
		{
			JObject ev = RunningLiveEvent(call, "Id", call.GetInt("LiveEventId", -1));
			JObject progress = LiveEventProgress(call, ev);
			int battle = LiveEventBattleIndex(call, ev, LiveEventData(call, ev));
			if ((int)progress["Energy"] < LiveEventBattleEnergy(ev))
				throw FunctionError.Recoverable("[LIVE_EVENT_NO_ENERGY]");
			progress["Energy"] = (int)progress["Energy"] - LiveEventBattleEnergy(ev);
			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = (int)ev["Kingdom"],
				BattleId = battle,
				LiveEventId = (int)ev["Id"],
			};
			call.Log("  live event " + ev["Id"] + " battle " + call.Record.Battle.BattleId);
			return BattleStarted(call);
		}

		/// <summary>
		/// A won battle of a live event counts for its stages and rewards.
		/// </summary>
		private void AddLiveEventWin(FunctionCall call, BattleTicket ticket, bool victory)
		{
			if (!victory || ticket.LiveEventId <= 0)
				return;
			JObject progress = call.Record.LiveEvents[ticket.LiveEventId.ToString()] as JObject;
			if (progress == null)
				return;
			progress["Wins"] = (int)progress["Wins"] + 1;
			AddMinigameEventWin(ticket, progress);
			AddLiveEventRoomWin(call, ticket, progress);
		}
	}
}

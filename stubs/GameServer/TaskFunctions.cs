// Stand-in for the game's server: the hero's tasks (update_tasks_v2, clear_task_rewards), from the data's Tasks.json and the record's progress.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The hero's task slots (TaskProgressGroup), as the game names them in its requests.
		/// </summary>
		private static readonly string[] TaskSlots = { "DailyTask", "TaskPathA", "TaskPathB", "TaskPathC" };

		/// <summary>
		/// The hero fields the task rewards' types (SimpleReward.Type) are paid into.
		/// </summary>
		private static readonly Dictionary<string, string> TaskRewardFields = new Dictionary<string, string>
		{
			{ "gold", "Gold" },
			{ "gem", "Gems" },
			{ "soul", "Souls" },
		};

		/// <summary>
		/// The tasks a slot is given in turn: the daily tier for the hero's level (as
		/// DailyTasks.GetNewTask picks it), or the path and then the repeatable tasks.
		/// </summary>
		private List<JObject> SlotTasks(string slot, int level)
		{
			JObject tasks = Data.TasksJson;
			List<JObject> list = new List<JObject>();
			if (slot == "DailyTask")
			{
				string tier = level <= 25 ? "LowLevel" : level <= 50 ? "MidLevel" : "HighLevel";
				list.AddRange(tasks["DailyTasks"][tier].Children<JObject>());
				return list;
			}
			list.AddRange(tasks[slot].Children<JObject>());
			list.AddRange(tasks["Repeatable"].Children<JObject>());
			return list;
		}

		/// <summary>
		/// The task that follows the slot's current one: a path goes on in order into the repeatable
		/// tasks, which (like the daily tier) start over at their end.
		/// </summary>
		private JObject NextTask(string slot, int level, string currentId, bool first)
		{
			List<JObject> list = SlotTasks(slot, level);
			int index = list.FindIndex(task => (string)task["Id"] == currentId);
			if (first || index < 0)
				return list[0];
			int start = slot == "DailyTask" ? 0 : ((JArray)Data.TasksJson[slot]).Count;
			int next = index + 1;
			return list[next < list.Count ? next : start + (next - start) % (list.Count - start)];
		}

		private JObject TaskById(string slot, int level, string id)
		{
			return SlotTasks(slot, level).Find(task => (string)task["Id"] == id);
		}

		private static JObject NewProgress(JObject task)
		{
			return new JObject(
				new JProperty("Id", (string)task["Id"]),
				new JProperty("Value0", "0"),
				new JProperty("Value1", "0"),
				new JProperty("Completed", false));
		}

		/// <summary>
		/// Gives each slot that names no task of its track the track's first task, and a new daily
		/// task each day.
		/// </summary>
		private void AssignTasks(FunctionCall call)
		{
			HeroChanges changes = call.Changes ?? new HeroChanges(call.Record.Hero);
			JObject progress = (JObject)call.Record.Hero["Tasks"].DeepClone();
			int level = changes.GetInt("Level");
			long startDay = call.Now - call.Now % DayMilliseconds;
			bool changed = false;
			foreach (string slot in TaskSlots)
			{
				JObject current = progress[slot] as JObject;
				string id = current == null ? null : (string)current["Id"];
				bool newDay = slot == "DailyTask" && call.Record.DailyTaskDay < startDay;
				if (TaskById(slot, level, id) == null || newDay)
				{
					progress[slot] = NewProgress(NextTask(slot, level, id, false));
					changed = true;
				}
			}
			call.Record.DailyTaskDay = startDay;
			if (changed)
				changes.Set("Tasks", progress);
		}

		/// <summary>
		/// Moves the slots' tasks on after a battle: a won battle counts for "WinBattles", the gold
		/// it gave for "EarnGold". A task that reaches its XValue is completed, and its reward waits
		/// in TaskRewardsData until clear_task_rewards pays it.
		/// </summary>
		private void AdvanceTasks(FunctionCall call, bool victory, int gold)
		{
			JObject progress = (JObject)call.Record.Hero["Tasks"].DeepClone();
			JArray rewards = (call.Record.Hero["TaskRewardsData"] as JArray ?? new JArray());
			int level = call.Changes.GetInt("Level");
			bool changed = false;
			foreach (string slot in TaskSlots)
			{
				JObject current = (JObject)progress[slot];
				JObject task = TaskById(slot, level, (string)current["Id"]);
				if (task == null || (bool)current["Completed"])
					continue;
				string type = (string)task["Task"];
				int amount = type == "WinBattles" ? (victory ? 1 : 0) : type == "EarnGold" ? gold : 0;
				if (amount == 0)
					continue;
				int value = Math.Min((int)task["XValue"], (int)current["Value0"] + amount);
				current["Value0"] = value.ToString();
				if (value >= (int)task["XValue"])
				{
					current["Completed"] = true;
					rewards.Add(new JObject(
						new JProperty("TaskId", (string)task["Id"]),
						new JProperty("TaskCompleteRewards", new JArray()),
						new JProperty("TaskCompleteSimpleRewards", new JArray(task["Reward"].DeepClone()))));
					call.Changes.Set("TaskRewardsData", rewards);
				}
				changed = true;
			}
			if (changed)
				call.Changes.Set("Tasks", progress);
		}

		/// <summary>
		/// update_tasks_v2. "GetNewTask" skips the slot's unfinished repeatable task for another,
		/// once a day (TaskProgress.CanSkip); the debug menu's "SetNewTask" sets the slots it sends,
		/// "ResetTasks" starts every slot over and "DebugGetNewDaily" gives the next daily task.
		/// </summary>
		private JToken UpdateTasks(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			AssignTasks(call);
			JObject progress = (JObject)call.Record.Hero["Tasks"].DeepClone();
			int level = call.Changes.GetInt("Level");
			string action = call.GetString("Action");
			switch (action)
			{
				case "GetNewTask":
					string slot = call.GetString("TaskTrack");
					JObject current = Array.IndexOf(TaskSlots, slot) < 0 ? null : (JObject)progress[slot];
					string id = current == null ? string.Empty : (string)current["Id"];
					if (current == null || (bool)current["Completed"] || !(id.Contains("Repeatable") || id.Contains("Daily")))
						throw FunctionError.Recoverable("This task cannot be skipped.");
					if (((long?)call.Record.Hero["LastTaskResetTime"] ?? 0) >= call.Now - call.Now % DayMilliseconds)
						throw FunctionError.Recoverable("A task was skipped today already.");
					JObject task = NextTask(slot, level, id, false);
					if ((string)task["Id"] == id)
						throw FunctionError.Recoverable("There is no other task to take.");
					progress[slot] = NewProgress(task);
					call.Changes.Set("LastTaskResetTime", call.Now);
					break;
				case "SetNewTask":
					JObject sent = call.Request["Progress"] as JObject;
					foreach (string each in TaskSlots)
					{
						JObject given = sent == null ? null : sent[each] as JObject;
						if (given != null && TaskById(each, level, (string)given["Id"]) != null)
							progress[each] = NewProgress(TaskById(each, level, (string)given["Id"]));
					}
					break;
				case "ResetTasks":
					foreach (string each in TaskSlots)
						progress[each] = NewProgress(NextTask(each, level, null, true));
					break;
				case "DebugGetNewDaily":
					progress["DailyTask"] = NewProgress(NextTask("DailyTask", level, (string)progress["DailyTask"]["Id"], false));
					break;
				default:
					throw FunctionError.Recoverable("This server does not offer the task action " + action + ".");
			}
			call.Changes.Set("Tasks", progress);
			return new JObject(
				new JProperty("Tasks", progress.DeepClone()),
				new JProperty("Rewards", new JArray()),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// clear_task_rewards: pays the completed tasks' rewards that wait in TaskRewardsData, once,
		/// and moves each completed path on to its next task (the daily one waits for the next day).
		/// </summary>
		private JToken ClearTaskRewards(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JArray pending = call.Record.Hero["TaskRewardsData"] as JArray;
			if (pending == null || pending.Count == 0)
				return SimpleResult(call);

			foreach (JToken done in pending)
			{
				foreach (JToken reward in (JArray)done["TaskCompleteSimpleRewards"])
				{
					string field;
					if (TaskRewardFields.TryGetValue((string)reward["Type"], out field))
						call.Changes.Add(field, (int)reward["Amount"]);
				}
			}
			call.Changes.Set("TaskRewardsData", new JArray());

			JObject progress = (JObject)call.Record.Hero["Tasks"].DeepClone();
			int level = call.Changes.GetInt("Level");
			foreach (string slot in TaskSlots)
			{
				if (slot != "DailyTask" && (bool)progress[slot]["Completed"])
					progress[slot] = NewProgress(NextTask(slot, level, (string)progress[slot]["Id"], false));
			}
			call.Changes.Set("Tasks", progress);
			return SimpleResult(call);
		}
	}
}

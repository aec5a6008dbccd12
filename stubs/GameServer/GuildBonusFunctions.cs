// Stand-in for the game's server: the guild's tasks and statues (contribute_guild_task). Each colour's task list
// (and the seventh, the legendary one) is Guilds.json's Tasks, done in order; a colour's finished task raises the
// statue of its colour, whose level comes from its experience by Guilds.json's StatueXpPerLevel.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		#region Guild tasks and statues

		/// <summary>The task lists: one for each statue's colour, then the legendary task's.</summary>
		private const int GuildTaskLists = global::GuildData.LEGENDARY_TASK_INDEX + 1;
		/// <summary>How long a statue's skill bonus lasts once its colour's tasks are all done.</summary>
		private const long GuildTaskBonusDuration = 7 * DayMilliseconds;

		/// <summary>The guild record's list field, made as long as given (zeros, or nulls, where it has none yet).</summary>
		private static JArray GuildList(JObject guild, string field, int length, JToken empty)
		{
			JArray list = guild[field] as JArray;
			if (list == null)
				guild[field] = list = new JArray();
			while (list.Count < length)
				list.Add(empty.DeepClone());
			return list;
		}

		/// <summary>The task and statue fields of the guild (a copy of its record) as the game reads them, from the record and the data.</summary>
		private void AddGuildTaskFields(JObject data)
		{
			JArray tasks = (JArray)Data.GuildsJson["Tasks"];
			int perLevel = (int)Data.GuildsJson["StatueXpPerLevel"];
			JArray done = GuildList(data, "TasksCompleted", GuildTaskLists, 0);
			GuildList(data, "TaskProgress", GuildTaskLists, 0);
			GuildList(data, "TaskBonuses", GuildTaskLists, JValue.CreateNull());
			GuildList(data, "StatueXp", global::GuildData.STATUE_COUNT, 0);
			data["TasksTotal"] = new JArray(Enumerable.Repeat(tasks.Count, GuildTaskLists));
			data["GuildTaskData"] = new JArray(Enumerable.Range(0, GuildTaskLists).Select(i => tasks.DeepClone()));
			data["TaskDataCurrent"] = new JArray(done.Select((d, i) =>
			{
				JObject task = (JObject)tasks[Math.Min((int)d, tasks.Count - 1)].DeepClone();
				task["Id"] = (int)d;
				return task;
			}));
			JArray levels = GuildList(data, "StatueLevels", global::GuildData.STATUE_COUNT, 0);
			data["StatueXpRequiredPrev"] = new JArray(levels.Select(l => (int)l * perLevel));
			data["StatueXpRequiredNext"] = new JArray(levels.Select(l => ((int)l + 1) * perLevel));
		}

		/// <summary>
		/// Gold from the caller towards its guild's current task of a list (Type; Id and Progress are the task and
		/// progress the game showed, else the task changed meanwhile). The gold finishes tasks in order while it
		/// lasts: each finished task gives the caller its reward and its colour's statue one experience, and a
		/// colour's last task starts its statue's skill bonus. Only the gold the tasks take is paid.
		/// </summary>
		private JToken ContributeGuildTask(FunctionCall call)
		{
			Authenticate(call);
			JObject guild = CallersGuild(call);
			JArray tasks = (JArray)Data.GuildsJson["Tasks"];
			int list = call.GetInt("Type", -1);
			int amount = call.GetInt("Amount");
			if (list < 0 || list >= GuildTaskLists)
				throw FunctionError.Recoverable("[ERROR_GUILDTASK_CHANGED]");
			JArray done = GuildList(guild, "TasksCompleted", GuildTaskLists, 0);
			JArray progress = GuildList(guild, "TaskProgress", GuildTaskLists, 0);
			if ((int)done[list] >= tasks.Count || call.GetInt("Id") != (int)done[list])
				throw FunctionError.Recoverable("[ERROR_GUILDTASK_CHANGED]");
			if (call.GetInt("Progress") != (int)progress[list])
				throw FunctionError.Recoverable("[ERROR_GUILDTASK_UPDATED]");
			if (amount <= 0 || amount > call.Changes.GetInt("Gold"))
				throw FunctionError.Recoverable("[ERROR_GUILDTASK_GOLD]");

			int left = amount;
			bool completed = false;
			while (left > 0 && (int)done[list] < tasks.Count)
			{
				JObject task = (JObject)tasks[(int)done[list]];
				int needed = (int)task["Cost"] - (int)progress[list];
				if (left < needed)
				{
					progress[list] = (int)progress[list] + left;
					left = 0;
					break;
				}
				left -= needed;
				progress[list] = 0;
				done[list] = (int)done[list] + 1;
				completed = true;
				call.Changes.Add((string)task["Type"], (int)task["Reward"]);
				if (list < global::GuildData.STATUE_COUNT)
				{
					JArray xp = GuildList(guild, "StatueXp", global::GuildData.STATUE_COUNT, 0);
					xp[list] = (int)xp[list] + 1;
					GuildList(guild, "StatueLevels", global::GuildData.STATUE_COUNT, 0)[list] = (int)xp[list] / (int)Data.GuildsJson["StatueXpPerLevel"];
					if ((int)done[list] == tasks.Count)
						GuildList(guild, "TaskBonuses", GuildTaskLists, JValue.CreateNull())[list] = call.Now + GuildTaskBonusDuration;
				}
			}
			int paid = amount - left;
			call.Changes.Add("Gold", -paid);
			call.Changes.Add("GuildGoldContributedWeekly", paid);
			call.Changes.Add("GuildGoldContributedTotal", paid);
			SaveGuild(guild);
			call.Log("  " + paid + " gold from " + call.Record.Username + " to guild " + guild["Name"] + "'s task " + list + (completed ? ", finishing it" : string.Empty));
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("Completed", completed));
		}

		#endregion
	}
}

// Stand-in for the game's server: the underworld factions' delves (delve_get_info, start_delve, their room battles, submit_delve) and treasure hoard, answered from the record, the data's Delve.json and the economy data.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// levelup_treasure_hoard (GWLevelupTreasureHoardLoader): KingdomId, CardsUsed (troop id to count). The
		/// treasures (the economy's TreasureHoardTreasureData) leave the collection and add their XP to the owned
		/// faction's hoard; its level is the one that XP reaches (GetLevelForXP), up to TreasureHoardMaxLevel. Their
		/// upgrade chances added up to TreasureHoardMaxChancePercentage raise its quality by one. The gold cost is the
		/// economy's GetTreasureHoardUpgradeCost at the hoard's level. More than TreasureHoardMaxSacrifices cards, a
		/// card that is no treasure or not owned, or gold short, is refused.
		/// </summary>
		private JToken LevelupTreasureHoard(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			GWEconomyModel economy = Data.Economy;
			int kingdomId = call.GetInt("KingdomId");
			KingdomData kingdom = Data.GetKingdom(kingdomId);
			JObject entry = ProgressEntry(call.Changes.Hero, kingdomId);
			if (kingdom == null || kingdom.MapIndex != 1 || entry == null || (int?)entry["Status"] < (int)global::KingdomStatus.Owned)
				throw FunctionError.Recoverable("Only an owned faction has a treasure hoard.");
			JObject cards = call.Request["CardsUsed"] as JObject;
			int count = 0, xp = 0, chance = 0;
			foreach (JProperty card in cards?.Properties() ?? Enumerable.Empty<JProperty>())
			{
				int used = (int)card.Value;
				JObject owned = (call.Changes.Hero["Troops"] as JObject)?[card.Name] as JObject;
				if (!int.TryParse(card.Name, out int troopId) || economy.TreasureHoardTreasureData == null || !economy.TreasureHoardTreasureData.TryGetValue(troopId, out GWEconomyModel.TreasureValueData value)
					|| used <= 0 || owned == null || ((int?)owned["Amount"] ?? 0) < used)
					throw FunctionError.Recoverable("There are not " + card.Value + " treasures " + card.Name + " to give.");
				owned = (JObject)owned.DeepClone();
				owned["Amount"] = (int)owned["Amount"] - used;
				call.Changes.SetEntry("Troops", card.Name, owned);
				count += used;
				xp += value.XP * used;
				chance += value.UpgradeChance * used;
			}
			if (count <= 0 || count > economy.TreasureHoardMaxSacrifices)
				throw FunctionError.Recoverable("A hoard takes 1 to " + economy.TreasureHoardMaxSacrifices + " treasures.");
			int level = (int?)entry["TreasureHoardLevel"] ?? 1;
			int quality = (int?)entry["TreasureHoardQuality"] ?? 1;
			if (level >= economy.TreasureHoardMaxLevel)
				throw FunctionError.Recoverable("The hoard is at its highest level.");
			int cost = economy.GetTreasureHoardUpgradeCost(level, count);
			TakeGold(call, cost);

			entry = (JObject)entry.DeepClone();
			int total = ((int?)entry["TreasureHoardXP"] ?? 0) + xp;
			entry["TreasureHoardXP"] = total;
			entry["TreasureHoardLevel"] = Math.Clamp(FactionTreasureHoardMenuTab.GetLevelForXP(total), 1, economy.TreasureHoardMaxLevel);
			if (Math.Min(chance, economy.TreasureHoardMaxChancePercentage) >= economy.TreasureHoardMaxChancePercentage && quality < economy.TreasureHoardMaxQuality)
				quality++;
			entry["TreasureHoardQuality"] = quality;
			call.Changes.SetEntry("Progress", kingdomId.ToString(), entry);
			call.Log("  hoard of " + kingdomId + ": " + count + " treasures for " + cost + " gold, level " + entry["TreasureHoardLevel"] + ", quality " + quality);
			return SimpleResult(call);
		}

		/// <summary>
		/// The delve attempts (Delve.json's AttemptsPerDay), given anew on the first sign-in of each day.
		/// </summary>
		private void GiveDelveAttempts(UserRecord record, long now)
		{
			long startDay = now - now % DayMilliseconds;
			if (record.DelveDay == startDay)
				return;
			record.DelveDay = startDay;
			record.Hero["DelveAttempts"] = (int)Data.DelveJson["AttemptsPerDay"];
		}

		private static JArray ActiveDelveIds(UserRecord record)
		{
			return new JArray(record.Delves.Properties().Select(p => int.Parse(p.Name)));
		}

		private static JObject StartedDelve(FunctionCall call, int delveId)
		{
			return call.Record.Delves[delveId.ToString()] as JObject
				?? throw FunctionError.Recoverable("The delve " + delveId + " is not started.");
		}

		/// <summary>
		/// delve_get_info (GWGetDelveDataProgressLoader): DelveId; the started delve's progress, or none.
		/// </summary>
		private JToken DelveGetInfo(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("DelveDataProgress", call.Record.Delves[call.GetInt("DelveId").ToString()]?.DeepClone()));
		}

		/// <summary>
		/// start_delve (GWStartDelveLoader): DelveId (the faction), DelveLevel. The faction's layout (Delve.json), its
		/// start room open, in progress with the hero's selected team (the delve's team from then on), for a delve
		/// attempt. The level is one that
		/// DelveChoiceMenu offers: from DelveStartLevel to DelveMaxLevel in steps of DelveLevelIncrement, at most one
		/// step past the highest level completed (the start level until one is); the treasure multiplier is the
		/// economy's for a level below, at or past that one. A faction not unlocked, a delve started already, no
		/// attempt left or another level is refused.
		/// </summary>
		private JToken StartDelve(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			Features features = Data.FeaturesJson.ToObject<Features>();
			int delveId = call.GetInt("DelveId"), level = call.GetInt("DelveLevel");
			JObject layout = Data.DelveJson["Layouts"][delveId.ToString()] as JObject;
			if (layout == null || KingdomStatusOf(call.Record.Hero, delveId) < (int)global::KingdomStatus.Unlocked)
				throw FunctionError.Recoverable("There is no delve in " + delveId + " for this hero.");
			if (call.Record.Delves[delveId.ToString()] != null)
				throw FunctionError.Recoverable("The delve " + delveId + " is started already.");
			if (call.Changes.GetInt("DelveAttempts") <= 0)
				throw FunctionError.Recoverable("[NO_DELVE_ATTEMPTS_REMAINING]");
			int current = CurrentDelveLevel(call.Changes.Hero, delveId);
			int highest = Math.Max(features.DelveStartLevel, current + (current < features.DelveStartLevel ? 0 : features.DelveLevelIncrement));
			if (level < features.DelveStartLevel || level > Math.Min(highest, features.DelveMaxLevel) || (level - features.DelveStartLevel) % Math.Max(1, features.DelveLevelIncrement) != 0)
				throw FunctionError.Recoverable("The delve's level " + level + " is not on offer.");
			call.Changes.Add("DelveAttempts", -1);

			JObject hero = call.Changes.Hero;
			JObject team = (JObject)hero["Teams"][(int?)hero["LastSelectedTeam"] ?? 0].DeepClone();
			team["Name"] = string.Empty;
			GWEconomyModel economy = Data.Economy;
			JObject delve = (JObject)layout.DeepClone();
			JArray rooms = (JArray)delve["Rooms"];
			for (int i = 0; i < rooms.Count; i++)
				rooms[i]["Status"] = (int)(i == (int)delve["StartRoomIndex"] ? DelveRoomData.RoomStatus.Unlocked : DelveRoomData.RoomStatus.Locked);
			delve["Id"] = delveId;
			delve["UniqueId"] = delveId + "_" + call.Now;
			delve["KingdomId"] = delveId;
			delve["Level"] = level;
			delve["Status"] = (int)DelveDataProgress.ProgressStatus.InProgress;
			delve["DelveTeam"] = team;
			delve["TreasureMultiplier"] = level < current ? economy.PreviousDelveStartTreasureMultiplier : level > current ? economy.ProgressionDelveStartTreasureMultiplier : economy.CurrentDelveStartTreasureMultiplier;
			delve["ChestLevel"] = 0;
			delve["ChestChance"] = 0f;
			delve["CurrentRoomIndex"] = delve["StartRoomIndex"];
			call.Record.Delves[delveId.ToString()] = delve;
			call.Log("  delve " + delveId + " at level " + level + " started");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("DelveDataProgress", delve.DeepClone()),
				new JProperty("ActiveDelveIdArray", ActiveDelveIds(call.Record)));
		}

		private static int CurrentDelveLevel(JObject hero, int kingdomId)
		{
			return (int?)ProgressEntry(hero, kingdomId)?["RenownTaskLevels"]?[GWProgress.RENOWN_TASK_INDEX_DELVE_LEVEL] ?? 0;
		}

		/// <summary>
		/// A faction's renown (its progress' Renown): the sum of its renown tasks' points, a task's level (RenownTaskLevels)
		/// times the economy's RenownPerTaskLevel, each task at most its MaxRenownPerTask, as the faction's info shows them.
		/// </summary>
		private void SetRenown(JObject entry)
		{
			GWEconomyModel economy = Data.Economy;
			entry["Renown"] = entry["RenownTaskLevels"].Take(economy.RenownPerTaskLevel.Length)
				.Select((level, i) => Math.Min((int)Math.Floor((int)level * economy.RenownPerTaskLevel[i]), economy.MaxRenownPerTask[i])).Sum();
		}

		/// <summary>
		/// The total renown rewards the hero's total faction renown has reached (GetTotalRenownRewardsForRenown of its owned
		/// factions' Renown, summed as GWUserData.TotalFactionRenown sums it), their amounts by type; the skill rewards take
		/// in turn the economy's TotalFactionRenownRewardsSkillLoop stats, as the total renown rewards list names them.
		/// </summary>
		private Dictionary<string, int> RenownRewards(JObject hero)
		{
			GWEconomyModel economy = Data.Economy;
			int renown = ((hero["Progress"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
				.Where(p => (int?)p.Value["Status"] == (int)global::KingdomStatus.Owned && int.TryParse(p.Name, out int id) && Data.GetKingdom(id)?.MapIndex == 1)
				.Sum(p => (int?)p.Value["Renown"] ?? 0);
			Dictionary<string, int> rewards = new Dictionary<string, int>();
			int skills = 0;
			foreach (SimpleReward reward in economy.GetTotalRenownRewardsForRenown(renown, string.Empty))
			{
				string type = reward.Type == "skill" ? economy.TotalFactionRenownRewardsSkillLoop[skills++ % economy.TotalFactionRenownRewardsSkillLoop.Length] : reward.Type;
				rewards[type] = rewards.GetValueOrDefault(type) + reward.Amount;
			}
			return rewards;
		}

		/// <summary>
		/// The hero's renown rewards (RenownRewards) that the game reads from the hero: its daily ingot income and its
		/// troops' renown stat bonuses.
		/// </summary>
		private void SetRenownRewards(HeroChanges changes)
		{
			Dictionary<string, int> rewards = RenownRewards(changes.Hero);
			changes.Set("DailyIngotIncome", rewards.GetValueOrDefault("dailyIngotIncome"));
			changes.Set("RenownTroopAttackBonus", rewards.GetValueOrDefault("attack"));
			changes.Set("RenownTroopArmorBonus", rewards.GetValueOrDefault("armor"));
			changes.Set("RenownTroopMagicBonus", rewards.GetValueOrDefault("magic"));
			changes.Set("RenownTroopHealthBonus", rewards.GetValueOrDefault("life"));
		}

		/// <summary>
		/// start_battle in Delve mode: DelveId, CurrentBattleId (the room's index), an open room of the started
		/// delve, in its faction.
		/// </summary>
		private JToken StartDelveBattle(FunctionCall call)
		{
			int delveId = call.GetInt("DelveId"), room = call.GetInt("CurrentBattleId");
			JObject delve = StartedDelve(call, delveId);
			JArray rooms = (JArray)delve["Rooms"];
			if (call.GetInt("KingdomId") != (int)delve["KingdomId"] || room < 0 || room >= rooms.Count || (int)rooms[room]["Status"] != (int)DelveRoomData.RoomStatus.Unlocked)
				throw FunctionError.Recoverable("The delve's room " + room + " is not open.");
			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = call.GetInt("KingdomId"),
				BattleId = room,
				DelveId = delveId,
			};
			call.Log("  delve " + delveId + " room " + room);
			return BattleStarted(call);
		}

		/// <summary>
		/// A delve room's battle: its troops lost (submit_result's TroopsLost) add up in the delve's. Won, the room is
		/// complete and the rooms it leads to open; the room's treasure multiplier increase
		/// (a percent, as its card reads it) adds to the delve's, its chest upgrade chance (a percent) to the chest's,
		/// whose level rises by one for each whole chance (up to DelveMaxChestLevel). The end room won completes the delve.
		/// </summary>
		private void AddDelveWin(FunctionCall call, BattleTicket ticket, bool victory)
		{
			JObject delve = call.Record.Delves[ticket.DelveId.ToString()] as JObject;
			if (ticket.DelveId <= 0 || delve == null)
				return;
			delve["TroopsLost"] = ((int?)delve["TroopsLost"] ?? 0) + call.GetInt("TroopsLost");
			if (!victory)
				return;
			int chestLevel = AddDelveRoomValues(delve, ClearDelveRoom((JArray)delve["Rooms"], ticket.BattleId));
			delve["CurrentRoomIndex"] = ticket.BattleId;
			if (ticket.BattleId == (int)delve["EndRoomIndex"])
				delve["Status"] = (int)DelveDataProgress.ProgressStatus.Complete;
			call.Log("  delve " + ticket.DelveId + " room " + ticket.BattleId + " cleared, chest level " + chestLevel);
		}

		/// <summary>
		/// A delve's (or a live event floor's) room cleared adds its values to the multiplier and chest, as AddDelveWin
		/// tells; the chest's level.
		/// </summary>
		private int AddDelveRoomValues(JObject delve, JToken room)
		{
			RoomData data = Data.World.Rooms.First(r => r.Id == (int)room["Id"]);
			delve["TreasureMultiplier"] = (float)delve["TreasureMultiplier"] + data.TreasureMultiplierIncrease / 100f;
			float chance = (float)delve["ChestChance"] + data.ChestUpgradeChance / 100f;
			int chestLevel = (int)delve["ChestLevel"];
			for (; chance >= 1f && chestLevel < (int)Data.FeaturesJson["DelveMaxChestLevel"]; chance -= 1f)
				chestLevel++;
			delve["ChestLevel"] = chestLevel;
			delve["ChestChance"] = chance;
			return chestLevel;
		}

		/// <summary>
		/// A delve room cleared (its battle won, or a scroll used on it): it is complete and the locked rooms it leads
		/// to open.
		/// </summary>
		private static JToken ClearDelveRoom(JArray rooms, int index)
		{
			JToken room = rooms[index];
			room["Status"] = (int)DelveRoomData.RoomStatus.Complete;
			foreach (int next in room["Next"] ?? new JArray())
				if ((int)rooms[next]["Status"] == (int)DelveRoomData.RoomStatus.Locked)
					rooms[next]["Status"] = (int)DelveRoomData.RoomStatus.Unlocked;
			return room;
		}

		/// <summary>
		/// submit_delve (GWSubmitDelveLoader): DelveId, a started delve left, complete or not (or a tower's or delve
		/// event's floor, SubmitLiveEventFloor). Its chest pays as it is (DelveChestRewards). A completed delve raises the
		/// faction's renown tasks (its progress' RenownTaskLevels) that its level passes: the highest delve level, the one
		/// with no troop lost in its room battles, and the one with a team all of the faction's troops (World.json's
		/// TroopIds); and with them the faction's renown and the hero's renown rewards.
		/// </summary>
		private JToken SubmitDelve(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int delveId = call.GetInt("DelveId");
			if (call.Record.Delves[delveId.ToString()] == null && LiveEventWithFloor(call, delveId) is JObject ev)
				return SubmitLiveEventFloor(call, ev);
			JObject delve = StartedDelve(call, delveId);
			int level = (int)delve["Level"], chestLevel = (int)delve["ChestLevel"];
			if ((int)delve["Status"] == (int)DelveDataProgress.ProgressStatus.Complete)
			{
				JObject entry = (JObject)ProgressEntry(call.Changes.Hero, delveId).DeepClone();
				JArray levels = entry["RenownTaskLevels"] as JArray ?? new JArray();
				while (levels.Count <= GWProgress.RENOWN_TASK_INDEX_HOARD_LEVEL)
					levels.Add(0);
				int[] troops = Data.GetKingdom(delveId).TroopIds;
				Dictionary<int, bool> tasks = new Dictionary<int, bool>
				{
					[GWProgress.RENOWN_TASK_INDEX_DELVE_LEVEL] = true,
					[GWProgress.RENOWN_TASK_INDEX_DELVE_LEVEL_NO_DEATHS] = ((int?)delve["TroopsLost"] ?? 0) == 0,
					[GWProgress.RENOWN_TASK_INDEX_DELVE_LEVEL_FACTION_TEAM] = delve["DelveTeam"]["Troops"].All(t => troops.Contains((int?)t ?? -1)),
				};
				foreach (KeyValuePair<int, bool> task in tasks.Where(t => t.Value && level > (int)levels[t.Key]))
					levels[task.Key] = level;
				entry["RenownTaskLevels"] = levels;
				SetRenown(entry);
				call.Changes.SetEntry("Progress", delveId.ToString(), entry);
				SetRenownRewards(call.Changes);
			}
			JArray rewards = DelveChestRewards(call, delve);
			call.Record.Delves.Remove(delveId.ToString());
			call.Log("  delve " + delveId + " left at status " + delve["Status"] + ", chest level " + chestLevel);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("ChestRewards", new JArray()),
				new JProperty("ChestSimpleRewards", rewards),
				new JProperty("ActiveDelveIdArray", ActiveDelveIds(call.Record)));
		}

		/// <summary>
		/// A delve's chest as it is, given: Delve.json's ChestReward a chest level, times the treasure multiplier; none
		/// before a chest level is reached.
		/// </summary>
		private JArray DelveChestRewards(FunctionCall call, JObject delve)
		{
			JArray rewards = new JArray();
			int chestLevel = (int?)delve["ChestLevel"] ?? 0;
			if (chestLevel > 0)
			{
				JObject reward = (JObject)Data.DelveJson["ChestReward"].DeepClone();
				reward["Amount"] = (int)Math.Round((int)reward["Amount"] * chestLevel * ((float?)delve["TreasureMultiplier"] ?? 1f));
				GiveReward(call.Changes, reward);
				rewards.Add(reward);
			}
			return rewards;
		}
	}
}

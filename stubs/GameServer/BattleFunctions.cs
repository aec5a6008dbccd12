// Stand-in for the game's server: the battle functions (start_battle, submit_result, complete_quest, submit_levelup), ruled by the world data.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private const int QuestObjectiveInProgress = 1;
		private const int QuestObjectiveDone = (int)QuestObjective.Status.Completed;
		private const int QuestComplete = (int)QuestDataProgress.Status.Complete;

		/// <summary>
		/// The glory (the hero's experience) at which a level starts: 0 for level 1, then 100, 300,
		/// 600 ... (50 x level x (level - 1)).
		/// </summary>
		private static int GloryForLevel(int level)
		{
			return 50 * level * (level - 1);
		}

		#region start_battle

		/// <summary>
		/// Hands out a token for one of a kingdom's battles, in a kingdom the hero has unlocked, and the
		/// weights the board's gems are drawn with.
		/// </summary>
		private JToken StartBattle(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			if (call.GetInt("LiveEventId") > 0)
				return StartLiveEventBattle(call);
			if (call.GetInt("DelveId", -1) > 0)
				return StartDelveBattle(call);
			if (call.GetBool("GuildWar"))
				return StartGuildWarBattle(call);
			if (call.GetBool("IsArena"))
				return StartArenaBattle(call);
			if (call.GetBool("IsPvP") && !call.GetBool("IsArena"))
				return StartPvPBattle(call);
			if (call.GetInt("DungeonBattleId") > 0)
				return StartDungeonBattle(call);
			if (call.GetInt("VaultBattleIndex", -1) >= 0)
				return StartVaultBattle(call);

			int kingdomId = call.GetInt("KingdomId");
			int battleId = call.GetInt("CurrentBattleId");
			if (Data.GetKingdom(kingdomId) == null)
				throw FunctionError.Recoverable("There is no kingdom " + kingdomId + ".");
			// An explore battle is made up by the game from the kingdom's troops; every other is one of the kingdom's own.
			KingdomBattle battle = Data.GetBattle(kingdomId, battleId);
			if (!call.GetBool("Explore") && battle == null)
				throw FunctionError.Recoverable("This server offers the kingdoms' own battles only.");
			if (!call.GetBool("Explore") && battle.Type == "Challenge" && ChallengeStatus(call.Record.Hero, kingdomId, battle) == (int)ChallengeButtonInfo.ChallengeUnlockLevel.Locked)
				throw FunctionError.Recoverable("[COMPLETE_QUESTS_TO_UNLOCK]");
			if (KingdomStatusOf(call.Record.Hero, kingdomId) < (int)global::KingdomStatus.Unlocked)
				throw FunctionError.Recoverable("The kingdom is locked.");

			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = kingdomId,
				BattleId = battleId,
				IsQuest = call.GetBool("IsQuest"),
				IsExplore = call.GetBool("Explore"),
			};
			call.Log("  battle " + battleId + " in kingdom " + kingdomId + (call.Record.Battle.IsQuest ? " (quest)" : string.Empty));

			return BattleStarted(call);
		}

		/// <summary>The reply to a battle's start: the hero's changes, the battle's token and the board's gem weights.</summary>
		private JObject BattleStarted(FunctionCall call)
		{
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("BattleToken", call.Record.Battle.Token),
				new JProperty("GemWeightings", Data.GemWeightingsJson.DeepClone()));
		}

		private static int KingdomStatusOf(JObject hero, int kingdomId)
		{
			JObject progress = hero["Progress"] as JObject;
			JObject kingdom = (progress == null) ? null : progress[kingdomId.ToString()] as JObject;
			return (kingdom == null) ? 0 : ((int?)kingdom["Status"] ?? 0);
		}

		#endregion

		#region submit_result

		/// <summary>
		/// Takes the result of the battle the token was handed out for. The rewards: glory for the
		/// battle's troops the player killed (Kill_XP each) and for a victory (Base_XP), the match gold
		/// and souls the game counted up to what is left of the day's caps (Battle_Max_Gold,
		/// Battle_Max_Souls), and BattleWin_Gold for a victory; the hero's difficulty scales the glory
		/// and the victory gold. A won quest battle marks its objective done.
		/// </summary>
		private JToken SubmitResult(FunctionCall call)
		{
			Authenticate(call);
			UserRecord record = call.Record;
			JObject tutorials = call.Request["ProgressTutorial"] as JObject;
			if (tutorials != null)
				record.Hero["ProgressTutorial"] = tutorials.DeepClone();

			BattleTicket ticket = record.Battle;
			if (ticket == null || ticket.Token != call.GetString("BattleToken"))
				throw FunctionError.Recoverable("This battle was not started on this server, or its result is in already.");
			if (call.GetInt("KingdomId") != ticket.KingdomId)
				throw FunctionError.Recoverable("The result is for another kingdom than the battle.");
			if (ticket.GuildWar)
				return SubmitGuildWarResult(call, ticket);
			if (ticket.IsArena)
				return SubmitArenaResult(call, ticket);
			if (ticket.OpponentId != null)
				return SubmitPvPResult(call, ticket);

			bool victory = call.GetInt("Result") > 0;
			// An explore battle's enemies are troops of the kingdom's own.
			KingdomBattle battle = ticket.IsExplore ? new KingdomBattle { TroopIds = Data.GetKingdom(ticket.KingdomId).TroopIds }
				: MinigameBattle(ticket) ?? Data.GetBattle(ticket.KingdomId, ticket.BattleId);
			int kills = CountKills(battle, call.Request["TroopIdsKilled"] as JArray);

			GWEconomyModel economy = Data.Economy;
			Difficulty difficulty = DifficultyOf(call.Changes);
			JObject claimed = call.Request["Reward"] as JObject;
			int glory = (int)Math.Round((kills * economy.Kill_XP + (victory ? economy.Base_XP : 0)) * difficulty.XP);
			int gold = Math.Min(Claimed(claimed, "Gold"), Math.Max(0, economy.Battle_Max_Gold - EarnedToday(record, call.Now, r => r.Gold)))
				+ (victory ? (int)Math.Round(economy.BattleWin_Gold * difficulty.Gold) : 0);
			int souls = Math.Min(Claimed(claimed, "Souls"), Math.Max(0, economy.Battle_Max_Souls - EarnedToday(record, call.Now, r => r.Souls)));

			HeroChanges changes = call.Changes;
			changes.Add("Gold", gold);
			changes.Add("Souls", souls);
			AddGlory(changes, glory);

			if (victory && ticket.IsQuest)
				MarkQuestObjective(call, ticket);
			if (victory && battle != null && battle.Type == "Challenge" && !call.GetBool("Explore"))
				RaiseChallenge(call, ticket.KingdomId, battle);
			AdvanceTasks(call, victory, gold);
			AddEventPoints(call, victory, ticket.IsQuest);
			AddLiveEventWin(call, ticket, victory);
			JArray simpleRewards = AddDungeonWin(call, ticket, victory);
			AddDelveWin(call, ticket, victory);

			record.Results.Add(new BattleResult
			{
				Result = victory ? 1 : 0,
				Time = call.Now,
				Gold = gold,
				Souls = souls,
			});
			record.Battle = null;
			call.Log("  " + (victory ? "victory" : "defeat") + " in battle " + ticket.BattleId + ": " + kills + " kills, "
				+ glory + " glory, " + gold + " gold, " + souls + " souls");

			return new JObject(
				new JProperty("NewHeroData", changes.NewHeroData(call.Now)),
				new JProperty("RewardData", new JObject(
					new JProperty("Glory", glory),
					new JProperty("Gold", gold),
					new JProperty("Souls", souls))),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", simpleRewards),
				new JProperty("BasicLiveEventArray", new JArray()));
		}

		/// <summary>
		/// The hero's difficulty setting (the economy's DifficultySettings); without one, plain rates.
		/// </summary>
		private Difficulty DifficultyOf(HeroChanges changes)
		{
			Difficulty[] settings = Data.Economy.DifficultySettings;
			int index = changes.GetInt("Difficulty");
			if (settings == null || index < 0 || index >= settings.Length)
				return new Difficulty { Gold = 1f, Monster = 1f, Souls = 1f, XP = 1f };
			return settings[index];
		}

		/// <summary>
		/// The killed troops that stand in the battle's line-up, each at most as often as it stands
		/// there.
		/// </summary>
		private static int CountKills(KingdomBattle battle, JArray killed)
		{
			if (battle == null || battle.TroopIds == null || killed == null)
				return 0;

			List<int> lineUp = new List<int>(battle.TroopIds);
			int kills = 0;
			foreach (JToken id in killed)
			{
				if (id.Type == JTokenType.Integer && lineUp.Remove((int)id))
					kills++;
			}
			return kills;
		}

		private static int Claimed(JObject reward, string field)
		{
			JToken value = (reward == null) ? null : reward[field];
			return (value == null || value.Type != JTokenType.Integer) ? 0 : Math.Max(0, (int)value);
		}

		private static int EarnedToday(UserRecord record, long now, Func<BattleResult, int> amount)
		{
			long startDay = now - now % DayMilliseconds;
			int total = 0;
			foreach (BattleResult result in record.Results)
			{
				if (result.Time >= startDay)
					total += amount(result);
			}
			return total;
		}

		/// <summary>
		/// Marks the won objective of the quest the game names, when it is the battle the token was
		/// handed out for, and moves the quest on to its next objective.
		/// </summary>
		private void MarkQuestObjective(FunctionCall call, BattleTicket ticket)
		{
			JObject questData = call.Request["QuestData"] as JObject;
			if (questData == null)
				return;

			int questId = (int?)questData["QuestId"] ?? 0;
			int objective = (int?)questData["Objective"] ?? -1;
			QuestData quest = Data.GetQuest(questId);
			if (quest == null || quest.KingdomId != ticket.KingdomId || quest.Objectives == null
				|| objective < 0 || objective >= quest.Objectives.Length || quest.Objectives[objective].Data != ticket.BattleId)
			{
				call.Log("  quest " + questId + " objective " + objective + " is not battle " + ticket.BattleId + "; no quest progress");
				return;
			}

			JObject entry = QuestProgressEntry(call.Record.Hero, quest);
			JArray progress = (JArray)entry["Progress"];
			progress[objective] = QuestObjectiveDone;
			for (int i = objective + 1; i < quest.Objectives.Length; i++)
			{
				if (quest.Objectives[i].Type != "None" && (int)progress[i] < QuestObjectiveDone)
				{
					progress[i] = QuestObjectiveInProgress;
					break;
				}
			}
			call.Changes.SetEntry("ProgressQuest", questId.ToString(), entry);
		}

		/// <summary>
		/// The quest's progress record, started (Status 1, first objective in progress) when there is
		/// none yet.
		/// </summary>
		private static JObject QuestProgressEntry(JObject hero, QuestData quest)
		{
			JObject quests = hero["ProgressQuest"] as JObject;
			JObject entry = (quests == null) ? null : quests[quest.Id.ToString()] as JObject;
			if (entry != null)
				return (JObject)entry.DeepClone();

			JArray progress = new JArray();
			for (int i = 0; i < quest.Objectives.Length; i++)
				progress.Add(i == 0 ? QuestObjectiveInProgress : 0);
			return new JObject(
				new JProperty("Status", 1),
				new JProperty("Progress", progress));
		}

		#endregion

		#region complete_quest

		/// <summary>
		/// Completes a quest whose battles are all won: Quest_Gold and Quest_XP, and when it was the
		/// kingdom's last quest, the kingdom is owned, the kingdoms it links to are unlocked and its classes
		/// join the hero's.
		/// </summary>
		private JToken CompleteQuest(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);

			int questId = call.GetInt("QuestId");
			QuestData quest = Data.GetQuest(questId);
			if (quest == null)
				throw FunctionError.Recoverable("There is no quest " + questId + ".");

			JObject quests = call.Record.Hero["ProgressQuest"] as JObject;
			JObject entry = (quests == null) ? null : quests[questId.ToString()] as JObject;
			if (entry == null || !AllObjectivesDone(quest, entry["Progress"] as JArray))
				throw FunctionError.Recoverable("The quest's battles are not all won yet.");

			HeroChanges changes = call.Changes;
			int gold = 0;
			int glory = 0;
			if (((int?)entry["Status"] ?? 0) < QuestComplete)
			{
				entry = (JObject)entry.DeepClone();
				entry["Status"] = QuestComplete;
				changes.SetEntry("ProgressQuest", questId.ToString(), entry);
				gold = Data.Economy.Quest_Gold;
				glory = Data.Economy.Quest_XP;
				changes.Add("Gold", gold);
				AddGlory(changes, glory);
				call.Log("  quest " + questId + " complete: " + glory + " glory, " + gold + " gold");
			}

			bool lastInLine = true;
			foreach (QuestData other in Data.GetKingdomQuests(quest.KingdomId))
			{
				JObject otherEntry = (JObject)call.Record.Hero["ProgressQuest"][other.Id.ToString()];
				if (otherEntry == null || ((int?)otherEntry["Status"] ?? 0) < QuestComplete)
					lastInLine = false;
			}
			if (lastInLine)
			{
				OwnKingdom(call, quest.KingdomId);
				OpenChallenges(call, quest.KingdomId);
				GainKingdomClasses(call, quest.KingdomId);
			}

			return new JObject(
				new JProperty("NewHeroData", changes.NewHeroData(call.Now)),
				new JProperty("RewardData", new JObject(
					new JProperty("Glory", glory),
					new JProperty("Gold", gold))),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray()),
				new JProperty("IsLastQuestInLine", lastInLine));
		}

		private static bool AllObjectivesDone(QuestData quest, JArray progress)
		{
			if (progress == null || quest.Objectives == null)
				return false;
			for (int i = 0; i < quest.Objectives.Length; i++)
			{
				if (quest.Objectives[i].Type == "None")
					continue;
				if (i >= progress.Count || (int)progress[i] < QuestObjectiveDone)
					return false;
			}
			return true;
		}

		private void OwnKingdom(FunctionCall call, int kingdomId)
		{
			if (KingdomStatusOf(call.Record.Hero, kingdomId) < (int)global::KingdomStatus.Owned)
			{
				SetKingdomStatus(call, kingdomId, (int)global::KingdomStatus.Owned);
				call.Changes.SetEntry("KingdomLevels", kingdomId.ToString(), KingdomLevelOf(call.Record.Hero, kingdomId));
				call.Changes.Add("NumKingdomsOwned", 1);
				call.Log("  kingdom " + kingdomId + " owned");
			}

			KingdomData kingdom = Data.GetKingdom(kingdomId);
			if (kingdom.Links == null)
				return;
			foreach (int linked in kingdom.Links)
			{
				if (Data.GetKingdom(linked) != null && KingdomStatusOf(call.Record.Hero, linked) < (int)global::KingdomStatus.Unlocked)
				{
					SetKingdomStatus(call, linked, (int)global::KingdomStatus.Unlocked);
					call.Log("  kingdom " + linked + " unlocked");
				}
			}
		}

		private static void SetKingdomStatus(FunctionCall call, int kingdomId, int status)
		{
			JObject progress = call.Record.Hero["Progress"] as JObject;
			JObject entry = (progress == null) ? null : progress[kingdomId.ToString()] as JObject;
			entry = (entry == null) ? new JObject() : (JObject)entry.DeepClone();
			entry["Status"] = status;
			call.Changes.SetEntry("Progress", kingdomId.ToString(), entry);
		}

		#endregion

		#region Levels

		/// <summary>
		/// Adds glory; the levels it reaches are pending (LevelNew, and the stats the hero will have)
		/// until submit_levelup takes them.
		/// </summary>
		private void AddGlory(HeroChanges changes, int amount)
		{
			if (amount <= 0)
				return;

			int glory = changes.GetInt("Glory") + amount;
			changes.Set("Glory", glory);

			int levelNew = Math.Max(changes.GetInt("LevelNew"), changes.GetInt("Level"));
			int maxLevel = Data.Economy.HeroMaxLevel > 0 ? Data.Economy.HeroMaxLevel : int.MaxValue;
			int reached = levelNew;
			while (reached < maxLevel && glory >= GloryForLevel(reached + 1))
				reached++;
			if (reached == levelNew)
				return;

			changes.Set("GloryTargetOld", changes.GetInt("GloryTargetPrev"));
			changes.Set("GloryTargetPrev", GloryForLevel(reached));
			changes.Set("GloryTargetNext", GloryForLevel(reached + 1));
			for (int level = levelNew + 1; level <= reached; level++)
			{
				string stat = LevelUpStat(level);
				if (stat != null)
					changes.Add(stat + "New", 1);
			}
			changes.Set("LevelNew", reached);
		}

		/// <summary>
		/// The hero stat a level raises by one (the economy's HeroLevelUpStats), as the hero's field
		/// name, or null.
		/// </summary>
		private string LevelUpStat(int level)
		{
			if (Data.Economy.HeroLevelUpStats == null)
				return null;
			foreach (HeroLevelUpStats entry in Data.Economy.HeroLevelUpStats)
			{
				if (entry.Level != level)
					continue;
				switch (entry.Stat)
				{
					case "Attack": return "Attack";
					case "Armor": return "Armor";
					case "Life": return "MaxHealth";
					case "Magic": return "SpellPower";
				}
			}
			return null;
		}

		/// <summary>
		/// The team slots a level gives: the first team, and one each TeamSlotLevelInterval levels (the
		/// levels the team list's locked entry names), up to MaxFreeTeamSlots; each slot the hero lacks
		/// gets a team made as a new hero's first. Returns how many were added.
		/// </summary>
		private int AddTeamSlots(HeroChanges changes, int level)
		{
			Features features = Data.FeaturesJson.ToObject<Features>();
			JArray teams = (JArray)changes.Hero["Teams"].DeepClone();
			int had = teams.Count;
			while (features.TeamSlotLevelInterval > 0 && teams.Count < Math.Min(features.MaxFreeTeamSlots, 1 + level / features.TeamSlotLevelInterval))
				teams.Add(Data.NewHeroJson["Teams"][0].DeepClone());
			if (teams.Count > had)
				changes.Set("Teams", teams);
			return teams.Count - had;
		}

		/// <summary>
		/// Takes the pending levels: the level and stats become the new ones, and the mana colour the
		/// player chose (0 to 5; -1 when there is no choice) gains a mastery point per level; a level that
		/// reaches a team slot adds its team, answered as the unlock (its Team, the teams added) and as its
		/// reward, which the battle's results show on the cards and wait for before they go on.
		/// </summary>
		private JToken SubmitLevelup(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);

			HeroChanges changes = call.Changes;
			int level = changes.GetInt("Level");
			int levelNew = changes.GetInt("LevelNew");
			if (levelNew <= level)
				throw FunctionError.Recoverable("The hero has no level to take.");

			int manaType = call.GetInt("ManaType", -1);
			if (manaType >= 0 && manaType < (int)GemColor.Total)
			{
				JArray mastery = (changes.Hero["GemMastery"] as JArray) ?? new JArray(0, 0, 0, 0, 0, 0);
				mastery = (JArray)mastery.DeepClone();
				while (mastery.Count < (int)GemColor.Total)
					mastery.Add(0);
				mastery[manaType] = (int)mastery[manaType] + (levelNew - level);
				changes.Set("GemMastery", mastery);
			}

			foreach (string stat in new[] { "Attack", "Armor", "MaxHealth", "SpellPower" })
				changes.Set(stat, Math.Max(changes.GetInt(stat), changes.GetInt(stat + "New")));
			changes.Set("Level", levelNew);
			int teams = AddTeamSlots(changes, levelNew);
			call.Log("  level " + levelNew + (manaType >= 0 ? ", mastery " + (GemColor)manaType : string.Empty));

			return new JObject(
				new JProperty("NewHeroData", changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", teams > 0 ? new JArray(new JObject(new JProperty("Team", teams))) : new JArray()),
				new JProperty("SimpleRewardArray", teams > 0 ? new JArray(new JObject(new JProperty("Type", "teamSlot"), new JProperty("Amount", teams))) : new JArray()));
		}

		#endregion
	}
}

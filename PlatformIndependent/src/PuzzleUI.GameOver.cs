/*
 * Runs the end-of-battle sequence for a puzzle battle as a Unity coroutine, with a few helpers it
 * relies on. OnGameOver waits for effects to finish and picks a short path for SaltyBet battles.
 * Otherwise it builds the reward, troop health and per-mode analytics fields, fills a
 * GWSubmitResultLoader and submits it behind a loading screen. It then opens the results menu or
 * returns to the map, sends a completed or failed analytics event, waits for the results intro and
 * fades the play area out. The m_bGameOver flag, HumanPlayer, AIPlayer and GWGameState.Inst carry
 * the state shared across these steps.
 */
using PlatformIndependent;
using Port;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PuzzleUI : GWMenu {

	/// <summary>
	/// Each yield suspends the coroutine across frames, so state read after a yield can differ from
	/// state read before it.
	/// </summary>
	private IEnumerator OnGameOver()
	{
		// m_bGameOver guards against re-entry: a second start while a run is in progress exits at
		// once.
		if (m_bGameOver)
			yield break;
		m_bGameOver = true;
		// A half-second pause, then a check every frame until AreEffectsPlaying returns false, so
		// the last match effects finish before any result is judged.
		yield return new WaitForSeconds(0.5f);
		while (AreEffectsPlaying())
			yield return HelperFunctions.waitForEndOfFrame;
		// If m_nPlayerDead is still -1 after the wait, the flag is cleared and the run ends, so a
		// later call can start the sequence again.
		if (m_nPlayerDead==-1)
		{
			m_bGameOver = false;
			yield break;
		}
		// The speed set by ModifyAnimationSpeed(true) is then locked through
		// blockAnimationSpeedChange for the rest of the sequence.
		ModifyAnimationSpeed(true);
		blockAnimationSpeedChange = true;
		// SaltyBet battles judge the result from the timer and IsDead, not from m_nPlayerDead. The
		// timeout test runs first, so a battle that ran out of time is a draw even if a side died.
		// If neither side is dead, the result stays Draw.
		if (IsSaltyBet)
		{
			SaltyBetMgr saltyBetMgr = SaltyBetMgr.Inst;
			SaltyBetMgr.SaltyBetData player0Data = saltyBetMgr.GetDataForPlayerIndex(0);
			SaltyBetMgr.SaltyBetData player1Data = saltyBetMgr.GetDataForPlayerIndex(1);
			SaltyBetMgr.Results battleResult = SaltyBetMgr.Results.Draw;
			if (this.timeRemainingSeconds <= 0.0)
			{
				battleResult = SaltyBetMgr.Results.Draw;
				player0Data.Result = SaltyBetMgr.Results.Draw;
				player1Data.Result = SaltyBetMgr.Results.Draw;
			}
			else if (HumanPlayer.IsDead())
			{
				battleResult = SaltyBetMgr.Results.Loss;
				player0Data.Result = SaltyBetMgr.Results.Loss;
				player1Data.Result = SaltyBetMgr.Results.Win;
			}
			else if (AIPlayer.IsDead())
			{
				battleResult = SaltyBetMgr.Results.Win;
				player0Data.Result = SaltyBetMgr.Results.Win;
				player1Data.Result = SaltyBetMgr.Results.Loss;
			}
			// Elapsed time is measured on the server clock from the epoch-based LastStartTime.
			TimeSpan timeTaken = (GWGameState.Inst.ServerTime - TimeUtil.EpochToDateTime(SaltyBetMgr.LastStartTime, true));
			// Any exception while formatting or linking opponent data is swallowed, so the outro
			// menu still launches.
			try
			{
				// The format is minutes, seconds and milliseconds components, so 1 min 5.042 s
				// gives "01:05:042". Minutes is the 0–59 component, so whole hours do not appear.
				string timeString = string.Format("{0}:{1}:{2}", (timeTaken.Minutes.ToString("D2")), (timeTaken.Seconds.ToString("D2")), (timeTaken.Milliseconds.ToString("D3")));
				player0Data.SetOpponentData(player1Data);
				player0Data.TimeTaken = timeString;
				player1Data.SetOpponentData(player0Data);
				player1Data.TimeTaken = timeString;
			}
			catch (Exception)
			{
			}
			// The coroutine waits for the outro menu, then returns to the map. The server
			// submission and analytics below are never reached for SaltyBet.
			yield return GWMenuSuperSystem.Inst.LaunchSaltyBetIntroOutroMenu(true, battleResult, timeTaken);
			GWMenuSuperSystem.Inst.ReturnToMapAndStartSaltyBet();
			yield break;
		}
		// Traits hooked to "end_battle_rewards" may change the reward before earned gold and souls
		// are added to it.
		Reward pReward = this.HumanPlayer.GetReward();
		this.ActivateTraits("end_battle_rewards", this.HumanPlayer, new TraitParams
		{
			Reward = pReward
		});
		pReward.AddGold(this.HumanPlayer.GetEarnedGold());
		pReward.AddSouls(this.HumanPlayer.GetEarnedSouls());
		// Player index 0 is the human, so any other dead index counts as a win. For example,
		// m_nPlayerDead == 1 gives isVictory true.
		bool isVictory = m_nPlayerDead != 0;
		GWTroopDataProgressServer[] playerTroopsAliveProgress = null;
		// Health percentages are keyed by troop id as a string and sent to the server with the
		// result.
		StringFloatKvpList nTroopHealth = new StringFloatKvpList();
		foreach (PuzzleTroop troop in HumanPlayer.Troops)
		{
			nTroopHealth.Add(troop.Id.ToString(), troop.GetHealthPercentage());
		}
		StringFloatKvpList nOpponentTroopHealth = new StringFloatKvpList();
		StringFloatKvpList nOpponentTroopArmor = new StringFloatKvpList();
		foreach (PuzzleTroop troop in this.AIPlayer.Troops)
		{
			nOpponentTroopHealth.Add(troop.Id.ToString(), troop.GetHealthPercentage());
			nOpponentTroopArmor.Add(troop.Id.ToString(), troop.GetArmorPercentage());
		}
		// Defaults apply to any mode the switch below leaves alone. For example, with nBattleId -1
		// the mission id becomes "<ReferenceName>_-1" and sBattleType stays "other".
		bool bIsGuildWar = false;
		bool bIsTraining = false;
		bool bDefending = false;
		bool bIsCasual = GWGameState.Inst.IsCasual;
		string sOpponentId = "none";
		KingdomData pKingdomData = UserData.GetKingdomData(-3);
		KingdomBattle pKingdomBattle = GWGameState.Inst.CurrentBattle;
		int nBattleId = -1;
		int nBattleStatus = (int)GWProgress.BattleResults.Victory;
		int nLootTableId = 0;
		int nChallengeId = 0;
		uint nDungeonId = 0;
		string sMissionName = string.Empty;
		string sMissionType = GWGameState.Inst.BattleMode.ToString().ToUpperInvariant();
		string sBattleType = "other";
		string sMissionId = string.Format("{0}_{1}", pKingdomData.ReferenceName, nBattleId);
		int OurGuildWarRank = -1;
		int OpponentGuildWarRank = -1;
		// The team power is -1 when the player or its UserData is missing. Later, only values of 0
		// or more are added to analytics.
		int opponentTeamPower = AIPlayer != null && AIPlayer.UserData != null ? Team.GetTeamScore(AIPlayer.UserData.GetDefenseTeamIndex(), false, AIPlayer.UserData) : -1;
		int teamPower = HumanPlayer != null && HumanPlayer.UserData != null ? Team.GetTeamScore(HumanPlayer.UserData.LastSelectedTeam, false, HumanPlayer.UserData) : -1;
		int vaultBattleIndex = -1;
		int liveEventId = 0;
		int liveEventProgress = 0;
		int liveEventTotalProgress = -1;
		int liveEventBattleId = 0;
		LiveEventsData liveEventData = null;
		GenericObject missionResultParams = new GenericObject();
		// Each case fills the fields for one battle mode. Modes without a case keep the defaults
		// above.
		switch (GWGameState.Inst.BattleMode)
		{
			case GWGameState.BattleModes.Arena:
				{
					bDefending = false;
					sMissionName = "Arena";
					sMissionType = "ARENA";
					sBattleType = "arena";
					sOpponentId = OtherUserData.NameCode;
					break;
				}
			case GWGameState.BattleModes.PvP:
				{
					// Revenge on the opponent data marks this PvP battle as defending.
					bDefending = OtherUserData.Revenge;
					sOpponentId = OtherUserData.NameCode;
					sMissionName = "PVP";
					sBattleType = "pvp";
					bIsTraining = GWGameState.Inst.IsTraining;
					bIsGuildWar = GWGameState.Inst.IsGuildWar;
					// Mission type precedence runs guild war, then training, then casual, then
					// ranked.
					sMissionType = bIsTraining ? "TRAINING" : (bIsCasual ? "CASUAL" : "RANKED");
					if (bIsGuildWar)
					{
						sMissionType = "GUILDWAR";
						// Without GuildWarsData, both ranks and the total score fall back to -1,
						// so guildPoints is later left out.
						OurGuildWarRank = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsRank : -1;
						OpponentGuildWarRank = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsCurrentBattle : -1;
						liveEventTotalProgress = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsScoreTotal : -1;
						if (UserData.CurrentEventData != null && GWGameState.Inst.GuildWarsData != null)
						{
							long eventEndTime = UserData.CurrentEventData.EndTime;
							long eventStartTime = GWGameState.Inst.GuildWarsData.GuildWarsStartTime;
							// Millisecond differences are divided by 1000f to give seconds, so
							// 86,400,000 ms becomes 86400.
							missionResultParams.Set("eventDuration", (eventEndTime - eventStartTime) / 1000f); // sec
							missionResultParams.Set("timeRemaining", (eventEndTime - GWGameState.Inst.CurrentServerTime) / 1000f); // sec
						}
					}
					// Achievement and trophy progress counts only for wins that are neither casual
					// nor training.
					if (isVictory && !bIsCasual && !bIsTraining)
					{
						AchievementManager.UpdateAchievementStatic(LootTurnRuneCount, LootTurnRuneCount);
						GWTrophyMgr.Inst.AwardTrophyChecked("Brawler", true);
					}
					break;
				}
			case GWGameState.BattleModes.Challenge:
				{
					nChallengeId = pKingdomBattle.ChallengeId;
					GWProgress progressData = GWGameState.Inst.UserData.GetKingdomProgressData(GWGameState.Inst.UserData.CurrentKingdomId);
					nBattleStatus = progressData.GetBattleStatus(nChallengeId);
					sMissionName = pKingdomBattle.Name;
					sMissionType = "CHALLENGE";
					// Only the last two digits of the battle id are kept, so 1207 becomes 7 and
					// the mission id becomes "<ReferenceName>_7".
					nBattleId = GWGameState.Inst.CurrentBattle.Id % 100;
					sMissionId = string.Format("{0}_{1}", pKingdomData.ReferenceName, nBattleId);
					nLootTableId = pKingdomBattle.LootTableId;
					// Both achievements receive the battle status read before submission. The
					// Champion trophy is also awarded when that status is Mastered.
					if (isVictory)
					{
						AchievementManager.UpdateAchievementStatic(13, nBattleStatus);
						AchievementManager.UpdateAchievementStatic(14, nBattleStatus);
						GWTrophyMgr.Inst.AwardTrophyChecked("Challenger", true);
						if (nBattleStatus == (int)GWProgress.BattleResults.Mastered)
						{
							GWTrophyMgr.Inst.AwardTrophyChecked("Champion", true);
						}
					}
					break;
				}
			case GWGameState.BattleModes.Quest:
				{
					sMissionName = pKingdomBattle.Name;
					sMissionType = "QUEST";
					nBattleId = GWGameState.Inst.CurrentBattle.Id % 100;
					sMissionId = string.Format("{0}_{1}", pKingdomData.ReferenceName, nBattleId);
					nLootTableId = pKingdomBattle.LootTableId;
					missionResultParams.Set("questlinesCompleted", UserData.CountTotalCompletedKingdomQuests());
					missionResultParams.Set("questsCompleted", UserData.GetTotalObjectivesDone());
					missionResultParams.Set("questsPossible", UserData.GetObjectivesInKingdom(UserData.CurrentKingdomId));
					break;
				}
			case GWGameState.BattleModes.Explore:
				{
					bDefending = false;
					sMissionName = "Explore";
					sMissionType = "EXPLORE";
					sBattleType = "explore";
					// Explore, Dungeon, Vault, LiveEvents and Delve all switch DefenseTeamOverride
					// off before the result is sent.
					GWGameState.Inst.DefenseTeamOverride.IsActive = false;
					break;
				}
			case GWGameState.BattleModes.Dungeon:
				{
					nDungeonId = GWGameState.Inst.DungeonBattleId;
					bDefending = false;
					// The dungeon mission name, id and type all come from GetDungeonAnalyticsData,
					// replacing the defaults.
					GoWUtilities.GetDungeonAnalyticsData(GWGameState.Inst.DungeonBattleId, out sMissionName, out sMissionId, out sMissionType);
					sBattleType = "dungeon";
					GWGameState.Inst.DefenseTeamOverride.IsActive = false;
					break;
				}
			case GWGameState.BattleModes.Vault:
				{
					bDefending = false;
					sMissionName = "Vault";
					sMissionType = "VAULT";
					sBattleType = "vault";
					vaultBattleIndex = pKingdomBattle.Id;
					GWGameState.Inst.DefenseTeamOverride.IsActive = false;
					break;
				}
			case GWGameState.BattleModes.LiveEvents:
				{
					string eventAnalyticsBattleType = "liveevent";
					liveEventId = GWGameState.Inst.LiveEventId;
					liveEventData = GWGameState.Inst.GetLiveEventDataFromId(liveEventId);
					// With no event data, the battle id stays 0 and the battle type stays
					// "liveevent".
					if (liveEventData != null)
					{
						liveEventProgress = liveEventData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);
						eventAnalyticsBattleType = liveEventData.Type.SafeToString().ToLowerInvariant();
						// Bounty and Class events use the kingdom battle id. Other event types use
						// the individual-battles-won count as the battle id and record the guild
						// total score, which is sent later as guildPoints.
						if (liveEventData.Type == LiveEventsData.EventType.Bounty ||
							liveEventData.Type == LiveEventsData.EventType.Class)
						{
							liveEventBattleId = pKingdomBattle.Id;
						}
						else
						{
							liveEventTotalProgress = liveEventData.GetProgress(LiveEventsData.ScoreType.GuildTotalScore);
							liveEventBattleId = liveEventProgress;
						}
						missionResultParams.Set("eventDuration", liveEventData.EventDurationSeconds); // sec
						// Remaining milliseconds are rounded to whole seconds, so 90,400 ms gives
						// 90.
						missionResultParams.Set("timeRemaining", Mathf.RoundToInt(liveEventData.EventTimeRemainingMilliseconds / 1000f)); // sec
					}
					GoWUtilities.GetLiveEventsAnalyticsData(liveEventId, liveEventBattleId, out sMissionName, out sMissionId, out sMissionType);
					sBattleType = eventAnalyticsBattleType;
					GWGameState.Inst.DefenseTeamOverride.IsActive = false;
					break;
				}
			case GWGameState.BattleModes.Delve:
				{
					GWGameState.Inst.DefenseTeamOverride.IsActive = false;
					break;
				}
		}
		// In Delve and Tower of Doom, living troops are snapshotted into a four-slot array indexed
		// by GetTroopIndex. Null or dead troops leave their slot null.
		bool isDelveMode = IsDelve || GWGameState.Inst.IsTowerOfDoomMode();
		if (isDelveMode)
		{
			playerTroopsAliveProgress = new GWTroopDataProgressServer[4];
			for (int i = 0; i < HumanPlayer.Troops.Count; i++)
			{
				if (HumanPlayer.Troops[i] == null || HumanPlayer.Troops[i].IsDead) { continue; }
				playerTroopsAliveProgress[HumanPlayer.Troops[i].GetTroopIndex()] = new GWTroopDataProgressServer(HumanPlayer.Troops[i].TroopProgress);
			}

			// Here the full kingdom battle id is used, with no modulo, and it indexes the delve
			// rooms below.
			nBattleId = pKingdomBattle.Id;
			sBattleType = "delve";

			var currentDelveDataProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
			if (currentDelveDataProgress != null)
			{
				missionResultParams.Set("delveID", currentDelveDataProgress.UniqueId ?? "unknown");
				// A failed room lookup or any null along the chain replaces the mission id with a
				// fixed string. The mission name keeps its earlier value.
				try
				{
					var roomDataProgress = currentDelveDataProgress.Rooms[nBattleId].RoomProgress;
					// The room type is "Start" or "End" when the index matches those rooms,
					// otherwise "Intermediate". The level is padded to three digits, so 7 becomes
					// "Lvl007".
					var roomType = nBattleId == currentDelveDataProgress.StartRoomIndex ? "Start" : nBattleId == currentDelveDataProgress.EndRoomIndex ? "End" : "Intermediate";
					sMissionId = String.Format("{0}_{1}_Lvl{2}", GWGameState.Inst.IsTowerOfDoomMode() ? LiveEventsData.EventType.TowerOfDoom.ToString() : pKingdomData.ReferenceName, roomDataProgress.RoomData.ReferenceName, roomDataProgress.Level.ToString("000"));
					sMissionName = String.Format("{0}_{1}", roomType, roomDataProgress.RoomData.ReferenceName);
				}
				catch (Exception)
				{
					sMissionId = "Delve_Identification_Failed";
				}
			}
		}
		// A null or empty class becomes "none", and the classTalents field further down is then
		// skipped.
		string sHeroClass = this.HumanPlayer.Team.Class;
		if (string.IsNullOrEmpty(sHeroClass))
		{
			sHeroClass = "none";
		}
		string sOpponentClassName;
		string sOpponentWeaponName;
		HelperFunctions.RecordHeroData(AIPlayer, out sOpponentClassName, out sOpponentWeaponName);
		string[] sOpponentTroopNames;
		HelperFunctions.RecordTroopNames(AIPlayer.Troops.ToArray(), out sOpponentTroopNames);
		Dictionary<string, object> rewardDictionary = new Dictionary<string, object>();
		rewardDictionary.Add("rewardName", "REWARD_MISSION_" + sMissionId);
		missionResultParams.Set("missionType", sMissionType);
		missionResultParams.Set("missionID", sMissionId);
		missionResultParams.Set("missionName", sMissionName);
		missionResultParams.Set("kingdomName", pKingdomData.ReferenceName);
		// Only a null or empty opponent id is skipped. The default "none" is still sent.
		if (!string.IsNullOrEmpty(sOpponentId))
		{
			missionResultParams.Set("opponentID", sOpponentId);
		}
		Weapon pWeaponData = this.HumanPlayer.GetHeroWeapon();
		if (pWeaponData != null)
		{
			missionResultParams.Set("currentWeapon", pWeaponData.ReferenceName);
			missionResultParams.Set("currentWeaponLevel", this.HumanPlayer.UserData.GetWeaponLevel(pWeaponData.Id));
			missionResultParams.Set("weaponRarity", pWeaponData.WeaponRarity);
		}
		// Missing starting troop slots are reported as "none". For example, a two-troop team sends
		// names for slots 1 and 2 and "none" for 3 and 4.
		missionResultParams.Set("troop1Name", this.HumanPlayer.StartingTroopNames.Length <= 0 ? "none" : this.HumanPlayer.StartingTroopNames[0]);
		missionResultParams.Set("troop2Name", this.HumanPlayer.StartingTroopNames.Length <= 1 ? "none" : this.HumanPlayer.StartingTroopNames[1]);
		missionResultParams.Set("troop3Name", this.HumanPlayer.StartingTroopNames.Length <= 2 ? "none" : this.HumanPlayer.StartingTroopNames[2]);
		missionResultParams.Set("troop4Name", this.HumanPlayer.StartingTroopNames.Length <= 3 ? "none" : this.HumanPlayer.StartingTroopNames[3]);
		missionResultParams.Set("isTutorial", HumanPlayer.UserData.IsBattleTutorial() || HumanPlayer.UserData.IsThirdTutorialBattle() || HumanPlayer.UserData.IsFourthTutorialBattle());
		missionResultParams.Set("className", sHeroClass);
		missionResultParams.Set("totalMatches", this.HumanPlayer.GetTotalMatchesMade());
		// Four-of-a-kind and five-of-a-kind counts are summed into a single field.
		missionResultParams.Set("totalMatchFour", this.HumanPlayer.GetTotalFourOfAKinds() + this.HumanPlayer.GetTotalFiveOfAKinds());
		missionResultParams.Set("totalCascadeMatches", this.HumanPlayer.GetTotalCascades());
		missionResultParams.Set("opponentTroop1Name", this.AIPlayer.StartingTroopNames.Length <= 0 ? "none" : this.AIPlayer.StartingTroopNames[0]);
		missionResultParams.Set("opponentTroop2Name", this.AIPlayer.StartingTroopNames.Length <= 1 ? "none" : this.AIPlayer.StartingTroopNames[1]);
		missionResultParams.Set("opponentTroop3Name", this.AIPlayer.StartingTroopNames.Length <= 2 ? "none" : this.AIPlayer.StartingTroopNames[2]);
		missionResultParams.Set("opponentTroop4Name", this.AIPlayer.StartingTroopNames.Length <= 3 ? "none" : this.AIPlayer.StartingTroopNames[3]);
		missionResultParams.Set("opponentWeapon", sOpponentWeaponName);
		missionResultParams.Set("opponentClass", sOpponentClassName);
		missionResultParams.Set("guildName", string.IsNullOrEmpty(UserData.GuildName) ? "none" : UserData.GuildName);
		missionResultParams.Set("soulForgeLevel", UserData.SoulForgeLevelForAnalytics);
		missionResultParams.Set("transactionName", "Mission");
		missionResultParams.Set("transactionType", "MISSION");
		missionResultParams.Set("petMastery", UserData.PetMastery);
		missionResultParams.Set("underworldRenown", UserData.TotalFactionRenown);
		// The -1 sentinels for team power and guild points are left out of the event.
		if (teamPower >= 0) { missionResultParams.Set("teamPower", teamPower); }
		if (opponentTeamPower >= 0) { missionResultParams.Set("opponentTeamPower", opponentTeamPower); }
		if (liveEventTotalProgress >= 0) { missionResultParams.Set("guildPoints", liveEventTotalProgress); }
		if (this.HumanPlayer.GetHeroWeapon() != null)
		{
			if (sHeroClass != "none")
			{
				missionResultParams.Set("classTalents", DeltaDNA.GetTalentsSelectedString(HumanPlayer.UserData, sHeroClass));
			}
		}
		// Faction kingdoms add renown and treasure hoard data. Chest level is added only in delve
		// mode, and only when the delve is not flagged IgnoreDelveMode.
		if (pKingdomData.IsFaction)
		{
			missionResultParams.Set("factionRenown", UserData.GetKingdomRenown(pKingdomData.Id));
			GWProgress kingdomProgressData = UserData.GetKingdomProgressData(pKingdomData.Id);
			if (kingdomProgressData != null)
			{
				missionResultParams.Set("hoardLevel", kingdomProgressData.TreasureHoardLevel);
				missionResultParams.Set("hoardQuality", kingdomProgressData.TreasureHoardQuality);
				if (isDelveMode)
				{
					var currentDelveDataProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
					if (currentDelveDataProgress != null && !currentDelveDataProgress.IgnoreDelveMode)
					{
						missionResultParams.Set("chestLevel", currentDelveDataProgress.ChestLevel);
					}
				}
			}
		}
		if (bIsGuildWar)
		{
			missionResultParams.Set("guildWarEnergy", UserData.GuildWarsTokens);
			missionResultParams.Set("guildWarRank", OurGuildWarRank);
			missionResultParams.Set("opponentGuildWarRank", OpponentGuildWarRank);
			if (isVictory)
			{
				AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.kGW_Ids_OPPONENTS_DEFEATED, OpponentGuildWarRank);
				// The "Olympus Has Fallen" trophy requires a win against an opponent guild war
				// rank of 4 or more.
				if (OpponentGuildWarRank >= 4)
				{
					GWTrophyMgr.Inst.AwardTrophyChecked("Olympus Has Fallen", true);
				}
			}
		}
		QuestBattleData questBattleData = null;
		// For quests, the amount comes from the current objective when its index is valid,
		// otherwise 1. Tasks counts the non-null objectives whose Type is not "None".
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Quest)
		{
			questBattleData = new QuestBattleData();
			questBattleData.QuestId = HumanPlayer.UserData.CurrentQuestId;
			questBattleData.Objective = HumanPlayer.UserData.CurrentObjectiveIndex;
			QuestData pQuestData = HumanPlayer.UserData.GetCurrentQuestData();
			if (pQuestData.Objectives != null && questBattleData.Objective >= 0 && questBattleData.Objective < pQuestData.Objectives.Length)
			{
				questBattleData.Amount = pQuestData.Objectives[questBattleData.Objective].Amount;
			}
			else
			{
				questBattleData.Amount = 1;
			}

			questBattleData.Tasks = 0;
			// Objectives is null-checked here, like the check just above.
			for (int i = 0; pQuestData.Objectives != null && i < pQuestData.Objectives.Length; i++)
			{
				if (pQuestData.Objectives[i] != null)
					if (pQuestData.Objectives[i].Type != "None")
						questBattleData.Tasks++;
			}
		}

		// The highlighted troop is picked only in PvP. Otherwise it stays null and the MVP badge
		// fields get null and -1.
		PuzzleTroop.TroopStatDataBundle pvpHighlightedTroop = null;
		if (IsPvP)
		{
			pvpHighlightedTroop = GetPvPHighlightedTroop();
		}
		// Every field is set before DoSetupRequestData below builds the request from them. Stats
		// must be assigned before StatsCRC, which is computed from them.
		GWSubmitResultLoader battleResults = GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitResultLoader)) as GWSubmitResultLoader;
		battleResults.KingdomId = pKingdomData.Id;
		battleResults.BattleIndex = nBattleId;
		battleResults.ChallengeId = nChallengeId;
		battleResults.Reward = pReward;
		battleResults.iResult = isVictory ? (int)GWProgress.BattleResults.Victory : (int)GWProgress.BattleResults.Lose;
		battleResults.TroopHealth = nTroopHealth;
		battleResults.OpponentTroopHealth = nOpponentTroopHealth;
		battleResults.OpponentTroopArmor = nOpponentTroopArmor;
		battleResults.QuestData = questBattleData;
		battleResults.LootTableId = nLootTableId;
		// The "none" placeholder and empty ids are both sent as a null opponent name.
		battleResults.OpponentName = string.IsNullOrEmpty(sOpponentId) || sOpponentId == "none" ? null : sOpponentId;
		battleResults.Defending = bDefending;
		battleResults.LeagueBattle = false;
		battleResults.BattleStatus = nBattleStatus;
		// Both status fields carry the status read before submission.
		battleResults.BattleStatusBefore = nBattleStatus;
		battleResults.IsArena = GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena;
		battleResults.IsExplore = GWGameState.Inst.BattleMode == GWGameState.BattleModes.Explore;
		battleResults.VaultBattleIndex = vaultBattleIndex;
		battleResults.IsTraining = bIsTraining;
		battleResults.GuildWar = bIsGuildWar;
		battleResults.DungeonBattleId = nDungeonId;
		battleResults.TroopsLost = HumanPlayer.GetTroopsLost();
		battleResults.TroopsLostOpponent = AIPlayer.GetTroopsLost();
		battleResults.TroopIdsKilled = HumanPlayer.GetTroopIdsKilled();
		battleResults.TroopsSummoned = HumanPlayer.GetTroopsSummoned();
		battleResults.Stats = GetEncodedBattleStats(sBattleType, battleResults.iResult, pvpHighlightedTroop);
		battleResults.StatsCRC = StatsData.GetStatsCRC(UserData, battleResults.Stats);
		battleResults.LiveEventId = liveEventId;
		battleResults.LiveEventProgress = liveEventProgress;
		battleResults.LiveEventBattleIndex = liveEventBattleId;
		battleResults.BattleToken = BattleToken;
		battleResults.PlayerTroopsAliveProgress = playerTroopsAliveProgress ?? null;
		battleResults.DelveId = GWGameState.Inst.IsDelveMode() || GWGameState.Inst.IsTowerOfDoomMode() ? GWGameState.Inst.CurrentDelveDataId : -1;
		if (pvpHighlightedTroop?.GetAwardedBadge() != null)
		{
			battleResults.MVPBadgeId = pvpHighlightedTroop.GetAwardedBadge().Data.Name;
			battleResults.MVPBadgeLevel = pvpHighlightedTroop.GetAwardedBadge().LevelIdx;
		}
		else
		{
			battleResults.MVPBadgeId = null;
			battleResults.MVPBadgeLevel = -1;
		}
		// If fewer killed ids are recorded than opponent troops lost, the code scans the opponent
		// troops and adds each one with health at or below 0 that did not run away and is not
		// already listed. For example, 3 lost with 2 ids recorded adds the missing dead troop.
		if (battleResults.TroopIdsKilled.Count < battleResults.TroopsLostOpponent)
		{
			Debug.LogError("Ghost troop being sent to the server! Recalculating the troops killed.");
			for (int i = 0; i < AIPlayer.Troops.Count; i++)
			{
				if (AIPlayer.Troops[i] == null) { continue; }
				if (!battleResults.TroopIdsKilled.Contains(AIPlayer.Troops[i].Id) && AIPlayer.Troops[i].Health <= 0 && !AIPlayer.Troops[i].RanAway)
				{
					battleResults.TroopIdsKilled.Add(AIPlayer.Troops[i].Id);
				}
			}
		}
		// The music switches to the win or lose results state before the loading screen appears.
		GWMusicStateManager.Inst.State = isVictory ? GWMusicStateManager.eState.RESULTS_WIN : GWMusicStateManager.eState.RESULTS_LOSE;
		GenericObject battleResultsData = new GenericObject();
		// The request is built only after every field is final. Load then runs under a loading
		// screen, and the coroutine waits for it to finish.
		battleResults.DoSetupRequestData(battleResultsData);
		yield return DoWithLoadingScreen(battleResults.Load());
		List<GenericObject> pRewardCurrencies = null;
		List<GenericObject> pItemsReceived = new List<GenericObject>();
		UnlockData[] unlockData = null;
		// Unlock data is read only when both the load result and its inner result exist, otherwise
		// it stays null.
		if (battleResults.LoadResult != null && battleResults.LoadResult.result != null)
		{
			unlockData = battleResults.LoadResult.result.UnlockData;
		}
		// On success, the menus are popped back to PuzzleUI and the results menu opens only after
		// the transition ends. On failure, rewards are built from the local pReward instead of the
		// server RewardData, and the game returns to the map or quest.
		if (!battleResults.ResultsFailed && battleResults.RewardData != null)
		{
			UserData.CheckHeroClassWinAchievement(sHeroClass);
			pRewardCurrencies = DeltaDNA.BuildRewardCurrenciesData(battleResults.RewardData, battleResults.RankData, liveEventData);
            GoWUtilities.GetProductsFromUnlocks(unlockData, pRewardCurrencies, pItemsReceived);
			// A guild war result that reports no points is sent as an error with both the request
			// and the response attached.
			if (bIsGuildWar && battleResults.RewardData.GuildWarsScore <= 0)
			{
				GoWUtilities.SendParseError("A Guild War battle returned no points gained. RequestData: " + battleResults.RequestData, "submit_result", battleResults.ResponseData, string.Empty);
			}
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopToMenu(typeof(PuzzleUI));
			while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
			{
				yield return null;
			}
			OnRoundResultsOpened();
			GWMenuSuperSystem.Inst.LaunchResultsMenu(isVictory, 0, 0, pvpHighlightedTroop);
		}
		else
		{
			pRewardCurrencies = DeltaDNA.BuildRewardCurrenciesData(pReward, battleResults.RankData, liveEventData);
			GoWUtilities.GetProductsFromUnlocks(unlockData, pRewardCurrencies, pItemsReceived);
			GWMenuSuperSystem.Inst.ReturnToMapOrQuest(GWGameState.Inst.UserData.IsBattleTutorial(), null);
		}
		// Any unlock with a TreasureTroopId of 6000 or more switches the transaction name to
		// "TreasureGnomeMissionReward".
		bool hasTreasureGnomeRewards = false;
		if (unlockData != null)
		{
			for (int i = 0; i < unlockData.Length; i++)
			{
				if (unlockData[i].TreasureTroopId >= 6000)
				{
					hasTreasureGnomeRewards = true;
					break;
				}
			}

		}
		// The reward block is attached only after the server response, because the currencies
		// depend on it. The transaction fields overwrite the "Mission" and "MISSION" values set
		// earlier.
		rewardDictionary.Add("rewardProducts", new GenericObject(new object[] { "virtualCurrencies", pRewardCurrencies, "items", pItemsReceived }));
		missionResultParams.Set("reward", rewardDictionary);
		missionResultParams.Set("transactorID", "MissionConcludedReward");
		missionResultParams.Set("transactionType", IsTreasureMode ? "TREASURE_REWARD" : "MISSION_CONCLUDED_REWARD");
		missionResultParams.Set("transactionName", (hasTreasureGnomeRewards ? "TreasureGnome" : sMissionType) + "MissionReward");

		// The same parameter set is sent under an event name chosen by isVictory.
		if (isVictory)
		{
			GoWUtilities.SendEvent("missionCompleted", missionResultParams, false, true, false);
		}
		else
		{
			GoWUtilities.SendEvent("missionFailed", missionResultParams, false, true, false);
		}
		// PvP data is reset only after the result has been submitted and the event sent.
		GWGameState.Inst.ResetPVPData();
		
		// The fade waits until the results menu intro animation has finished.
		while (RoundResultsMenu.IntroAnimationRunning)
			yield return null;

		FadeOutPlayArea();
	}

	/// <summary>
	/// Awards badges to the human player's collected troop stats, then keeps troops holding at
	/// least one badge. It prefers troops with a level-3 badge and picks one of the candidates at
	/// random. It returns null when no troop earned a badge. For example, if troop A has a level-3
	/// badge and troop B only a lower one, A is always returned.
	/// </summary>
	private PuzzleTroop.TroopStatDataBundle GetPvPHighlightedTroop()
	{
		PuzzlePlayer humanPlayer = GetPlayer(0);
		List<PuzzleTroop.TroopStatDataBundle> allTroopInfo = humanPlayer.GatherAllCollectedTroopStats();
		PvPRankMenuBadges.AwardBadges(allTroopInfo);
		DebugLogTroopStats(allTroopInfo, "PVP Human Player Troops ");
		List<PuzzleTroop.TroopStatDataBundle> troopsWithBadges = allTroopInfo.FindAll((PuzzleTroop.TroopStatDataBundle troop) => { return troop.AwardedBadges != null &&  troop.AwardedBadges.Count > 0; });
		List<PuzzleTroop.TroopStatDataBundle> troopsWithHighLevelBadges = troopsWithBadges.FindAll((PuzzleTroop.TroopStatDataBundle troop) => { return troop.AwardedBadges.FindAll((PvPRankMenuBadges.AwardedBadge badge) => { return badge.IsLevel3Badge(); }).Count > 0; });
		List<PuzzleTroop.TroopStatDataBundle> actuallySelectableTroops = troopsWithHighLevelBadges.Count > 0 ? troopsWithHighLevelBadges : troopsWithBadges;
		if (actuallySelectableTroops.Count > 0)
		{
			PuzzleTroop.TroopStatDataBundle selectedTroop = HelperFunctions.GetRandomValue(actuallySelectableTroops);
			PvPRankMenuBadges.AwardedBadge troopBadge = selectedTroop.GetAwardedBadge();
			return selectedTroop;
		}
		return null;
	}
	
	private static void DebugLogTroopStats(List<PuzzleTroop.TroopStatDataBundle> allTroopInfo, string playerName)
	{
	}

	/// <summary>
	/// Fades the _TintColor alpha of this object and its children to 0 over GEM_MOVE_DURATION with
	/// cubic ease-in. iTween calls OnFadeOutPlayAreaComplete by name on completion, so renaming
	/// that method breaks the callback.
	/// </summary>
	private void FadeOutPlayArea()
	{
		iTween.FadeTo(base.gameObject, iTween.Hash(new object[]
		{
			"alpha", 0f,
			"time", GEM_MOVE_DURATION,
			"namedcolorvalue", "_TintColor",
			"includechildren", true,
			"easetype", iTween.EaseType.easeInCubic,
			"oncomplete", "OnFadeOutPlayAreaComplete",
			"oncompletetarget", base.gameObject
		}));
	}

	public void OnFadeOutPlayAreaComplete()
	{
		Transform playArea = PlayArea.transform;
		// Subtracting (x − 2000, y − 2000, z) from the current position always leaves (2000, 2000,
		// 0). For example, (10, 20, 5) becomes (2000, 2000, 0).
		playArea.localPosition -= new Vector3(this.PlayArea.transform.localPosition.x - 2000f, this.PlayArea.transform.localPosition.y - 2000f, this.PlayArea.transform.localPosition.z);
	}

	/// <summary>
	/// This overload passes a local true by ref to the full AdjustPlayerMana and discards whatever
	/// store value comes back.
	/// </summary>
	public void AdjustPlayerMana(int playerIndex, int[] manaCollected, bool collectedFromBoard, bool wasMatch = false, PuzzleTroop pAdjustmentCause = null)
	{
		bool store = true;
		AdjustPlayerMana(playerIndex, manaCollected, ref store, collectedFromBoard, wasMatch, pAdjustmentCause);
	}

	bool HasDamageBeenRecorded(int[] manaCollected)
	{
		// Returns true when the array is long enough to include the M_INSTAKILL_DAMAGE_STATS slot
		// and either that slot or M_DAMAGE_STATS is non-zero. Shorter arrays return false without
		// being indexed.
		return manaCollected.Length > (int)eArrayManaType.M_INSTAKILL_DAMAGE_STATS &&
			   (manaCollected[(int)eArrayManaType.M_DAMAGE_STATS] != 0 || manaCollected[(int)eArrayManaType.M_INSTAKILL_DAMAGE_STATS] != 0);
	}
}

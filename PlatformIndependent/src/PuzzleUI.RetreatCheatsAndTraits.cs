/*
 * Handles the battle-screen paths outside normal play: retreating from a battle, treasure-mode
 * turn counting, developer cheats, trait setup and activation, spawn effects, and end-of-battle
 * stat encoding. DoRetreat marks the game over, builds a "missionAbandoned" analytics event from
 * per-mode battle data, submits the retreat through a loader behind a loading screen, and then
 * returns to the map. AddTrait files each trait under its activation key in Traits, and
 * ActivateTraits later runs every trait under a key, passing a TraitParams value through them in
 * order. Start-battle traits share m_fStartBattleTraitDelay, which AddTrait advances and
 * StartBattleTraitsDelay later waits out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Dalnorex.Utility;

using Port;

public partial class PuzzleUI : GWMenu
{
    IEnumerator DoRetreat()
    {
        // m_bGameOver guards re-entry, so a second retreat request while one is running, or after
        // the battle has ended, does nothing.
        if (m_bGameOver)
        {
            yield break;
        }

        m_bGameOver = true;

        StringFloatKvpList nTroopHealth = new StringFloatKvpList();
        ModifyAnimationSpeed(true);
        blockAnimationSpeedChange = true;

        // SaltyBet battles skip analytics and the server submission entirely; they only clear the
        // two selected teams and leave the battle.
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.SaltyBet)
        {
            SaltyBetMgr.Inst.SelectedTeams = new SaltyBetMgr.SaltyBetData[2];

            GWMenuSuperSystem.Inst.ReturnToMapOrQuest((GWGameState.Inst.BattleMode == GWGameState.BattleModes.Quest), null);
        }
        else
        {
            string[] sTroopNames;
            // Only the human side's record is kept as nTroopHealth for the retreat loader; the
            // opponent call is made just for its names.
            nTroopHealth = HelperFunctions.RecordTroopNames(HumanPlayer.Troops.ToArray(), out sTroopNames);
            string[] sOpponentTroopNames;
            HelperFunctions.RecordTroopNames(AIPlayer.Troops.ToArray(), out sOpponentTroopNames);

            // Every analytics field starts at a default, and the switch below overrides only what
            // each mode knows. The -1 values act as "absent": later checks add optional fields
            // only when a value is zero or more. With nBattleId at -1, the default mission id is
            // the kingdom reference name followed by "_-1".
            string sOpponentId = "none";
            KingdomData pKingdomData = (KingdomData)UserData.GetKingdomData(-3);
            KingdomBattle pKingdomBattle = GWGameState.Inst.CurrentBattle;
            int nBattleId = -1;
            string sMissionName = string.Empty;
            string sMissionType = GWGameState.Inst.BattleMode.ToString().ToUpperInvariant();
            string sMissionId = string.Format("{0}_{1}", pKingdomData.ReferenceName, nBattleId);
            int OurGuildWarRank = -1;
            int OpponentGuildWarRank = -1;
            bool bGuildWars = false;
            int liveEventsProgress = -1;
            int liveEventTimeRemaining = -1;
            long liveEventDuration = -1;

            // Modes with no case here, and modes whose case sets only some fields, keep the
            // defaults set above.
            switch (GWGameState.Inst.BattleMode)
            {
                case GWGameState.BattleModes.Arena:
                    sMissionName = "Arena";
                    sMissionType = "ARENA";

                    sOpponentId = OtherUserData.NameCode;
                    break;
                case GWGameState.BattleModes.PvP:
                    sOpponentId = OtherUserData.Name;

                    sMissionName = "PVP";
                    // Training is checked first, then casual, so a battle flagged as both is
                    // reported as "TRAINING". A guild war then overrides either result with
                    // "GUILDWAR".
                    sMissionType = GWGameState.Inst.IsTraining ?
                                            "TRAINING" :
                                                GWGameState.Inst.IsCasual ?
                                                        "CASUAL" :
                                                        "RANKED";

                    bGuildWars = GWGameState.Inst.IsGuildWar;
                    if (bGuildWars)
                    {
                        sMissionType = "GUILDWAR";
                        OurGuildWarRank = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsRank : -1;
                        OpponentGuildWarRank = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsCurrentBattle : -1;
                        liveEventsProgress = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsScoreTotal : -1;

                        if (UserData.CurrentEventData != null && GWGameState.Inst.GuildWarsData != null)
                        {
                            // Both times are divided by 1000 before being stored. For example, an
                            // end time 86,400,000 after the start gives a duration of 86400, and
                            // the same scaling applies to the time remaining, which RoundToInt
                            // rounds to the nearest whole number.
                            long fEndTime = UserData.CurrentEventData.EndTime;
                            long nEventStartTime = GWGameState.Inst.GuildWarsData.GuildWarsStartTime;
                            liveEventDuration = (long)((fEndTime - nEventStartTime) / 1000f);
                            liveEventTimeRemaining = Mathf.RoundToInt((fEndTime - GWGameState.Inst.CurrentServerTime) / 1000f);
                        }
                    }
                    break;
                case GWGameState.BattleModes.Challenge:
                    GWProgress pKingdomProgress = GWGameState.Inst.UserData.GetKingdomProgressData(GWGameState.Inst.UserData.CurrentKingdomId);

                    sMissionName = pKingdomBattle.Name;
                    sMissionType = pKingdomProgress.Status == GWProgress.KStatus.NotConquered ? "CONQUER" : "CHALLENGE";
                    // Only the last two digits of the battle id go into the mission id. For
                    // example, an Id of 1207 gives nBattleId 7 and a mission id of "<kingdom>_7".
                    // The Quest case does the same.
                    nBattleId = pKingdomBattle.Id % 100;
                    sMissionId = string.Format("{0}_{1}", pKingdomData.ReferenceName, nBattleId);
                    break;
                case GWGameState.BattleModes.Quest:
                    sMissionName = pKingdomBattle.Name;
                    sMissionType = "QUEST";
                    nBattleId = pKingdomBattle.Id % 100;
                    sMissionId = string.Format("{0}_{1}", pKingdomData.ReferenceName, nBattleId);
                    break;
                case GWGameState.BattleModes.Treasure:
                    nBattleId = GWGameState.Inst.UserData.CurrentBattleIndex;
                    sMissionName = "TREASURE";
                    sMissionType = "TREASURE";
                    break;
                case GWGameState.BattleModes.Explore:
                    sMissionName = pKingdomBattle.Name;
                    sMissionType = "EXPLORE";
                    // In Explore, Dungeon, Vault, LiveEvents and Delve, a retreat also switches
                    // off DefenseTeamOverride, so the override does not carry past this battle.
                    GWGameState.Inst.DefenseTeamOverride.IsActive = false;
                    break;
                case GWGameState.BattleModes.Dungeon:
                    Port.GoWUtilities.GetDungeonAnalyticsData(GWGameState.Inst.DungeonBattleId, out sMissionName, out sMissionId, out sMissionType);
                    GWGameState.Inst.DefenseTeamOverride.IsActive = false;
                    break;
                case GWGameState.BattleModes.Vault:
                    Port.GoWUtilities.GetVaultAnalyticsData(out sMissionName, out sMissionId, out sMissionType);
                    GWGameState.Inst.DefenseTeamOverride.IsActive = false;
                    break;
                case GWGameState.BattleModes.LiveEvents:
                    var liveEventsData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
                    int currentProgress = 0;
                    if (liveEventsData != null)
                    {
                        // For Bounty events the current battle's full Id is sent as the progress
                        // value. Other event types send battles won, and they also record the
                        // guild total score, which is later reported as "guildPoints".
                        if (liveEventsData.Type == LiveEventsData.EventType.Bounty)
                        {
                            currentProgress = pKingdomBattle.Id;
                        }
                        else
                        {
                            currentProgress = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);
                            liveEventsProgress = liveEventsData.GetProgress(LiveEventsData.ScoreType.GuildTotalScore);
                        }
                        liveEventDuration = liveEventsData.EventDurationSeconds;
                        liveEventTimeRemaining = Mathf.RoundToInt(liveEventsData.EventTimeRemainingMilliseconds / 1000f);
                    }

                    // The helper fills the mission name, id and type from the event id and
                    // progress, and it runs even when no event data was found, in which case the
                    // progress is 0.
                    Port.GoWUtilities.GetLiveEventsAnalyticsData(GWGameState.Inst.LiveEventId, currentProgress, out sMissionName, out sMissionId, out sMissionType);
                    GWGameState.Inst.DefenseTeamOverride.IsActive = false;
                    break;
                case GWGameState.BattleModes.Delve:
                    GWGameState.Inst.DefenseTeamOverride.IsActive = false;
                    break;
            }

            bool isDelveMode = IsDelve;

            DelveDataProgress delveProgress = null;
            // Delve and Tower of Doom battles override nBattleId with the full battle Id, with no
            // "% 100", because it is used directly as an index into the delve's Rooms.
            if (isDelveMode || GWGameState.Inst.IsTowerOfDoomMode())
            {
                nBattleId = pKingdomBattle.Id;

                delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();

                if (delveProgress != null)
                {
                    try
                    {
                        // Any failure here, including a bad room index, is caught and reported as
                        // "Delve_Identification_Failed". sMissionName then keeps whatever value
                        // the switch gave it.
                        RoomDataProgress roomProgress = delveProgress.Rooms[nBattleId].RoomProgress;
                        // The room level is zero-padded to three digits. For example, level 5 in
                        // room "Crypt" of Tower of Doom gives "TowerOfDoom_Crypt_Lvl005". Outside
                        // Tower of Doom, the kingdom reference name takes the first slot.
                        sMissionId = string.Format(
                            "{0}_{1}_Lvl{2}",
                            GWGameState.Inst.IsTowerOfDoomMode()
                                ? LiveEventsData.EventType.TowerOfDoom.ToString()
                                : pKingdomData.ReferenceName,
                            roomProgress.RoomData.ReferenceName,
                            roomProgress.Level.ToString("000"));

                        // The name prefix is "Start" or "End" when this room is the delve's start
                        // or end room, and "Intermediate" otherwise.
                        sMissionName = string.Format(
                            "{0}_{1}",
                            nBattleId == delveProgress.StartRoomIndex
                                ? "Start"
                                : nBattleId == delveProgress.EndRoomIndex
                                    ? "End"
                                    : "Intermediate",
                            roomProgress.RoomData.ReferenceName);
                    }
                    catch (Exception)
                    {
                        sMissionId = "Delve_Identification_Failed";
                    }
                }
            }

            // The flag is false when HumanPlayer or its UserData is null, and true for any of the
            // three tutorial battle checks.
            bool isTutorial = HumanPlayer != null && HumanPlayer.UserData != null
                && (   HumanPlayer.UserData.IsBattleTutorial()
                    || HumanPlayer.UserData.IsThirdTutorialBattle()
                    || HumanPlayer.UserData.IsFourthTutorialBattle()
                    );

            string sHeroClassName;
            string sHeroWeaponName;
            HelperFunctions.RecordHeroData(HumanPlayer, out sHeroClassName, out sHeroWeaponName);

            string sOpponentClassName;
            string sOpponentWeaponName;
            HelperFunctions.RecordHeroData(AIPlayer, out sOpponentClassName, out sOpponentWeaponName);

            // Team power is -1 when the player or its user data is missing. That -1 keeps
            // "teamPower" and "opponentTeamPower" out of the event further down. The AI side is
            // scored on its defense team, and the human side on its last selected team.
            int opponentTeamPower = AIPlayer != null && AIPlayer.UserData != null
                                        ? Team.GetTeamScore(AIPlayer.UserData.GetDefenseTeamIndex(), false, AIPlayer.UserData)
                                        : -1;

            int teamPower = HumanPlayer != null && HumanPlayer.UserData != null
                            ? Team.GetTeamScore(HumanPlayer.UserData.LastSelectedTeam, false, HumanPlayer.UserData)
                            : -1;
            // GenericObject takes alternating key and value arguments. The troop name slots index
            // 0 to 3 directly, so both name arrays from RecordTroopNames must hold at least four
            // entries. An empty or null opponent id is sent as an empty string.
            GenericObject missionAbandonedParams = new GenericObject(
                "missionType", sMissionType,
                "missionID", sMissionId,
                "missionName", sMissionName,
                "kingdomName", pKingdomData.ReferenceName,
                "opponentID", string.IsNullOrEmpty(sOpponentId) ? string.Empty : sOpponentId,
                "troop1Name", sTroopNames[0],
                "troop2Name", sTroopNames[1],
                "troop3Name", sTroopNames[2],
                "troop4Name", sTroopNames[3],
                "opponentTroop1Name", sOpponentTroopNames[0],
                "opponentTroop2Name", sOpponentTroopNames[1],
                "opponentTroop3Name", sOpponentTroopNames[2],
                "opponentTroop4Name", sOpponentTroopNames[3],
                "opponentWeapon", sOpponentWeaponName,
                "opponentClass", sOpponentClassName,
                "isTutorial", isTutorial,

                "className", sHeroClassName,

                "guildName", string.IsNullOrEmpty(UserData.GuildName) ? "none" : UserData.GuildName,
                "guildWarEnergy", UserData.GuildWarsTokens,

                "guildWarRank", OurGuildWarRank,
                "opponentGuildWarRank", OpponentGuildWarRank,
                "soulForgeLevel", UserData.SoulForgeLevelForAnalytics,
                "petMastery", UserData.PetMastery,
                "underworldRenown", UserData.TotalFactionRenown
                );

            // The weapon fields are added only when the hero has a weapon, so events for heroes
            // without one leave those keys out entirely.
            Weapon pWeaponData = HumanPlayer.GetHeroWeapon();
            if (pWeaponData != null)
            {
                missionAbandonedParams.Set("currentWeapon", pWeaponData.ReferenceName);
                missionAbandonedParams.Set("currentWeaponLevel", HumanPlayer.UserData.GetWeaponLevel(pWeaponData.Id));
                missionAbandonedParams.Set("weaponRarity", pWeaponData.WeaponRarity);
            }

            if (teamPower >= 0)
            {
                missionAbandonedParams.Set("teamPower", teamPower);
            }

            if (opponentTeamPower >= 0)
            {
                missionAbandonedParams.Set("opponentTeamPower", opponentTeamPower);
            }

            // These three fields are filled only by guild wars or live events, and the >= 0 checks
            // keep the -1 defaults out of the event for every other mode.
            if (liveEventsProgress >= 0)
            {
                missionAbandonedParams.Set("guildPoints", liveEventsProgress);
            }

            if (liveEventTimeRemaining >= 0)
            {
                missionAbandonedParams.Set("timeRemaining", liveEventTimeRemaining);
            }

            if (liveEventDuration >= 0)
            {
                missionAbandonedParams.Set("eventDuration", liveEventDuration);
            }

            if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Quest)
            {
                missionAbandonedParams.Set("questlinesCompleted", UserData.CountTotalCompletedKingdomQuests());
                missionAbandonedParams.Set("questsCompleted", UserData.GetTotalObjectivesDone());
                missionAbandonedParams.Set("questsPossible", UserData.GetObjectivesInKingdom(UserData.CurrentKingdomId));
            }

            // Faction kingdoms add renown and treasure hoard data. Delve chest level and delve id
            // are added only when the faction's progress data exists and the delve progress was
            // found earlier.
            if (pKingdomData.IsFaction)
            {
                missionAbandonedParams.Set("factionRenown", UserData.GetKingdomRenown(pKingdomData.Id));

                var progress = UserData.GetKingdomProgressData(pKingdomData.Id);
                if (progress != null)
                {
                    missionAbandonedParams.Set("hoardLevel", progress.TreasureHoardLevel);
                    missionAbandonedParams.Set("hoardQuality", progress.TreasureHoardQuality);
                    
                    if (isDelveMode && delveProgress != null)
                    {
                        missionAbandonedParams.Set("chestLevel", delveProgress.ChestLevel);
                        missionAbandonedParams.Set("delveID", delveProgress.UniqueId ?? "unknown");
                    }
                }
            }

            Port.GoWUtilities.SendEvent("missionAbandoned", missionAbandonedParams, false, true, false);

            // The loader is fetched from the shared loader manager and configured field by field
            // before Load runs. An opponent id of "none" or empty is sent as null. DelveId is -1
            // outside delve mode.
            GWSubmitRetreatLoader retreatLoader = (GWSubmitRetreatLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitRetreatLoader));
            retreatLoader.KingdomId = pKingdomData.Id;
            retreatLoader.BattleIndex = nBattleId;
            retreatLoader.TroopHealth = nTroopHealth;
            retreatLoader.OpponentName = (string.IsNullOrEmpty(sOpponentId) || sOpponentId == "none") ? null : sOpponentId;
            retreatLoader.IsArena = (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena);
            retreatLoader.IsLoot = (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Treasure);
            retreatLoader.BattleToken = BattleToken;
            retreatLoader.DelveId = isDelveMode ? GWGameState.Inst.CurrentDelveDataId : -1;
            // The coroutine waits here until the retreat submission finishes behind the loading
            // screen. Only after that are the PvP data reset and the menu changed.
            yield return DoWithLoadingScreen(retreatLoader.Load());

            GWGameState.Inst.ResetPVPData();
            GWMenuSuperSystem.Inst.ReturnToMapOrQuest((GWGameState.Inst.BattleMode == GWGameState.BattleModes.Quest), null);
        }
    }

    /// <summary>
    /// Adjusts the turn counter and its effects only in treasure mode; in every other mode the call
    /// does nothing. A nonzero increment changes m_nLootTimer and the counter label. The sign picks
    /// the up, down or "nothing" particle prefab, and each prefab is optional.
    /// </summary>
    private void AdjustTurn(int nTurnIncrement)
    {
        if (IsTreasureMode)
        {
            if (nTurnIncrement != 0)
            {
                m_nLootTimer += nTurnIncrement;
                TreasureObjects.TurnCounter.TextId(m_nLootTimer.ToString());
            }

            if (nTurnIncrement > 0)
            {
                if (LootTurnUpPrefab)
                {
                    ParticleEffect.Create(LootTurnUpPrefab,
                        TreasureObjects.TurnCounter.transform, PARTICLE_EFFECT_DEPTH);
                }
            }
            else if (nTurnIncrement < 0)
            {
                if (LootTurnDownPrefab)
                {
                    ParticleEffect.Create(LootTurnDownPrefab,
                        TreasureObjects.TurnCounter.transform, PARTICLE_EFFECT_DEPTH);
                }
            }
            else
            {
                if (LootTurnNothingPrefab)
                {
                    ParticleEffect.Create(LootTurnNothingPrefab,
                        TreasureObjects.TurnCounter.transform, PARTICLE_EFFECT_DEPTH);
                }
            }

            // Loot ends when the timer reaches zero or below, the game is not already over, and
            // the turn count actually changed. A zero increment therefore never ends loot, even
            // with the timer already at 0.
            if (m_nLootTimer <= 0 && !m_bGameOver && nTurnIncrement != 0)
            {
                EndLoot();
            }
        }
    }

    /// <summary>
    /// Outside treasure mode this does nothing. m_nLootTurnCount cycles from 1 to
    /// LootTurnRuneCount: with a count of 3 it goes 1, 2, 3, 1, 2. m_nLootTurnTotal keeps counting
    /// without reset.
    /// </summary>
    private void AddToLootCounter()
    {
        if (!IsTreasureMode)
        {
            return;
        }

        if (m_nLootTurnCount >= LootTurnRuneCount)
        {
            m_nLootTurnCount = 0;
        }

        m_nLootTurnCount++;
        m_nLootTurnTotal++;
    }

    /// <summary>
    /// Takes 1000 health from each living AI troop and refreshes its display, then has the AI
    /// player check for the end of the game. m_bStartedMove is set afterwards, as in
    /// DebugCheckGameEnd.
    /// </summary>
    public void CheatWinGame()
    {
        foreach (PuzzleTroop pTroop in AIPlayer.Troops)
        {
            if (pTroop.Health > 0)
            {
                pTroop.AdjustHealth(-1000);
                pTroop.UpdateHealthDisplay();
            }
        }
        AIPlayer.CheckEndGame();
        m_bStartedMove = true;
    }

    /// <summary>
    /// Mirrors CheatWinGame on the human player's troops.
    /// </summary>
    public void CheatLoseGame()
    {
        foreach (PuzzleTroop pTroop in HumanPlayer.Troops)
        {
            if (pTroop.Health > 0)
            {
                pTroop.AdjustHealth(-1000);
                pTroop.UpdateHealthDisplay();
            }
        }
        HumanPlayer.CheckEndGame();
        m_bStartedMove = true;
    }

    /// <summary>
    /// Converts gems to the loot chest and safe colors using the counts 4, 3, 2 and 1, skipping UI
    /// updates. It then subtracts the whole remaining timer, which brings it to exactly 0, so
    /// AdjustTurn ends loot. If the timer is already 0, the increment is 0 and loot does not end.
    /// </summary>
    public void CheatEndLoot()
    {
        ConvertGemsOfType(4, null, GemColor.None, GemColor.LootChest0, skipUiUpdate: true);
        ConvertGemsOfType(3, null, GemColor.None, GemColor.LootChest1, skipUiUpdate: true);
        ConvertGemsOfType(2, null, GemColor.None, GemColor.LootChest2, skipUiUpdate: true);
        ConvertGemsOfType(1, null, GemColor.None, GemColor.LootSafe, skipUiUpdate: true);
        
        AdjustTurn(-m_nLootTimer);
    }

    public void CheatDecreaseFestiveGem(UILabel label)
    {
        CheatChangeFestiveGem(label, -1);
    }

    public void CheatIncreaseFestiveGem(UILabel label)
    {
        CheatChangeFestiveGem(label, 1);
    }

    /// <summary>
    /// Only works when cheats are enabled. It steps the festive gem type by diff, wrapping within
    /// 16 values, stores it on the board and on every gem present in the grid, saves the festive
    /// flag, shows the name on the label, and refreshes the gem sprites.
    /// </summary>
    public void CheatChangeFestiveGem(UILabel label, int diff)
    {
        if (!GoWApplication.CHEATS)
        {
            return;
        }

        int festiveGemCount = 16;
        // The extra "+ 16, % 16" step keeps a negative remainder inside the range. For example,
        // type 0 with diff -1 gives -1 % 16 = -1, then (-1 + 16) % 16 = 15, and type 15 with diff
        // +1 wraps to 0.
        int newFestiveGem = (((int)(FestiveGemType + diff) % festiveGemCount) + festiveGemCount) % festiveGemCount;
        FestiveGemType = (PuzzleGem.FestiveGem)newFestiveGem;
        GWLocalSave.FestiveGem = true;
        label.text = FestiveGemType.ToString();
        for (int y = 0; y < GRID_SIZE; y++)
        {
            for (int x = 0; x < GRID_SIZE; x++)
            {
                PuzzleGem gem = GetGemYX(y, x);
                if (gem != null)
                {
                    gem.FestiveGemType = FestiveGemType;
                }
            }
        }
        UpdateGemSprites();
    }

    /// <summary>
    /// Moves aiIndex forward one step and reads the adaptive AI factor from the table for the
    /// current mode, wrapping to index 0 past the end. Ranked PvP that is not arena, casual or
    /// guild war is checked first. Casual PvP always uses the single Defend factor. When no branch
    /// matches, the index still moves but the factor stays as it was.
    /// </summary>
    public void CheatIncreaseAI(UILabel label)
    {
        aiIndex++;

        if (IsPvP && !isCasualPvP && !IsArenaMode && !IsGuildWar)
        {
            if (aiIndex >= Economy.AdaptiveAIFactor_Invade.Length)
            {
                aiIndex = 0;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Invade[aiIndex];
        }
        else if (IsPvP && IsArenaMode)
        {
            if (aiIndex >= Economy.AdaptiveAIFactor_Arena.Length)
            {
                aiIndex = 0;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Arena[aiIndex];
        }
        else if (IsPvP && isCasualPvP)
        {
            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Defend;
        }
        else if (IsPvP && IsGuildWar)
        {
            if (aiIndex >= Economy.AdaptiveAIFactor_GuildWars.Length)
            {
                aiIndex = 0;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_GuildWars[aiIndex];
        }
        else if (IsDungeon && Economy.AdaptiveAIFactor_Dungeons != null)
        {
            if (aiIndex >= Economy.AdaptiveAIFactor_Dungeons.Length)
            {
                aiIndex = 0;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Dungeons[aiIndex];
        }
        else if (IsLiveEvent && Economy.AdaptiveAIFactor_LiveEvents != null)
        {
            if (aiIndex >= Economy.AdaptiveAIFactor_LiveEvents.Length)
            {
                aiIndex = 0;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_LiveEvents[aiIndex];
        }

        if (label != null)
        {
            // The label shows the factor after "AI x", for example "AI x1.5".
            label.text = string.Format("AI x{0}", m_adaptiveAIFactor);
        }
    }

    /// <summary>
    /// The same mode selection as CheatIncreaseAI, but stepping backwards and wrapping below 0 to
    /// the last entry of the chosen table.
    /// </summary>
    public void CheatDecreaseAI(UILabel label)
    {
        aiIndex--;

        if (IsPvP && !isCasualPvP && !IsArenaMode && !IsGuildWar)
        {
            if (aiIndex < 0)
            {
                aiIndex = Economy.AdaptiveAIFactor_Invade.Length - 1;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Invade[aiIndex];
        }
        else if (IsPvP && IsArenaMode)
        {
            if (aiIndex < 0)
            {
                aiIndex = Economy.AdaptiveAIFactor_Arena.Length - 1;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Arena[aiIndex];
        }
        else if (IsPvP && isCasualPvP)
        {
            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Defend;
        }
        else if (IsPvP && IsGuildWar)
        {
            if (aiIndex < 0)
            {
                aiIndex = Economy.AdaptiveAIFactor_GuildWars.Length - 1;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_GuildWars[aiIndex];
        }
        else if (IsDungeon && Economy.AdaptiveAIFactor_Dungeons != null)
        {
            if (aiIndex < 0)
            {
                aiIndex = Economy.AdaptiveAIFactor_Dungeons.Length - 1;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_Dungeons[aiIndex];
        }
        else if (IsLiveEvent && Economy.AdaptiveAIFactor_LiveEvents != null)
        {
            if (aiIndex < 0)
            {
                aiIndex = Economy.AdaptiveAIFactor_LiveEvents.Length - 1;
            }

            m_adaptiveAIFactor = Economy.AdaptiveAIFactor_LiveEvents[aiIndex];
        }

        if (label != null)
        {
            label.text = string.Format("AI x{0}", m_adaptiveAIFactor);
        }
    }

    /// <summary>
    /// Runs only the AI player's end-of-game check and sets m_bStartedMove, with no change to
    /// health.
    /// </summary>
    public void DebugCheckGameEnd()
    {
        AIPlayer.CheckEndGame();
        m_bStartedMove = true;
    }

    /// <summary>
    /// Steps the gem's color by +1 on the frame the left mouse button goes down, and by -1
    /// otherwise. In treasure mode the result is capped at LootBronze. Otherwise, a result equal to
    /// BaseGemTypes becomes Blue and a result equal to None becomes Block.
    /// </summary>
    public void DebugChangeGemColor(PuzzleGem gem)
    {
        int step = ((!Input.GetMouseButtonDown(0)) ? (-1) : 1);
        GemColor gemColor = (GemColor)((int)gem.GemColor + step);
        if (IsTreasureMode)
        {
            if (gemColor > GemColor.LootBronze)
            {
                gemColor = GemColor.LootBronze;
            }
        }
        else
        {
            if (gemColor == GemColor.BaseGemTypes)
            {
                gemColor = GemColor.Blue;
            }
            if (gemColor == GemColor.None)
            {
                gemColor = GemColor.Block;
            }
        }
        gem.SetGemColor(gemColor);
    }

    /// <summary>
    /// Summons a random troop for the given player's side. The id is drawn from 6000 up to 6000
    /// plus the world troop count minus one, inclusive; with 300 troops the range is 6000 to 6299.
    /// When there is no room, only player index 0 is shown the "no legal target" feedback.
    /// </summary>
    public void CheatSummon(PuzzlePlayer player)
    {
        bool bSummon = true;
        PuzzlePlayer summoningPlayer = GetPlayer(player.PlayerIndex);
        int troopId = RNG.RangeInclusive(6000, 6000 - 1 + GWGameState.Inst.WorldData.Troops.Length);
        if (bSummon)
        {
            if (!summoningPlayer.HasRoomToSummon())
            {
                if (summoningPlayer.GetIndex() == 0)
                {
                    ShowNoLegalTarget();
                }
            }
            else
            {
                // The level starts at 20 and is clamped into the range from 1 to the ascension
                // troop level cap before summoning.
                int level = 20;
                if (level < 1)
                {
                    level = 1;
                }
                if (level > GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension)
                {
                    level = GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension;
                }
                summoningPlayer.Summon(troopId, level, true, false, null);
            }
        }
    }

    /// <summary>
    /// Builds one PuzzleTrait from a trait description and adds it to Traits under its Activation
    /// key, provided the trait's game mode rules allow it for this battle and this troop's side.
    /// </summary>
    public void AddTrait(PuzzleTroop pTroop, TraitDescription pData)
    {
        object pTarget = null;
        // Trigger strings resolve to a target object: "self" gives the troop, "self_player" its
        // player, and "other_player" the opposing player. "none", an empty value and any
        // unrecognized string all leave the target null.
        if (!string.IsNullOrEmpty(pData.Trigger))
        {
            if (pData.Trigger == "none")
            {
                pTarget = null;
            }
            else if (pData.Trigger == "self")
            {
                pTarget = pTroop;
            }
            else if (pData.Trigger == "self_player")
            {
                pTarget = pTroop.PuzzlePlayer;
            }
            else if (pData.Trigger == "other_player")
            {
                pTarget = GetOtherPlayer(pTroop.PuzzlePlayer);
            }
        }

		object pFilter = null;
		// Filter strings resolve like the trigger, but an unrecognized value is kept as the raw
		// string, or becomes an int when it parses. For example, "3" becomes the integer 3 and
		// "fire" stays "fire".
		if (!string.IsNullOrEmpty(pData.Filter))
		{
			pFilter = pData.Filter;

			if (pData.Filter == "none")
			{
				pFilter = null;
			}
			else if (pData.Filter == "self")
			{
				pFilter = pTroop;
			}
			else if (pData.Filter == "self_player")
			{
				pFilter = pTroop.PuzzlePlayer;
			}
			else if (pData.Filter == "other_player")
			{
				pFilter = GetOtherPlayer(pTroop.PuzzlePlayer);
			}
			else
			{
				int filter;
				if (int.TryParse(pData.Filter, out filter))
				{
					pFilter = filter;
				}
			}
		}

        // The list for an activation key is created the first time a trait with that key is seen,
        // so ActivateTraits can rely on a present key having a list.
        if (!Traits.ContainsKey(pData.Activation))
        {
            Traits.Add(pData.Activation, new List<PuzzleTrait>());
        }

        float delay = 0;
        // Each distinct start-battle trait gets a staggered delay keyed by player index plus trait
        // name, for example "0Shield". The first new key gets 0, the next 0.7, then 1.4. A
        // repeated key reuses its stored delay and does not advance the counter.
        if (pData.Activation == "start_battle")
        {
            int playerIndex = pTroop != null && pTroop.PuzzlePlayer != null ? pTroop.PuzzlePlayer.PlayerIndex : 0;
            string combinedTraitName = playerIndex + pData.Name;
			if (TraitActivationTimes.ContainsKey(combinedTraitName))
			{
				delay = TraitActivationTimes[combinedTraitName];
			}
			else
			{
				delay = m_fStartBattleTraitDelay;
				m_fStartBattleTraitDelay += 0.7f;
				TraitActivationTimes.Add(combinedTraitName, delay);
			}
        }
        
        // The mode to match is the lowercased battle mode name, or, in live events, the lowercased
        // event type when the event data is found.
        string gameMode = GWGameState.Inst.BattleMode.ToString().ToLowerInvariant();
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
        {
            var liveEventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
            if (liveEventData != null)
            {
                gameMode = liveEventData.Type.ToString().ToLowerInvariant();
            }
        }
        
        bool correctGameMode = true;
        try
        {
            if (!string.IsNullOrEmpty(pData.GameMode))
            {
                // The trait's GameMode is split on '_', and every part must match, because the
                // results are combined with "&=". A part matches the current mode name, or
                // "attacker" for player index 0, or "defender" for player index 1. For example,
                // "pvp_attacker" applies only to player 0 in a mode named "pvp". An empty GameMode
                // allows every mode.
                string[] allowedModes = pData.GameMode.Split(new char[] { '_' });

                int playerIndex = pTroop != null && pTroop.PuzzlePlayer != null ? pTroop.PuzzlePlayer.PlayerIndex : 0;

                for (int i = 0; i < allowedModes.Length; ++i)
                {
                    bool modeMatched = (allowedModes[i] == gameMode ||
                                        (allowedModes[i] == "attacker" && playerIndex == 0) ||
                                        (allowedModes[i] == "defender" && playerIndex == 1));

                    correctGameMode &= modeMatched;
                }
            }
        }
        catch
        {
            Debug.LogError("Failed to determine a valid game mode for trait " + pData.Name);
            correctGameMode = false;
        }

        if (correctGameMode)
        {
            PuzzleTrait t = new PuzzleTrait();
            // The strength passed in is the base modifier plus rarity times the ascension
            // modifier. For example, Modifier 2, CurrentRarity 3 and AscensionModifier 1 give 5.
            // Troops without progress data get only the base modifier.
            t.SetupPuzzleTrait(pTroop, pData.TraitType, pData,
                               pData.Modifier +
                               (pTroop.TroopProgress != null ?
                                pTroop.TroopProgress.CurrentRarity * pData.AscensionModifier :
                                0),
                               pTarget, pFilter, pData.Name, delay);
            Traits[pData.Activation].Add(t);
        }
    }

    /// <summary>
    /// Runs every trait stored under the activation type in insertion order. Each trait receives
    /// the value returned by the one before it, and the final value is returned. With no traits for
    /// the key, the input value comes back unchanged.
    /// </summary>
    public TraitParams ActivateTraits(string sActivateType, object pTarget, TraitParams value = null)
    {
        if (Traits.ContainsKey(sActivateType))
        {
            // The list is copied to an array before the loop, so traits added to the same list
            // while activating do not disturb the iteration.
            PuzzleTrait[] ts = (Traits[sActivateType.ToLower()] != null) ? Traits[sActivateType.ToLower()].ToArray() : new PuzzleTrait[0];
            foreach (PuzzleTrait t in ts)
            {
                value = t.ActivateTrait(pTarget, value);
            }
        }
        return value;
    }

	/// <summary>
	/// Plays a spawn effect for each troop of both players, one after another. Treasure gnomes use
	/// their own effect name. The first game object entry whose file path contains the name is
	/// loaded and waited on, then instantiated under the troop card's parent at the troop's effects
	/// position. Troops with no effect name are skipped.
	/// </summary>
	private IEnumerator PlaySpawnEffects()
	{
		PuzzlePlayer[] players = new PuzzlePlayer[]{ GetPlayer(0), GetPlayer(1) };
		foreach (PuzzlePlayer player in players)
		{
			if (player == null)
				continue;

			foreach (PuzzleTroop troop in player.Troops)
			{
				if (troop == null || troop.TroopData == null)
					continue;

				string spawnEffectName = troop.TroopData.SpawnEffect;
				if (troop.IsTreasureGnome)
				{
					spawnEffectName = troop.TroopData.TreasureGnomeSpawnEffect;
				}

				if (!string.IsNullOrEmpty(spawnEffectName))
				{
					var entry = GWGameObjectManager.Inst.Entries.Find(el =>  el.DataListing.FilePath.Contains(spawnEffectName) );
					yield return GWGameObjectManager.Inst.LoadData(entry);
					GameObject particleEffectObj = entry != null && entry.Data != null ? entry.Data : null;
					ParticleEffect particleEffectPrefab = particleEffectObj != null ? particleEffectObj.GetComponent<ParticleEffect>() : null;

					if (particleEffectObj)
					{
						ParticleEffect particleEffect = ParticleEffect.Create(particleEffectPrefab, troop.GetTroopCard().Parent.transform, PARTICLE_EFFECT_DEPTH);

						particleEffect.transform.localPosition = troop.EffectsPosition;
					}
				}
			}	
		}
	}

	/// <summary>
	/// Waits for the total start-battle delay that AddTrait built up, then clears the playing flag.
	/// With three distinct start-battle traits the counter is 2.1, so this waits 2.1 seconds. The
	/// value is read when the wait begins, so traits added later do not extend it.
	/// </summary>
	private IEnumerator StartBattleTraitsDelay()
	{
		yield return new WaitForSeconds(m_fStartBattleTraitDelay);
		m_bStartBattleTraitsPlaying = false;
	}

    /// <summary>
    /// Builds a BattleStatsData from both players' collected troop stats and per-side totals, then
    /// returns its encoded string. Each two-element totals array holds the human player first and
    /// the AI player second.
    /// </summary>
    public string GetEncodedBattleStats(string sBattleType, int result, PuzzleTroop.TroopStatDataBundle pvpHighlightedTroop)
    {
        BattleStatsData pStats = new BattleStatsData();

		// Add player troops to battle stats data.
        List<PuzzleTroop.TroopStatDataBundle> liveTroopsBundle = HumanPlayer.GatherAllCollectedTroopStats();

        DebugLogTroopStats(liveTroopsBundle, "Human Player");

        pStats.MyTroops = new TroopDataStats[liveTroopsBundle.Count];

        int nIndex = 0;
        foreach (PuzzleTroop.TroopStatDataBundle pTroop in liveTroopsBundle)
        {
            pStats.MyTroops[nIndex] = pTroop.GetEndOfGameStats();
            nIndex++;
        }

        // Add enemy troops to battle stats data.
        List<PuzzleTroop.TroopStatDataBundle> liveOppositionBundle = AIPlayer.GatherAllCollectedTroopStats();

        DebugLogTroopStats(liveOppositionBundle, "AI Player");

        pStats.EnemyTroops = new TroopDataStats[liveOppositionBundle.Count];

        nIndex = 0;
        foreach (PuzzleTroop.TroopStatDataBundle pTroop in liveOppositionBundle)
        {
            pStats.EnemyTroops[nIndex] = pTroop.GetEndOfGameStats();
            nIndex++;
        }

        // Battle game outcome.
        pStats.Type = sBattleType;
        pStats.Result = result;
        // The elapsed server time since BattleStartTime is divided by 1000 to give the battle
        // length.
        pStats.BattleLength = (GWGameState.Inst.CurrentServerTime - BattleStartTime) / 1000;

        // Player vs opponent stats.
        pStats.ManaEarned = new int[] { HumanPlayer.m_nManaEarned, AIPlayer.m_nManaEarned };
        pStats.CombatDamage = new int[] { HumanPlayer.m_nCombatDamageDone, AIPlayer.m_nCombatDamageDone };
        pStats.SpellsCast = new int[] { HumanPlayer.m_nSpellsCast, AIPlayer.m_nSpellsCast };
        pStats.SpellDamage = new int[] { HumanPlayer.m_nSpellDamageDone, AIPlayer.m_nSpellDamageDone };
        pStats.TurnsTaken = new int[] { HumanPlayer.m_nTurnsTaken, AIPlayer.m_nTurnsTaken };

        pStats.GemWeightings = this.GemWeightData;
        pStats.Total5Matches = HumanPlayer.GetTotalFiveOfAKinds();

        // Do the PVP Most Valuable Troop
        if(pvpHighlightedTroop != null)
        {
            PvPRankMenuBadges.AwardedBadge mvpAwardedBadge = pvpHighlightedTroop.GetAwardedBadge();
            // The MVP entry reads as "troop id - localized name - badge name Lvl n". LevelIdx
            // counts from zero, so index 0 appears as "Lvl 1". A troop without an awarded badge
            // shows "None" in the last part.
            pStats.PVPMVPTroop = pvpHighlightedTroop.GetTroopId().ToString() + " - " + LocalizationMgr.GetText(pvpHighlightedTroop.GetTroopReferenceName()) + " - " + (mvpAwardedBadge != null ? mvpAwardedBadge.Data.Name + " Lvl " + (mvpAwardedBadge.LevelIdx + 1).ToString() : "None");
        }
        else
        {
            pStats.PVPMVPTroop = "None";
        }

        return pStats.Encode();
    }

    /// <summary>
    /// Loot stats carry only the board's gem weightings, encoded the same way as the battle stats.
    /// </summary>
    public string GetEncodedLootStats()
    {
        LootStatsData pStats = new LootStatsData();

        pStats.LootBoardGemWeightings = this.GemWeightData;

        return pStats.Encode();
    }
}

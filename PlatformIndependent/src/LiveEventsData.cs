/*
 * Holds the state of one live event and derives stage, progress and reward display values from it.
 * Init must run once after the fields are filled. It hands Delve and TowerOfDoom progress to
 * GWGameState, numbers and names the StageArray and RewardStageArray entries per score type, links
 * each entry to the previous one of its type, and copies display troops from stages onto rewards.
 * The stage queries measure the IndividualBattlesWon entry of ProgressArray against running sums
 * of StageArray totals. The smaller types below hold battles, reward stages, leaderboard rows and
 * a start and end time summary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LiveEventsData
{
    public enum EventType
    {
        GuildWars,
        RaidBoss,
        Invasion,
        Vault,
        Bounty,
        PetRescue,
        Class,
        Delve,
        TowerOfDoom,
        Hijack,
        Count
    }

    /// <summary>
    /// The values index ProgressArray and the per-type name arrays in InitStageRewardArray:
    /// IndividualBattlesWon is 0, IndividualScore is 1 and GuildTotalScore is 2. Count (3) sizes
    /// the per-type arrays, so reordering these values changes which slot each type reads.
    /// </summary>
    public enum ScoreType
    {
        IndividualBattlesWon,
        IndividualScore,		// used to measure progress towards rewards
        GuildTotalScore,		// used to measure progress towards rewards
        Count
    }

    public int Id;
    public EventType Type;

    /// <summary>
    /// Both dates are in seconds. The Milliseconds properties multiply by 1000 so they can be
    /// compared with GWGameState.Inst.CurrentServerTime.
    /// </summary>
    public long StartDate;
    public long EndDate;

    //GW Hybrid
    public int GachaTroop;
    public int Kingdom;
    public int[] BountyTroopMultiplierArray;
    public string BattleType;

    public string[] GachaItems;

    public LiveEventsReward[] StageArray;
    public LiveEventsReward[] RewardStageArray;
    public LiveEventsLeaderboardReward[] GlobalLeaderboardRewardArray;
    public LiveEventsBattle[] BattleArray;
    /// <summary>
    /// Index into BattleArray. NextBattle returns null when this index is outside the array.
    /// </summary>
    public int CurrentBattleIndex;
    public Team EventTeam;

    public int GachaProgress;
    public int EnergyPerDay;
    public int Energy;
    /// <summary>
    /// Indexed by ScoreType and read through GetProgress, which returns 0 for a missing array or an
    /// out-of-range slot.
    /// </summary>
    public int[] ProgressArray;

    public int PlayerRanking;
    public int PlayerPercentile;
    public long NextResetDate;

    public int MoreBattlesAmount;

    //GW: ClassEvent
    public string TroopType;

    //GW: PetRescue
    public int QuestId;

    //GW: Delve
    public DelveDataProgress DelveDataProgress;

    public int Color;

    //GW: EventWeapons
    public int EventWeaponId;

    //GW: TowerOfDoom
    public int[] GuildSkillBoons;
    public Dictionary<int, int> UserEventScrolls;
    public Dictionary<int, int> Potions;
    public string[] PotionTraits;
    public int[] PotionAffixes;
    public int[] PotionSkillBonuses;

    public LiveEventsLeaderboardData[] GuildLeaderboard;
    public LiveEventsLeaderboardData[] GlobalLeaderboard;
    public LiveEventsLeaderboardData PlayerLeaderboardEntry;

    // For Live event menu

    public long StartDateMilliseconds { get { return StartDate * 1000; } }
    public long EndDateMilliseconds { get { return EndDate * 1000; } }
    public long EventDurationSeconds { get { return EndDate - StartDate; } }
    /// <summary>
    /// Goes negative once the server time passes EndDate.
    /// </summary>
    public long EventTimeRemainingMilliseconds { get { return EndDateMilliseconds - GWGameState.Inst.CurrentServerTime; } }

    public LiveEventsBattle NextBattle
    {
        get
        {
            if (BattleArray != null && CurrentBattleIndex >= 0 && CurrentBattleIndex < BattleArray.Length)
            {
                return BattleArray[CurrentBattleIndex];
            }
            return null;
        }
    }

    /// <summary>
    /// Order matters. InitStageRewardArray can fill a stage's DisplayTroopId from its RewardArray,
    /// and MergeStageAndRewardData then copies stage troops onto rewards, so running the merge
    /// first would copy unset ids. Stages are initialised with isReward false, which picks the
    /// stage naming keys below.
    /// </summary>
    public void Init()
    {
        InitTypeSpecificData();
        InitStageRewardArray(StageArray, false);
        InitStageRewardArray(RewardStageArray, true);
        MergeStageAndRewardData(StageArray, RewardStageArray);
    }

    /// <summary>
    /// Only Delve and TowerOfDoom events with progress data push it to GWGameState under this
    /// event's Id. Every other type does nothing here.
    /// </summary>
    protected void InitTypeSpecificData()
    {
        switch (Type)
        {
            case EventType.Delve:
            case EventType.TowerOfDoom:
                {
                    if (DelveDataProgress != null)
                    {
                        GWGameState.Inst.SetDelveData(Id, DelveDataProgress);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Each reward gets the display troop of the last stage of its score type whose running total
    /// fits within the running total of rewards of that type. With stage totals 5,5,5 (sums
    /// 5,10,15) and two rewards of 8 and 4 (sums 8,12), both rewards take the first stage's troop,
    /// because only the sum 5 fits under 8 and under 12. If no stage sum fits, the reward keeps its
    /// own DisplayTroopId. Nothing happens unless both arrays are present.
    /// </summary>
    protected void MergeStageAndRewardData(LiveEventsReward[] stageArray, LiveEventsReward[] rewardArray)
    {
        if (stageArray == null || rewardArray == null)
            return;

        //calculate total for each reward type
        Dictionary<LiveEventsData.ScoreType, int> totals = new Dictionary<LiveEventsData.ScoreType, int>(3);
        for (int r = 0; r < rewardArray.Length; ++r)
        {
            LiveEventsReward reward = rewardArray[r];
            if (reward == null)
                continue;
            LiveEventsData.ScoreType rewardType = reward.Type;
            if (!totals.ContainsKey(rewardType))
                totals.Add(rewardType, 0);
            // Totals accumulate across rewards of the same type, so each reward's threshold
            // includes every earlier reward of that type.
            totals[rewardType] += reward.Total;

            //determine which items in the stageArray are needed for this reward - these together needs to meet or exceed reward.Total
            int lowerBound = 0;
            
            // Rewards are only updated when they lack a troop id of at least MIN_TROOP_NUMBER.
            // GuildTotalScore rewards in RaidBoss events and all rewards in Bounty events are
            // skipped.
            bool updateDisplayTroopId = reward.DisplayTroopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER && (rewardType != ScoreType.GuildTotalScore || this.Type != EventType.RaidBoss) && !(this.Type == EventType.Bounty);
            int sum = totals[rewardType];
            for (int s = 0; s < stageArray.Length; ++s)
            {
                LiveEventsReward stage = stageArray[s];
                if (stage == null || stage.Type != rewardType)
                    continue;
                lowerBound += stage.Total;
                // Later stages overwrite earlier ones, so the last stage whose cumulative total is
                // at most the reward sum wins.
                if (lowerBound <= sum && updateDisplayTroopId)
                {
                    reward.DisplayTroopId = stage.DisplayTroopId;
                }
            }
        }
    }

    /// <summary>
    /// For each non-null entry this sets Index to its array position, links PreviousRewardData to
    /// the previous entry of the same score type, and assigns a 1-based per-type count. The count
    /// fills an empty Name, through LocalizationMgr.GetText, and an empty ReferenceName, through
    /// string.Format. Entries with no valid display troop then take one from their rewards.
    /// </summary>
    protected void InitStageRewardArray(LiveEventsReward[] rewardArray, bool isReward=true)
    {
        // This assumes we only have 1 each of Individual Score, IndividualBattleWon, GuildTotalScore or Collect

        if (rewardArray == null) 
            return;

        // These are the defaults for event types not handled in the switch, with one slot per
        // ScoreType.
        string[] stageName = new string[] { "[STAGE_N]", "[STAGE_N]", "[STAGE_N]" };
        int[] typeCount = new int[(int)ScoreType.Count];
        LiveEventsReward[] previousRewards = new LiveEventsReward[(int)ScoreType.Count];

        // For Class events the format set below has no placeholder, so string.Format returns it
        // unchanged for every round.
        string[] referenceName = new string[] { "Stage{0}", "Stage{0}", "Stage{0}" };

        switch (Type)
        {
            case EventType.RaidBoss:
                {
                    // RaidBoss reward lists use minion labels for both individual types and portal
                    // labels for the guild total. Stage lists use stage labels for the individual
                    // types.
                    stageName[(int)ScoreType.IndividualBattlesWon] = isReward ? "[MINIONS_N]" : "[STAGE_N]";
                    stageName[(int)ScoreType.IndividualScore] = stageName[(int)ScoreType.IndividualBattlesWon];
                    stageName[(int)ScoreType.GuildTotalScore] = "[PORTAL_N]";

                    referenceName[(int)ScoreType.IndividualBattlesWon] = isReward ? "Minions{0}" : "Stage{0}";
                    referenceName[(int)ScoreType.IndividualScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                    referenceName[(int)ScoreType.GuildTotalScore] = "Portal{0}";
                }
                break;
            case EventType.Bounty:
                {
                    stageName[(int)ScoreType.IndividualBattlesWon] = isReward ? "[REWARD_N]" : "[STAGE_N]";
                    stageName[(int)ScoreType.IndividualScore] = stageName[(int)ScoreType.IndividualBattlesWon];
                    stageName[(int)ScoreType.GuildTotalScore] = stageName[(int)ScoreType.IndividualBattlesWon];

                    referenceName[(int)ScoreType.IndividualBattlesWon] = isReward ? "Reward{0}" : "Stage{0}";
                    referenceName[(int)ScoreType.IndividualScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                    referenceName[(int)ScoreType.GuildTotalScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                }
                break;
            case EventType.PetRescue:
                {
                    stageName[(int)ScoreType.IndividualBattlesWon] = isReward ? "[REWARD_N]" : "[BATTLE_N]";
                    stageName[(int)ScoreType.IndividualScore] = stageName[(int)ScoreType.IndividualBattlesWon];
                    stageName[(int)ScoreType.GuildTotalScore] = stageName[(int)ScoreType.IndividualBattlesWon];

                    referenceName[(int)ScoreType.IndividualBattlesWon] = isReward ? "Reward{0}" : "Battle{0}";
                    referenceName[(int)ScoreType.IndividualScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                    referenceName[(int)ScoreType.GuildTotalScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                }
                break;
            case EventType.Class:
                {
                    stageName[(int)ScoreType.IndividualBattlesWon] = "[ROUND_N]";
                    stageName[(int)ScoreType.IndividualScore] = stageName[(int)ScoreType.IndividualBattlesWon];
                    stageName[(int)ScoreType.GuildTotalScore] = stageName[(int)ScoreType.IndividualBattlesWon];

                    referenceName[(int)ScoreType.IndividualBattlesWon] = "[ROUND_N]";
                    referenceName[(int)ScoreType.IndividualScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                    referenceName[(int)ScoreType.GuildTotalScore] = referenceName[(int)ScoreType.IndividualBattlesWon];
                }
                break;
        }
        
        for (int r = 0; r < rewardArray.Length; ++r)
        {
            LiveEventsReward info = rewardArray[r];
            if (info == null)
                continue;

            // Index is set before the type check, so entries skipped below still record their
            // position.
            info.Index = r;

            int indexForList = (int)info.Type;
            // Entries whose Type falls outside the three score types, such as ScoreType.Count, get
            // no name, link or troop.
            if (indexForList < 0 || indexForList >= stageName.Length)
                continue;

            // previousRewards holds the last entry seen for each type. For types [IndividualScore,
            // GuildTotalScore, IndividualScore], the counts are 1, 1, 2 and the third entry links
            // to the first.
            info.PreviousRewardData = previousRewards[indexForList];
            ++typeCount[indexForList];

            if (string.IsNullOrEmpty(info.Name))
                info.Name = LocalizationMgr.GetText(stageName[indexForList], typeCount[indexForList]);
            if (string.IsNullOrEmpty(info.ReferenceName))
                info.ReferenceName = string.Format(referenceName[indexForList], typeCount[indexForList]);

            previousRewards[indexForList] = info;

            // Only entries that still lack a troop id of at least MIN_TROOP_NUMBER and that carry
            // rewards are given a display troop.
            if (info.DisplayTroopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER && info.RewardArray != null && info.RewardArray.Length > 0)
            {
                switch (Type)
                {
                    case EventType.Delve:
                        {
                            //Always show the incoming troop
                            //  its not a stage reward, it's an extra reward
                            //  it has the culling item in it...
                            info.DisplayTroopId = GachaTroop;
                        }
                        break;
                    default:
                        {
                            //go through the reward array and see if there is a troop in there.
                            //  if so, that is our rewards
                            for (int a = 0; a < info.RewardArray.Length; ++ a)
                            {
                                SimpleReward reward = info.RewardArray[a];
                                if (reward == null)
                                    continue;
                                // The first reward that converts to a Troop sets the id and ends
                                // the scan. If no reward is a troop, DisplayTroopId is left
                                // unchanged.
                                var reward_type = RewardTypeConverters.ConvertSimpleRewardToRewardType(reward.Type, reward.Data);
                                if (reward_type.RewardType == RewardType.Troop)
                                {
                                    info.DisplayTroopId = reward_type.Id;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
        }

    }



// what stage we are in for each battle type. This differs in the number of battles per stage
    public LiveEventsReward GetCurrentStageData()
    {
        // Returns null when StageArray is missing. Otherwise GetStageFromScore keeps the index
        // inside the array.
        return GetStageData(GetCurrentStage());
    }

    public LiveEventsReward GetStageData(int stage)
    {
        if (StageArray == null || stage < 0 || stage >= StageArray.Length)
            return null;

        return StageArray[stage];
    }

    public int GetProgress(LiveEventsData.ScoreType type)
    {
        return GetProgress((int)type);
    }

    public int GetProgress(int type)
    {
        if (ProgressArray == null || type < 0 || type >= ProgressArray.Length)
            return 0;

        return ProgressArray[type];
    }

    /// <summary>
    /// Returns 0 for a missing array or a negative stage, and -1 for a stage past the end.
    /// GetPercentageCompleteForStage treats both as no progress.
    /// </summary>
    public int GetFightsForStage(int stage)
    {
        if (StageArray == null || stage < 0)
            return 0;
        if (stage >= StageArray.Length)
            return -1;

        return StageArray[stage].Total;
    }

    /// <summary>
    /// Sums the totals of stages 0 through stage inclusive. With totals 3,4,5, stage 1 gives 7, and
    /// stage -1 gives 0, which lets GetProgressForStage handle stage 0 without a special case.
    /// </summary>
    public int GetTotalFightsForStage(int stage)
    {
        if (StageArray == null || stage < 0)
            return 0;
        int numStages = StageArray.Length;
        if (stage >= numStages)
            return -1;
        int sum = 0;
        for (int i = 0; i <= stage; ++i)
        {
            sum += StageArray[i].Total;
        }
        return sum;
    }

    public int GetCurrentStage()
    {
        return GetStageFromScore(GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon));
    }

    /// <summary>
    /// Returns the first stage whose cumulative total exceeds score. With totals 3,4,5 (sums
    /// 3,7,12), scores 0–2 give 0, 3–6 give 1, and 7 and above give 2, since scores past the last
    /// sum stay on the last stage. A negative stage total stops the walk at that stage, and a
    /// missing or empty array gives 0.
    /// </summary>
    public int GetStageFromScore(int score)
    {
        if (StageArray == null || StageArray.Length <= 0)
            return 0;

        int scoreWalker = 0;
        for (int i = 0; i < StageArray.Length; i++)
        {
            int add = StageArray[i].Total;
            scoreWalker += add;
            if (score < scoreWalker || add < 0)
            {
                return i;
            }

        }

        return StageArray.Length - 1;
    }

    /// <summary>
    /// Subtracts the fights of all earlier stages from battles won. With totals 3,4,5 and 5 wins,
    /// stage 1 gives 5−3 = 2, and stage 2 gives 5−7 = −2, which clamps to 0. The clamp range comes
    /// from StageArray[stage], so with clamp set, stage must be a valid index into StageArray.
    /// </summary>
    public int GetProgressForStage(int stage, bool clamp = true)
    {
        int progress = GetTotalFightsForStage(stage - 1);
        if (progress < 0)
            return 0;

        int currentProgress = GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon) - progress;
        return clamp ? Mathf.Clamp(currentProgress, 0, StageArray[stage].Total) : currentProgress;
    }

    public float GetPercentageCompleteForStage(int stage)
    {
        int progress = GetProgressForStage(stage);
        int total = GetFightsForStage(stage);
        if (total <= 0) { return 0f; }
        // progress is already clamped to the stage total, so the ratio lies in 0..1. For example,
        // 2 of 4 fights gives 0.5.
        return Mathf.Lerp(0, 1, (float)progress / (float)total);
    }

    /// <summary>
    /// Picks the last Active or Ready entry, since later matches overwrite earlier ones. If none is
    /// found it falls back to the first element, which can itself be null, and it returns null for
    /// a missing or empty array.
    /// </summary>
    public LiveEventsReward GetCurrentRewardStage()
    {
        if (RewardStageArray == null || RewardStageArray.Length <= 0)
            return null;

        LiveEventsReward currentReward = null;
        for (int i = 0; i < RewardStageArray.Length; ++i)
        {
            LiveEventsReward reward = RewardStageArray[i];
            if (reward == null)
                continue;

            if (reward.State == LiveEventsReward.RewardState.Active || reward.State == LiveEventsReward.RewardState.Ready)
                currentReward = reward;
        }

        if (currentReward == null)
            currentReward = RewardStageArray[0];

        return currentReward;
    }

    /// <summary>
    /// Reports this event's progress value to the achievement manager and awards a trophy once that
    /// value reaches the threshold for the event type. PetRescue counts completed stages instead
    /// and awards its trophy only when every stage is complete. Event types not listed report
    /// nothing.
    /// </summary>
    public void CheckAchievements()
    {
        switch (Type)
        {
            case EventType.RaidBoss:
                {
                    int scoreGained = GetProgress(ScoreType.IndividualScore);			
                    PlatformIndependent.AchievementManager.UpdateAchievementStatic(42, scoreGained);
                    if (scoreGained >= 505) GWTrophyMgr.Inst.AwardTrophyChecked("Godslayer");			
                }
                break;
            case EventType.Invasion:
                {
                    int scoreGained = GetProgress(ScoreType.IndividualScore);
                    PlatformIndependent.AchievementManager.UpdateAchievementStatic(41, scoreGained);
                    if (scoreGained >= 50) GWTrophyMgr.Inst.AwardTrophyChecked("Siegebreaker");
                    
                }
                break;
            case EventType.PetRescue:
                {
                    if (StageArray == null)
                        return;
                    int stagesComplete = GetNumStagesComplete(StageArray);					
                    PlatformIndependent.AchievementManager.UpdateAchievementStatic(44, stagesComplete);
                    if (stagesComplete >= StageArray.Length) GWTrophyMgr.Inst.AwardTrophyChecked("A Friend in Need");
                }
                break;

			case EventType.TowerOfDoom:
				{
					int scoreGained = GetProgress(ScoreType.IndividualScore);			
					PlatformIndependent.AchievementManager.UpdateAchievementStatic(54, scoreGained);
					if (scoreGained >= 6) GWTrophyMgr.Inst.AwardTrophyChecked("IDDQD");
				}
				break;
        }
    }
	
   /// <summary>
   /// Class events read BattlesWon from the player's leaderboard row. Other types read EnemyLevel,
   /// and the result is 0 without a row.
   /// </summary>
   public int GetPlayerBattlesWon()
    {
        if (PlayerLeaderboardEntry == null)
            return 0;

        if (Type == EventType.Class)
            return PlayerLeaderboardEntry.BattlesWon;

        return PlayerLeaderboardEntry.EnemyLevel;
    }

    public int GetPlayerScore()
    {
        if (PlayerLeaderboardEntry == null)
            return 0;

        return PlayerLeaderboardEntry.Score;
    }

    public string GetPlayerName()
    {
        // Without a leaderboard row, the current user's own name is shown.
        if (PlayerLeaderboardEntry == null)
            return GWGameState.Inst.UserData.Name;

        return PlayerLeaderboardEntry.DisplayName;
    }

    /// <summary>
    /// Only Invasion and Class events filter troops by TroopType. Every other type uses "All".
    /// </summary>
    public string GetTroopTypeFilterForEvent()
    {
        switch (Type)
        {
            case EventType.Invasion:
                return TroopType;
            case EventType.Class:
                return TroopType;
        }

        return "All";
    }

    /// <summary>
    /// Only RaidBoss and Class events filter by Kingdom. -1 means no kingdom filter.
    /// </summary>
    public int GetKingdomFilterForEvent()
    {
        switch (Type)
        {
            case EventType.RaidBoss:
                return Kingdom;
            case EventType.Class:
                return Kingdom;
        }

        return -1;
    }

    /// <summary>
    /// Converts the boon XP stored at the stat's index into a level on the triangular XP curve. It
    /// returns 0 when the array is missing or too short.
    /// </summary>
    public int GetTowerOfDoomSkillBoon(GuildWarsSentinelDisplay.SentinelType statType)
    {
        int statIdx = (int)statType;

        if (GuildSkillBoons == null || GuildSkillBoons.Length <= statIdx)
            return 0;

        return HelperFunctions.GetLevelForXPTriangular(GuildSkillBoons[statIdx]);
    }

    public int GetTowerOfDoomSkillBoonXP(GuildWarsSentinelDisplay.SentinelType statType)
    {
        int statIdx = (int)statType;

        if (GuildSkillBoons == null || GuildSkillBoons.Length <= statIdx)
            return 0;

        return GuildSkillBoons[statIdx];
    }

    public int[] GetTowerOfDoomSkillBonuses()
    {
        // Covers only the first four sentinel types, indices 0 to 3, in enum order.
        var stats = new int[4];
        for (int i = 0; i < stats.Length; ++i)
            stats[i] = GetTowerOfDoomSkillBoon((GuildWarsSentinelDisplay.SentinelType)i);
        return stats;
    }

    public int GetPotionSkillBonus(GuildWarsSentinelDisplay.SentinelType statType)
    {
        return GetPotionSkillBonus((int)statType);
    }
    public int GetPotionSkillBonus(int statIndex)
    {
        if (PotionSkillBonuses == null || PotionSkillBonuses.Length <= statIndex)
            return 0;

        return PotionSkillBonuses[statIndex];
    }

    /// <summary>
    /// Counts entries in the Complete state. A null array gives 0.
    /// </summary>
    public static int GetNumStagesComplete(LiveEventsReward[] checkArray)
    {
        if (checkArray == null)
            return 0;

        int stagesComplete = 0;
        for (int i = 0; i < checkArray.Length; ++i)
        {
            LiveEventsReward stage = checkArray[i];
            if (stage.HasCollected)
                ++stagesComplete;
        }

        return stagesComplete;
    }

    public static int GetTowerOfDoomSkillBoonXpForLevel(int level)
    {
        return HelperFunctions.GetXPForLevelTriangular(level);
    }

    /// <summary>
    /// Returns the coroutine of the help menu that was opened. Event types not listed get null, and
    /// no menu opens.
    /// </summary>
    public static UnityEngine.Coroutine ShowHelp(LiveEventsData.EventType liveEventType)
    {
        switch (liveEventType)
        {
            default:
                {
                    return null;
                }
            case EventType.PetRescue:
                {
                    return GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("pets"));
                }
            case EventType.Invasion:
                {
                    return GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("invasion"));
                }
            case EventType.Vault:
                {
                    return GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("vault"));
                }
            case EventType.Bounty:
                {
                    return GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("bounty"));
                }
            case EventType.Class:
                {
                    return GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("class_event"));
                }
            case EventType.Delve:
                {
                    return GWMenuSuperSystem.Inst.LaunchDelveHelpMenu();
                }
            case EventType.RaidBoss:
                {
                    return GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("raidboss"));
                }
            case EventType.TowerOfDoom:
                {
                    return GWMenuSuperSystem.Inst.LaunchTowerOfDoomHelpMenu();
                }
        }
    }
}

public class LiveEventsBattle
{
    public int Level;
    public int[] Troops;
    public int DisplayTroopId;
    public LiveEventsReward.RewardState State;

    /// <summary>
    /// -1 means unset. GetTrait and GetRarity then derive the value from Level.
    /// </summary>
    public int Traits = -1;
    public int Rarity = -1;

    public int GetTrait()
    {
        if (Traits >= 0)
            return Traits;

        // Levels below 5 give 0, 5–9 give 1, 10–14 give 2, and 15 and above give 3.
        if (Level < 5)
            return 0;
        if (Level < 10)
            return 1;
        if (Level < 15)
            return 2;

        return 3;
    }

    public int GetRarity()
    {
        if (Rarity >= 0)
            return Rarity;

        // Rarity rises one step per level above 15 and caps at 5. For example, level 18 gives 3
        // and level 25 gives 5.
        return Mathf.Clamp(Level - 15, 0, 5);
    }
}

public class LiveEventsReward
{
    /// <summary>
    /// Inactive equals Locked and Unclaimed equals Ready, so comparisons treat each pair as the
    /// same state. Count is 4.
    /// </summary>
    public enum RewardState
    {
        Locked,
        Inactive = Locked,
        Active,
        Ready,
        Unclaimed = Ready,
        Complete,
        Count
    }

    public int Index;
    public LiveEventsData.ScoreType Type;
    public RewardState State;
    public int Current;
    public int Total;
    public int DisplayTroopId;

    public SimpleReward[] RewardArray;

    public string Name;
    public string ReferenceName;


    public int Points = -1;
    public int Towers = -1;
    public int Level = -1;

    public bool HasCollected { get { return State == LiveEventsReward.RewardState.Complete; } }

    /// <summary>
    /// Set by LiveEventsData.InitStageRewardArray to the previous entry with the same score type,
    /// or null for the first entry of that type.
    /// </summary>
    public LiveEventsReward PreviousRewardData { get; set; }

    public bool RewardTypesMatch(LiveEventsReward otherReward)
    {
        if (otherReward == null || otherReward.Type != Type)
            return false;

        return true;
    }

    public int GetPreviousTotal()
    {
        return PreviousRewardData != null ? PreviousRewardData.Total : 0;
    }

    public int GetThisRewardTotalProgress()
    {
        // For example, a Total of 10 whose previous entry of the same type has a Total of 6 gives
        // 4.
        return Total - GetPreviousTotal();
    }

    /// <summary>
    /// A negative score means Current is used. The ratio is taken against the full Total rather
    /// than this entry's share: 15 of 10 clamps to 1, and a Total of 0 or less gives 0.
    /// </summary>
    public float GetPercentProgress(int score=-1)
    {
        int total = Total;
        if (score < 0)
            score = Current;
        int current = score;
        if (total <= 0)
            return 0;
        return Mathf.Clamp01((float)current / (float)total);
    }
}

public class LiveEventsLeaderboardReward : LiveEventsReward
{
    public int MinPosition;
    public int MaxPosition;

    public SimpleReward[] Reward;
}

public class LiveEventsLeaderboardData
{
    public string DisplayName;
    public string Id;
    public string GuildName;
    public int Level;
    public int EnemyLevel;	// Save memory by reusing this
    public int Score;
    public int BattlesWon;

    public int TotalMembers;

    public int Shield;
    public int ShieldColor;
    public int ShieldMask;
    public int ShieldMaskColor;
    public int ShieldFrame;
    public int ShieldFrameColor;
    public int ShieldEmblem;
    public int ShieldEmblemColor;
}

//Very very stripped down class with just the basic data
//  no troop info, rewards, etc
public class LiveEventsStartEndTime
{
    public int Id;
    public LiveEventsData.EventType Type;

    public long StartDate;
    public long EndDate;

    public int GachaTroop;

    public bool Completed;

    //For certain Events we will want to keep track of how long they are
    public long StartDateMilliseconds { get { return StartDate * 1000; } }
    public long EndDateMilliseconds { get { return EndDate * 1000; } }
    public long EventDurationSeconds { get { return EndDate - StartDate; } }
    public long EventTimeRemainingMilliseconds { get { return EndDateMilliseconds - GWGameState.Inst.CurrentServerTime; } }

    /// <summary>
    /// A value of -1 means not yet computed. The first read caches the whole days between start and
    /// end, truncated so that 6.5 days gives 6, and later changes to the dates do not refresh it.
    /// </summary>
    int _EventDurationDays = -1;
    public int EventDurationDays
    {
        get
        {
            if (_EventDurationDays < 0)
            {
                DateTime startTime = TimeUtil.EpochToDateTime(StartDateMilliseconds);
                DateTime endTime = TimeUtil.EpochToDateTime(EndDateMilliseconds);
                _EventDurationDays = (int)(endTime - startTime).TotalDays;
            }
            return _EventDurationDays;
        }
    }

    /// <summary>
    /// Both bounds are exclusive, so the event counts as inactive at exactly its start or end
    /// millisecond.
    /// </summary>
    public bool IsEventActive()
    {
        long time = GWGameState.Inst.CurrentServerTime;
        return time > StartDateMilliseconds && time < EndDateMilliseconds;
    }
}

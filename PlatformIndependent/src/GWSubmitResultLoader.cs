/*
 * Sends "submit_result" with a finished battle's outcome, troop losses and health, mode flags,
 * event and delve ids, token and stats. On success it applies hero data, unlocks, rank data and
 * live event times to GWGameState. It then awards explore or vault win achievements. RewardData,
 * RankData, UnlockData and SimpleRewards read straight from the stored reply and give null when
 * there is none. RankData also carries a PvP score delta.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Port;

[System.Serializable]
public class RankData
{
    public int GuildRankNew;
    public int GuildRankOld;
    public int GuildTrophies;
    public int RankNew;
    public int RankOld;
    public string Result;
    public int TrophiesGained;
    public int PvPScoreNew;
    public int PvPScoreOld;

    /// <summary>
    /// New minus old, for example 1200 - 1150 = 50; a drop in score gives a negative value.
    /// </summary>
    public int PvPScoreDifference
    {
        get
        {
            return PvPScoreNew - PvPScoreOld;
        }
    }
}

public class QuestBattleData
{
    public int QuestId;
    public int Objective;
    public int Amount;
    public int Tasks;
}

public class GWSubmitResultLoader : GWParseLoader<GWSubmitResultLoader.Data>
{
    public int TroopsLost;
    public int TroopsLostOpponent;
    public int BattleIndex;
    public StringFloatKvpList TroopHealth;
    public StringFloatKvpList OpponentTroopHealth;
    public StringFloatKvpList OpponentTroopArmor;
    public Reward Reward;
    public int KingdomId;
    public bool LeagueBattle;
    public string OpponentName;
    public int iResult;
    public int ChallengeId;
    public int BattleStatus;
    public int BattleStatusBefore;
    public bool IsArena;
    public bool IsExplore;
    public bool IsTraining;
    public bool Defending;
    public bool IsLoot;
    public bool GuildWar;
    public uint DungeonBattleId;
    public List<int> TroopIdsKilled;
    public List<int> TroopsSummoned;
    public string Stats;
    public int StatsCRC;
    public int LiveEventId;
    public int LiveEventProgress;
    public int LiveEventBattleIndex;
    /// <summary>
    /// -1 marks a battle that is not a vault battle; CheckPostBattleAchievements treats any value
    /// of 0 or more as a vault battle.
    /// </summary>
    public int VaultBattleIndex = -1;
    public string BattleToken;
    public GWTroopDataProgressServer[] PlayerTroopsAliveProgress;
    public int DelveId;
    public string MVPBadgeId;
    public int MVPBadgeLevel;

    /// <summary>
    /// Excluded from field serialization of this object, but still sent in the request under
    /// "QuestData".
    /// </summary>
    [NonSerialized]
    public QuestBattleData QuestData;
    public int LootTableId;

    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public RankData NewRankData;
        public Reward RewardData;
        public UnlockData[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
        public int EventScore;
        public LiveEventsStartEndTime[] BasicLiveEventArray;
    }

	public override string FunctionName => "submit_result";

    /// <summary>
    /// True for any load status other than Complete, so a load that has not finished also counts as
    /// failed.
    /// </summary>
    public bool ResultsFailed
    {
        get { return LastLoadResult != ResultStatus.Complete; }
    }

    /// <summary>
    /// Public entry point to the protected SetupRequestData, so other code can fill a request
    /// object with these same battle fields.
    /// </summary>
    public void DoSetupRequestData(GenericObject pData)
    {
        SetupRequestData(pData);
    }

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("TroopsLost", TroopsLost);
		pData.Set("TroopsLostOpponent", TroopsLostOpponent);
		pData.Set("BattleIndex", BattleIndex);
		pData.Set("TroopHealth", TroopHealth);
		pData.Set("OpponentTroopHealth", OpponentTroopHealth);
		pData.Set("OpponentTroopArmor", OpponentTroopArmor);
		pData.Set("Reward", Reward);
		pData.Set("KingdomId", KingdomId);
		pData.Set("LeagueBattle", LeagueBattle);
        // ProgressTutorial is read from current user data, not from a field.
        pData.Set("ProgressTutorial", GWGameState.Inst.UserData.ProgressTutorial);
		pData.Set("OpponentName", OpponentName);
		pData.Set("Result", iResult);
		pData.Set("ChallengeId", ChallengeId);
		pData.Set("BattleStatus", BattleStatus);
        pData.Set("IsArena", IsArena);
        pData.Set("Explore", IsExplore);
        pData.Set("TroopIdsKilled", TroopIdsKilled);
        pData.Set("TroopsSummoned", TroopsSummoned);
        pData.Set("Training", IsTraining);
        pData.Set("Defending", Defending);
        pData.Set("QuestData", QuestData);
        pData.Set("LootTableId", LootTableId);
        pData.Set("IsLoot", IsLoot);
        pData.Set("GuildWar", GuildWar);
        pData.Set("DungeonBattleId", DungeonBattleId);
        pData.Set("VaultBattleIndex", VaultBattleIndex);
        pData.Set("LiveEventId", LiveEventId);
        pData.Set("LiveEventProgress", LiveEventProgress);
        pData.Set("LiveEventBattleIndex", LiveEventBattleIndex);
        pData.Set("BattleToken", BattleToken);

        pData.Set("D", Stats);
        pData.Set("DC", StatsCRC);

        pData.Set("PlayerTroopsAliveProgress", PlayerTroopsAliveProgress);

        pData.Set("DelveId", DelveId);
        pData.Set("MVPBadgeId", MVPBadgeId);
        pData.Set("MVPBadgeLevel", MVPBadgeLevel);
	}

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // When the reply has an error, it is only logged and no game state is changed.
        if (!string.IsNullOrEmpty(loadResult.error))
        {
            UnityEngine.Debug.LogError(loadResult.error);
        }
        else
        {
            // Glory is captured before the new hero data is applied. OldGlory is then written
            // after SetUserData, so it holds the value from before this reply.
            int oldGlory = GWGameState.Inst.Glory;
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
            GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
            GWGameState.Inst.RankData = loadResult.result.NewRankData;
            GWGameState.Inst.UserData.OldGlory = oldGlory;
            GWGameState.Inst.SetLiveEventStartEndTime(loadResult.result.BasicLiveEventArray);
            // Achievements are checked only after a successful reply.
            CheckPostBattleAchievements();
        }
    }

    protected void CheckPostBattleAchievements()
    {
        //Battle won achievements
        if (iResult > 0)
        {
            if (IsExplore)
            {
                PlatformIndependent.AchievementManager.UpdateAchievementStatic(27, 1);
                GWTrophyMgr.Inst.AwardTrophyChecked("Obtainer of Rare Antiquities", true);
            }
            else if (VaultBattleIndex >= 0)
            {
                PlatformIndependent.AchievementManager.UpdateAchievementStatic(43, 1);
                GWTrophyMgr.Inst.AwardTrophyChecked("Shiny Distraction", true);
            }
        }
    }

    public Reward RewardData
    {
        get
        {
            // Reads the base class's stored LoadResult, so these values change with each new load
            // and are null before any reply arrives.
            return LoadResult != null && LoadResult.result != null ? LoadResult.result.RewardData : null;
        }
    }

    public RankData RankData
    {
        get
        {
            return LoadResult != null && LoadResult.result != null ? LoadResult.result.NewRankData : null;
        }
    }

    public UnlockData[] UnlockData
    {
        get
        {
            return LoadResult != null && LoadResult.result != null ? LoadResult.result.UnlockData : null;
        }
    }

    public SimpleReward[] SimpleRewards
    {
        get
        {
            return LoadResult != null && LoadResult.result != null ? LoadResult.result.SimpleRewardArray : null;
        }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Progression data for a kingdom. Includes progress on battles and quests
/// </summary>
public class GWProgress
{
    /// <summary>
    /// Battle results as sent to the server (0 lost, above 0 won), and the battle status of a
    /// mastered challenge (see HasCompletedAllChallenges and GWGameState.ChallengeUnlockLevels).
    /// </summary>
    public enum BattleResults
    {
        Lose = 0,
        Victory = 1,
        Mastered = 6,
    }

    /// <summary>
    /// Values of Status: a kingdom not yet conquered is unlocked, not owned.
    /// </summary>
    public static class KStatus
    {
        public const int NotConquered = (int)global::KingdomStatus.Unlocked;
    }

    #region Serialized Data
    /// <summary>
    /// The raw value is read through KingdomStatus, which can override it.
    /// </summary>
    public int Status;                      // 0 = locked, active kingdom, 1 = unlocked, in-progress, 2 = complete, not selected
    public int QuestsComplete = 0;
    public int? Income;
    public int Banner;
    public long LastCollectionTime;

    public const int RENOWN_TASK_INDEX_DELVE_LEVEL = 0;
    public const int RENOWN_TASK_INDEX_DELVE_LEVEL_NO_DEATHS = 1;
    public const int RENOWN_TASK_INDEX_DELVE_LEVEL_FACTION_TEAM = 2;
    public const int RENOWN_TASK_INDEX_HOARD_LEVEL = 3;
    /// <summary>
    /// Indexed by the RENOWN_TASK_INDEX constants; the getters return 0 when the array is too
    /// short.
    /// </summary>
    public int[] RenownTaskLevels;

    public int TreasureHoardXP = 0;
    public int TreasureHoardLevel = 1;
    public int TreasureHoardQuality = 1;
    public int Renown = 0;

    public TaskProgress[] Tasks;
    public int PowerRank;
    public int PowerRankViewed = -1;

    [JsonConverter(typeof(NullableIntArray))]
    public int?[] Battles;
    #endregion

    #region Properties
    [JsonIgnore]
    public KingdomData Kingdom;
    public int CurrentDelveLevel { get { return RenownTaskLevels != null && RenownTaskLevels.Length > 0 ? this.RenownTaskLevels[RENOWN_TASK_INDEX_DELVE_LEVEL]: 0; } }
    public int CurrentDelveLevelNoDeaths { get { return RenownTaskLevels != null && RenownTaskLevels.Length > 1 ? this.RenownTaskLevels[RENOWN_TASK_INDEX_DELVE_LEVEL_NO_DEATHS]: 0; } }
    public int CurrentDelveLevelFactionTeam { get { return RenownTaskLevels != null && RenownTaskLevels.Length > 2 ? this.RenownTaskLevels[RENOWN_TASK_INDEX_DELVE_LEVEL_FACTION_TEAM]: 0; } }
    /// <summary>
    /// A viewed rank of -1 means it was never viewed, which is never reported as a rank-up.
    /// </summary>
    public bool HasRankedUpPower { get { return PowerRankViewed != -1 && PowerRank > PowerRankViewed; } }
    #endregion

    #region Functions

    public bool HasCompletedAllChallenges()
    {
        // All seven challenge slots must be present with a value of at least 6; a missing or null
        // slot counts as unfinished.
        for (int i = 0; i < 7; i++)
        {
            if (i >= this.Battles.Length || this.Battles[i].GetValueOrDefault(0) < 6)
            {
                // found one that wasn't defeated, YET
                return false;
            }
        }

        return true;
    }

    public int GetNumUncompletedChallenges()
    {
        int uncompleted = 0;
        foreach (int? battle in Battles)
        {
            // Null counts as 1, the same as no progress; values from 2 to 5 add value minus one,
            // so 4 adds 3.
            int battleInt = battle.GetValueOrDefault(1);
            if (battleInt > 1 && battleInt < 6)
            {
                uncompleted += (battleInt - 1);
            }
        }
        return uncompleted;
    }

    public int GetBattleStatus(int battleIndex)
    {
        // Out-of-range indexes and nulls both give 0. Battles must be non-null.
        if (battleIndex < this.Battles.Length)
        {
            return this.Battles[battleIndex].GetValueOrDefault(0);
        }
        return 0;
    }

    /// <summary>
    /// Kingdom must be set, since every rule here reads it.
    /// </summary>
    public KingdomStatus KingdomStatus
    {
        get
        {
            var storedStatus = (KingdomStatus)Status;
            
            // This check is here to look at all kingdoms and unlock them when ShowUnreleasedTroopsAndKingdoms is true
            if (GWGameState.ShowUnreleasedTroopsAndKingdoms 
                && !Kingdom.IsReleased
                && GWGameState.IgnoreKingdomLockedCondition 
                && storedStatus == KingdomStatus.Locked)
                return KingdomStatus.Unlocked;
                
            
            // This check is here to look at all kingdoms and unlock them when AllowDevFunctions is true
            if (Kingdom.IsReleased && GWGameState.IgnoreKingdomLockedCondition && storedStatus == KingdomStatus.Locked)
                return KingdomStatus.Unlocked;

            // Unreleased kingdoms stay locked unless unreleased content is shown, whatever is
            // stored.
            if (!Kingdom.IsReleased && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
            {
                // This prevents people from entering WIP kingdoms if they are unlucky enough to get there
                return KingdomStatus.Locked;
            }

            return storedStatus;
        }
    }

    /// <summary>
    /// Needs both an unlocked status and a user level at or above the kingdom's requirement.
    /// </summary>
    public bool CanUnlockKingdom()
    {
        // This is the special case for the QATeam to be able to unlock all Kingdoms
        if (GWGameState.IgnoreKingdomLockedCondition)
            return true;
        
        // The game says this kingdom is unlocked and the user level is equal or greater than the level
        // necessary to unlock this kingdom
        if (KingdomStatus == KingdomStatus.Unlocked && GWGameState.Inst.UserData.Level >= Kingdom.LevelRequired)
            return true;

        return false;
    }
    #endregion
}

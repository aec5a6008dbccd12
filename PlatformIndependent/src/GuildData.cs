/*
 * Holds a guild's state as plain fields, along with the league, task, member, statue and unlock
 * records it contains, and derives display and gameplay values from them. GuildData is the hub.
 * Its helpers read its own fields to work out member caps, level progress from total XP, statue
 * bonuses, task recommendations, rank titles, and recruitment or style text. Text is resolved
 * through LocalizationMgr keys. Statue and task arrays are read as parallel arrays indexed by a
 * gem color's integer value. ConsolidateOldData copies league data from an earlier instance into
 * one that lacks it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildStatueData
{
    public int Mastery;
    public string TaskSkillBonus;
    public int TaskSkillBonusAmount;

    public string Bonus;
    public GuildStatueBonus[] BonusAmount;
}

public class GuildLeagueEntryData
{
	public int Level;
	public string Name;
	public string Id;
	public int Rank;

    public int Shield;
    public int ShieldColor;
    public int ShieldMask;
    public int ShieldMaskColor;
    public int ShieldFrame;
    public int ShieldFrameColor;
    public int ShieldEmblem;
    public int ShieldEmblemColor;

    public int TotalMembers;
	public int Trophies;
}

public class GuildLeagueData
{
	public int Rank;
	public GuildLeagueEntryData[] RankingsGuild;
	public GuildLeagueEntryData[] RankingsTop;
	public long Time;
	public int Trophies;

    private const int MAX_GUILD_LEAGUE_ICON = 39;

    /// <summary>
    /// Clamps the rank to the highest icon number and pads it to two digits: rank 7 gives
    /// "league_07", and rank 45 gives "league_39".
    /// </summary>
    public static string GetGuildLeagueIconName(int rank)
    {
        int index = Math.Min(rank, MAX_GUILD_LEAGUE_ICON);
        return string.Format("league_{0:D2}", index);
    }
}

public class GuildTaskData {
	public int Cost;
	public string Type;
	public int Reward;
	public int Id;
}

public class SimpleGuildTaskData
{
	public int Cost;
	public string Type;
	public int Reward;
}

public class UserGuildResponseUsers
{
	public string Id;
	public int[] ArenaTroops;
	public int Armor;
	public int Attack;
	public string ConsoleId;
	public int DefendWins;
	public int DefenseBanner;
	public int EquippedWeaponId;
	public int[] GemMastery;
	public int Race;
	public int RaceAlt;
	public int Gender;
	public int Skin_Costume;
	public int Skin_FaceFeature;
	public int Skin_FaceFeatureColor;
	public int Skin_Hair;
	public int Skin_HairColor;
	public int GuildGoldContributedTotal;
	public int GuildGoldContributedWeekly;
	public int GuildRank;
	public int GuildTrophiesTotal;
	public int GuildTrophiesWeekly;
	public int GuildSealsTotal;
	public int GuildSealsWeekly;
	public int? GuildPurchase;
	public int HomeKingdomId;
	public Dictionary<string, int?[]> KingdomTroops;
	public Dictionary<string, int> KingdomWeapon;
	public long LastCollectTime;
	public long LastDynamicDataCheck;
	public long LastLoginTime;
	public long LastHeroDataSave;
	public int Level;
	public int LevelNew;
	public int MaxHealth;
	public string Name;
	public string NameCode;
	public bool RecentlyActive;
	public int PvPTier;
	public int PvPWinStreak;
	public int[] SelectedTroops;
	public long ServerTime;
	public int Skin_Body;
	public int Skin_Head;
	public int SpellPower;
	public int StarsPvP;
	public long StartDayTime;
	public int EquippedPetId;
	public string Class;
	public int PortraitId;
	public int FlairId;
    public ProgressArenaData ProgressArena;
}

public class GloryData {
	public int Amount;
	public int Glory;
	public int MyRewardId;
	public int Tokens;
	public int Type;
}

public class GuildUnlocks
{
	public GuildUnlocksData[] ShieldFrameProgress;
	public GuildUnlocksData[] ShieldMaskProgress;
	public GuildUnlocksData[] ShieldEmblemProgress;
	public GuildBackdropUnlocksData[] BackdropProgress;
}

public class GuildUnlocksData
{
	public int Id;
	public string Type;
	public bool Unlocked;
	public int CurrentProgress;
	public int TargetProgress;

	/// <summary>
	/// Cache behind RequiredReward; it stays null until Type has a value.
	/// </summary>
	protected SimpleReward _RequiredReward;
	public SimpleReward RequiredReward
	{
		get
		{
			// Built on the first read once Type is set, using TargetProgress as the amount. Later
			// reads return the cached object even if Type or TargetProgress change. While Type is
			// null or empty this returns null and tries again on the next read.
			if (_RequiredReward == null
				&& !string.IsNullOrEmpty(Type))
			{
				_RequiredReward = new SimpleReward { Type = Type, Amount = TargetProgress };
			}
			return _RequiredReward;
		}
	}

    /// <summary>
    /// Sorting comparer that puts unlocked Ascending, Locked Descending
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static int GuildUnlockComparer(GuildUnlocksData a, GuildUnlocksData b)
    {
        // bool.CompareTo ranks true after false, so negating it puts unlocked entries before
        // locked ones.
        int val = -a.Unlocked.CompareTo(b.Unlocked);

        // A negative target is treated as int.MaxValue, so it sorts after every real target within
        // the same lock state. For example, locked targets 5, -1 and 20 sort as 5, 20, -1, and
        // equal targets fall back to Id order.
        int aTargetTemp = a.TargetProgress < 0 ? int.MaxValue : a.TargetProgress;
        int bTargetTemp = b.TargetProgress < 0 ? int.MaxValue : b.TargetProgress;

        if (val == 0)
            val = aTargetTemp.CompareTo(bTargetTemp);
        if (val == 0)
            val = a.Id.CompareTo(b.Id);

        return val;
    }
}

public class GuildBackdropUnlocksData : GuildUnlocksData
{
	public string Name;
}

public class GuildData {
	public string Name;
	public int Active;
	public int TotalMembers;
	public int PlayerLevelRequirement;
	public int Level;
    public int? Xp = null;
	public int InviteOnly;
	public string Announcement;
	public int Trophies;
	public string Id;
	public int LeagueRank;
	public int NextPromotion;
	public int Rank1Max;
	public int Rank2Max;
	public int Rank3Max;
	public int Rank4Max;
	public int Rank5Max;
	public int MembersMax;
	public int Rank1Members;
	public int Rank2Members;
	public int Rank3Members;
	public int Rank4Members;
	public int Rank5Members;
	public int Rank;
	public UserGuildResponseUsers[] Users;
	public int[] StatueLevels;
	public int[] StatueXp;
	public int[] TasksCompleted;
	public int[] TasksTotal;
	public int[] TaskProgress;
	public GuildTaskData[] TaskDataCurrent;
	public int XpRequiredNext;
	public int XpRequiredPrev;
	public int[] StatueXpRequiredNext;
	public int[] StatueXpRequiredPrev;
	public int SealsWeekly;
	public int ChestLevel;
	public GuildStatueData[] StatueData;
	public long?[] TaskBonuses;
	public GuildLeagueData LeagueData = null;
	public long CurrentEventEndTime;
	public SimpleGuildTaskData[][] GuildTaskData;
    public int Shield;
    public int ShieldColor;
    public int ShieldMask;
    public int ShieldMaskColor;
    public int ShieldFrame;
    public int ShieldFrameColor;
    public int ShieldEmblem;
    public int ShieldEmblemColor;
    public string Backdrop;
    public int RankTitle;
    public string[] RankTitlesMale;
    public string[] RankTitlesFemale;

	public const int MAX_RANKS = 5;
	public const int XP_LEVEL_RANK_1 = 10;
	public const int XP_LEVEL_RANK_2 = 15;
	public const int XP_LEVEL_RANK_3 = 25;
	public const int XP_LEVEL_RANK_4 = 50;
	public const int MAX_LEVEL_RANK_1 = 10;
	public const int MAX_LEVEL_RANK_2 = 20;
	public const int MAX_LEVEL_RANK_3 = 30;
	public const int STATUE_COUNT = 6;
	public const int LEGENDARY_TASK_INDEX = 6;
    public GuildUnlocks UnlockData;
    public int[] TaskPriorities;

    public int GuildStyle;
    public int RecruitmentStatus;
    public string RecruitmentMessage;
    public int WeeklyGoldRequirement;
    public int WeeklySealRequirement;
    public int WeeklyTrophyRequirement;

    public string BackdropNameDefault { get { return "Guild"; } }
    public string BackdropNameSafe
    {
        // An unset or empty Backdrop falls back to "Guild", so the backdrop call always receives a
        // name.
        get { return string.IsNullOrEmpty(Backdrop) ? BackdropNameDefault : Backdrop; }
    }

    public void SetBackgroundFromGuildData()
    {
        GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(BackdropNameSafe);
    }

	public void ConsolidateOldData(GuildData oldGuildData)
	{
		if (oldGuildData == null)
			return;

		// Only fills a missing LeagueData; league data already on this instance is kept over the
		// old one.
		if (LeagueData == null && oldGuildData.LeagueData != null)
			LeagueData = oldGuildData.LeagueData;
	}

	public int GetMaxMembers() {
		int CurrentGuildLevel = this.Level;
		return GetMaxMembers(CurrentGuildLevel);
	}

    public static int GetMaxMembers(int guildLevel)
    {
        // Level plus 9, capped at 30 (the value of MAX_LEVEL_RANK_3): level 5 allows 14 members,
        // and level 21 or higher allows 30.
        return Mathf.Min(guildLevel + 9, MAX_LEVEL_RANK_3);
    }

	/// <summary>
	/// Returns the percentage through the current level, computed from cumulative Xp. Levels 1-10
	/// cost 10 XP each, 11-20 cost 15, 21-30 cost 25, and every later level costs 50. A null Xp
	/// counts as 0.
	/// </summary>
	public float GetLevelProgress() {
        int i = 0;
        int xpValue = Xp.GetValueOrDefault();
        int currXP = 0;
        int maxXP = GuildData.XP_LEVEL_RANK_1;

        // Get Base
        for (; i < GuildData.MAX_LEVEL_RANK_1 && xpValue >= 0; ++i)
        {
            maxXP = GuildData.XP_LEVEL_RANK_1;
            currXP = xpValue;
            xpValue -= maxXP;
        }

        // Add Second
        for (; i < GuildData.MAX_LEVEL_RANK_2 && xpValue >= 0; ++i)
        {
            maxXP = GuildData.XP_LEVEL_RANK_2;
            currXP = xpValue;
            xpValue -= maxXP;
        }

        // Add Third
        for (; i < GuildData.MAX_LEVEL_RANK_3 && xpValue >= 0; ++i)
        {
            maxXP = GuildData.XP_LEVEL_RANK_3;
            currXP = xpValue;
            xpValue -= maxXP;
        }

        // Add Final
        while (xpValue >= 0)
        {
            maxXP = GuildData.XP_LEVEL_RANK_4;
            currXP = xpValue;
            xpValue -= maxXP;
            ++i;
        }

        return currXP / (float)maxXP * 100.0f;
	}

    public int GetXpLevelProgress()
    {
        // A null Xp defaults to XpRequiredPrev, so the result is 0. Xp 130 with XpRequiredPrev 100
        // gives 30.
        return Xp.GetValueOrDefault(XpRequiredPrev) - XpRequiredPrev;
    }

    public int GetXPForNextLevel()
    {
        return XpRequiredNext - XpRequiredPrev;
    }

    public int GetStatueXpCurrentProgress(int colorIndex)
    {
        // colorIndex must be valid in both StatueXp and StatueXpRequiredPrev, or the array access
        // throws.
        return StatueXp[colorIndex] - StatueXpRequiredPrev[colorIndex];
    }

    public int GetStatueXpToNextLevel(int colorIndex)
    {
        return StatueXpRequiredNext[colorIndex] - StatueXpRequiredPrev[colorIndex];
    }

	public Port.GenericObject GetBaseDeltaDNAEvent()
	{
		GuildData guild = this;
		string currentLeague;
		int leagueRank = guild.LeagueRank;

		// League bands by LeagueRank: 16 and up Champion; 15 Challenger (XP_LEVEL_RANK_2 holds
		// 15); 12-14 Diamond; 9-11 Platinum; 6-8 Gold; 3-5 Silver; below 3 Bronze.
		if (leagueRank >= 16)
			currentLeague = "Champion";
		else if (leagueRank >= GuildData.XP_LEVEL_RANK_2)
			currentLeague = "Challenger";
		else if (leagueRank >= 12)
			currentLeague = "Diamond";
		else if (leagueRank >= 9)
			currentLeague = "Platinum";
		else if (leagueRank >= 6)
			currentLeague = "Gold";
		else if (leagueRank >= 3)
			currentLeague = "Silver";
		else
			currentLeague = "Bronze";

        // Arguments alternate between key and value.
        return new Port.GenericObject(
			"guildName", guild.Name,
			"guildLevel", guild.Level,
			"guildMembers", guild.TotalMembers,
			"guildTrophies", guild.Trophies,
			"guildLeague", currentLeague
		);
	}
	
	/// <summary>
	/// Ranks are one-based here (1-5). A rank is closed once its member count reaches its max, and
	/// any rank above 5 returns true.
	/// </summary>
	public bool CanPromoteToRank(int rank) {
		if (rank <= 0) return false;
		if (rank == 1 && Rank1Members >= Rank1Max) return false;
		if (rank == 2 && Rank2Members >= Rank2Max) return false;
		if (rank == 3 && Rank3Members >= Rank3Max) return false;
		if (rank == 4 && Rank4Members >= Rank4Max) return false;
		if (rank == 5 && Rank5Members >= Rank5Max) return false;
		return true;
	}

	/// <summary>
	/// Zero-based, unlike CanPromoteToRank: index 0 reads Rank1Max and index 4 reads Rank5Max. Any
	/// other index gives 0.
	/// </summary>
	public int GetMaxMembersForRank(int checkRank) {
		switch (checkRank) {
		case 0: return Rank1Max;
		case 1: return Rank2Max;
		case 2: return Rank3Max;
		case 3: return Rank4Max;
		case 4: return Rank5Max;
		default: return 0;
		}
	}

	/// <summary>
	/// Same zero-based mapping as GetMaxMembersForRank.
	/// </summary>
	public int GetCurrentMembersForRank(int checkRank) {
		switch (checkRank) {
		case 0: return Rank1Members;
		case 1: return Rank2Members;
		case 2: return Rank3Members;
		case 3: return Rank4Members;
		case 4: return Rank5Members;
		default: return 0;
		}
	}
	
	public UserGuildResponseUsers FindUserByUserId(string userId)
	{
		// Array.Find returns the first user whose Id matches, or null if none does.
		return Array.Find(Users, e => e.Id == userId);
	}

	public UserGuildResponseUsers FindUserByName(string name)
	{
		// Matches case-insensitively by lowercasing both names.
		return Array.Find(Users, e => e.Name.ToLower() == name.ToLower());
	}
	
	public int GetGuildXPBonus() {
		// These four wrappers map a bonus kind to the statue of one gem color.
		return GetStatueBonusDataAmount(GemColor.Blue);
	}
	
	public int GetGuildSoulsBonus() {
		return GetStatueBonusDataAmount(GemColor.Purple);
	}
	
	public int GetGuildTributeChanceBonus() {
		return GetStatueBonusDataAmount(GemColor.Red);
	}

	public int GetGuildTributeRewardBonus() {
		return GetStatueBonusDataAmount(GemColor.Yellow);
	}
	
	public int GetStatueBonusDataAmount(GemColor statueColor)
	{
		return GetStatueBonusDataAmount((int)statueColor);
	}
	
	public int GetStatueBonusDataAmount(int colorIndex)
	{
		// Bounds are checked against StatueLevels only; StatueData is read at the same index.
		if (StatueLevels == null)
			return 0;
		if (colorIndex < 0 || colorIndex >= StatueLevels.Length)
			return 0;
		
		int bonusAmount = 0;
		
		GuildStatueData statueData = StatueData[colorIndex];
		int statueLevel = StatueLevels[colorIndex];

		GuildStatueBonus[] bonusData = statueData.BonusAmount;
		// Takes the first bracket whose inclusive LevelMin..LevelMax range holds the level. With
		// brackets 1-4 giving 5 and 5-9 giving 10, level 5 yields 10. A level with no bracket
		// yields 0.
		for (int i = 0; i < bonusData.Length; i++)
		{
			if (statueLevel >= bonusData[i].LevelMin
				&& statueLevel <= bonusData[i].LevelMax)
			{
				bonusAmount = bonusData[i].Data;
				break;
			}
		}

		return bonusAmount;
	}

	public static string GuildWarsRankIndexToNameReference(int guildWarsRank)
	{
		string guildWarsRankRef = string.Empty;
		
		// Only 1-4 have distinct names; 0, negatives and anything above 4 use the default.
		switch( guildWarsRank)
		{
		case  4: guildWarsRankRef = "Paragon"; break;
		case  3: guildWarsRankRef = "Champion"; break;
		case  2: guildWarsRankRef = "Herald"; break;
		case  1: guildWarsRankRef = "Vanguard"; break;
		default: guildWarsRankRef = "Solider"; break;
		}
		
		return guildWarsRankRef;
	}

    public GuildUnlocksData[] GetUnlockDataForShieldPart(GuildShieldMgr.ShieldType shieldType)
    {
        if (UnlockData == null)
            return null;

        switch (shieldType)
        {
            case GuildShieldMgr.ShieldType.Base:
                // The base shield part has no unlock list.
                return null;
            case GuildShieldMgr.ShieldType.Mask:
                return UnlockData.ShieldMaskProgress;
            case GuildShieldMgr.ShieldType.Emblem:
                return UnlockData.ShieldEmblemProgress;
            case GuildShieldMgr.ShieldType.Frame:
                return UnlockData.ShieldFrameProgress;
        }

        return null;
    }

    public bool IsColorTaskRecommended(GemColor color, bool ignoreIfSame = true)
    {
        return IsColorTaskRecommended((int)color, ignoreIfSame);
    }

    /// <summary>
    /// Returns true if the given color is one of highest for the guild, unless all
    /// </summary>
    /// <param name="colorIndex"></param>
    /// <returns></returns>
    public bool IsColorTaskRecommended(int colorIndex, bool ignoreIfSame = true)
    {
        // Make sure we have proper priority values to check
        if (colorIndex < 0 || TaskPriorities == null || TaskPriorities.Length < 0 ||
            colorIndex >= TaskPriorities.Length)
            return false;

        // Coolect the highest value
        int bestValue = int.MinValue;
        // When completion counts exist, colors whose tasks are all done are left out of the
        // best-value search.
        if (TasksCompleted != null && TasksTotal != null) // Do not get bonus from completed tasks
        {
            for (int i = 0; i < TaskPriorities.Length; ++i)
            {
                // Colors with no count entry, or with completed count at or above total, are
                // skipped.
                if (i >= TasksCompleted.Length ||
                    i >= TasksTotal.Length ||
                    TasksCompleted[i] >= TasksTotal[i])
                    continue;

                // If any of the task priorities mismatch, they are not all identical
                if (ignoreIfSame && bestValue != int.MinValue && bestValue != TaskPriorities[i])
                    ignoreIfSame = false;

                if (TaskPriorities[i] >= bestValue)
                    bestValue = TaskPriorities[i];
            }
        }
        else
        {
            // Without completion data, the best value is the maximum over all priorities, and any
            // differing entry clears ignoreIfSame.
            bestValue = Mathf.Max(TaskPriorities);
            for (int i = 0; i < TaskPriorities.Length; ++i)
            {
                if (TaskPriorities[i] != bestValue)
                {
                    ignoreIfSame = false;
                    break;
                }
            }
        }

        // If not ignoring, then all task priorities will be 0 on new guilds
        if (ignoreIfSame)
            return false;

        // Compare the best for the color given
        return (TaskPriorities[colorIndex] >= bestValue);
    }

    public string GetGuildRankTitleName(int rank, int genderIndex)
    {
        return GetGuildRankTitleName(rank, (Avatar.Genders)genderIndex);
    }

    public string GetGuildRankTitleName(int rank, Avatar.Genders gender)
    {
        // Pick array or use default
        string[] rankTiles = null;
        // Only Male and Female choose an array; any other gender leaves it null through both
        // switches.
        switch (gender)
        {
            case Avatar.Genders.Male:
                rankTiles = RankTitlesMale;
                break;
            case Avatar.Genders.Female:
                rankTiles = RankTitlesFemale;
                break;
        }

        // Fall back to opposite gender if null
        if (rankTiles == null)
        {
            switch (gender)
            {
                case Avatar.Genders.Female:
                    rankTiles = RankTitlesMale;
                    break;
                case Avatar.Genders.Male:
                    rankTiles = RankTitlesFemale;
                    break;
            }
        }

        // Default to old title as final fallback
        if (rankTiles == null || rank < 0 || rank >= rankTiles.Length)
            return LocalizationMgr.GetText(string.Format("[GUILDRANK_{0}_{1}]", RankTitle, rank));

        // Array entries are passed to LocalizationMgr as keys.
        return LocalizationMgr.GetText(rankTiles[rank]);
    }

    public string GetRecruitmentMessage()
    {
        if (!string.IsNullOrEmpty(RecruitmentMessage))
            return LocalizationMgr.GetText(RecruitmentMessage);

        // With no custom message, the status number forms the key, for example
        // "[RECRUITMENT_STATUS_1]".
        return LocalizationMgr.GetText(string.Format("[RECRUITMENT_STATUS_{0}]", RecruitmentStatus));
    }

    public string GetGuildStyleName()
    {
        return GetGuildStyleName(GuildStyle);
    }

    public static string GetGuildStyleName(int guildStyle)
    {
        string s = string.Empty;

        // Bands of guildStyle/4: 0 is Casual, 1 is Casual / Balanced, 2 is Balanced, 3 is Balanced
        // / Hardcore, and 4 or more is Hardcore. Negative values fall into Casual.
        float TaskStyle = ((float)guildStyle / 4);
        if (TaskStyle < 0.2f)
        {
            s = LocalizationMgr.GetText("[CASUAL_STYLE]");
        }
        else if (TaskStyle < 0.4f)
        {
            s = LocalizationMgr.GetText("[CASUAL_STYLE]") + " / " + LocalizationMgr.GetText("[BALANCED]");
        }
        else if (TaskStyle < 0.6f)
        {
            s = LocalizationMgr.GetText("[BALANCED]");
        }
        else if (TaskStyle < 0.8f)
        {
            s = LocalizationMgr.GetText("[BALANCED]") + " / " + LocalizationMgr.GetText("[HARDCORE]"); ;
        }
        else
        {
            s = LocalizationMgr.GetText("[HARDCORE]");
        }

        return s;
    }

    /************ Classes *****************/

    public class ActivityLogEntry
    {
        public string[] Data;
        public long Time;
        public int Type;
    }
}

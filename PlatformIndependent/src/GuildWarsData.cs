/*
 * Holds guild wars state as field-only classes: rankings, the opponent schedule, per-day and
 * per-battle results, last week's summary, rank rewards, daily bonuses and sentinel upgrade
 * tables. Two classes carry logic. GuildWarsSentinelData turns a sentinel level into an upgrade
 * currency and cost, falling back to a gems table from GWGameState's economy model.
 * GuildWarsDataClass searches its jagged per-row user results by name or name code.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GuildWarsRankingEntryData
{
	public string Name;
	public int Trophies;
	public int GuildWarsScoreTotal;
	public int Rank;
	public bool? UserGuild;
	public int Bracket;
	public string Id;
}

public class GuildWarsRankingData
{
	public GuildWarsRankingEntryData[] RankingsTop;
	public GuildWarsRankingEntryData[] RankingsGuild;
	public long Time;
	public int? GuildWarsScoreTotal;
	public int Rank;
}

public class GuildWarsGuildData
{
	public string Name;
	public int Trophies;
	public GuildWarsResultsData[] GuildWarsResults;
	public int GuildWarsScoreTotal;
	public int Level;
	public int TotalMembers;
	public int[] StatueLevels;
	public int[] GuildWarsBonuses;
	public int Wins;
	public int Losses;
	public string Id;
}

public class GuildWarsUserResultData {
	public string Name;
	public string NameCode;
	public string UserId;
	public int Points;
	public int[] Wins;
	public int[] Losses;
    public int[] SentinelLevels;
}

public class GuildWarsBattleResultData {
	public string N; //Name
	public int W;    //Wins
	public int L;    //Losses
}

public class GuildWarsResultsData
{
	public int W;//Wins
	public int L;//Losses
	public int S;//Score
	public string R;//Result
}

public class GuildWarsPreviousWeekResults {
	public int Rank;
	public int GuildWarsScoreTotal;
	public int GuildWarsScoreTotalIncrease;
	public int RankIncrease;
	public int MyPoints;
	public int MyIncrease;
	public long EventEndTime;
	public GuildWarsUserResultData[][] UserResults;
	public GuildWarsRankingEntryData[] RankingsTop;
}

public class GuildWarsRankRewardsData {
	public int MinRank;
	public int MaxRank;
	public int Gold;
	public int Gems;
	public int Cards;
}

public class GuildWarsDailyBonusData {
	public int Seals;
	public float BoostXP;
}

public class GuildWarsSentinelData
{
    public GuildWarsSentinelDisplay.SentinelType BonusType;
    /// <summary>
    /// BonusAmount, Cost and HigherBonus are per-level arrays; Cost is paid in the currency named
    /// by Resource.
    /// </summary>
    public int[] BonusAmount;
    public int[] Cost;
    public float[] HigherBonus;
    public string Resource;

    public void GetUpgradeCostsForSentinelLevel(int level, out RewardType upgradeCurrency, out int cost)
    {
        // A Resource other than the three listed, including null, leaves the currency as Gold.
        upgradeCurrency = RewardType.Gold;
        switch (Resource)
        {
            case "Souls":
                upgradeCurrency = RewardType.Souls;
                break;
            case "Gold":
                upgradeCurrency = RewardType.Gold;
                break;
            case "Glory":
                upgradeCurrency = RewardType.Glory;
                break;
        }

		// Levels past the Cost table use the economy gems table at the same index, so that table's
		// first Cost.Length entries go unused here. With Cost length 3 and a gems table of length
		// 5, level 2 costs Cost[2] in the Resource currency, level 3 costs gems[3] in Gems, and
		// level 5 gets int.MaxValue.
		if (level >= Cost.Length && level < GWGameState.Inst.EconomyModel.GuildWarsSentinelsGemsCost.Length)
		{
			upgradeCurrency = RewardType.Gems;
			cost = GWGameState.Inst.EconomyModel.GuildWarsSentinelsGemsCost[level];
		}
		else if (level < Cost.Length)
        {
            cost = Cost[level];
        }
        else
        {
            // Levels past both tables report int.MaxValue.
            cost = int.MaxValue;
        }
    }
}

public class GuildWarsDataClass {
	/// <summary>
	/// The slots of a guild war, as the sentinel bonus breakdown's rows.
	/// </summary>
	public const int MAX_GUILD_WAR_SLOTS = 5;

	public GWUserData GuildWarsOpponent;
	
	public bool GuildWarsRegistered;
	public bool GuildWarsHasBonus;
	public bool IsPlayingGuildWars;
	public bool GuildWarsJobProcessing;
	
	public int GuildWarsScoreTotal;
	public int GuildWarsRank;
	public int GuildWarsBattlesWonForGuild;
	public int UserGuildWarsScoreTotal;
	public int UserGuildWarsTokens;
	public int GuildWarsTroopIdRewardLastWeek;
	public int GuildWarsTroopIdReward;
	public int GuildWarsCurrentDay;
	public int GuildWarsCurrentBattle;
	public int GuildWarsCurrentGuild;
	public int GuildWarsBattlesPlayedForGuild;
	public long GuildWarsStartTime;
	public long GuildWarsSetupTime;
	public long GuildWarsNextDayTime;
	
	public string UnableToParticipateReason;
	public string JobProcessingText;
	public string NoBattlesText;
	
    public int OpponentGuildTotalMembers;

    public int[] GuildWarsBonuses; 
    public int[] GuildWarsStatueBonuses;
    public int[] UserGuildWarsSentinelLevels;
    public int[] UserGuildWarsScore;
    /// <summary>
    /// Jagged array of per-row sentinel levels, one inner array per row.
    /// </summary>
    public int[][] GuildWarsSentinelLevels;

    public GuildWarsRankingData GuildWarsData;
    public GuildWarsPreviousWeekResults LastWeekResults;
    public GuildWarsGuildData[] GuildWarsSchedule;
    public GuildWarsResultsData[] GuildWarsResults;
    public GuildWarsUserResultData[][] GuildWarsUserResults;
    public GuildWarsBattleResultData[][] GuildWarsBattleResults;
    public GuildWarsBattleResultData[] GuildWarsDefenseBattleResults;

	public int GetPlayerGuildWarRank(string name)
	{
		// Stays -1 when no row contains the name.
		int GuildWarsDay = -1;
		
		// Returns the outer index of the first row holding an entry with this exact,
		// case-sensitive Name. The outer loop stops once that row is found.
		for(int i = 0; i < GuildWarsUserResults.Length && GuildWarsDay == -1; i++)
		{
			for(int j = 0; j < GuildWarsUserResults[i].Length; j++) 
			{
				if(name == GuildWarsUserResults[i][j].Name)
				{
					GuildWarsDay = i;
					break;
				}
			}
		}
		return GuildWarsDay;
	}
	
	//Get who won, which troops were used, score
	public GuildWarsUserResultData GetUserGuildWarsBattleResults(string nameCode)
	{
		GuildWarsUserResultData result = null;

		// Searches rows in order and returns the first entry whose NameCode matches, or null if
		// none does.
		for (int i = 0; i < GuildWarsUserResults.Length && result == null; i++)
		{
			for (int j = 0; j < GuildWarsUserResults[i].Length; j++)
			{
				if (GuildWarsUserResults[i][j].NameCode == nameCode)
				{
					result = GuildWarsUserResults[i][j];
					break;
				}
			}
		}

		return result;
	}
}

/// <summary>
/// Holds a player's PvP record: invade and defend wins and losses, overall and weekly, ranks,
/// longest streak, weekly rewards, most-invaded kingdom and most-used troop.
/// </summary>
public class PvPStats
{
	public int InvadesWon;
	public int InvadesWonWeekly;
	public int InvadesLost;
	public int InvadesLostWeekly;
	public int DefendsWon;
	public int DefendsWonWeekly;
	public int DefendsLost;
	public int DefendsLostWeekly;
	public int GlobalRankHighest;
	public int PvPRank;
	public int WinStreakLongest;
	public long EndTime;
	public PvPWeeklyReward[] WeeklyRewards;
	public InvasionData MostInvadedKingdom;
	public InvasionData MostUsedTroop;
}

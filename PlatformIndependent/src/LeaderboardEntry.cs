/// <summary>
/// One leaderboard row's data; GetRank substitutes DEFAULT_LEADERBOARD_RANK, 1000001, when Rank is
/// null.
/// </summary>
public class LeaderboardEntry {
  public string Name;
  public string UserId;
  public int Level;
  public int? Rank;
  public int Score;
  public PvPStats Stats;
  public string GuildName;

  public static int DEFAULT_LEADERBOARD_RANK = 1000001;

  public int GetRank => Rank ?? DEFAULT_LEADERBOARD_RANK;
}

/// <summary>
/// Holds the points value for one kingdom power rank.
/// </summary>
public class KingdomPowerRankData
{
	public int Points;
}

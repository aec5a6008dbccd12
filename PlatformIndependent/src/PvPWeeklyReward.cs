/// <summary>
/// Holds one weekly PvP reward tier's text, rank, count, currencies and order array.
/// </summary>
public class PvPWeeklyReward
{
	public int Count;
	public string Text;
	public int Rank;
	public int Souls;
	public int Gold;
	public int Glory;
	public int Keys;
	public int[] Order;
}

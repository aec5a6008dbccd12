/// <summary>
/// Pairs a color code with a stat string.
/// </summary>
public class KingdomLevelData
{
	public int Color;
	public string Stat;
}

/// <summary>
/// Pairs an id with an invasion count.
/// </summary>
public class InvasionData
{
	public int Id;
	public int Invasions;
}

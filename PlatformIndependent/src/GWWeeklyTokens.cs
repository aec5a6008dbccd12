/// <summary>
/// Pairs a weekly token type code with an amount.
/// </summary>
public class GWWeeklyTokens
{
	public int Type;
	public int Amount;
}

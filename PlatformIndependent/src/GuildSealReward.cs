/// <summary>
/// Pairs a guild seal reward type string with an amount.
/// </summary>
public class GuildSealReward
{
	public string Type;
	public int Amount;
}

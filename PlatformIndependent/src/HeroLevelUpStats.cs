/// <summary>
/// Pairs a hero level with a stat string.
/// </summary>
public class HeroLevelUpStats
{
	public int Level;
	public string Stat;
}

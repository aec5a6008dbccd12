/// <summary>
/// Holds kingdom power points and rank thresholds, split across levels, traits and troops.
/// </summary>
public class KingdomPower
{
	public int CurrentRankRequiredPoints;
	public int Levels;
	public int LevelsPoints;
	public int NextRank;
	public int NextRankRequiredPoints;
	public int Points;
	public int Traits;
	public int TraitsPoints;
	public int Troops;
	public int TroopsPoints;
}

/// <summary>
/// Holds float factors for gold, monsters, souls and XP, plus a required hero level.
/// </summary>
public class Difficulty
{
	public float Gold;
	public float Monster;
	public float Souls;
	public float XP;
	public int HeroLevelRequired;
}

/// <summary>
/// Holds a bonus's stat amounts and masteries. The array constructor reads attack, health, armor
/// and spell power in that order and ignores arrays shorter than four.
/// </summary>
public class TeamBonusData
{
	public string Name;
	public int Armor;
	public int Attack;
	public int Health;
	public int SpellPower;

	public int[] Masteries;

	public TeamBonusData() { }
	
	public TeamBonusData(int[] skillBonuses)
	{
		if (skillBonuses == null || skillBonuses.Length < 4) return;
		
		Attack = skillBonuses[0];
		Health = skillBonuses[1];
		Armor = skillBonuses[2];
		SpellPower = skillBonuses[3];
	}
}

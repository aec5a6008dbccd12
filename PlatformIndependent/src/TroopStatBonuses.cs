/// <summary>
/// Holds flat troop stat bonuses; subtraction returns a new instance with each stat subtracted,
/// e.g. attack 5 minus 2 gives 3.
/// </summary>
public class TroopStatBonuses
{
	public int Attack;
	public int Armor;
	public int SpellPower;
	public int Health;

	static public TroopStatBonuses operator -(TroopStatBonuses a, TroopStatBonuses b)
	{
		TroopStatBonuses tsb = new TroopStatBonuses();
		tsb.Armor = a.Armor - b.Armor;
		tsb.Attack = a.Attack - b.Attack;
		tsb.Health = a.Health - b.Health;
		tsb.SpellPower = a.SpellPower - b.SpellPower;
		return tsb;
	}
}

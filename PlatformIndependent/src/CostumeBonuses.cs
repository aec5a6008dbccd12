/// <summary>
/// Holds an id with flat gold, souls and XP bonus amounts.
/// </summary>
public class CostumeBonuses
{
	public int Id;
	public int BonusGold;
	public int BonusSouls;
	public int BonusXP;
}

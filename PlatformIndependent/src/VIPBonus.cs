/// <summary>
/// Holds flat gold, souls and XP bonus amounts.
/// </summary>
public class VIPBonus
{
	public int BonusGold;
	public int BonusSouls;
	public int BonusXP;
}

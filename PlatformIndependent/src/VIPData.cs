/// <summary>
/// Holds a VIP level, a points range and benefit values. GetVipBonusesCount counts every public
/// field by reflection, the constant included, so adding a public field changes the count.
/// </summary>
public class VIPData
{
	public int Level;
	public int Points;
	public int MinPoints;
	public int MaxPoints;
	public const int VIP_BENEFITS_VARIABLES_START_INDEX = 5;
	public int XPBonus;
	public int SoulBonus;
	public int GoldBonus;
	public int LoginBonus;
	public int DailyGloryKeys;
	public int ShopGemBonus;
	public bool VIPChests;
	public int TroopStartLevel;
	public int ScoutCost;
	public int DailyGemKeys;
	public int DailyGlory;

	public static int GetVipBonusesCount()
	{
		return typeof(VIPData).GetFields().Length;
	}
}

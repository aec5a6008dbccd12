/*
 * Computes a kingdom's tribute chance from its base Tribute, a multiplier chosen by power rank and
 * an optional guild bonus.
 */
using UnityEngine;

public class KingdomLevelEffect
{
	public int Mastery;
	public int Stat;
	public int Tribute;

	public int GetTributeChanceForPowerRank(int powerRank, bool includeUserGuildBonus = true)
	{
		int tributeChance = Tribute;
		float[] kptci = GWGameState.Inst.EconomyModel.KingdomPowerTributeChanceIncrease;
		int[] kptcil = GWGameState.Inst.EconomyModel.KingdomPowerTributeChanceIncreaseLevel;

		// The highest threshold the rank reaches sets the rounded multiplier, e.g. Tribute 10 ×
		// 1.5 gives 15; below every threshold the chance is unchanged.
		for (int i = kptcil.Length - 1; i >= 0; i--)
		{
			if (powerRank >= kptcil[i])
			{
				tributeChance = Mathf.RoundToInt(tributeChance * kptci[i]);
				break;
			}
		}

		if (includeUserGuildBonus)
		{
			tributeChance += (GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.IsInGuild && GWGameState.Inst.GuildData != null) ?
				GWGameState.Inst.GuildData.GetGuildTributeChanceBonus() : 0;
		}
		return tributeChance;
	}
}

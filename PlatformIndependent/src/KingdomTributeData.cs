/*
 * Holds base glory, gold and souls tribute amounts and scales each one by a multiplier chosen by
 * power rank.
 */
using UnityEngine;

public class KingdomTributeData
{
	public int Glory;
	public int Gold;
	public int Souls;

	private const int POWER_RANK_TRIPLE_TRIBUTE_BONUS = 8;
	private const int POWER_RANK_DOUBLE_TRIBUTE_BONUS = 2;

	public float GetKingdomPowerRewardMultiplier(int powerRank)
	{
		float[] kptri = GWGameState.Inst.EconomyModel.KingdomPowerTributeRewardIncrease;
		int[] kptril = GWGameState.Inst.EconomyModel.KingdomPowerTributeRewardIncreaseLevel;

		// Uses the multiplier of the highest threshold the rank reaches, checking from the end;
		// below every threshold it returns 1.
		for (int i = kptril.Length - 1; i >= 0; i--)
		{
			if (powerRank >= kptril[i])
			{
				return kptri[i];
			}
		}
		return 1.0f;
	}

	/// <summary>
	/// Rounds to the nearest integer, e.g. Glory 7 × 1.2 = 8.4 gives 8.
	/// </summary>
	public int GetTotalGloryForPowerRank(int powerRank)
	{
		return Mathf.RoundToInt(Glory * GetKingdomPowerRewardMultiplier(powerRank));
	}

	public int GetTotalGoldForPowerRank(int powerRank)
	{
		return Mathf.RoundToInt(Gold * GetKingdomPowerRewardMultiplier(powerRank));
	}

	public int GetTotalSoulsForPowerRank(int powerRank)
	{
		return Mathf.RoundToInt(Souls * GetKingdomPowerRewardMultiplier(powerRank));
	}
}

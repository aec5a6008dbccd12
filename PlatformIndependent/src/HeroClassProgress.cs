/*
 * Holds a hero class's level, champion progress and traits, with static helpers that read the
 * champion milestone levels from the economy model.
 */
using UnityEngine;

public class HeroClassProgress
{
	public int Level;
	public int ChampionLevel;
	public int ChampionXP;
	public int ChampionXPTargetNext;
	public int ChampionXPTargetPrev;
	public int Spell;
	public int TraitsOwned;
	public int Wins;
	public int[] ChampionTraits;

	/// <summary>
	/// Checks from the last milestone down and returns the matching index plus one, e.g. milestones
	/// {5, 10, 20} and level 12 give 2.
	/// </summary>
	public static int GetNumTraitsForChampionLevel(int nChampionLevel)
	{
		int[] milestoneLevels = GWGameState.Inst.EconomyModel.ChampionMilestoneLevels;
		
		if (milestoneLevels != null)
		{
			for (int i = milestoneLevels.Length - 1; i >= 0; i--)
			{
				if (nChampionLevel >= milestoneLevels[i])
				{
					return i + 1;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 for a missing array or an index past the end.
	/// </summary>
	public static int GetChampionMilestoneLevelForIndex(int index)
	{
		int[] milestoneLevels = GWGameState.Inst.EconomyModel.ChampionMilestoneLevels;
		
		if (milestoneLevels != null)
		{
			if (index < milestoneLevels.Length)
			{
				return milestoneLevels[index];
			}
		}
		return 0;
	}
}

/*
 * Holds a challenge button's unlock level and reads it from the player's saved kingdom progress,
 * where each battle slot stores a number that maps onto the enum. A missing kingdom or an
 * out-of-range index gives Locked.
 */
using UnityEngine;

[SerializeField]
public class ChallengeButtonInfo : ChoiceButtonInfo
{
	public enum ChallengeUnlockLevel
	{
		Locked,
		LastChallenge = Locked,
		Normal,
		Elite,
		Heroic,
		Legendary,
		Epic,
		Mastered,
		Starred3 = Mastered
	}

	public ChallengeButtonInfo.ChallengeUnlockLevel UnlockLevel;

	public static ChallengeButtonInfo.ChallengeUnlockLevel GetUnlockLevelFromKingdomBattle(int kingdomId, int battleIndex)
	{
		ChallengeButtonInfo.ChallengeUnlockLevel result = ChallengeButtonInfo.ChallengeUnlockLevel.Locked;
		GWProgress kingdomProgressData = GWGameState.Inst.UserData.GetKingdomProgressData(kingdomId);
		if (kingdomProgressData == null)
		{
			return result;
		}
		if (battleIndex < kingdomProgressData.Battles.Length && battleIndex >= 0)
		{
			// A null slot reads as 0, which is Locked; stored values above 6 are capped at
			// Mastered.
			result = (ChallengeButtonInfo.ChallengeUnlockLevel)kingdomProgressData.Battles[battleIndex].GetValueOrDefault(0);
			if (result > ChallengeButtonInfo.ChallengeUnlockLevel.Mastered)
			{
				result = ChallengeButtonInfo.ChallengeUnlockLevel.Mastered;
			}
		}
		return result;
	}
}

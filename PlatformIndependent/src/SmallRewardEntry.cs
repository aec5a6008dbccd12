/*
 * Shows one small reward: SetDisplayedReward sets RewardIcon's sprite name and writes a localized
 * "+amount" caption to Description.
 */
using UnityEngine;


public class SmallRewardEntry : MonoBehaviour 
{
	public UISprite RewardIcon;

	public UILabel Description;

	void SetDescription(int count, string locID)
	{
		string desc = LocalizationMgr.Inst.GetEntry(locID);

		// Caption reads "+count text", e.g. 3 with "Gems" gives "+3 Gems".
		Description.TextId("+" + count + " " + desc);
	}

	void SetRewardIcon(string spriteName)
	{
		RewardIcon.spriteName = spriteName;
	}

	/// <summary>
	/// RewardIcon and Description must both be assigned before this is called.
	/// </summary>
	public void SetDisplayedReward (SmallReward newReward) 
	{
		SetRewardIcon(newReward.IconSpriteName);

		SetDescription(newReward.Amount, newReward.LocID);
	} 
}

/*
 * Shows one leaderboard reward as an icon and a localised amount.
 */
using UnityEngine;

public class LiveEventsLeaderboardRewardEntry : MonoBehaviour
{
    public GWIconTextureHelperComponent RewardIcon;
    public UILabel Amount;
    
	public void Init(RewardType type, int rewardId, int rewardAmount)
    {
        // The type and id are set before UpdateDisplay so the icon draws the new reward.
        RewardIcon.IconTypeEnum.Value = type;
        RewardIcon.ID = rewardId;
        RewardIcon.UpdateDisplay();
        Amount.text = HelperFunctions.LocalizeInt(rewardAmount);
    }
}

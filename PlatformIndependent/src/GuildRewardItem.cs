/*
 * Shows one guild reward. Init maps a reward name to an icon type, plus an icon ID for keys, sets
 * the amount as x followed by the localized number, and redraws the icon.
 */
using UnityEngine;

public class GuildRewardItem : MonoBehaviour {

	public GWIconTextureHelperComponent RewardIcon;
	public UILabel RewardAmount;
	
	public void Init(string reward, int rewardAmount)
	{
		switch (reward)
		{
			case "Gems":
				RewardIcon.IconTypeEnum.Value = RewardType.Gems;
				break;
			case "Maps":
				RewardIcon.IconTypeEnum.Value = RewardType.TreasureMaps;
				break;
			case "Glory":
				RewardIcon.IconTypeEnum.Value = RewardType.Glory;
				break;
			case "Souls":
				RewardIcon.IconTypeEnum.Value = RewardType.Souls;
				break;
			// The four key kinds share one icon type and differ only by icon ID, from 0 to 3.
			case "GoldKeys":
				RewardIcon.IconTypeEnum.Value = RewardType.Keys;
				RewardIcon.ID = 0;
				break;
			case "GloryKeys":
				RewardIcon.IconTypeEnum.Value = RewardType.Keys;
				RewardIcon.ID = 1;
				break;
			case "GemKeys":
				RewardIcon.IconTypeEnum.Value = RewardType.Keys;
				RewardIcon.ID = 2;
				break;
			case "EventKeys":
				RewardIcon.IconTypeEnum.Value = RewardType.Keys;
				RewardIcon.ID = 3;
				break;
			case "Diamonds":
				RewardIcon.IconTypeEnum.Value = RewardType.JewelDiamond;
				break;
			case "Shards":
				RewardIcon.IconTypeEnum.Value = RewardType.JewelShard;
				break;
			// Any name not listed above shows the XP icon.
			default:
				RewardIcon.IconTypeEnum.Value = RewardType.XP;
				break;
		}

		RewardAmount.text = string.Format("x{0}", HelperFunctions.LocalizeInt(rewardAmount));
		RewardIcon.UpdateDisplay();
	}
}

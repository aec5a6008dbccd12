/*
 * Fills one guild seal task row: the reward shown as "x{n}", the title from a localisation id, and
 * an optional background. Init sets everything; UpdateTaskCompleteCount can refresh the count
 * alone, showing the count and icon only when it is above zero.
 */
using UnityEngine;

public class GuildSealTaskDisplay : MonoBehaviour
{
	public UILabel Reward;
	public UILabel Title;
	public UILabel TimesCompleted;
	public UISprite CompleteIcon;
	public UISprite BackgroundSprite;

	public void Init(int rewardSealCount, string title, int completeCount, bool backgroundSpriteEnabled)
	{
		Reward.text = string.Format("x{0}", rewardSealCount);
		Title.TextId(title);
		BackgroundSprite.enabled = backgroundSpriteEnabled;
		UpdateTaskCompleteCount(completeCount);
	}

	public void UpdateTaskCompleteCount(int completeCount)
	{
		// The title is given the ready colour whatever the count.
		Title.color = GuildMenuTabSeals.TaskReadyColor;

		if (completeCount > 0)
		{
			CompleteIcon.enabled = true;
			TimesCompleted.enabled = true;
			TimesCompleted.text = string.Format("x{0}", completeCount);
		}
		else
		{
			TimesCompleted.enabled = false;
			CompleteIcon.enabled = false;
		}
	}
}

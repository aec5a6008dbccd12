/*
 * Fills a challenge choice button from its info. The disabled text gets the description for any
 * info. For a challenge info, Locked hides the stars and the description, and any other level
 * lights a number of stars set by the level.
 */
using UnityEngine;

public class ChallengesChoiceButton : BaseChoiceButton
{
	public GameObject DifficultyStarsHolder;

	public UISprite[] DifficultyStars;

	public UILabel DisabledDescription;

	protected override void InitOverwrittenFunctionality(ChoiceButtonInfo choiceButtonInfo)
	{
		base.InitOverwrittenFunctionality(choiceButtonInfo);
		this.DisabledDescription.TextId(choiceButtonInfo.Description);
		ChallengeButtonInfo challengeButtonInfo = choiceButtonInfo as ChallengeButtonInfo;
		if (challengeButtonInfo == null)
		{
			return;
		}
		bool isLocked = challengeButtonInfo.UnlockLevel == ChallengeButtonInfo.ChallengeUnlockLevel.Locked;
		this.DifficultyStarsHolder.gameObject.SetActive(!isLocked);
		this.Description.gameObject.SetActive(!isLocked);
		if (!isLocked)
		{
			// One star per level above Normal: Elite (2) lights 1 star and Mastered (6) lights 5.
			// The remaining stars show as half-transparent white.
			int litStars = (int)(challengeButtonInfo.UnlockLevel - 1);
			Color color = new Color(1f, 1f, 1f, 0.5f);
			for (int i = 0; i < this.DifficultyStars.Length; i++)
			{
				this.DifficultyStars[i].color = ((i >= litStars) ? color : HelperFunctions.COLOR_VICTORY);
			}
		}
	}
}

/*
 * Animates a row of completion gems for quest objectives. Init uses the template small gem plus
 * one clone per extra objective, and moves every gem under a sizer transform. AnimateGroup then
 * tints and punch-scales the large gem, followed by each small gem up to the completed count,
 * waiting the delay between steps. The running coroutine is stored so IsAnimationPlaying and
 * StopAnimation can query or cancel it. A negative completed count skips the animation entirely.
 */
using UnityEngine;

public class QuestProgressGemGroup : MonoBehaviour
{
	public static readonly Color32[] GemCompleteColour = { new Color32(0, 255, 23, 255), new Color32(16, 178, 255, 255), new Color32(153, 153, 153, 255) };

	public UISprite LargeGem;

	public UISprite SmallGemSprite;
	private UISprite[] SmallGems;

	private int TotalObjectivesComplete;

	private Coroutine animateCoroutine;

	public void Init(Transform sizerTransform, int numObjectives, int objectivesComplete)
	{
		TotalObjectivesComplete = objectivesComplete;
		
		if(numObjectives <= 0)
		{
			SmallGemSprite.gameObject.SetActive(false);
			SmallGems = new UISprite[0];
		}
		else
		{
			SmallGems = new UISprite[numObjectives];
			// The template sprite itself is gem 0, so N objectives produce N-1 clones.
			SmallGems[0] = SmallGemSprite;

			for(int i = 1; i < numObjectives; ++i)
			{
				SmallGems[i] = gameObject.InstantiateChild(SmallGemSprite, SmallGemSprite.name + "_" + i);
			}
		}

		LargeGem.transform.SetParent(sizerTransform);

		for (int i = 0; i < SmallGems.Length; i++)
		{
			SmallGems[i].transform.SetParent(sizerTransform);
		}
	}

	public void StopAnimation()
	{
		if(animateCoroutine != null)
		{
			StopCoroutine(animateCoroutine);
			animateCoroutine = null;
		}
	}

	public Coroutine AnimateGroup(float duration, float delay)
	{		
		Coroutine routine = StartCoroutine(AnimateGroupCoroutine(duration, delay));
		// With a negative count the coroutine exits at once, so it is not recorded as playing.
		animateCoroutine = TotalObjectivesComplete < 0 ? null : routine;

		return routine;
	}

	private System.Collections.IEnumerator AnimateGroupCoroutine(float duration, float delay)
	{
		if (TotalObjectivesComplete < 0)
		{
			yield break;
		}

		WaitForSeconds gemDurationYield = new WaitForSeconds(delay);

		// Huge Gem
		SoundManager.Inst.PlayByPath("Sounds/FX/Ting");
		iTween.ColorTo(LargeGem.gameObject, GemCompleteColour[0], duration);
		iTween.PunchScale(LargeGem.gameObject, new Vector3(0.35f, 0.35f, 0.35f), duration * 10);

		yield return gemDurationYield;

		SoundManager.Inst.PlayByPath("Sounds/FX/Ting");

		for (int i = 0; i < SmallGems.Length; i++)
		{
			// With 2 complete, gems 0 and 1 take the complete colour, gem 2 takes the
			// current-status colour, and the loop stops before gem 3.
			if (i > TotalObjectivesComplete)
			{
				break;
			}

			Color32 currentColor = i < TotalObjectivesComplete ? GemCompleteColour[0] : GemCompleteColour[(int)QuestObjectiveEntry.ObjectiveStatuses.Current];

			iTween.ColorTo(SmallGems[i].gameObject, currentColor, duration);
			iTween.PunchScale(SmallGems[i].gameObject, new Vector3(0.5f, 0.5f, 0.5f), duration * 10);

			yield return gemDurationYield;
		}

		animateCoroutine = null;
	}

	public bool IsAnimationPlaying()
	{
		return animateCoroutine != null;
	}

	public void ResetGems()
	{
		if(LargeGem != null)
		{
			LargeGem.color = Color.white;
		}
		
		if(SmallGems != null)
		{
			for (int i = 0; i < SmallGems.Length; i++)
			{
			SmallGems[i].color = Color.white;
			}
		}
	}

	public void UpdateGemsComplete(int gemsComplete)
	{
		TotalObjectivesComplete = gemsComplete;
	}
}

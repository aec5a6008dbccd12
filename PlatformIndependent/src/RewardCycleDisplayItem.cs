using System.Collections;
using UnityEngine;

/// <summary>
/// A reward display that, given several rewards, shows them in turn: each stays for a second and
/// the icon and title fade between them, for as long as the item is enabled.
/// </summary>
public class RewardCycleDisplayItem : RewardDisplayItem
{
	private const float CYCLE_INTERVAL_SECS = 1.0f;
	private const float CYCLE_FADE_SECS = 0.15f;

	private GWShopBundle[] CycleRewards;
	private int CycleIndex;
	private bool isCycling;

	public override Coroutine Init(SimpleReward resource)
	{
		CycleRewards = null;
		return base.Init(resource);
	}

	public override Coroutine Init(GWShopBundle reward)
	{
		CycleRewards = null;
		return base.Init(reward);
	}

	/// <summary>
	/// Shows the first reward and cycles through the rest once it has loaded. A null or empty
	/// array hides the item.
	/// </summary>
	public virtual Coroutine Init(GWShopBundle[] rewards)
	{
		if (rewards == null || rewards.Length == 0)
		{
			CycleRewards = null;
			gameObject.SetActive(false);
			return null;
		}

		CycleIndex = 0;
		CycleRewards = rewards;
		return base.Init(rewards[0]);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// InitCoroutine calls OnEnable once loaded, which starts cycling if Unity's own call came
		// too early.
		if (HasLoaded && gameObject.activeInHierarchy && !isCycling && CycleRewards != null && CycleRewards.Length > 1)
		{
			StartCoroutine(CycleRewardItems());
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Unity stops this object's coroutines when it is disabled.
		isCycling = false;
	}

	private IEnumerator CycleRewardItems()
	{
		isCycling = true;
		WaitForSeconds intervalYield = new WaitForSeconds(CYCLE_INTERVAL_SECS);

		while (CycleRewards != null && CycleRewards.Length > 1)
		{
			yield return intervalYield;

			// A later Init with a single reward ends the cycle.
			GWShopBundle[] rewards = CycleRewards;
			if (rewards == null || rewards.Length <= 1)
			{
				break;
			}

			yield return FadeDisplay(0f);
			CycleIndex = (CycleIndex + 1) % rewards.Length;
			Reward = new RewardTypeHolder(rewards[CycleIndex]);
			yield return SetDisplayValues(Reward);
			yield return FadeDisplay(1f);
		}

		isCycling = false;
	}

	private Coroutine FadeDisplay(float alpha)
	{
		if (Title != null)
		{
			HelperFunctions.FadeWidget(Title, Title.alpha, alpha, CYCLE_FADE_SECS);
		}
		return HelperFunctions.FadeWidget(IconTexture, IconTexture.alpha, alpha, CYCLE_FADE_SECS);
	}
}

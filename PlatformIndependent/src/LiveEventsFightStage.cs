/*
 * Base fight stage button: derives a one-based stage number, shows the lock and check-mark objects
 * from the reward state, and disables the button for complete or locked stages.
 */
using System;
using UnityEngine;

public class LiveEventsFightStage : GWButton
{
	public GameObject DisabledPrefab;			// Used to display lock icon
	public GameObject Completed;			// Used to display check mark
	public UITexture background;
	protected Action onClickCallback;
	protected int stageNumber;

	public virtual void Init(LiveEventsData eventData, LiveEventsReward eventReward, Action callback)
	{
		if (eventReward == null || eventData == null)
			return;

		stageNumber = eventReward.Index + 1;

		UpdateProgress(eventData, eventReward);

		onClickCallback = callback;

		// EventDelegate.Set replaces any earlier click handlers, and the wrapper reads
		// onClickCallback at click time.
		EventDelegate.Set(OnClick, delegate()
		{
			if(onClickCallback != null)
				onClickCallback();
		});
	}

	public virtual void UpdateProgress(LiveEventsData eventData, LiveEventsReward eventReward)
	{
		bool completed = eventReward.State == LiveEventsReward.RewardState.Complete;
		bool locked = eventReward.State == LiveEventsReward.RewardState.Locked;
	
		if(DisabledPrefab != null)
			DisabledPrefab.SetActive(locked);
		
		if(Completed != null)
			Completed.SetActive(completed);

		// Any other state, such as Active, leaves the button enabled.
		Disabled = completed || locked;
	}
}

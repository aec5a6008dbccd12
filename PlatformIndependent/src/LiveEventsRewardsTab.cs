/*
 * Lists an event's reward stages in a scrolling list with a Collect button below it. Init builds
 * one display per stage, each linked down to Collect. RefreshData then picks the stage to focus,
 * enables Collect only when a stage is Ready and calls OnEnable, which scrolls to focusIndex over
 * several frames. Collect runs a loader behind a loading screen and, on success, sends an
 * analytics transaction for each stage that was Ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Port;

public class LiveEventsRewardsTab : LiveEventsMenuTab
{
	public LiveEventsRewardsDisplay RewardDisplayPrefab;
	public GWButtonScrollingList ScrollList;
	public GWSizer ItemHolder;
	public GWButton CollectButton;

	/// <summary>
	/// Holds one display per reward stage, created once in Init. RefreshData pairs display i with
	/// RewardStageArray[i].
	/// </summary>
	protected LiveEventsRewardsDisplay[] RewardDisplayArray;
	/// <summary>
	/// Gives the list index that ForceFocusOnIndexAsync scrolls to. RefreshData sets it to one
	/// before the chosen stage, with a minimum of 0.
	/// </summary>
	protected int focusIndex = 0;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		// With no stages, no displays are created, and RefreshData then returns early because
		// RewardDisplayArray is null.
		if (liveEventsData == null || liveEventsData.RewardStageArray == null)
		{
			return;
		}

		LiveEventsReward[] rewardArray = liveEventsData.RewardStageArray;
		UIDragScrollView dragScrollView = ScrollList.GetComponent<UIDragScrollView>();
		RewardDisplayArray = new LiveEventsRewardsDisplay[rewardArray.Length];
		for (int i = 0; i < rewardArray.Length; i++)
		{
			string childName = null;
			LiveEventsRewardsDisplay rewardDisplay = ItemHolder.gameObject.InstantiateChild<LiveEventsRewardsDisplay>(RewardDisplayPrefab, childName);
			ScrollList.AddNewEntry(rewardDisplay, true, true, true);
			// The first Init sets up the display as a menu element; the second fills it with the
			// reward and its current progress.
			rewardDisplay.Init(Menu);
			rewardDisplay.Init(rewardArray[i], liveEventsData.GetProgress(rewardArray[i].Type), liveEventsData.Type);
			rewardDisplay.SetUIDragScrollView(dragScrollView);
			RewardDisplayArray[i] = rewardDisplay;
			// Pressing down from any reward goes to Collect. OnControllerEvent later points
			// Collect's up link back at the reward the player came from.
			rewardDisplay.LinkDown = CollectButton;
		}
		RefreshData();
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	protected void OnEnable()
	{
		// RefreshData also calls this directly. When the object is inactive, nothing is scheduled.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		// The scroll is deferred to the end of the frame and then repeated for 5 frames, so it
		// lands after the list's layout has updated.
		HelperFunctions.DoActionAtEndOfFrame(delegate {
			StartCoroutine(ForceFocusOnIndexAsync(focusIndex, 5));
		});
	}

	public void CollectButtonPressed()
	{
		ClaimRewards();
	}

	private Coroutine ClaimRewards()
	{
		// The coroutine runs on GWGameState.Inst and not on this tab, so disabling the tab does
		// not stop it.
		return GWGameState.Inst.StartCoroutine(ClaimRewardsCoroutine());
	}

	private IEnumerator ClaimRewardsCoroutine()
	{
		// The list is copied before the load. The loop after a successful load checks State on
		// these entries.
		List<LiveEventsReward> previousRewardsState = new List<LiveEventsReward>(liveEventsData.RewardStageArray);
		GWLiveEventCollectRewardsLoader collectEventRewardsLoader = GWLiveEventCollectRewardsLoader.Inst;
		collectEventRewardsLoader.EventType = liveEventsData.Type;
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(collectEventRewardsLoader.Load());
		// If the loader fails, no analytics are sent.
		if (!collectEventRewardsLoader.GetFailed())
		{
			// Converts milliseconds to whole seconds; for example, 90,700 ms gives 91.
			float timeRemaining = Mathf.RoundToInt(liveEventsData.EventTimeRemainingMilliseconds / 1000f);
			long eventDuration = liveEventsData.EventDurationSeconds;
			foreach(LiveEventsReward reward in previousRewardsState)
			{
				if (reward.State != LiveEventsReward.RewardState.Ready)
				{
					continue;
				}

				GenericObject products = new GenericObject();
				GoWUtilities.GetAllProductsFromSimpleReward(reward.RewardArray, products);
				string eventType = liveEventsData.Type.ToString();
				// The transaction name is the event type and the stage's ReferenceName joined by
				// an underscore.
				string transactionName = string.Format("{0}_{1}", eventType, reward.ReferenceName);
				string transactionType = "EVENT_LADDER";
				GenericObject additionalData = new GenericObject();
				additionalData.Set("guildPoints", liveEventsData.GetProgress(LiveEventsData.ScoreType.GuildTotalScore));
				additionalData.Set("timeRemaining", timeRemaining);
				additionalData.Set("eventDuration", eventDuration);
				GoWUtilities.SendTransactionEvent(null, products, eventType, transactionType, transactionName, additionalData, null);

				// For users at level 15 or above, each Ready stage sets the same callout value.
				if (GWGameState.Inst.UserData.Level >= 15)
				{
					GWGameState.Inst.CalloutTypeToShow = "AlertOptIn";
				}
				
			}
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Remembers the reward the cursor is leaving, so pressing up from Collect returns to it.
		if (controllerEvent.Button == GameController.Buttons.DPadDown && Menu != null && Menu.SelectedElement != null && Menu.SelectedElement.LinkDown == CollectButton)
		{
			CollectButton.LinkUp = Menu.SelectedElement;
		}

		if (RewardDisplayArray != null)
		{
			for (int i = 0; i < RewardDisplayArray.Length; i++)
			{
				// Only a selected display gets the event. If it handles the event, processing
				// stops here.
				if (RewardDisplayArray[i].Selected && RewardDisplayArray[i].OnControllerEvent(controllerEvent))
				{
					return true;
				}
			}
		}

		if (controllerEvent.IsDPadButton)
		{
			// Help icons are refreshed at the end of the frame, after the D-pad move has changed
			// the selection.
			HelperFunctions.DoActionAtEndOfFrame(ShowHelpControllerIcons);
		}
		return base.OnControllerEvent(controllerEvent);
	}

	protected void ShowHelpControllerIcons()
	{
		if (RewardDisplayArray == null)
		{
			return;
		}
		for (int i = 0; i < RewardDisplayArray.Length; i++)
		{
			RewardDisplayArray[i].ShowHelpControllerIcons(true);
		}
	}

	public override void RefreshData()
	{
		base.RefreshData();
		if (RewardDisplayArray == null || liveEventsData == null || liveEventsData.RewardStageArray == null || liveEventsData.RewardStageArray.Length <= 0)
		{
			return;
		}
		LiveEventsReward[] rewardArray = liveEventsData.RewardStageArray;

		LiveEventsReward reward = null;
		// Ready stages set focus and hasReadyReward. Active stages count only before any Ready
		// stage. Because && binds tighter than ||, Complete stages always count. For example,
		// states Complete, Complete, Ready, Active give focusIndex 1 and link Collect up to
		// display 2.
		focusIndex = 0;
		bool hasReadyReward = false;

		for (int i = 0; i < RewardDisplayArray.Length; i++)
		{
			reward = null;
			int progress;
			// Displays past the end of the stage array get a null reward and progress 0.
			if (i < rewardArray.Length)
			{
				reward = rewardArray[i];
				if (reward != null)
				{
					progress = liveEventsData.GetProgress(reward.Type);
				}
				else
				{
					progress = 0;
				}

				LiveEventsReward.RewardState state = reward.State;
				if (state == LiveEventsReward.RewardState.Ready)
				{
					hasReadyReward = true;
					focusIndex = ((i != 0) ? i - 1 : 0);
					this.CollectButton.LinkUp = RewardDisplayArray[i];
				}
				else if (!hasReadyReward && state == LiveEventsReward.RewardState.Active || state == LiveEventsReward.RewardState.Complete)
				{
					focusIndex = ((i != 0) ? i - 1 : 0);
					this.CollectButton.LinkUp = RewardDisplayArray[i];
				}
			}
			else
			{
				reward = null;
				progress = 0;
			}
			RewardDisplayArray[i].RefreshData(reward, progress);
		}

		// Collect is enabled only when at least one stage is Ready.
		CollectButton.Disabled = !hasReadyReward;

		ItemHolder.ForceRefresh();
		// Calling OnEnable again scrolls the list to the new focusIndex.
		OnEnable();
	}

	private IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5)
	{
		WaitForEndOfFrame waitForEndOfFrame = HelperFunctions.waitForEndOfFrame;
		for (int i = 0; i < frameRepeats; i++)
		{
			// The list scrolls only while its content can move. The check repeats for frameRepeats
			// frames so that late layout changes are covered.
			if (ScrollList.ScrollView.shouldMove)
			{
				ScrollList.ShowEntry(focusIndex);
			}
			yield return waitForEndOfFrame;
		}
	}
}

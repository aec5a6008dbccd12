/*
 * Drives one event entry in a community menu: after the base item loads, it reads the event's
 * data, sets the button, description and help labels, and builds a reward display that depends on
 * the event type. Progress events get up to six reward slots in a grid. When there are more
 * rewards than slots, a timed coroutine pages through them. Bonus events get a single bonus icon.
 * Entering the item starts a loop that alternates the help text with the expiry label, controller
 * input is offered to the reward slots before the base item, and the main button either claims
 * rewards, opens explore or PvP, or closes the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventItemElement : BaseCommunityItemElement
{
	/// <summary>
	/// Cap on reward slots built for a progress event; the grid layout and the six controller icons
	/// both assume at most this many.
	/// </summary>
	public const int MAX_PROGRESS_ITEMS = 6;

	public GameObject TroopBonusPrefab;

	public ProgressEventResource ProgressEventPrefab;

	public NewsEventsBonusDisplay TeamBonusEventPrefab;

	public GameObject RewardHolder;

	public UISprite RewardPointsFrame;

	public UILabel RewardPointsAmount;

	public UILabel EventHelpText;

	public Vector2 ProgressEventOffset;

	/// <summary>
	/// Controller icons handed out in order to troop or weapon rewards on the current page; with at
	/// most six slots per page the index never runs past this array.
	/// </summary>
	public readonly ControllerIconMapper.Icons[] AvailableIcons = new ControllerIconMapper.Icons[]
	{
		ControllerIconMapper.Icons.North,
		ControllerIconMapper.Icons.RightTrigger,
		ControllerIconMapper.Icons.LeftTrigger,
		ControllerIconMapper.Icons.RightBumper,
		ControllerIconMapper.Icons.LeftBumper,
		ControllerIconMapper.Icons.RightStick
	};

	/// <summary>
	/// Column multipliers for ProgressEventOffset.x, picked by slot index modulo 3, giving left,
	/// centre and right columns.
	/// </summary>
	private readonly int[] progressEventOffsetXArray = new int[]
	{
		-1,
		0,
		1
	};

	protected EventData.Type eventType;

	private EventData thisEventData;

	public bool CanCollectRewards { get; set; }

	/// <summary>
	/// Handle of the reward paging coroutine, kept so StopProgressRewardsCoroutine can cancel it
	/// before a restart or a claim.
	/// </summary>
	public Coroutine cycleProgressRewardsCoroutine;

	/// <summary>
	/// Reward slot instances, created on first display and then reused and re-initialised on every
	/// later display and page.
	/// </summary>
	private ProgressEventResource[] displayResource;

	/// <summary>
	/// Handle of the help/expiry alternation loop, so re-entering the item stops the old loop
	/// before starting a new one.
	/// </summary>
	private Coroutine EventTipHelpCoroutine;

	protected override IEnumerator InitBaseCoroutine(BaseCommunityData baseData, bool loadComplete = true)
	{
		// Both flags are cleared first so the item reports not loaded and not collectable until
		// the event-specific setup below finishes.
		HasLoaded = false;
		CanCollectRewards = false;
		// The base init runs with loadComplete false, since HasLoaded was just cleared.
		yield return base.StartCoroutine(base.InitBaseCoroutine(baseData, HasLoaded));
		thisEventData = (baseData as EventData);
		// Data that is not an EventData leaves HasLoaded false and skips all event setup.
		if (thisEventData != null)
		{
			eventType = thisEventData.GetEventType;
			base.StartCoroutine(UpdateTimeRemainingFull(thisEventData.EndDateTime, "[EVENT_ENDS_IN]", "[EVENT_HAS_ENDED]"));
			RewardPointsFrame.gameObject.SetActive(false);
			string buttonText = thisEventData.ButtonTextLocalised;
			// Team bonus events with no localised button text fall back to a battle label when
			// their battle type names explore or pvp; other cases keep the empty text.
			if (string.IsNullOrEmpty(buttonText) && eventType == EventData.Type.TeamBonusEvent)
			{
				if (thisEventData.BattleType.Contains("explore") || thisEventData.BattleType.Contains("pvp"))
				{
					buttonText = "[TO_BATTLE]";
				}
			}
			SetButtonLabel(buttonText);
			SetEventDescriptionText();
			SetEventHelpText();
			switch (thisEventData.GetEventType)
			{
			case EventData.Type.ProgressEvent:
				InitProgressEvent();
				break;
			case EventData.Type.TroopTypeBonusEvent:
				DisplayBonusStatImage();
				break;
			case EventData.Type.TroopKingdomBonusEvent:
				DisplayBonusStatImage();
				break;
			case EventData.Type.TeamBonusEvent:
				InitTeamBonusEvent();
				break;
			}
			HasLoaded = true;
		}
		yield break;
	}

	public override void OnItemEnter()
	{
		// Any running fade is stopped first so the fade-in (0.25 s after a 0.375 s delay) does not
		// compete with an exit fade.
		iTween.Stop(EventHelpText.gameObject, true);
		iTween.FadeTo(EventHelpText.gameObject, iTween.Hash(new object[]
		{
			"alpha",
			1f,
			"time",
			0.25f,
			"delay",
			0.375f
		}));
		base.OnItemEnter();
		base.gameObject.SetActive(true);
		// Team bonus events hide the help text, so only other types run the help/expiry
		// alternation.
		if (this.eventType != EventData.Type.TeamBonusEvent)
		{
			if (this.EventTipHelpCoroutine != null)
			{
				base.StopCoroutine(this.EventTipHelpCoroutine);
			}
			this.EventTipHelpCoroutine = base.StartCoroutine(this.UpdateHelpTextAsync());
		}
	}

	public override void OnItemExit()
	{
		iTween.Stop(EventHelpText.gameObject, true);
		iTween.FadeTo(EventHelpText.gameObject, 0f, 0.15f);
		base.OnItemExit();
	}

	private void SetEventHelpText()
	{
		bool showHelpText = thisEventData.GetEventType != EventData.Type.TeamBonusEvent;
		// The help key is built from the upper-cased event type string, so an event type "foo"
		// looks up "[EVENTMENU_HELP_FOO]".
		EventHelpText.TextId("[EVENTMENU_HELP_" + thisEventData.EventType.ToUpperInvariant() + "]");
		EventHelpText.gameObject.SetActive(showHelpText);
	}

	private void SetEventDescriptionText()
	{
		Message.TextId(thisEventData.GetDescription());
	}

	private void InitTeamBonusEvent()
	{
		NewsEventsBonusDisplay newsEventsBonusDisplay = RewardHolder.InstantiateChild(TeamBonusEventPrefab, null);
		newsEventsBonusDisplay.Init(thisEventData.RewardType);
	}

	private void DisplayBonusStatImage()
	{
		NewsEventsBonusDisplay newsEventsBonusDisplay = RewardHolder.InstantiateChild(TeamBonusEventPrefab, null);
		if (thisEventData.GetEventType == EventData.Type.TroopTypeBonusEvent || thisEventData.GetEventType == EventData.Type.TroopKingdomBonusEvent)
		{
			// Both troop bonus kinds show the same weekly bonus image.
			newsEventsBonusDisplay.Init("weeklyBonus");
		}
	}

	private void InitProgressEvent()
	{
		RewardPointsFrame.gameObject.SetActive(true);
		RewardPointsAmount.text = HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.EventPoints);
		// The collect button is enabled and relabelled only while the user has an unredeemed
		// reward among this event's rewards.
		CanCollectRewards = GWGameState.Inst.UserData.HasUnredeemedEventReward(thisEventData.Rewards);
		GetRewardsButton.Disabled = !CanCollectRewards;
		if (CanCollectRewards)
		{
			SetButtonLabel("[COLLECT]");
		}
		DisplayProgressAwards();
	}

	private Coroutine DisplayProgressAwards()
	{
		// Stopping first ensures at most one paging loop drives the shared slots.
		StopProgressRewardsCoroutine();
		cycleProgressRewardsCoroutine = base.StartCoroutine(DisplayProgressAwardsCoroutine(3f, 0.35f));
		return cycleProgressRewardsCoroutine;
	}

	private void StopProgressRewardsCoroutine()
	{
		if (cycleProgressRewardsCoroutine != null)
		{
			base.StopCoroutine(cycleProgressRewardsCoroutine);
			iTween.Stop(RewardHolder, true);
			cycleProgressRewardsCoroutine = null;
		}
	}

	/// <summary>
	/// Builds or refreshes the slots, fading each background to 0.588 alpha with a 0.05 s stagger
	/// per slot; with more rewards than slots it then pages forever, every delay seconds, until
	/// StopProgressRewardsCoroutine cancels it.
	/// </summary>
	private IEnumerator DisplayProgressAwardsCoroutine(float delay = 3f, float fadeDuration = 0.35f)
	{
		EventData.RewardDisplay[] rewards = thisEventData.Rewards;
		GWUserData userData = GWGameState.Inst.UserData;
		if (rewards != null)
		{
			int displayIconIndex = 0;
			// Slot count comes from the rewards present on first build; 4 rewards build 4 slots, 9
			// rewards build 6.
			int rewardsToDisplay = Mathf.Min(rewards.Length, MAX_PROGRESS_ITEMS);
			if (displayResource == null || displayResource.Length <= 0)
			{
				displayResource = new ProgressEventResource[rewardsToDisplay];
				for (int i = 0; i < rewardsToDisplay; i++)
				{
					// Slots 0 to 2 form the top row at +y and 3 to 5 the bottom row at -y; slot 4,
					// for example, lands at (0, -ProgressEventOffset.y), the bottom centre.
					float x = ProgressEventOffset.x * progressEventOffsetXArray[i % progressEventOffsetXArray.Length];
					float y = ProgressEventOffset.y * ((i < 3) ? 1f : -1f);
					ProgressEventResource progressEventResource = RewardHolder.InstantiateChild(ProgressEventPrefab, ProgressEventPrefab.name + "_" + i);
					progressEventResource.transform.localPosition = new Vector2(x, y);
					progressEventResource.Init(ParentMenu);
					displayResource[i] = progressEventResource;
				}
			}
			for (int i = 0; i < displayResource.Length; i++)
			{
				// Icons.Count marks a slot with no controller icon; only troop or weapon rewards
				// take the next icon from AvailableIcons.
				ControllerIconMapper.Icons controllerIcon = ControllerIconMapper.Icons.Count;
				if (rewards[i].IsTroopOrWeapon())
				{
					controllerIcon = AvailableIcons[displayIconIndex];
					displayIconIndex++;
				}
				displayResource[i].Init(rewards[i], userData.HasCollectedEventReward(i), userData.CanCollectEventReward(rewards[i]), controllerIcon);
				// The fade is skipped when the background already sits at the target alpha, so
				// repeat displays do not restart it.
				if (displayResource[i].Background.alpha != 0.588f)
				{
					iTween.Stop(displayResource[i].Background.gameObject);
					iTween.FadeTo(displayResource[i].Background.gameObject, iTween.Hash(new object[]
					{
						"alpha",
						0.588f,
						"time",
						fadeDuration,
						"delay",
						(float)i * 0.05f
					}));
				}
			}
			if (rewards.Length > MAX_PROGRESS_ITEMS)
			{
				// The first page showed rewards 0 to 5, so paging resumes after the last shown
				// index.
				int currentIndex = displayResource.Length - 1;
				float cascadeDuration = 0.05f;
				WaitForSeconds delayDurationYield = new WaitForSeconds(delay);
				WaitForSeconds fadeDurationYield = new WaitForSeconds(fadeDuration + cascadeDuration);
				WaitForSeconds cascadeFadeUpDelayYield = new WaitForSeconds(cascadeDuration);
				for (;;)
				{
					yield return delayDurationYield;
					int i;
					for (i = 0; i < displayResource.Length; i++)
					{
						iTween.FadeTo(displayResource[i].gameObject, iTween.Hash(new object[]
						{
							"alpha",
							0f,
							"time",
							fadeDuration,
							"delay",
							(float)i * cascadeDuration
						}));
					}
					yield return fadeDurationYield;
					for (i = 0; i < displayResource.Length; i++)
					{
						// Controller bindings are cleared while slots are hidden so no button
						// stays mapped to a reward from the previous page.
						displayResource[i].ControllerButton = GameController.Buttons.None;
					}
					displayIconIndex = 0;
					for (i = 0; i < displayResource.Length; i++)
					{
						currentIndex++;
						// Slots take the next rewards in order; when rewards run out mid-page the
						// remaining slots stay faded out and the index wraps to -1 so the next
						// page starts at reward 0. With 8 rewards the second page fills slots 0
						// and 1 with rewards 6 and 7 and leaves slots 2 to 5 hidden.
						if (currentIndex < rewards.Length)
						{
							ControllerIconMapper.Icons iconType = ControllerIconMapper.Icons.Count;
							if (rewards[currentIndex].IsTroopOrWeapon())
							{
								iconType = AvailableIcons[displayIconIndex];
								displayIconIndex++;
							}
							displayResource[i].Init(rewards[currentIndex], userData.HasCollectedEventReward(currentIndex), userData.CanCollectEventReward(rewards[currentIndex]), iconType);
							iTween.FadeTo(displayResource[i].gameObject, iTween.Hash(new object[]
							{
								"alpha",
								1f,
								"time",
								fadeDuration,
								"delay",
								(float)i * 0.05f
							}));
							// Each slot waits 0.05 s before the next is filled, on top of the
							// per-slot tween delay, producing a cascade.
							yield return cascadeFadeUpDelayYield;
						}
						else
						{
							currentIndex = -1;
							break;
						}
					}
					// A page that ends exactly on the last reward also wraps: with 12 rewards the
					// second page shows 6 to 11 and the next shows 0 to 5.
					if (currentIndex == rewards.Length - 1)
					{
						currentIndex = -1;
					}
					yield return new WaitForSeconds(fadeDuration);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Even counts show the help text and odd counts the expiry label, each fading in over 0.5 s,
	/// holding 4 s and fading out over 0.5 s, so the two labels take turns in a 10 s cycle.
	/// </summary>
	private IEnumerator UpdateHelpTextAsync()
	{
		uint helpTextIndex = 0U;
		bool textFlip = true;
		var waitForSecondsFadeYield = new WaitForSeconds(0.5f);
		var waitForSecondsDisplayYield = new WaitForSeconds(4f);
		iTween.FadeTo(EventHelpText.gameObject, 0f, 0f);
		iTween.FadeTo(EventExpires.gameObject, 0f, 0f);
		for (;;)
		{
			textFlip = (helpTextIndex % 2U == 0U);
			if (textFlip)
			{
				iTween.FadeTo(EventHelpText.gameObject, 1f, 0.5f);
				yield return waitForSecondsFadeYield;
				iTween.Stop(EventHelpText.gameObject);
				yield return waitForSecondsDisplayYield;
				helpTextIndex += 1U;
				iTween.FadeTo(EventHelpText.gameObject, 0f, 0.5f);
				yield return waitForSecondsFadeYield;
			}
			else
			{
				iTween.FadeTo(EventExpires.gameObject, 1f, 0.5f);
				yield return waitForSecondsFadeYield;
				iTween.Stop(EventExpires.gameObject);
				yield return waitForSecondsDisplayYield;
				helpTextIndex += 1U;
				iTween.FadeTo(EventExpires.gameObject, 0f, 0.5f);
				yield return waitForSecondsFadeYield;
			}
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (displayResource != null)
		{
			// Slots get the event first in index order; the first that handles it consumes it and
			// the base item never sees it.
			for (int i = 0; i < displayResource.Length; i++)
			{
				if (displayResource[i].OnControllerEvent(controllerEvent))
				{
					return true;
				}
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	public override void ButtonFunction()
	{
		// The menu is closed after every press except the start of a reward claim, which keeps it
		// open to show the refreshed slots.
		bool closeX = true;
		switch (eventType)
		{
		case EventData.Type.ProgressEvent:
			if (CanCollectRewards)
			{
				closeX = false;
				ClaimEventRewards();
			}
			break;
		case EventData.Type.TeamBonusEvent:
			// Explore is checked before pvp, so a battle type containing both opens explore.
			if (thisEventData.BattleType.Contains("explore"))
			{
				LaunchExploreMenu();
			}
			else if (thisEventData.BattleType.Contains("pvp"))
			{
				LaunchPvPMenu(PvPv2Menu.PvPTabs.Ranked);
			}
			break;
		}
		if (closeX)
		{
			ParentMenu.OnBackButtonEvent(new ControllerEvent());
		}
	}

	private Coroutine LaunchStore(GWShopData.Tabs desiredTab)
	{
		// These launches run on GWGameState.Inst and first wait for end of frame, so the work
		// happens after ButtonFunction has sent the back event that closes this menu.
		return GWGameState.Inst.StartCoroutine(LaunchStoreCoroutine(desiredTab));
	}

	private IEnumerator LaunchStoreCoroutine(GWShopData.Tabs storeTab)
	{
		yield return HelperFunctions.waitForEndOfFrame;
		// A null shop list shows an error dialog instead of opening the store.
		if (GWShopDataMgr.Inst.ShopDatas == null)
		{
			MessageDialog.ShowMessage("[ERROR]", "[SHOP_UNAVAILABLE]", "[OK]", null, null, null, null, null);
		}
		else
		{
			GWMenuSuperSystem.Inst.LaunchStore(storeTab);
		}
		yield break;
	}

	private Coroutine LaunchExploreMenu()
	{
		return GWGameState.Inst.StartCoroutine(LaunchExploreCoroutine());
	}

	private IEnumerator LaunchExploreCoroutine()
	{
		yield return HelperFunctions.waitForEndOfFrame;
		GWUserData userData = GWGameState.Inst.UserData;
		// The event's kingdom id is resolved to an explore-unlocked kingdom, which becomes the
		// current kingdom and map target before the availability check.
		int getUnlockedKingdomId = userData.GetUnlockedExploreKingdomId(thisEventData.KingdomId);
		GWGameState.Inst.UserData.CurrentKingdomId = getUnlockedKingdomId;
		GWMenuSuperSystem.Inst.WorldMap.MoveMapToKingdomID(getUnlockedKingdomId, true);
		if (userData.IsMiniGameAvailable(Minigame.Explore, getUnlockedKingdomId))
		{
			GWGameState.Inst.BattleMode = GWGameState.BattleModes.Explore;
			yield return GWMenuSuperSystem.Inst.LaunchExploreMode();
		}
		else
		{
			MessageDialog.ShowMessage("[EXPLORE]", "[COMPLETE_QUESTS_TO_UNLOCK_EXPLORE_POPUP]", "[OK]", null, null, null, null, null);
		}
		yield break;
	}

	private Coroutine MoveMapToKingdomId(int kingdomId)
	{
		return GWGameState.Inst.StartCoroutine(MoveMapToKingdomIdCoroutine(kingdomId));
	}

	private IEnumerator MoveMapToKingdomIdCoroutine(int kingdomId)
	{
		yield return HelperFunctions.waitForEndOfFrame;
		GWMenuSuperSystem.Inst.WorldMap.MoveMapToKingdomID(kingdomId, false);
		yield break;
	}

	private Coroutine LaunchPvPMenu(PvPv2Menu.PvPTabs openTab = PvPv2Menu.PvPTabs.Ranked)
	{
		return GWGameState.Inst.StartCoroutine(LaunchPvPCoroutine(openTab));
	}

	private IEnumerator LaunchPvPCoroutine(PvPv2Menu.PvPTabs openTab)
	{
		yield return HelperFunctions.waitForEndOfFrame;
		GWMenuSuperSystem.Inst.LaunchPvPMenu(openTab);
		yield break;
	}

	private Coroutine ClaimEventRewards()
	{
		return GWGameState.Inst.StartCoroutine(ClaimEventRewardsCoroutine());
	}

	/// <summary>
	/// Claims through GWClaimEventRewardsLoader behind a loading screen with IsBusy set throughout;
	/// the paging loop is stopped before the load and restarted after it so the slots show the new
	/// collected state.
	/// </summary>
	private IEnumerator ClaimEventRewardsCoroutine()
	{
		yield return HelperFunctions.waitForEndOfFrame;
		IsBusy = true;
		// Snapshot before the claim; the clone keeps it independent of later changes to that
		// array, and an empty array is used when none are recorded.
		int[] beforeCollectedRewards = new int[0];
		if (GWGameState.Inst.UserData.EventRewardsCollected != null)
		{
			beforeCollectedRewards = (int[])GWGameState.Inst.UserData.EventRewardsCollected.Clone();
		}
		StopProgressRewardsCoroutine();
		GWClaimEventRewardsLoader claimEventRewardsLoader = GWClaimEventRewardsLoader.Inst;
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(claimEventRewardsLoader.Load());
		DisplayProgressAwards();
		int[] afterCollectedRewards = new int[0];
		if (GWGameState.Inst.UserData.EventRewardsCollected != null)
		{
			afterCollectedRewards = (int[])GWGameState.Inst.UserData.EventRewardsCollected.Clone();
		}
		// New rewards are taken as appended, so their slots follow the old count; 2 before and 4
		// after report slots 2 and 3.
		int rewardsCollected = afterCollectedRewards.Length - beforeCollectedRewards.Length;
		int userEventPoints = GWGameState.Inst.UserData.EventPoints;
		string startTime = thisEventData.StartTime.ToString();
		string eventName = (thisEventData.Name != null) ? thisEventData.Name.GetEnglishString() : string.Empty;
		for (int i = 0; i < rewardsCollected; i++)
		{
			int rewardIndex = beforeCollectedRewards.Length + i;
			int rewardPoints = 0;
			Port.GenericObject productsReceived = new Port.GenericObject();
			List<Port.GenericObject> itemsReceived = new List<Port.GenericObject>();
			if (thisEventData.Rewards != null && rewardIndex < thisEventData.Rewards.Length)
			{
				rewardPoints = thisEventData.Rewards[rewardIndex].Points;
				Port.GoWUtilities.AddProductItem(itemsReceived, thisEventData.Rewards[rewardIndex].Type, thisEventData.Rewards[rewardIndex].Amount, thisEventData.Rewards[rewardIndex].Type.ToUpperInvariant());
			}
			Port.GenericObject itemParameters = new Port.GenericObject();
			itemParameters.Set("gameEventID", startTime);
			itemParameters.Set("gameEventName", eventName);
			itemParameters.Set("gameEventPointCost", rewardPoints);
			itemParameters.Set("gameEventPoints", userEventPoints);
			itemParameters.Set("gameEventItemSlot", rewardIndex);
			// The completion event is sent for each new reward even when the loader failed; the
			// transaction event below is sent only on success.
			Port.GoWUtilities.SendEvent("gameEventCompleted", itemParameters, false, true, false);
			if (!claimEventRewardsLoader.GetFailed())
			{
				string transactorId = "EventsMenu";
				// The format reads argument 1, the two-digit slot index, so slot 3 gives
				// "WeeklyLadder_Tier03".
				string transactorName = string.Format("WeeklyLadder_Tier{1}", transactorId, rewardIndex.ToString("00"));
				string transactorType = "EVENT_LADDER";
				productsReceived.Set("items", itemsReceived);
				Port.GoWUtilities.SendTransactionEvent(null, productsReceived, transactorId, transactorType, transactorName, null, null);
			}
		}
		// Recomputed after the claim so the button disables once nothing is left to redeem.
		CanCollectRewards = GWGameState.Inst.UserData.HasUnredeemedEventReward(thisEventData.Rewards);
		GetRewardsButton.Disabled = !CanCollectRewards;
		// Holding as many collected entries as the event has rewards grants the achievement and
		// trophy.
		if (afterCollectedRewards.Length >= thisEventData.Rewards.Length)
		{
			PlatformIndependent.AchievementManager.UpdateAchievementStatic(0x1f, 1);
			GWTrophyMgr.Inst.AwardTrophyChecked("I'm Not Scared Of The Boogeyman", true);
		}
		IsBusy = false;
		yield break;
	}

	public GameObject GetFirstProgressItemGameObject()
	{
		// Bonus events build no slots, so this falls back to the kingdom background.
		if (displayResource == null || displayResource.Length <= 0)
		{
			return KingdomBackground.gameObject;
		}
		return displayResource[0].Background.gameObject;
	}
}

/*
 * Reward card for a live event: shows a reward's title, its progress or completed group, help
 * text, background and troop art, and one icon per reward item. Init hides the card for a null
 * reward; otherwise it runs RefreshData, SetRewards and the image setup. RefreshData can be called
 * later to update just the text and progress. Reward icons take controller buttons from a shared
 * list of six, and OnControllerEvent lets an icon with a matching button launch its item before
 * the base button handles the event.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiveEventsRewardsDisplay : GWButtonDraggable
{
	public UITexture EventBackground;
	public UITexture TroopImage;
	public UILabel HelpLabel;
	public UILabel Title;
	public GWSizer IconSizer;
	public GameObject InProgressGroup;
	public UISprite ProgressSprite;
	public UILabel ProgressLabel;
	public GameObject CompletedGroup;

	public RewardCycleOverridableDisplayItem ResourceDisplayIconPrefab;
	protected RewardCycleOverridableDisplayItem[] ResourceDisplayIconArray;
	/// <summary>
	/// Buttons are consumed from the front as icons accept them, so across all SetRewards calls on
	/// this instance at most six icons get a controller button.
	/// </summary>
	protected List<GameController.Buttons> availableButtonMapping = new List<GameController.Buttons>()
	{
		GameController.Buttons.West,
		GameController.Buttons.North,
		GameController.Buttons.LeftTrigger,
		GameController.Buttons.RightTrigger,
		GameController.Buttons.RightStickClick,
		GameController.Buttons.LeftStickClick,
	};
	public LiveEventsData.EventType EventType { get; protected set; }

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
	}

	public void Init(LiveEventsReward reward, int currentScore, LiveEventsData.EventType eventType)
	{
		// EventType is stored even when the reward is null, and SetHelpText reads it.
		EventType = eventType;
        
		if(reward == null)
        {
            gameObject.SetActive(false);
            return;
        }

		RefreshData(reward, currentScore);
		SetRewards(reward);
		SetBackgroundAndTroopImages(eventType, reward);
	}

	public void RefreshData(LiveEventsReward reward, int currentScore)
	{
		SetRewardInfo(reward, currentScore);
		SetHelpText(reward);
	}

	public void SetRewardInfo(LiveEventsReward reward, int currentScore)
	{
		if (reward == null)
			return;

		Title.TextId(reward.Name);

		var rewardState = reward.State;

		bool locked = rewardState == LiveEventsReward.RewardState.Locked;
		// The progress group shows for every state except Complete, which shows the completed
		// group instead.
		InProgressGroup.gameObject.SetActive(rewardState != LiveEventsReward.RewardState.Complete);
		CompletedGroup.gameObject.SetActive(rewardState == LiveEventsReward.RewardState.Complete);

		currentScore = reward.Current;
		var rewardRequirement = reward.Total;

		// The score is clamped to the requirement, and a requirement of 0 or less divides by 1.
		// Current 150 of Total 100 shows "100 / 100" with full fill, and Total 0 shows "0 / 0"
		// with empty fill.
		var clampCurrentScore = Mathf.Clamp(currentScore, 0, rewardRequirement);
		var percentage = Mathf.Lerp(0.0f, 1.0f, (float)clampCurrentScore / (float)(rewardRequirement <= 0 ? 1 : rewardRequirement));
		ProgressLabel.TextId(string.Format("{0} / {1}", HelperFunctions.LocalizeInt(clampCurrentScore), HelperFunctions.LocalizeInt(rewardRequirement)));
		ProgressSprite.fillAmount = percentage;

		// Only a Locked reward disables the card.
		Disabled = locked;
	}

	public void SetHelpText(LiveEventsReward reward)
	{
		if (reward == null)
			return;

		string helpText = string.Empty;
		// Help keys are built from the upper-cased text of EventType and the reward's State, in
		// the form [<TYPE>_<STATE>_REWARD_HELP]. Raid boss individual-score rewards get their own
		// key, as does an inactive guild-total reward that has no previous reward.
		if (EventType == LiveEventsData.EventType.RaidBoss && reward.Type == LiveEventsData.ScoreType.IndividualScore)
		{// custom for minions raid
			helpText = string.Format("[{0}_MINIONS_REWARD_HELP]", EventType.SafeToString().ToUpperInvariant());
		}
		else if (EventType == LiveEventsData.EventType.RaidBoss && reward.Type == LiveEventsData.ScoreType.GuildTotalScore && reward.State == LiveEventsReward.RewardState.Inactive && reward.PreviousRewardData == null)
        {// custom for Raid boss_X
            helpText = string.Format("[{0}_LOCKED_REWARD_HELP_FIRST]", EventType.SafeToString().ToUpperInvariant());
        }
        else
		{
			helpText = string.Format("[{0}_{1}_REWARD_HELP]", EventType.SafeToString().ToUpperInvariant(), reward.State.SafeToString().ToUpperInvariant());
		}
        HelpLabel.TextId(helpText);
	}

	public void SetRewards(LiveEventsReward reward)
	{
		if (reward == null)
		{
			return;
		}	

		var rewards = reward.RewardArray;
		if (rewards == null)
		{
			return;
		}	

		var iconContainer = IconSizer.gameObject;
		// Each call builds a new icon array, with one icon per reward item.
		ResourceDisplayIconArray = new RewardCycleOverridableDisplayItem[rewards.Length];
		for (int i = 0; i < rewards.Length; ++i)
		{
			var rewardItem = iconContainer.InstantiateChild(ResourceDisplayIconPrefab);
			rewardItem.Init(Menu);
			rewardItem.Init(rewards[i]);
			ResourceDisplayIconArray[i] = rewardItem;
			// A button is taken from the list only when the icon asks for a callout and accepts
			// the button; an icon that accepts then hides its help callout.
			if(availableButtonMapping != null && availableButtonMapping.Count > 0 && rewardItem.ShouldShowControllerCallout())
            {
                // remove the first available mapping control if the rewardItem was able to accept it
                var assignment = availableButtonMapping[0];
                if(rewardItem.InitControllerIcon(assignment))
                {
                    availableButtonMapping.RemoveAt(0);
                    rewardItem.ShowHelpButtonCallout(false);
                }
            }
		}
        // The sizer is refreshed once all icons are added, and again in OnEnable.
        IconSizer.ForceRefresh();
	}

    protected void OnEnable()
    {
        IconSizer.ForceRefresh();
    }

	public void SetUIDragScrollView(UIDragScrollView dragScrollView)
	{
		if (ResourceDisplayIconArray != null)
		{
			for (int i = 0; i < ResourceDisplayIconArray.Length; ++i)
			{
				// This only affects icons created by SetRewards; before that call nothing happens.
				ResourceDisplayIconArray[i].ParentDragScrollView = dragScrollView;
			}
		}
	}

	protected void SetBackgroundAndTroopImages(LiveEventsData.EventType eventType, LiveEventsReward reward)
	{
		if (reward == null)
		{
			return;
		}

		var rewardType = reward.Type;

		// The troop image is hidden first and shown only by the PetRescue, Delve or troop
		// branches, so Class events never show it.
		TroopImage.gameObject.SetActive(false);
		EventBackground.ClearAnchors();
		if(eventType == LiveEventsData.EventType.Class)
		{
			string backgroundFile = "Arena";
			EventBackground.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath(backgroundFile), backgroundFile, false, false, default(Rect), null, false);
		}
		else
        	IconTextureHelper.SetLiveEventsRewardBackgroundImage(EventBackground, eventType, rewardType);


		var displayTroop = GWTroopDataMgr.Inst.GetTroopData(reward.DisplayTroopId);
		if (eventType == LiveEventsData.EventType.PetRescue)
		{
			TroopImage.gameObject.SetActive(true);
			TroopImage.SetTextureName(HelperFunctions.GetPetFilePath(false), "icon_rescue", false, false, default(Rect), () => { TroopImage.FitInWidget(HelperFunctions.GetPetFilePath(false), "icon_rescue", GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, false); }, true);
		}
		else if(eventType == LiveEventsData.EventType.Delve)
		{
			TroopImage.gameObject.SetActive(true);
			var bundleLink = new AssetBundleLink()
			{
				FileName = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "CommonRewards.png",
				FileBase = "icon_delve",
			};
			// Delve starts from the common icon_delve art and switches to the shield of the
			// display troop's kingdom at index 0 when that troop exists.
			if(displayTroop != null)
			{
				var kingdom = displayTroop.GetKingdom(0);
				bundleLink.FileName = HelperFunctions.GetKingdomShieldTextureFilePath(kingdom);
				bundleLink.FileBase = kingdom.FileBase;
			}
			TroopImage.ClearAnchors();
			TroopImage.SetTextureName(bundleLink.FileName, bundleLink.FileBase, false, true, default(Rect), () => { TroopImage.FitInWidget(bundleLink.FileName, bundleLink.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Right, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true); }, true);
		}
		else if(displayTroop != null && eventType != LiveEventsData.EventType.Class)
		{
			TroopImage.gameObject.SetActive(true);

			string troopFileBase = displayTroop.FileBase;
			TroopImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(troopFileBase), troopFileBase, false, false, default(Rect), () => { TroopImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(troopFileBase), troopFileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true); }, true);
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
        if(ResourceDisplayIconArray != null)
        {
            // Icons are checked from last to first. The first whose button matches and whose
            // launch succeeds consumes the event; otherwise the base button handles it.
            for(int i = ResourceDisplayIconArray.Length - 1; i >= 0; --i)
            {
                if(controllerEvent.Button == ResourceDisplayIconArray[i].SelectControllerButton)
                {
                    // just found an icon available, active, and initialized, launch the whatever
                    if(ResourceDisplayIconArray[i].LaunchSelectedItem())
                        return true;
                }
            }
        }
		return base.OnControllerEvent(controllerEvent);
	}

	/// <summary>
	/// Callouts appear only while this card is Selected, even when showIcon is true.
	/// </summary>
	public void ShowHelpControllerIcons(bool showIcon = true)
	{
		if(ResourceDisplayIconArray != null)
        {
            for(int i = ResourceDisplayIconArray.Length - 1; i >= 0; --i)
				ResourceDisplayIconArray[i].ShowHelpButtonCallout(showIcon && Selected);
		}
	}
}

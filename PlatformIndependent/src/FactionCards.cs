/*
 * Shows a kingdom's faction renown screens and the reward lists reached from them. FactionInfoMenu
 * fills in one kingdom's renown, its per-task renown and the player's total renown across
 * factions. It also picks the next income, ingot and skill rewards from a repeating total-renown
 * reward loop. From it, FactionRewardsMenu, which lists that kingdom's renown rewards, and
 * TotalFactionRenownRewardsMenu, which lists a window of cumulative total-renown rewards, can be
 * pushed. The remaining classes are list or display items that these menus fill through Init and
 * SetData, and OnPush reads the KingdomId that InitialiseMenuData stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FactionInfoMenu : GWMenu {
	public UILabel Title;
	public UILabel Subtitle;

	public UILabel FactionRenownValue;
	public UIProgressBar FactionRenownProgress;

	public UILabel TotalFactionRenownValue;
	public UILabel TotalFactionRenownNumFactionsLabel;

	public GWSizer FactionRenownTaskSizer;
	public GWSizer TotalFactionRenownRewardSizer;
	public GameObject NoFactionRewardsGroup;
	public FactionRenownTaskDisplay[] FactionRenownTaskDisplays;

	public TotalFactionRewardDisplayItem IncomeBonusReward;
	public TotalFactionRewardDisplayItem IngotBonusReward;
	public TotalFactionRewardDisplayItem SkillBonusReward;

	public GameObject MaxRewardCalloutGroup;
	public UILabel CurrentGoldIncomeLabel;
	public UILabel CurrentIngotIncomeLabel;

	public UILabel[] StatLabels;
	public FactionRewardsMenu FactionRewardsMenuPrefab;
	public TotalFactionRenownRewardsMenu TotalRenownRewardsMenuPrefab;

	private const int NUM_REWARDS_DISPLAYED = 3;

	private int LoopAmount;
	private GWEconomyModel EconomyModel;
	private int KingdomId;
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// Without InitData the menu falls back to the player's current kingdom.
		InitData data = menuData as InitData;
		if(data != null)
		{
			KingdomId = data.KingdomId;
		}
		else
		{
			KingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
		}
	}
	
	public override void OnPush()
	{
		var userData = GWGameState.Inst.UserData;
		var kingdom = KingdomDataMgr.Inst.GetKingdomData(KingdomId);
		var kingdomProgress = userData.GetKingdomProgressData(KingdomId);
		
		EconomyModel = GWGameState.Inst.EconomyModel;
		
		// With no kingdom data the menu logs, closes and returns before any label is filled.
		if(kingdom == null)
		{
			Debug.LogError("No kingdom data for: " + KingdomId);
			CloseMenu();
			return;
		}

		Title.TextId(kingdom.Name);
		Subtitle.TextId(kingdom.ByLine);
		
		FactionRenownValue.text = HelperFunctions.LocalizeInt(kingdomProgress.Renown);
		// The bar fill is renown over the per-faction maximum, for example 250 of 1000 gives 0.25;
		// the value is not clamped here.
		FactionRenownProgress.value = (float)kingdomProgress.Renown / (float)EconomyModel.MaxFactionRenown;


		// If no task levels are stored, a zero-filled array the size of RenownPerTaskLevel stands
		// in, so every task shows level 0.
		int[] levels = kingdomProgress.RenownTaskLevels != null ? kingdomProgress.RenownTaskLevels :
			new int[EconomyModel.RenownPerTaskLevel.Length];

		int level = 0;
		for(int i=0;i<FactionRenownTaskDisplays.Length;++i)
		{
			// Displays past the end of the stored levels show level 0. Points are floor(level ×
			// per-level renown), for example level 3 × 2.5 gives 7; Init caps the shown points at
			// the task maximum.
			level = i < levels.Length ? levels[i] : 0;

			FactionRenownTaskDisplays[i].Init(string.Format("[RENOWN_TASK_{0}]", i), level,
				Mathf.FloorToInt(level * EconomyModel.RenownPerTaskLevel[i]), EconomyModel.MaxRenownPerTask[i]);
		}

		int totalRenown = userData.TotalFactionRenown;

		TotalFactionRenownValue.text = HelperFunctions.LocalizeInt(totalRenown);

		// Only kingdoms with renown above zero count, and the count picks the singular or plural
		// text id.
		var factionsWithRenownCount = 0;
		foreach (var kingProgress in userData.KingdomProgress)
		{
			if (kingProgress.Value.Renown > 0) factionsWithRenownCount++;
		}
		TotalFactionRenownNumFactionsLabel.TextId(
			factionsWithRenownCount == 1 ? "[FROM_N_FACTION]" : "[FROM_N_FACTIONS]",
			factionsWithRenownCount);

		CurrentIngotIncomeLabel.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.DailyIngotIncome,
			userData.GetUnderworldBonusIngots(), 0, true);
		CurrentGoldIncomeLabel.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.Income,
			userData.GetUnderworldBonusIncome(), 0, true);

		// StatLabels needs at least four entries, in the order attack, health, armor, magic.
		StatLabels[0].text = "+" + HelperFunctions.LocalizeInt(userData.RenownTroopAttackBonus);
		StatLabels[1].text = "+" + HelperFunctions.LocalizeInt(userData.RenownTroopHealthBonus);
		StatLabels[2].text = "+" + HelperFunctions.LocalizeInt(userData.RenownTroopArmorBonus);
		StatLabels[3].text = "+" + HelperFunctions.LocalizeInt(userData.RenownTroopMagicBonus);

		var totalFactionRenownRewards = EconomyModel.TotalFactionRenownRewardsLoop;
		// The last loop entry's Amount is taken as the renown span of one full loop, and the other
		// entries are offsets within a loop.
		LoopAmount = totalFactionRenownRewards[totalFactionRenownRewards.Length - 1].Amount;

		// Integer division gives the number of completed loops. For example, with loop amounts
		// 100, 200 and 300 and total renown 850, loopCount is 2 and startLoopAmount is 600. The
		// search below then stops at index 2, because 850 < 600 + 300.
		var loopCount = Mathf.FloorToInt(totalRenown / LoopAmount);
		var startLoopAmount = loopCount * LoopAmount;
		// A value of -1 means no loop entry lies above the current renown.
		var startRewardIndex = -1;

		for (var i = 0; i < totalFactionRenownRewards.Length; ++i)
		{
			if (totalRenown < startLoopAmount + totalFactionRenownRewards[i].Amount)
			{
				startRewardIndex = i;
				break;
			}
		}

		bool noRewards = true;
		bool resizeRewards = false;

		MaxRewardCalloutGroup.SetActive(false);

		if (startRewardIndex == -1)
		{
			IngotBonusReward.gameObject.SetActive(false);
			IncomeBonusReward.gameObject.SetActive(false);
			SkillBonusReward.gameObject.SetActive(false);

			noRewards = true;
		}
		else
		{
			// Each call looks for the next reward of one type from startRewardIndex onward. A
			// reward at or beyond the maximum total renown is hidden and sets resizeRewards; a
			// shown reward clears noRewards.
			SetUpRenownReward(IncomeBonusReward, "income", totalFactionRenownRewards, startRewardIndex, 
				loopCount, startLoopAmount, ref resizeRewards, ref noRewards);
			SetUpRenownReward(IngotBonusReward, "dailyIngotIncome", totalFactionRenownRewards, startRewardIndex, 
				loopCount, startLoopAmount, ref resizeRewards, ref noRewards);
			SetUpRenownReward(SkillBonusReward, "skill", totalFactionRenownRewards, startRewardIndex, 
				loopCount, startLoopAmount, ref resizeRewards, ref noRewards);

			// When the next skill reward would be at or past the maximum but the player is still
			// below it, the skill slot shows the maximum-total-renown reward instead. The callout
			// turns on, and that enables the West button in OnControllerEvent.
			if(!SkillBonusReward.gameObject.activeSelf && totalRenown < EconomyModel.MaxTotalFactionRenown)
			{
				SkillBonusReward.gameObject.SetActive(true);
				noRewards = false;

				SkillBonusReward.SetData(EconomyModel.MaxTotalFactionRenown, EconomyModel.MaxTotalFactionRenownReward, false);
			    MaxRewardCalloutGroup.SetActive(true);
			}
		}

		TotalFactionRenownRewardSizer.gameObject.SetActive(!noRewards);
		NoFactionRewardsGroup.SetActive(noRewards);

		// The sizer is refreshed only when SetUpRenownReward hid an item.
		if (resizeRewards)
		{
			TotalFactionRenownRewardSizer.ForceRefresh();
		}

		KingdomDataMgr.CheckRenownAchievements(kingdomProgress);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// West acts only while the max reward callout is visible and has no pressed-event check,
		// while LeftStickClick needs a pressed event; anything else goes to the base menu.
		if (controllerEvent.Button == GameController.Buttons.West && MaxRewardCalloutGroup.activeSelf)
		{
			ShowMaxTotalRenownRewardInfo();
			return true;
		}
		else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			ShowHelp();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	/// <summary>
	/// Walks the loop table cyclically from startRewardIndex and returns a new pair built from the
	/// first entry of the given type, or null if none has it. Each wrap back to index 0 after the
	/// first step adds LoopAmount to startLoopIncrement, so the caller can turn the in-loop amount
	/// into an absolute one. For example, with table income 100, skill 200, ingot 300 and start
	/// index 2, a search for income wraps once, so the increment is 300.
	/// </summary>
	private GWEconomyModel.RewardAmountPair GetNextRewardOfType(GWEconomyModel.RewardAmountPair[] totalFactionRenownRewards, 
		string type, int startRewardIndex, out int startLoopIncrement)
	{
		GWEconomyModel.RewardAmountPair nextReward = null;
		startLoopIncrement = 0;

		for (var i = 0; i < totalFactionRenownRewards.Length; ++i)
		{
			var loopedRewardIndex = (startRewardIndex + i) % totalFactionRenownRewards.Length;

			if(i != 0 && loopedRewardIndex == 0)
			{
				startLoopIncrement += LoopAmount;
			}

			if (totalFactionRenownRewards[loopedRewardIndex].Reward.Type == type)
			{
				nextReward = new GWEconomyModel.RewardAmountPair(totalFactionRenownRewards[loopedRewardIndex]);
				break;
			}
		}
		return nextReward;
	}

	private void SetUpRenownReward(TotalFactionRewardDisplayItem displayItem, string rewardType,
		GWEconomyModel.RewardAmountPair[] totalFactionRenownRewards, int startRewardIndex, 
		int loopCount, int startLoopAmount, ref bool resizeRewards, ref bool noRewards)
	{
		int startLoopIncrement;
		var reward = GetNextRewardOfType(totalFactionRenownRewards, rewardType, startRewardIndex, out startLoopIncrement);

		// The absolute renown is loop start + wraps + in-loop amount; in the example above, 600 +
		// 300 + 100 = 1000. A missing reward becomes int.MaxValue, so the max check below hides
		// it.
		var rewardAmount = reward != null ? startLoopAmount + startLoopIncrement + reward.Amount : int.MaxValue;
		// Don't show bonus for max renown (unless its the only reward showing)
		if (rewardAmount >= EconomyModel.MaxTotalFactionRenown)
		{
			displayItem.gameObject.SetActive(false);
			resizeRewards = true;
			return;
		}

		noRewards = false;

		if (rewardType == "skill")
		{
			// The skill type is swapped for the skill-loop entry at loopCount modulo its length;
			// for example, loop length 4 and loopCount 5 pick index 1.
			reward.Reward.Type = EconomyModel.TotalFactionRenownRewardsSkillLoop[(loopCount) % EconomyModel.TotalFactionRenownRewardsSkillLoop.Length];
		}
		displayItem.SetData(rewardAmount, reward.Reward);
	}
	
	public void ShowRenownRewards()
	{
		var systemToUse = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
		// FactionRewardsMenu closes itself without InitData, so the kingdom id is always passed.
		systemToUse.PushMenu(FactionRewardsMenuPrefab, null, false, false, 
			new FactionRewardsMenu.InitData(KingdomId));
	}

	public void ShowTotalRenownRewards()
	{
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(TotalRenownRewardsMenuPrefab, null, false, false);
	}

	public void ShowMaxTotalRenownRewardInfo()
	{
		// This can run before OnPush has set EconomyModel, so the model is loaded on demand.
		if (EconomyModel == null)
		{
			EconomyModel = GWGameState.Inst.EconomyModel;
		}

		if (EconomyModel.MaxTotalFactionRenownReward != null)
		{
			var rewardContainer = EconomyModel.MaxTotalFactionRenownReward.AsRewardTypeContainer;
			// Opens a pet, troop or weapon info menu according to the reward type. Pets and troops
			// need an id at or above their minimum constants, and other types open nothing.
			switch (rewardContainer.RewardType)
			{
				case RewardType.Pet:
					if (rewardContainer.Id >= PetData.START_PET_ID_INDEX) GWMenuSuperSystem.Inst.LaunchPetInfoMenu(rewardContainer.Id, PetCard.CardStyles.Pet);
					break;
				case RewardType.Troop:
					if (rewardContainer.Id >= GWDataConstants.TroopData.MIN_TROOP_NUMBER) GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(rewardContainer.Id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop);
					break;
				case RewardType.Weapon:
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(rewardContainer.Id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Spell);
					break;
			}
		}
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("faction_overview"));
	}

	public class InitData : GWMenuData
	{
		public int KingdomId;

		public InitData(int kingdomId)
		{
			KingdomId = kingdomId;
		}
	}
}

public class FactionRenownTaskDisplay : MonoBehaviour
{
	public UILabel TaskLabel;
	public UILabel ValueLabel;

	public UILabel PointsEarnedLabel;
	public UILabel MaxPointsLabel;

	public void Init(string title, int value, int points, int maxPoints)
	{
		TaskLabel.TextId(title);
		// Earned points are capped at maxPoints for display, while the value label shows the raw
		// task level.
		PointsEarnedLabel.TextId("[PLUS_N_PTS]", HelperFunctions.LocalizeInt(Mathf.Min(points, maxPoints)));
		MaxPointsLabel.TextId("[/_N_PTS]", HelperFunctions.LocalizeInt(maxPoints));
		ValueLabel.text = HelperFunctions.LocalizeInt(value);
	}
}

public class FactionRewardItem : GWButtonDraggable
{
	public RewardCycleDisplayItem RewardItem;
	public GameObject CompletedGroup;
	public GameObject IncompleteGroup;

	public UILabel RenownRequiredLabel;

	private SimpleReward RewardData;
	private GWSizer ParentSizer;
	
	public void SetData(int renownRequired, SimpleReward reward, bool completed, GWSizer parentSizer)
	{
		// The background uses "group_inner", with "_pos" appended when completed; the reward and
		// parent sizer are kept for selection and drag handling.
		CompletedGroup.SetActive(completed);
		Background.spriteName = "group_inner";
		if (completed) Background.spriteName = Background.spriteName + "_pos";
		
		RewardItem.Init(reward);
		
		RenownRequiredLabel.text = HelperFunctions.LocalizeInt(renownRequired);
		
		RewardData = reward;

		ParentSizer = parentSizer;
	}

	// Called by button prefab event: OnPress
	public void OnSelection()
	{
		// With no stored reward, selection falls through to the reward item's own launch.
		if(RewardData != null)
		{
			HelperFunctions.LaunchUnlockHelp(RewardData, gameObject);
		}
		else
		{
			RewardItem.OnPressLaunchSelectedItem();
		}
	}

	// Called by button prefab event: ObjectHasNewParent
	public void ObjectHasNewParent()
	{
		// While the item has a new parent, the list's drag scroll view and sizer are disabled;
		// ObjectParentRestored turns both back on.
		if(ParentDragScrollView)
			ParentDragScrollView.enabled = false;
		if(ParentSizer)
			ParentSizer.enabled = false;
	}
	
	// Called by button prefab event: ObjectParentRestored
	public void ObjectParentRestored()
	{
		if(ParentDragScrollView)
			ParentDragScrollView.enabled = true;
		if(ParentSizer)
			ParentSizer.enabled = true;
	}
}

public class FactionRewardsMenu : GWMenu 
{
	public GWButtonScrollingList RewardList;
	public FactionRewardItem FactionRewardPrefab;
	public FactionRewardItem RepeatableFactionRewardItem;
	public UILabel RepeatableFactionRewardSubtitle;

	public UIDragScrollView ListDragScrollView;
	public UILabel UserFactionRenown;

	private FactionRewardItem[] FactionRewards;

	private int KingdomId;
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		var data = menuData as InitData;
		// This menu needs a kingdom id and closes itself if it gets no InitData.
		if(data == null)
		{
			Debug.LogError("Pass in kingdom id!");
			CloseMenu();
			return;
		}
		KingdomId = data.KingdomId;
	}
	
	public override void OnPush()
	{
		var economyModel = GWGameState.Inst.EconomyModel;
		// Entry 0 of FactionRenownRewards is the repeatable reward, shown apart, so the list array
		// holds the other entries, with reward i stored at slot i-1.
		FactionRewards = new FactionRewardItem[economyModel.FactionRenownRewards.Length-1];

		var renown = GWGameState.Inst.UserData.GetKingdomRenown(KingdomId);

		UserFactionRenown.text = HelperFunctions.LocalizeInt(renown);

		RepeatableFactionRewardItem.Init(this);
		// The repeatable reward counts as completed only once renown reaches the per-faction
		// maximum, and its level is shown as the "every N renown" interval.
		RepeatableFactionRewardItem.SetData(economyModel.FactionRenownRewardLevels[0],
			economyModel.FactionRenownRewards[0], renown >= economyModel.MaxFactionRenown, RewardList.ItemSizer);
		RepeatableFactionRewardSubtitle.TextId("[EARN_EVERY_N_RENOWN]", economyModel.FactionRenownRewardLevels[0]);
			
		for(int i=1; i <economyModel.FactionRenownRewards.Length; ++i)
		{
			var reward = economyModel.FactionRenownRewards[i];

			// Don't add on pet reward if the current faction doesn't have a pet reward
			if (reward.Type == "pet")
			{
				// A kingdom with no pet id skips the pet entry, leaving its slot in FactionRewards
				// null. Data is set on a new SimpleReward built from the table entry rather than
				// on the entry itself.
				if (!economyModel.FactionRenownRewardPetIds.ContainsKey(KingdomId)) continue;
				reward = new SimpleReward(reward);
				reward.Data = economyModel.FactionRenownRewardPetIds[KingdomId];
			}

			var item = Instantiate(FactionRewardPrefab) as FactionRewardItem;
			item.Init(this);
			RewardList.AddNewEntry(item, false, true, true);
			item.ParentDragScrollView = ListDragScrollView;

			// Each entry counts as completed once renown reaches its level.
			item.SetData(economyModel.FactionRenownRewardLevels[i], reward, 
				renown >= economyModel.FactionRenownRewardLevels[i],
				RewardList.ItemSizer);
			FactionRewards[i-1] = item;
		}
		
		RewardList.ItemSizer.ForceRefresh();
		RewardList.ShowEntry(0);

		// Link up controller events
		FactionRewardItem lastReward = FactionRewards[FactionRewards.Length-1];
		// The null checks cover slots left empty by a skipped pet reward. The last list entry is
		// linked to the repeatable item for DPadDown and the first for DPadUp.
		if(lastReward != null)
		{
			HelperFunctions.LinkControllerButtons(lastReward, RepeatableFactionRewardItem, GameController.Buttons.DPadDown);
		}
		
		FactionRewardItem firstReward = FactionRewards[0];
		if(firstReward != null)
		{
			HelperFunctions.LinkControllerButtons(firstReward, RepeatableFactionRewardItem, GameController.Buttons.DPadUp);
		}
	}

	public class InitData : GWMenuData
	{
		public int KingdomId;
		
		public InitData(int kingdomId)
		{
			KingdomId = kingdomId;
		}
	}
}

public class TotalFactionRenownRewardsMenu : GWMenu
{
	public GWButtonScrollingList RewardList;
	public TotalFactionRewardDisplayItem FactionRewardPrefab;

	public int IncomeEntryHeight = 80;
	public int IncomeEntryCompletedSpriteHeight = 50;

	public UIDragScrollView ListDragScrollView;
	public UILabel UserFactionRenown;
	public UILabel TotalFactionRenownHelpLabel;

	private TotalFactionRewardDisplayItem[] FactionRewards;

	public override void OnPush()
	{
		var rewards = new Dictionary<string, int>();
		TotalFactionRewardDisplayItem item;
		var economyModel = GWGameState.Inst.EconomyModel;

		var renown = GWGameState.Inst.UserData.TotalFactionRenown;
		// The maximum renown is the released kingdom count times the per-faction maximum.
		var kingdoms = KingdomDataMgr.Inst.GetReleasedKingdoms(1, true);
		var maxRenown = kingdoms.Count * economyModel.MaxFactionRenown;

		// Only rewards within 4000 renown of the player's total are listed; for example, total
		// 5000 gives a window of 1000 to 9000, with the upper end capped at the maximum.
		var firstRenown = Mathf.Max(0, renown - 4000);
		var lastRenown = Mathf.Min(renown + 4000, maxRenown);
		int[] renownLvls;

		// renownLvls is read in parallel with the returned rewards, index for index.
		var currentRenownRewards = economyModel.GetTotalRenownRewardsForRenown(lastRenown, string.Empty, out renownLvls);

		FactionRewards = new TotalFactionRewardDisplayItem[currentRenownRewards.Length];

		UserFactionRenown.text = HelperFunctions.LocalizeInt(renown);

		int completedRewardIdx = 0;
		int completedEntryIdx = 0;
		int skippedCount = 0;
		bool rewardCompleted;

		int skillCount = 0;
		string rewardType;

		var firstSelectableReward = int.MaxValue;

		// The last level in the window is shown in the help label, alongside the lowest listed
		// level.
		var outerReward = renownLvls[renownLvls.Length-1];
		for (var i = 0; i < currentRenownRewards.Length; i++)
		{
			var reward = currentRenownRewards[i];
			// Skill rewards take their real type from the skill loop in the order they appear.
			if(reward.Type == "skill")
			{
				reward.Type = economyModel.TotalFactionRenownRewardsSkillLoop[(skillCount) % economyModel.TotalFactionRenownRewardsSkillLoop.Length];
				++skillCount;
			}
			rewardType = reward.Type;
			// Amounts add up per type over every reward, skipped ones included, so each entry
			// shows a running total; for example, income rewards of 10, 10 and 15 show as 10, 20
			// and 35.
			if (!rewards.ContainsKey(rewardType)) rewards.Add(rewardType, reward.Amount);
			else rewards[rewardType] += reward.Amount;

			// Don't add in rewards that are for 4,000 + renown rewards than user
			if (renownLvls[i] < firstRenown) { ++skippedCount; continue; }

			firstSelectableReward = Mathf.Min(renownLvls[i], firstSelectableReward);

			item = Instantiate(FactionRewardPrefab) as TotalFactionRewardDisplayItem;
			item.Init(this);
			RewardList.AddNewEntry(item, false, true, true);
			item.ParentDragScrollView = ListDragScrollView;

			// FactionRewards is indexed by reward index, so skipped slots stay null.
			// completedEntryIdx subtracts the skipped count to give the list position used by
			// ShowEntry.
			rewardCompleted = renown >= renownLvls[i];

			if(rewardCompleted)
			{
				completedRewardIdx = i;
				completedEntryIdx = i - skippedCount;
			}

			// Need to resize income entries
			if (rewardType == "income")
			{
				// Income entries get a taller background and a matching claimed-icon height.
				item.Background.height = IncomeEntryHeight;
				if(item.RewardClaimedIcon != null)
				{
					item.RewardClaimedIcon.height = IncomeEntryCompletedSpriteHeight;
				}
			}

			reward.Amount = rewards[rewardType];

			item.SetData(renownLvls[i], reward, rewardCompleted, RewardList.ItemSizer);
			FactionRewards[i] = item;
		}

		TotalFactionRenownHelpLabel.TextId("[TOTAL_FACTION_RENOWN_REWARDS_LIST_HELP]",
			HelperFunctions.LocalizeInt(firstSelectableReward), HelperFunctions.LocalizeInt(outerReward));

		// The highest completed reward is selected and scrolled to; with none completed, both
		// indices stay at 0.
		InitialSelectedElement = FactionRewards[completedRewardIdx];
		SelectedElement = InitialSelectedElement;

		RewardList.ItemSizer.ForceRefresh();
		RewardList.ShowEntry(completedEntryIdx);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// LeftStickClick opens help on any event for that button, without a pressed check.
		if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			ShowHelp();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("total_renown_rewards"));
	}
}

public class TotalFactionRewardDisplayItem : GWButtonDraggable
{
	public UILabel RenownNeededLabel;
	public UISprite RewardIcon;
	public UILabel RewardText;
	public UISprite RewardClaimedIcon;

	public RewardCycleDisplayItem RewardItem;

	private SimpleReward RewardData;
	private GWSizer ParentSizer;

	/// <summary>
	/// The pair's Amount becomes the renown shown, and the reward is treated as unclaimed with no
	/// parent sizer.
	/// </summary>
	public void SetData(GWEconomyModel.RewardAmountPair reward)
	{
		SetData(reward.Amount, reward.Reward);
	}

	public void SetData(int renownNeeded, SimpleReward reward, bool rewardClaimed = false, 
		GWSizer parentSizer = null)
	{
		RewardData = reward;
		RenownNeededLabel.text = HelperFunctions.LocalizeInt(renownNeeded);
		ParentSizer = parentSizer;

		// RewardClaimedIcon and Background are null-checked, so prefabs without them still work.
		if (RewardClaimedIcon != null)
		{
			RewardClaimedIcon.enabled = rewardClaimed;
		}
		if (Background != null)
		{
			Background.spriteName = "group_inner";
			if (rewardClaimed) Background.spriteName = Background.spriteName + "_pos";
		}

		// Stat rewards show a skill icon and a text id built from the upper-cased type, for
		// example "attack" gives "[PLUS_N_ATTACK]". Income types take their icon and text from the
		// reward type. Any other type uses RewardItem if the prefab has one.
		switch (reward.Type)
		{
			case "life":
			case "attack":
			case "armor":
			case "magic":		
				RewardIcon.gameObject.SetActive(true);
				RewardIcon.spriteName = "icon_skill_" + reward.Type;

				RewardText.TextId(String.Format("[PLUS_N_{0}]", reward.Type.ToUpperInvariant()), reward.Amount);

				if (RewardItem != null)
				{
					RewardItem.gameObject.SetActive(false);
				}
				break;
			case "dailyIngotIncome":
			case "income":
				var container = reward.AsRewardTypeContainer;
				IconTextureHelper.SetSpriteFromType(RewardIcon, container.RewardType);
				RewardText.text = RewardTypeHelperFunctions.GetTextFromType(container.RewardType, reward.Amount, container.Id);
				RewardIcon.gameObject.SetActive(true);
				if (RewardItem != null)
				{
					RewardItem.gameObject.SetActive(false);
				}
				break;
			default:
				if (RewardItem != null)
				{
					RewardIcon.gameObject.SetActive(false);
					RewardItem.gameObject.SetActive(true);
					RewardItem.Init(reward);
				}
				container = reward.AsRewardTypeContainer;
				RewardText.text = RewardTypeHelperFunctions.GetTextFromType(container.RewardType, reward.Amount, container.Id);
				break;
		}
	}

	// Called by button prefab event: OnPress
	public void OnSelection()
	{
		// Selection does nothing until SetData has stored a reward.
		if(RewardData != null)
		{
			HelperFunctions.LaunchUnlockHelp(RewardData, gameObject);
		}
	}
	
	// Called by button prefab event: ObjectHasNewParent
	public void ObjectHasNewParent()
	{
		// Same drag handling as FactionRewardItem: scroll view and sizer are off while reparented
		// and restored afterwards.
		if(ParentDragScrollView)
			ParentDragScrollView.enabled = false;
		if(ParentSizer)
			ParentSizer.enabled = false;
	}
	
	// Called by button prefab event: ObjectParentRestored
	public void ObjectParentRestored()
	{
		if(ParentDragScrollView)
			ParentDragScrollView.enabled = true;
		if(ParentSizer)
			ParentSizer.enabled = true;
	}
}

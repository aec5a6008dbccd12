/*
 * Overview tab for class events: fills the boss, holding-kingdom and quest panels from the live
 * event data, and shows round-based progress and score. Activate hides the parent menu's blocker,
 * and Deactivate shows it again while the player still lacks the event's class, so the two calls
 * work as a pair. InitInfo sets the user's current kingdom to the event kingdom, and
 * ShowQuestMenuIfPossible sets it again before pushing a quest menu for the event quest.
 */
using System;
using UnityEngine;

public class ClassEventOverviewTab : LiveEventsOverviewTab
{
	public UILabel MenuTitle;
	public UITexture Boss;
	public UILabel BossName;
	public UILabel BossFlavour;
	public UITexture BossImage;
	public UILabel Points;
	public UITexture Troop;
	public UILabel TroopType;
	public UITexture TroopImage;
	public GWButton QuestButton;
	public QuestMenu QuestMenuPrefab;

	private LiveEventsReward currentRewardDisplay;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		if (liveEventsData == null)
			return;

		// An EnergyPerDay of exactly 8 selects the [CLASS_EVENT] title; any other value uses
		// [CLASS_EVENT_NEW].
		if(liveEventsData.EnergyPerDay == 8)
			MenuTitle.TextId("[CLASS_EVENT]");
		else
			MenuTitle.TextId("[CLASS_EVENT_NEW]");
	}

	public override void Activate()
	{
		base.Activate();

		ParentLiveEventsMenu.Blocker.SetActive(false);
	}

	protected override void InitInfo()
	{
		base.InitInfo();
		GWGameState.Inst.UserData.CurrentKingdomId = eventKingdom.Id;
		var bossData = GWGameState.Inst.WorldData.GetHeroClass(liveEventsData.GachaTroop);

		SetBackgrounds(new UITexture[] { Boss, Progress, Battles, Troop }, BackgroundArea, "Arena");

		if(bossData != null)
		{
			BossName.TextId(bossData.Name);
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(BossImage, bossData.Code));
		}

		KingdomData holdingKingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
		if (holdingKingdom != null)
			TroopType.TextId(holdingKingdom.Name);
		if (holdingKingdom != null)
			TroopImage.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, holdingKingdom.MapIndex), holdingKingdom.FileBase, false, false, default(Rect), () => { TroopImage.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, holdingKingdom.MapIndex), holdingKingdom.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false); }, false);

		GWProgressQuest questData = GWGameState.Inst.UserData.GetQuestProgressData(liveEventsData.QuestId);
		// The quest button stays visible when there is no progress record or its Status is below
		// 3, and it becomes the initial selection only while visible.
		if (questData != null)
			QuestButton.gameObject.SetActive(questData.Status < 3);
		else if(questData == null)
			QuestButton.gameObject.SetActive(true);

		InitialSelection = QuestButton.gameObject.activeSelf ? QuestButton : null;
	}

	protected override void SetProgressData() 
	{
		LiveEventsReward currentReward = liveEventsData.GetCurrentStageData();

		string progressText = string.Empty;
		float progress = 0f;
		int battlesInEvent = liveEventsData.BattleArray.Length;
		int battlesWon = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);
		// Rounds are whole passes over BattleArray. For example, 7 wins with 3 battles gives round
		// 3, with 1 win so far this round.
		int currentRound = (battlesWon / battlesInEvent) + 1;
		int battlesWonThisRound = (battlesWon % battlesInEvent);

		if (currentReward != null)
		{
			currentRewardDisplay = liveEventsData.GetStageData(currentReward.Index);

		if (currentRewardDisplay != null)
		{
			// Bar and text compare the round with the reward stage count: round 3 of 5 gives 0.6
			// and "3/5", while round 7 of 5 is clamped to 1 and "5/5".
			progress = Mathf.Clamp01((float)currentRound / (float)liveEventsData.RewardStageArray.Length);
			progressText = string.Format("{0}/{1}", Mathf.Clamp(currentRound, 0, liveEventsData.RewardStageArray.Length), liveEventsData.RewardStageArray.Length);
		}
		}

		StageName.TextId("[N_DASH_N]", LocalizationMgr.GetText("[ROUND_N]", currentRound), LocalizationMgr.GetText("[N_VICTORIES]", string.Format("{0}/{1}", battlesWonThisRound, battlesInEvent)));
		StageProgress.TextId(progressText);
		StageBar.value = progress;
	}

	protected override void SetDamageDone() 
	{
		DamageDone.TextId("[N_CHAMPIONS_DEFEATED]", liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon));
		Points.TextId("[N_POINTS]", liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore));
	}

	protected override void UpdateProgress()
	{
		base.UpdateProgress();
		// After the base refresh, this re-runs the component's OnEnable handler.
		OnEnable();
	}

	public void ShowQuestMenuIfPossible()
	{
		GWGameState.Inst.UserData.CurrentKingdomId = liveEventsData.Kingdom;
		int currentQuest = liveEventsData.QuestId;

		// A QuestId of 0 shows a no-quests message instead of opening the quest menu.
		if (currentQuest == 0)
			MessageDialog.ShowMessage("[NO_QUESTS]", "[NO_AVAILABLE_QUESTS_IN_KINGDOM]", "[OK]");
		else
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(QuestMenuPrefab, menuData: new QuestMenu.QuestInitData(currentQuest, true));
	}

	public override void Deactivate()
	{
		base.Deactivate();

		// The blocker comes back on leaving the tab unless the player owns the class derived from
		// GachaTroop.
		if(!GWGameState.Inst.UserData.HasClass(GWUserData.GetClassCodeFromId(liveEventsData.GachaTroop)))
			ParentLiveEventsMenu.Blocker.SetActive(true);
	}

}

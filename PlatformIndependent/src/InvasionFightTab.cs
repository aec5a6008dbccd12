/*
 * Shows the invasion event's fight tab: the generic fight tab plus a reward preview for the
 * current stage. After the base refresh loads fresh event data, this class reports the player's
 * individual score to an achievement and a trophy check, then fills the stage reward widgets.
 */
using System;
using UnityEngine;

public class InvasionFightTab : LiveEventsFightTab
{
    public UILabel StageReward;
    public UITexture RewardIcon;
    public UILabel RewardAmount;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        if (liveEventsData == null)
        {
            return;
        }
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void RefreshData()
    {
        base.RefreshData();
        if (liveEventsData == null)
        {
            return;
        }

        int score = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore);
        PlatformIndependent.AchievementManager.UpdateAchievementStatic(41, score);
        // Any individual score of 50 or more triggers the trophy award call on every refresh.
        if (score >= 50)
        {
            GWTrophyMgr.Inst.AwardTrophyChecked("Siegebreaker");
        }

        // Stages are zero-based, so current stage 0 is shown as stage 1.
        StageReward.TextId("[STAGE_N_REWARD]", liveEventsData.GetCurrentStage() + 1);
        if (liveEventsData.StageArray.Length < 1)
        {
            return;
        }

        LiveEventsReward stageReward = liveEventsData.StageArray[liveEventsData.GetCurrentStage()];
        // Only a stage with exactly one reward gets a preview; zero or several rewards hide the
        // label, icon and amount together.
        if (stageReward.RewardArray.Length != 1)
        {
            RewardIcon.gameObject.SetActive(false);
            RewardAmount.gameObject.SetActive(false);
            StageReward.gameObject.SetActive(false);
            return;
        }

        RewardIcon.gameObject.SetActive(true);
        RewardAmount.gameObject.SetActive(true);
        StageReward.gameObject.SetActive(true);
        SimpleReward container = stageReward.RewardArray[0];
        IconTextureHelper.SetTextureFromType(RewardTypeConverters.ConvertSimpleRewardToRewardType(container.Type, 0).RewardType, container.Data, RewardIcon);
        // An amount of 5 is shown as "x5".
        RewardAmount.TextId(string.Format("x{0}", container.Amount));
    }

    protected override void InitInfo()
    {
        eventKingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
        if (eventKingdom == null)
        {
            // Kingdom 3000 is used when the event's kingdom has no data, so eventKingdom is not
            // left null.
            eventKingdom = KingdomDataMgr.Inst.GetKingdomData(3000);
        }

        // Unlike the base InitInfo, this passes the invasion map texture as fileBase and the live
        // events folder as the file path, rather than the kingdom background.
        SetBackgrounds(buttonBackgrounds, tabBackground, "invasion_map", HelperFunctions.GetLiveEventsFilePath(true));

        SetupButtons();
    }
}

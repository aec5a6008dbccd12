/*
 * Runs the raid boss event's overview tab. It shows the final boss's name, flavour text and image,
 * the event kingdom's name and shield, and the player's total boss damage. It also shows the
 * current stage's title, progress text and bar. When the current stage is the boss stage, the
 * stage line reads from the current reward stage instead of per-stage fight counts. RefreshData
 * ends in UpdateProgress, which runs the base update and then OnEnable.
 */
using UnityEngine;

public class RaidBossOverviewTab : LiveEventsOverviewTab
{
    #region Public
    public UITexture           Boss;
    public UILabel             BossName;
    public UILabel             BossFlavour;
    public UITexture           BossImage;
    public UITexture           Kingdom;
    public UILabel             KingdomName;
    public UITexture           KingdomShield;
    #endregion

    /// <summary>
    /// The reward stage shown while the boss stage is current. It is only assigned in
    /// SetProgressData.
    /// </summary>
    private LiveEventsReward currentRewardDisplay = null;
    #region Controller Support
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
    }

    public override void Activate()
    {
        base.Activate();
    }
    #endregion

    #region Data Setup
    public override void RefreshData()
    {
        // The base refresh runs before the null check, so it runs even without event data.
        base.RefreshData();

        if (liveEventsData == null)
            return;

        int bossTroopId = 0;
        LiveEventsReward bossData = liveEventsData.GetCurrentStageData();

        if (bossData != null)
            bossTroopId = bossData.DisplayTroopId;

        GWTroopData bossTroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(bossTroopId);

        if (bossTroopData == null)
            bossTroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(6489); // failsafe

        // Only reached when event data exists.
        UpdateProgress();
    }
    protected override void InitInfo()
    {
        base.InitInfo();

        
        SetBackgrounds(new UITexture[] {Boss, Progress, Battles, Kingdom}, BackgroundArea, eventKingdom.FileBase);

        int bossTroopId = 0;
        // Taking the stage for int.MaxValue picks the stage reached by the largest possible score,
        // which this tab treats as the boss stage.
        LiveEventsReward bossData = liveEventsData.GetStageData(liveEventsData.GetStageFromScore(int.MaxValue));

        if (bossData != null)
            bossTroopId = bossData.DisplayTroopId;

        GWTroopData bossTroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(bossTroopId);

        if (bossTroopData != null)
        {
            BossName.TextId(bossTroopData.Name);
            BossFlavour.TextId(bossTroopData.Description);
            BossImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(bossTroopData.FileBase), bossTroopData.FileBase, false, false, default(Rect), () => BossImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(bossTroopData.FileBase), bossTroopData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom));
        }

        KingdomName.TextId(eventKingdom.Name);
        // The shield path comes from the kingdom's map index, and the texture name from its
        // FileBase.
        KingdomShield.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, eventKingdom.MapIndex), eventKingdom.FileBase, false, true, default(Rect), () => KingdomShield.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, eventKingdom.MapIndex), eventKingdom.FileBase));
    }

    /// <summary>
    /// Builds the stage line. With no current stage, the title, name and progress stay empty and
    /// the bar is 0.
    /// </summary>
    protected override void SetProgressData()
    {
        int troopId = 0;
        LiveEventsReward currentStageData = liveEventsData.GetCurrentStageData();
        if (currentStageData != null)
            troopId = currentStageData.DisplayTroopId;

        int bossTroopId = 0;
        LiveEventsReward BossData = liveEventsData.GetStageData(liveEventsData.GetStageFromScore(int.MaxValue));

        if (BossData != null)
            bossTroopId = BossData.DisplayTroopId;

        GWTroopData bossTroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(bossTroopId);
        GWTroopData currentTroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId);

        string stageDisplayName = string.Empty;
        string stageTitle = string.Empty;
        string stageProgress = string.Empty;
        float stageFillAmount = 0;

        if (currentStageData != null)
        {
            // if the displayed stage is the boss stage, we want to override it manually
            if(currentStageData == BossData)
            {
                currentRewardDisplay = liveEventsData.GetCurrentRewardStage();

                if (currentRewardDisplay != null)
                {
                    // For example, 40 of 200 gives a fill of 0.2 and the text "40/200".
                    stageFillAmount = (float)currentRewardDisplay.Current / (float)currentRewardDisplay.Total;
                    stageTitle = currentRewardDisplay.Name;
                    stageProgress = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(currentRewardDisplay.Current), HelperFunctions.LocalizeInt(currentRewardDisplay.Total));
                }
                if (bossTroopData != null)
                {
                    stageDisplayName = LocalizationMgr.GetText(bossTroopData.Name); ;
                }
                else
                {
                    stageDisplayName = LocalizationMgr.GetText("[RAIDBOSS]");
                }

            }
            else
            {
                // A current troop whose FileBase contains "boss" is named directly. Any other
                // troop is grouped as minions.
                if(currentTroopData != null && HelperExtensions.ContainsCaseInsenitive(currentTroopData.FileBase, "boss"))
                {
                    stageDisplayName = LocalizationMgr.GetText(currentTroopData.Name);
                }
                else
                {
                    stageDisplayName = LocalizationMgr.GetText("[MINIONS]");
                }

                stageTitle = currentStageData.Name;
                // Progress is fights won over fights for the current stage, for example "3/5",
                // with the bar taken from that stage's completion percentage.
                stageProgress = string.Format("{0}/{1}", liveEventsData.GetProgressForStage(liveEventsData.GetCurrentStage(), true), liveEventsData.GetFightsForStage(liveEventsData.GetCurrentStage()));
                stageFillAmount = liveEventsData.GetPercentageCompleteForStage(liveEventsData.GetCurrentStage());
            }
        }
        // Combined as "[N_DASH_N]", with the stage title first and the display name second.
        StageName.TextId("[N_DASH_N]", stageTitle, stageDisplayName);
        StageProgress.TextId(stageProgress);
        StageBar.value = stageFillAmount;
    }

    protected override void SetDamageDone()
    {
        // Damage shown is the player's event score.
        DamageDone.TextId("[N_BOSS_DAMAGE]", HelperFunctions.LocalizeInt(liveEventsData.GetPlayerScore()));
    }

    protected override void UpdateProgress()
    {
        base.UpdateProgress();
        // OnEnable is called directly, so its work repeats after each progress update without the
        // object being toggled.
        OnEnable();
    }

    #endregion

   }

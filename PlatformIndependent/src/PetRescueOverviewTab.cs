/*
 * Runs the pet rescue event's overview tab. It shows the event pet's name and image, stage
 * progress counted in individual battles won, and pet mastery on two arc bars with the next
 * mastery reward. It also keeps an end-time label current. Activate starts a loop that redraws the
 * end time every 20 seconds, and Deactivate stops it through the stored handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetRescueOverviewTab : LiveEventsOverviewTab
{
    #region Public
    public UILabel           MasteryCurrent;
    public UILabel           MasteryProgress;
    public RewardCycleOverridableDisplayItem MasteryBonus;
    public GWArcProgressBar  MasteryBar;
    public GWArcProgressBar  NextMasterBonusBar;
    public UITexture         PetBackground;
    public UILabel           PetName;
    public UILabel           PetSubtitle;
    public UITexture         PetImage;
    public UILabel           EndTimeLabel;
    public UITexture         RewardsBackground;
    #endregion

    /// <summary>
    /// Handle of the running end-time loop, so Deactivate can stop it. It is null whenever no loop
    /// has been started or after Deactivate.
    /// </summary>
    private Coroutine TimeRefreshCoroutine = null;

    #region Controller Support
    public override void Activate()
    {
        base.Activate();
        TimeRefreshCoroutine = StartCoroutine(UpdateExpiryTime());

    }
    public override void Deactivate()
    {
        base.Deactivate();
        // Guards the case where Deactivate runs without a prior Activate.
        if (TimeRefreshCoroutine != null)
            StopCoroutine(TimeRefreshCoroutine);
        TimeRefreshCoroutine = null;
    }
    #endregion

    #region Data Setup
    protected override void InitInfo()
    {
        base.InitInfo();
        SetBackgrounds(new UITexture[] { PetBackground, Progress, Battles, RewardsBackground }, BackgroundArea, eventKingdom.FileBase);
      
        // The pet is looked up by the event's GachaTroop id.
        PetData pet = PetDataMgr.Inst.GetPetData(liveEventsData.GachaTroop);
        PetName.TextId(pet.LocalizedName);

        // The fit callback repeats the same path and name so the image is sized to the widget once
        // the texture has loaded.
        PetImage.SetTextureName(HelperFunctions.GetPetTextureFilePath(pet.FileBase), pet.FileBase, false, false, default(Rect), () => PetImage.FitInWidget(HelperFunctions.GetPetTextureFilePath(pet.FileBase), pet.FileBase));
    }

    protected override void SetProgressData()
    {
        int progress = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);
        int totalStages = liveEventsData.StageArray.Length;
        if (totalStages <= 0)
            totalStages = 0;
        // Mathf.Lerp clamps its ratio to 0..1, so 3 battles won out of 10 stages gives 0.3, and
        // progress past the stage count shows a full bar.
        StageBar.value = Mathf.Lerp(0, 1, (float)progress / (float)totalStages);
        StageProgress.text = string.Format("{0} / {1}", HelperFunctions.LocalizeInt(progress), HelperFunctions.LocalizeInt(totalStages));
    }

    protected override void SetBattlesRemaining()
    { }

    protected override void SetDamageDone()
    {
        MasteryCurrent.text = HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.PetMastery);
        GWEconomyModel modle = GWGameState.Inst.EconomyModel;
        int currMastery = GWGameState.Inst.UserData.PetMastery;
        int r1 = modle.PetMasteryRewardLevels[0];
        int r2 = modle.PetMasteryRewardLevels[1];
        int r3 = modle.PetMasteryRewardLevels[2];
        // Fraction of the way through the current r2-sized block: with r2 = 100 and mastery 250,
        // this gives 50 / 100 = 0.5.
        float o1 = ((float)(currMastery % r2) / (float)r2);
        // pos counts the r2 blocks in one r3 cycle, and next is the current block within that
        // cycle. With r2 = 100 and r3 = 500, pos is 5, and mastery 450 gives next = 4, so pos ==
        // next + 1 selects the last reward. Mastery 250 gives next = 2 and selects the
        // second-to-last reward.
        int pos = Mathf.FloorToInt((float)r3 / (float)r2);
        int next = Mathf.FloorToInt((float)(currMastery % r3) / (float)r2);
        if(pos == next+1)
        {
            MasteryBonus.Init(modle.PetMasteryRewards[modle.PetMasteryRewards.Length - 1]);
        }
        else
        {
            MasteryBonus.Init(modle.PetMasteryRewards[modle.PetMasteryRewards.Length - 2]);
        }
        // The next multiple of r1 above the current mastery, taken as a fraction of r2 and reduced
        // to its fractional part. With r1 = 25 and r2 = 100, mastery 260 gives 275 / 100 = 2.75,
        // so 0.75. Mastery 290 gives 300 / 100 = 3.0, a zero remainder, which is shown as a full
        // bar instead.
        float o2 = (float)(currMastery - (currMastery % r1) + r1) / (float)r2;
        o2 -= Mathf.Floor(o2);
        if (o2 == 0)
            o2 = 1;
        
        MasteryBar.FillAmountPercent = o1;
        NextMasterBonusBar.FillAmountPercent = o2;
        // The label shows current mastery over the next multiple of r2: 250 shows "250 / 300", and
        // exactly 300 shows "300 / 400".
        MasteryBar.SetLabels(HelperFunctions.LocalizeInt(currMastery), string.Format("{0} / {1}", HelperFunctions.LocalizeInt(currMastery), HelperFunctions.LocalizeInt(currMastery-(currMastery%r2) + r2) ) );
    }

    /// <summary>
    /// Loops until stopped. Every 20 seconds it reads the pet rescue event's end time, converts it
    /// from epoch milliseconds, and at the end of the frame starts the label update on GWGameState.
    /// When no event times are found, the label is left as it was.
    /// </summary>
    private IEnumerator UpdateExpiryTime()
    {
        long currentServerTime = 0;
        while (true)
        {
            currentServerTime = GWGameState.Inst.CurrentServerTime;
            var leData = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.PetRescue);
            if (leData != null)
            {
                System.DateTime EndTime = TimeUtil.EpochToDateTime(leData.EndDateMilliseconds, true);
                HelperFunctions.DoActionAtEndOfFrame(() => GWGameState.Inst.StartCoroutine(HelperFunctions.SetStartsInLabel(EndTimeLabel, EndTime, "[PETRESCUE_ENDS_IN_DAYS]", "[PETRESCUE_ENDS_IN_HOURS]")));
            }
            yield return new WaitForSeconds(20);
        }
    }
    #endregion

}

/*
 * Shows the invasion event's overview tab: a fixed boss icon, the event's gacha troop and its
 * type, and progress toward the current stage. The base class drives initialisation and refresh.
 * The overrides here replace the progress text and bar, the damage line and the backgrounds with
 * invasion-specific keys and textures.
 */
using System;
using UnityEngine;

public class InvasionOverviewTab : LiveEventsOverviewTab
{
    public UITexture Boss;
    public UILabel BossName;
    public UILabel BossFlavour;
    public UITexture BossImage;
    public UITexture Troop;
    public UILabel TroopType;
    public UITexture TroopImage;
    private LiveEventsReward currentRewardDisplay = null;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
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

        int largeIconId = 0;
        // With no current stage data, the troop id stays 0.
        LiveEventsReward currentReward = liveEventsData.GetCurrentStageData();
        if (currentReward != null)
        {
            largeIconId = currentReward.DisplayTroopId;
        }

        GWTroopData troop = GWGameState.Inst.TroopDataMgr.GetTroopData(largeIconId);
        if (troop == null)
        {
            // Troop 6489 is the lookup used when the stage's display troop id gives no troop data.
            troop = GWGameState.Inst.TroopDataMgr.GetTroopData(6489);
        }

        UpdateProgress();
    }

    protected override void InitInfo()
    {
        base.InitInfo();
        // The progress, battles and troop panels all share the event kingdom's background, cut out
        // over BackgroundArea.
        SetBackgrounds(new UITexture[] { Progress, Battles, Troop }, BackgroundArea, eventKingdom.FileBase);

        // Anchors are cleared before the fixed big icon is assigned to the boss texture.
        Boss.ClearAnchors();
        Boss.SetTextureName(HelperFunctions.GetLiveEventsFilePath(true), "invasion_bigicon.png", false, true);

        GWTroopData gatchaTroop = GWGameState.Inst.TroopDataMgr.GetTroopData(liveEventsData.GachaTroop);
        if (gatchaTroop != null)
        {
            // Fitting runs in the completion callback, once the troop texture has loaded. It pins
            // the image to the widget's left and bottom edges.
            TroopImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(gatchaTroop.FileBase), gatchaTroop.FileBase, false, false, default(Rect), () =>
            {
                TroopImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(gatchaTroop.FileBase),
                    gatchaTroop.FileBase,
                    GWTextureManager_UITextureExtensions.HorizontalAnchor.Left,
                    GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom);
            });
        }

        // A troop type of "Beast" becomes the key "[TROOPTYPE_BEAST]"; the type is upper-cased so
        // the key matches whatever casing the data uses.
        TroopType.TextId(string.Format("[TROOPTYPE_{0}]", liveEventsData.TroopType.ToUpper()));
    }

    protected override void SetProgressData()
    {
        // Empty strings and a zero bar are the defaults shown when there is no current stage or
        // its data can't be found.
        LiveEventsReward currentSelected = liveEventsData.GetCurrentStageData();
        string descriptionStr = string.Empty;
        string stageName = string.Empty;
        string progress = string.Empty;
        float barValue = 0;
        if (currentSelected != null)
        {
            currentRewardDisplay = liveEventsData.GetStageData(currentSelected.Index);
            if (currentRewardDisplay != null)
            {
                // The ratio is clamped, so 30 of 120 gives 0.25 and 150 of 120 gives 1. The float
                // cast avoids integer division.
                barValue = Mathf.Clamp01((float)currentRewardDisplay.Current / currentRewardDisplay.Total);
                // The visible stage number is one-based, but the description key below uses the
                // raw index, so stage index 0 shows "1" with the text for "[INVASION_STAGE_0]".
                stageName = LocalizationMgr.GetText("[STAGE_N]", currentRewardDisplay.Index + 1);
                progress = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(currentRewardDisplay.Current), HelperFunctions.LocalizeInt(currentRewardDisplay.Total));

                descriptionStr = LocalizationMgr.GetText(string.Format("[INVASION_STAGE_{0}]", currentRewardDisplay.Index));
            }
        }

        // On the last stage the bar and the progress count are hidden. The name line is still
        // filled in.
        if (currentSelected != null && currentSelected.Index == liveEventsData.StageArray.Length - 1)
        {
            StageBar.gameObject.SetActive(false);
            StageProgress.gameObject.SetActive(false);
        }

        StageName.TextId("[N_DASH_N]", stageName, descriptionStr);
        StageProgress.TextId(progress);
        StageBar.value = barValue;
    }

    protected override void SetDamageDone()
    {
        // The player's score is shown as the number of towers destroyed.
        DamageDone.TextId("[N_TOWERS_DESTROYED]", HelperFunctions.LocalizeInt(liveEventsData.GetPlayerScore()));
    }

    protected override void UpdateProgress()
    {
        base.UpdateProgress();
        // After the base progress update, OnEnable is called as well.
        OnEnable();
    }
}

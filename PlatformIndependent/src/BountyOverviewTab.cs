/*
 * Fills the bounty event overview with the gacha troop picture, the kingdom backgrounds, stage
 * progress and the player's points. Progress comes from the current reward stage when there is
 * one, and otherwise from the battle index against the number of battles.
 */
using UnityEngine;

public class BountyOverviewTab : LiveEventsOverviewTab {

    public UILabel CurrentPointsLabel;
    public UITexture TroopImage;

    public UITexture[] ButtonBackgrounds;

    private GWTroopData GachaTroopData;

    protected override void InitInfo() {
        if (liveEventsData == null) {
            return;
        }

        base.InitInfo();

        GachaTroopData = GWTroopDataMgr.Inst.GetTroopData(liveEventsData.GachaTroop);

        if (GachaTroopData != null) {
            // Lazy Load
            TroopImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(GachaTroopData.FileBase), false, true, default(Rect), () => {
                TroopImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(GachaTroopData.FileBase), GachaTroopData.FileBase, fillLeft: false);
            });
         }

        SetBackgrounds(ButtonBackgrounds, BackgroundArea, eventKingdom.FileBase);
    }

    protected override void SetProgressData() {
        if (liveEventsData == null) {
            return;
        }

        LiveEventsReward currentReward = liveEventsData.GetCurrentRewardStage();

        if (currentReward != null) {
            StageName.TextId(currentReward.Name);
            StageProgress.text = string.Format("{0} / {1}", currentReward.Current, currentReward.Total);
            StageBar.value = (float)currentReward.Current / (float)currentReward.Total;
        } else {
            // Without a current reward, progress counts battles: with CurrentBattleIndex 5 of 5
            // battles, the name shows stage 5 rather than 6 and the progress reads 5 / 5.
            int totalBattles = liveEventsData.BattleArray != null ? liveEventsData.BattleArray.Length : 0;
            StageName.TextId("[STAGE_N]", Mathf.Min(liveEventsData.CurrentBattleIndex + 1, totalBattles));
            StageProgress.text = string.Format("{0} / {1}", liveEventsData.CurrentBattleIndex, totalBattles);
            StageBar.value = (float)liveEventsData.CurrentBattleIndex / (float)totalBattles;
        }

        CurrentPointsLabel.TextId("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore)));
    }

    /// <summary>
    /// Left empty so the base tab's damage display is not filled for bounty events.
    /// </summary>
    protected override void SetDamageDone() {
        // Remove damage, not shown in bounty event design
    }

}

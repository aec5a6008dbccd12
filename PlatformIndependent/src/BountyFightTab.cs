/*
 * Links the stage buttons into a grid for controller navigation, and refreshes the total bounty
 * points and the default selection. Stages fill columns of NumPerCol from top to bottom, with the
 * columns running left to right.
 */
using UnityEngine;

public class BountyFightTab : LiveEventsFightTab {

    public UILabel TotalBountyPointsLabel;

    public int NumPerCol = 4;

    protected override void SetupButtons() {
        base.SetupButtons();
        
        int index;
        int indexRight;
        for (int i = 0; i < FightStageDisplays.Length; i++) {
            index = i - 1;
            indexRight = i - NumPerCol;

            // Up and down links stay inside a column: with NumPerCol 4, stage 4 starts a new
            // column and gets no up link, while stage 5 links up to 4 and left to 1.
            if(index >= 0 && i % NumPerCol != 0) {
                FightStageDisplays[i].LinkUp = FightStageDisplays[index];
                FightStageDisplays[index].LinkDown = FightStageDisplays[i];
            }

            if(indexRight >= 0) {
                FightStageDisplays[i].LinkLeft = FightStageDisplays[indexRight];
                FightStageDisplays[indexRight].LinkRight = FightStageDisplays[i];
            }
        }
    }

    protected override void UpdateProgress() {
        base.UpdateProgress();

        string pointsText = HelperFunctions.ColourString(HelperFunctions.RarityToColor(TroopRarity.Epic), HelperFunctions.LocalizeInt(liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore)), false);
        TotalBountyPointsLabel.TextId("[YOU_HAVE_N_PTS]", pointsText);

        // There is no break, so the last enabled stage wins; if no stage is enabled, the previous
        // selection stays.
        for (int i = 0; i < FightStageDisplays.Length; i++) {
            if (!FightStageDisplays[i].Disabled) {
                InitialSelection = FightStageDisplays[i];
                
            }
        }

        if (Menu != null && this.gameObject.activeInHierarchy) {
            Menu.SelectedElement = InitialSelection;
        }
    }
}

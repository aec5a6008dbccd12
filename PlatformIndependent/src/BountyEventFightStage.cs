/*
 * Shows one bounty battle as a selectable stage and starts its fight. Init stores the event data
 * and battle index that LaunchBountyFight needs later, so a stage whose Init never ran does
 * nothing when launched. With no energy left, the launch shows a dialog instead of the fight.
 */
using UnityEngine;

public class BountyEventFightStage : LiveEventsFightStage {
    public UILabel BountyPointsLabel;

    private LiveEventsData BountyEventsData;
    private int BountyBattleIndex = -1;

    public override void Init(LiveEventsData eventsData, LiveEventsReward eventsReward, System.Action callback)
    {
        // The reward index is zero-based and the stage number one-based: Index 0 gives stage 1.
        stageNumber = eventsReward.Index + 1;
        UpdateProgress(eventsData, eventsReward);
        BountyEventsData = eventsData;
        BountyBattleIndex = eventsReward.Index;

        Label.text = HelperFunctions.LocalizeInt(BountyBattleIndex + 1);

        BountyPointsLabel.TextId("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(eventsReward.Points));

    }
    public override void UpdateProgress(LiveEventsData eventData, LiveEventsReward eventReward) {
        base.UpdateProgress(eventData, eventReward);

        // Locks the stage when its entry in StageArray, found at the same reward index, is Locked.
        this.Disabled = eventData.StageArray[eventReward.Index].State == LiveEventsReward.RewardState.Locked;
    }

    public void LaunchBountyFight() {
        if(BountyEventsData == null) {
            return;
        }

        if (BountyEventsData.Energy <= 0) {
            MessageDialog.ShowMessage("[ERROR]", "[LIVE_EVENT_NO_ENERGY]", "[OK]", "[STORE]", result => {
                var parentTab = Parent as LiveEventsMenu;
                if (result == MessageDialog.OK_RESULT && parentTab != null) {
                    parentTab.ToggleOnTab(3);
                }
            });
            return;
        }

        GWMenuSuperSystem.Inst.LaunchLiveEventsPuzzleIntroMode(BountyEventsData.Type, BountyEventsData.Id, BountyBattleIndex);
    }

}

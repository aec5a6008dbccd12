/*
 * Shows one class-event battle with its display troop, its level and its lock or completion state,
 * and launches it. Init picks the battle from BattleArray by the reward index and caches it, and
 * UpdateProgress reads that cached battle's state. Ownership of the class comes from SetHasClass,
 * and until it is called with true the stage stays disabled. The owner must therefore call
 * SetHasClass before Init, or call UpdateProgress again afterwards.
 */
using UnityEngine;
/// <summary>
/// Live Events Fight Stage
/// </summary>
public class ClassEventFightStage : LiveEventsFightStage {

    public UILabel Stage;
    public UILabel Subtitle;
    public UITexture StageIcon;
    public UILabel StageLevel;
    public UILabel StageNumOfTowers;

    LiveEventsData eventData;
    LiveEventsReward eventReward;
    LiveEventsBattle stageBattle;
    bool hasClass;


    /// <summary>
    /// Initializes this fight stage.
    /// </summary>
    /// <param name="eventsData">Event data.</param>
    /// <param name="eventsReward">Event reward.</param>
    /// <param name="callback">Callback Action when done.</param>
    public override void Init(LiveEventsData eventsData, LiveEventsReward eventsReward, System.Action callback) {
        if(eventsData == null || eventsReward == null) {
            return;
        }

        this.eventData = eventsData;
        this.eventReward = eventsReward;
        // BattleArray must hold an entry at the reward's index; the battle cached here drives both
        // InitInfo and UpdateProgress.
        this.stageBattle = eventData.BattleArray[eventReward.Index];
        // Runs after stageBattle is set, since UpdateProgress reads it.
        UpdateProgress(eventData, eventReward);
        this.InitInfo();
    }


    void InitInfo() {
        GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(stageBattle.DisplayTroopId);

        if (troopData != null) {
            Stage.TextId(troopData.Name);
        }
        // The battle level is shown through the points text.
        Subtitle.TextId("[N_POINTS]", HelperFunctions.LocalizeInt(stageBattle.Level));

        if (troopData != null) {
            HelperFunctions.SetTextureAndOffset(StageIcon, HelperFunctions.GetTroopTextureFilePath(troopData.FileBase), troopData.FileBase, 0.2f, 0, false, HelperFunctions.ImageRatio.Automatic, 1f);
        }
    }

    /// <summary>
    /// Updates the progress of the fight stage.
    /// </summary>
    /// <param name="eventsData">Event data.</param>
    /// <param name="eventsReward">Event reward.</param>
    public override void UpdateProgress(LiveEventsData eventsData, LiveEventsReward eventsReward) {
        if (eventsData == null || eventsReward == null) {
            return;
        }

        if (this.DisabledPrefab != null) {
            this.DisabledPrefab.SetActive(stageBattle.State == LiveEventsReward.RewardState.Locked);
        }

        if (this.Completed != null) {
            this.Completed.SetActive(stageBattle.State == LiveEventsReward.RewardState.Complete);
        }

        // Only completion or a missing class blocks selection; a locked battle only shows the
        // disabled prefab.
        this.Disabled = stageBattle.State == LiveEventsReward.RewardState.Complete || !hasClass;
        StageLevel.text = HelperFunctions.LocalizeInt(stageBattle.Level);
    }

    public void LaunchClassFight() {
        if (eventData == null) {
            return;
        }

        // Zero or negative energy shows the dialog; on OK_RESULT, when the parent is a
        // LiveEventsMenu, it switches to tab 3.
        if (eventData.Energy <= 0) {
            MessageDialog.ShowMessage("[ERROR]", "[LIVE_EVENT_NO_ENERGY]", "[OK]", "[STORE]", result => {
                var parentTab = Parent as LiveEventsMenu;
                if (result == MessageDialog.OK_RESULT && parentTab != null) {
                    parentTab.ToggleOnTab(3);
                }
            });
            return;
        }

        GWMenuSuperSystem.Inst.LaunchLiveEventsPuzzleIntroMode(eventData.Type, eventData.Id, eventReward.Index);
    }

    public void SetHasClass(bool ownsClass) {
        hasClass = ownsClass;
    }
}

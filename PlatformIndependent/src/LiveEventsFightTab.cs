/*
 * Drives a live event's fight tab: one stage display per entry in FightStageDisplays, the fight
 * button handler and the remaining energy label. Init builds the backgrounds and buttons only when
 * event data exists, then marks the tab as initialised. Later refreshes rebuild the buttons and
 * progress from the event data the parent menu supplies. UpdateProgress also chooses which stage
 * display starts selected. Subclasses change InitInfo, SetupButtons or UpdateProgress to vary the
 * layout.
 */
using System;
using UnityEngine;

public class LiveEventsFightTab : LiveEventsMenuTab
{
    public LiveEventsFightStage[] FightStageDisplays;
    public UIWidget tabBackground;
    public UITexture[] buttonBackgrounds;
    public UILabel energyRemaining;

    protected KingdomData eventKingdom = null;
    protected bool isInited = false;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        if (liveEventsData == null)
        {
            return;
        }

        // InitInfo and the first progress update need liveEventsData, so they are skipped entirely
        // when the base Init found no event data.
        InitInfo();
        isInited = true;
        UpdateProgress();
    }

    public override void RefreshData()
    {
        base.RefreshData();

        SetupButtons();
        UpdateProgress();
    }

    public virtual void OnFightButtonClick()
    {
        if (liveEventsData == null)
        {
            return;
        }

        // Pet rescue events can be fought with zero energy. Every other type shows the no-energy
        // dialog instead of launching a fight.
        if (liveEventsData.Energy <= 0 && liveEventsData.Type != LiveEventsData.EventType.PetRescue)
        {
            MessageDialog.ShowMessage("[ERROR]", "[LIVE_EVENT_NO_ENERGY]", "[OK]", "[STORE]", (MessageDialog.Delegate)((int result) =>
            {
                // Dialog result 1 switches the parent menu to the step gacha tab; any other result
                // just closes the dialog.
                if (result == 1 && ParentLiveEventsMenu != null)
                {
                    ParentLiveEventsMenu.ToggleOnTab((int)LiveEventsMenu.LiveEventTabs.StepGacha);
                }
            }), null);

            return;
        }

        GWMenuSuperSystem.Inst.LaunchLiveEventsPuzzleIntroMode(liveEventsData.Type, liveEventsData.Id);
    }

    protected virtual void InitInfo()
    {
        eventKingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
        if (eventKingdom == null)
        {
            eventKingdom = KingdomDataMgr.Inst.GetKingdomData(3000);
        }

        SetBackgrounds(buttonBackgrounds, tabBackground, eventKingdom.FileBase);

        SetupButtons();
    }

    protected virtual void UpdateProgress()
    {
        if (liveEventsData == null)
        {
            return;
        }

        for (int i = 0; i < FightStageDisplays.Length; ++i)
        {
            // Display i is given the stage data for index i, so display order must match stage
            // order.
            FightStageDisplays[i].UpdateProgress(liveEventsData, liveEventsData.GetStageData(i));
            if (i == liveEventsData.GetCurrentStage())
            {
                // The display for the current stage becomes the initial selection. Menu focus is
                // moved to it only while the tab is active in the hierarchy.
                InitialSelection = FightStageDisplays[i];

                if (Menu != null && gameObject.activeInHierarchy)
                {
                    Menu.SelectedElement = FightStageDisplays[i];
                }
            }
        }
    }

    public void OnEnable()
    {
        UpdateProgress();
    }

    protected virtual void SetupButtons()
    {
        for (int i = 0; i < FightStageDisplays.Length; ++i)
        {
            // Each display is re-initialised with OnFightButtonClick as its callback. All stages
            // therefore share one fight handler.
            FightStageDisplays[i].Init(liveEventsData, liveEventsData.GetStageData(i), OnFightButtonClick);
        }

        if (energyRemaining == null)
        {
            return;
        }

        // The energy label is optional; layouts without it skip this step.
        energyRemaining.TextId("[N_REMAINING]", HelperFunctions.LocalizeInt(liveEventsData.Energy));
    }
}

/*
 * Hosts a live event's tabbed menu and owns the event data its tabs read. Refreshing requests
 * fresh event info from the server behind a loading screen. A time shared by all instances limits
 * how often non-forced refreshes reach the server. When a request fails, the menu closes itself
 * and any guild popup. Tabs get data through GetUpdatedLiveEventData, which re-reads game state at
 * most once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LiveEventsMenu : GWTabPanelMenu
{
    /// <summary>
    /// Each value's integer matches a tab index; Count marks the end of the list.
    /// </summary>
    public enum LiveEventTabs
    {
        Overview,
        Fight,
        Rewards,
        StepGacha,
        GuildLeaderboard,
        OverallLeaderboard,
        Info,
        Count
    }

    public LiveEventTabs ActiveTab;
    public LiveEventTabs InitialTab;
    public LiveEventsData.EventType MenuType;
    public LiveEventsData EventData;
    public GameObject Blocker;
    /// <summary>
    /// Static, so one refresh window covers every live events menu; it is compared with server
    /// time.
    /// </summary>
    protected static long NextUpdateTime = 0L;
    /// <summary>
    /// Set for the rest of a frame after one re-read of the game state data.
    /// </summary>
    protected bool liveEventDataUpdated = false;

    public override int ActiveTabIndex
    {
        get
        {
            return (int)ActiveTab;
        }
        set
        {
            ActiveTab = (LiveEventTabs)value;
        }
    }

    public override int InitialTabIndex
    {
        get
        {
            return (int)InitialTab;
        }
        set
        {
            InitialTab = (LiveEventTabs)value;
        }
    }

    public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
    {
        // Opening the menu always does a forced refresh.
        yield return RefreshData();
    }

    public Coroutine RefreshData(bool forceRefresh = true)
    {
        return GWMaster.Inst.StartCoroutine(RefreshDataCoroutine(forceRefresh));
    }

    private IEnumerator RefreshDataCoroutine(bool forceRefresh)
    {
        // A non-forced refresh inside the refresh window only shows a loading screen for a random
        // 0.5 to 1.5 seconds, without calling the server.
        if (!forceRefresh && GWGameState.Inst.CurrentServerTime < NextUpdateTime)
        {
            yield return DoWithLoadingScreen(HelperFunctions.DoActionAfterDelay(null, UnityEngine.Random.Range(0.5f, 1.5f)));
            yield break;
        }

        GWLiveEventGetInfoLoader liveEventLoader = GWLiveEventGetInfoLoader.Inst;
        yield return DoWithLoadingScreen(liveEventLoader.DoRequest(MenuType));

        if (!liveEventLoader.GetFailed())
        {
            GetUpdatedLiveEventData();
            // The refresh time is multiplied by 1000 before being added to server time, so a value
            // of 60 pushes the next allowed non-forced refresh 60000 server time units ahead.
            NextUpdateTime = GWGameState.Inst.CurrentServerTime + (GWGameState.Inst.Features.LiveEventsRefreshTime * 1000);
        }
        else
        {
            // On failure, one second later any open live events menu and guild popup in the
            // primary menu system are closed.
            DoWithLoadingScreen(HelperFunctions.DoActionAfterDelay(() =>
            {
                LiveEventsMenu liveEventInfo = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<LiveEventsMenu>();
                if(liveEventInfo != null)
                {
                    liveEventInfo.CloseMenu();
                }

                GuildPopup guildPopupMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<GuildPopup>();
                if (guildPopupMenu != null)
                {
                    guildPopupMenu.CloseMenu();
                }
            }, 1f));
        }
    }

    public void RefreshDataNoForce()
    {
        RefreshData(forceRefresh: false);
    }

    public override void Init(GWMenuElement parent)
    {
        // EventData is read for MenuType before base.Init runs.
        EventData = GWGameState.Inst.GetLiveEventData(MenuType);
        base.Init(parent);
    }

    public override void OnPush()
    {
        if (EventData == null)
        {
            // A menu with no data for its event type closes instead of being shown.
            CloseMenu();
            return;
        }
        base.OnPush();
    }

    public override void OnPop()
    {
        base.OnPop();

        for (int i = 0; i < TabButtons.Count; ++i)
        {
            if (TabButtons[i] == null)
            {
                continue;
            }

            // OnPop is passed on only to panels that are live event tabs; empty buttons and other
            // panel types are skipped.
            LiveEventsMenuTab tab = TabButtons[i].ActivatedPanel as LiveEventsMenuTab;
            if (tab == null)
            {
                continue;
            }

            tab.OnPop();
        }
    }

    public LiveEventsData GetUpdatedLiveEventData()
    {
        if (!liveEventDataUpdated)
        {
            liveEventDataUpdated = true;
            // The flag is cleared at the end of the frame, so many tabs refreshing in the same
            // frame share one lookup.
            HelperFunctions.DoActionAtEndOfFrame(() => { liveEventDataUpdated = false; });

            LiveEventsData newData = GWGameState.Inst.GetLiveEventData(MenuType);
            if (newData != null)
            {
                // A null lookup keeps the previous EventData instead of clearing it.
                EventData = newData;
            }
        }

        return EventData;
    }

    public void ShowHelp()
    {
        LiveEventsData.ShowHelp(MenuType);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
        {
            return true;
        }

        // A left stick press shows this event type's help and then still reaches the base handler.
        if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
        }

        return base.OnControllerEvent(controllerEvent);
    }
}

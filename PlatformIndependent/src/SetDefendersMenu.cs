/*
 * Lets the player pick their defense team from a TeamList and save it with GWSetDefendersLoader.
 * The menu acts as the list's parent: the list reports focus changes back, which toggle
 * TeamListActive and the Defend button's highlight, and it can block the menu through BlockUI.
 * OnControllerEvent routes input by that state. Back leaves, West opens the troops menu in defend
 * mode, and input goes to the list while the list is active or blocking. Otherwise confirm saves
 * the chosen team and leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetDefendersMenu : GWMenu, TeamListParent
{
    public TeamList TeamListPrefab;
    public GameObject TeamListObject;
    public GWButton DefendButton;

    private TeamList TeamList { get; set; }

    private GWUserData UserData { get { return GWGameState.Inst.UserData; } }

    private bool IsBusy { get; set; }

    private bool IsBlocked { get; set; }

    private bool TeamListActive { get; set; }

    public int GetCurrentDifficulty()
    {
        return UserData.Difficulty;
    }

    public void Start()
    {
        // This is the same call that OnEnter and DPadLeft use to hand control to the team list.
        TeamList.OnControllerEvent(null, true);
    }

    public override void OnPush()
    {
        base.OnPush();

        var panel = GetComponent<UIPanel>();

        // The list is drawn five depth levels above this menu's panel and is first filled with the
        // user's current defense team.
        TeamList = global::TeamList.Create(this, TeamListPrefab.gameObject, TeamListObject.transform, panel.depth + 5);
        TeamList.Init(UserData, UserData.DefenseTeam, global::TeamList.ConfigFlags.DefenseTeam);
        DefendButton.Selected = false;
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // The list is re-initialised on each entry so it reflects the current defense team, and it
        // regains control if it had focus.
        TeamList.Init(UserData, UserData.DefenseTeam, global::TeamList.ConfigFlags.DefenseTeam);

        if (TeamListActive)
        {
            TeamList.OnControllerEvent(null, true);
        }
    }

    public void BlockUI(TeamList teamList, bool block)
    {
        IsBlocked = block;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While a save is in progress every event is swallowed, including back.
        if (IsBusy)
            return true;

        if (controllerEvent.IsBackButton)
        {
            OnBackButtonEvent();
            return true;
        }

        if (!IsBlocked && controllerEvent.Button == GameController.Buttons.West)
        {
            GWMenuSuperSystem.Inst.TroopsMenu.SetDefendMode(true);
            GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Troops, -1, false);
            return true;
        }


        // Input goes to the list while the list has focus or has blocked the menu; back and West
        // are checked before this point.
        if (IsBlocked || TeamListActive)
        {
            TeamList.OnControllerEvent(controllerEvent);
            return true;
        }

        if (controllerEvent.IsConfirmButton)
        {
            if (!TeamListActive)
            {
                StartCoroutine(OnSetDefenders());
                return true;
            }
        }
        else if (controllerEvent.Button == GameController.Buttons.DPadLeft)
        {
            TeamList.OnControllerEvent(null, true);
            return true;
        }

        // Buttons with no handler are still reported as handled.
        return true;
    }

    public void OnTeamListGainFocus(TeamList teamList)
    {
        TeamListActive = true;
        DefendButton.Selected = false;
    }

    public void OnTeamListEvent(TeamList teamList, ControllerEvent controllerEvent, string eventType = "")
    {
        // Losing list focus moves the highlight to the Defend button, which confirm then acts on.
        if (eventType == "FocusLost")
        {
            TeamListActive = false;
            DefendButton.Selected = true;
        }
    }

    private IEnumerator OnSetDefenders()
    {
        // IsBusy blocks all input, so a second save cannot start while this one runs.
        IsBusy = true;

        // A TeamIndex of -1 skips the request, and the menu just closes.
        if (TeamList.SelectedTeam.TeamIndex != -1)
        {
            GWSetDefendersLoader setDefendersLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSetDefendersLoader)) as GWSetDefendersLoader;
            setDefendersLoader.Team = TeamList.SelectedTeam.TeamIndex;
            yield return DoWithLoadingScreen(setDefendersLoader.Load());
        }

        OnBackButtonEvent();

        // IsBusy is cleared only after the menu has been told to go back.
        IsBusy = false;
    }

    public void OnTeamChanged(TeamList teamList, Team oldTeam, Team newTeam)
    {
    }

    public void OnTroopChanged(TeamList teamList, int removedTroopId, int addedTroopId)
    {
    }

    public TroopCard GetTroopCard(int troopId)
    {
        return null;
    }
}

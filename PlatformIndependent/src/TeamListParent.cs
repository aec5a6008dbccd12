/// <summary>
/// A menu that hosts a TeamList and is told about what happens in it.
/// </summary>
public interface TeamListParent
{
    /// <summary>
    /// eventType names the change, e.g. "TeamSelected", "TroopsChanged", "FocusLost".
    /// </summary>
    void OnTeamListEvent(TeamList teamList, ControllerEvent controllerEvent, string eventType = "");

    void BlockUI(TeamList teamList, bool block);

    /// <summary>
    /// -1 stands for "no troop" on either side of the change.
    /// </summary>
    void OnTroopChanged(TeamList teamList, int removedTroopId, int addedTroopId);

    void OnTeamChanged(TeamList teamList, Team oldTeam, Team newTeam);

    void OnTeamListGainFocus(TeamList teamList);

    int GetCurrentDifficulty();
}

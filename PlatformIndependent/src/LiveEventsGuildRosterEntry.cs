/*
 * Fills one guild roster row from a leaderboard record and opens that member's profile on request.
 * The owning tab passes the row index and member data, and this row redraws its labels from them
 * at once.
 */
using UnityEngine;

public class LiveEventsGuildRosterEntry : GWButtonDraggable
{
    public UILabel Name;
    public UILabel Level;
    public UILabel BattlesWon;
    public UILabel Score;
    public UILabel Position;
    public GameObject ThisPlayer;
    public LiveEventsGuildLeaderboardTab ParentRoster;

    protected LiveEventsLeaderboardData memberData;
    protected int index = 0;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
    }

    public void PopulateMemberData(int currentIndex, LiveEventsLeaderboardData member)
    {
        if (member == null)
        {
            // A null member leaves the row showing its previous data.
            return;
        }

        index = currentIndex;
        memberData = member;

        RefreshData();
    }

    private void RefreshData()
    {
        Name.text = memberData.DisplayName;
        Level.text = HelperFunctions.LocalizeInt(memberData.Level);
        // The battles label is filled with the member's enemy level, not a battle count.
        BattlesWon.text = HelperFunctions.LocalizeInt(memberData.EnemyLevel);
        Score.text = HelperFunctions.LocalizeInt(memberData.Score);
        // The index is zero-based, so the top row shows position 1.
        Position.text = HelperFunctions.LocalizeInt(index + 1);

        // The marker appears only on the row whose member id matches the signed-in user's id.
        ThisPlayer.SetActive(memberData.Id == GWGameState.Inst.UserData.Id);
    }

    public void OpenProfileMenu()
    {
        // No profile is opened for a member with an empty id.
        if (!string.IsNullOrEmpty(memberData.Id))
        {
            GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(memberData.Id);
        }
    }
}

/// <summary>
/// Raid boss fight tab: after the base refresh, it reports the player's individual score to the
/// BossSlayer achievement.
/// </summary>
public class RaidBossFightTab : LiveEventsFightTab
{
    #region Data Setup

    public override void RefreshData()
    {
        if (liveEventsData == null)
            return;
        base.RefreshData();

        int damage = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore);
        PlatformIndependent.AchievementManager.UpdateAchievementStatic(GWAchievements.AchievementID.BossSlayer, damage);
        // A score of 505 or more also awards the Godslayer trophy, through its checked award call.
        if (damage >= 505)
            GWTrophyMgr.Inst.AwardTrophyChecked("Godslayer", true);
    }
    #endregion
}

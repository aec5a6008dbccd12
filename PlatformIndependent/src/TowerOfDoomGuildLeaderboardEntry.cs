using UnityEngine;

/// <summary>
/// Leaderboard row for a guild. It shows a pooled guild shield and highlights the player's own
/// guild.
/// </summary>
public class TowerOfDoomGuildLeaderboardEntry : LiveEventsLeaderboardEntry
{
    public Transform ShieldHolder;

    protected Shield GuildShield;

    #region Data Setup
    protected override void RefreshData()
    {
        Name.text = entryData.DisplayName;
        Score.text = HelperFunctions.LocalizeInt(entryData.Score);
        Position.text = HelperFunctions.LocalizeInt(position);
        ThisPlayer.SetActive(GWGameState.Inst.GuildData != null && GWGameState.Inst.UserData.IsInGuild && entryData.Id == GWGameState.Inst.GuildData.Id);
        // A shield is taken from the pool when the entry holds none, and reused on later refreshes.
        if (GuildShield == null)
        {
            GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(ShieldHolder);
        }

        GuildShield.Init(entryData);
    }
    #endregion

    #region UI
    public override void OnCloseMenu()
    {
        base.OnCloseMenu();
        // The shield goes back to the pool when the menu closes, and the entry's reference to it is
        // cleared, so a later refresh takes a fresh shield from the pool.
        GuildShieldMgr.ReturnShieldToPool(GuildShield);
        GuildShield = null;
    }
    public override void OpenProfileMenu()
    {
        GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(entryData.Id);
    }

    #endregion
   }

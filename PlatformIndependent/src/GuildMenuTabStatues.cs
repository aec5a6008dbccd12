/*
 * Fills a guild statues tab from the tab's GuildData: each statue widget gets its level and XP
 * progress for its gem color, and labels show the player's rank title, league rank, member counts,
 * guild level and XP. D-pad presses rewire the links of two buttons to the current selection
 * before base handling runs, so navigating back returns the player to where they were. Selecting a
 * statue pushes an overview popup seeded with the guild data and that statue's color.
 */
using UnityEngine;

public class GuildMenuTabStatues : GuildMenuTab
{
    public GuildStatue[] GuildStatues = null;
    public GuildPopupMenuStatueOverview StatueOverviewMenuPrefab = null;

    public GWButton GuildWarsButton;
    public GWButton GuildActivityButton;

    public UILabel PlayerTitle;
    public UILabel GuildRank;
    public UILabel GuildMembers;
    public UILabel GuildMembersMax;
    public UILabel GuildLevel;
    public UILabel GuildXP;
    public GWSizer GuildLevelSizer;

    public override void RefreshData()
    {
		if (GuildData == null)
			return;
        for (int i = 0; i < GuildStatues.Length; ++i)
        {
            // The statue's GuardianColor cast to int indexes the guild's per-color data, both
            // StatueLevels and the XP getters.
            int colorAsInt = (int)GuildStatues[i].GuardianColor;
            GuildStatues[i].Initialise(GuildData.StatueLevels[colorAsInt], GuildData.GetStatueXpCurrentProgress(colorAsInt), GuildData.GetStatueXpToNextLevel(colorAsInt));
        }

		GWUserData userData = GWGameState.Inst.UserData;
		// Missing LeagueData gives rank 0, which the label below shows as the "[N_A]" text id
		// instead of a number.
		int rank = (GuildData.LeagueData != null) ? GuildData.LeagueData.Rank : 0;
		
		// The user's GuildRank is shifted down by one before the rank title lookup.
		PlayerTitle.TextId(GuildData.GetGuildRankTitleName(userData.GuildRank-1, userData.Gender));
		GuildRank.TextId((rank > 0) ? rank.LocalizeInt() : "[N_A]");
		
        GuildMembers.text = GuildData.TotalMembers.LocalizeInt();
        GuildMembersMax.text = GuildData.GetMaxMembers().LocalizeInt();
        GuildLevel.text = GuildData.Level.LocalizeInt();
		GuildLevelSizer.ForceRefresh();
		GuildXP.text = string.Format("{0}: {1}/{2}", "[XP]".Localize(), GuildData.GetXpLevelProgress(), GuildData.GetXPForNextLevel());
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Before a DPadUp moves focus, the current selection becomes GuildWarsButton's LinkDown
        // target, so pressing down from that button returns to it; DPadDown does the same for
        // GuildActivityButton's LinkUp.
        if (controllerEvent.Button == GameController.Buttons.DPadUp && Menu.SelectedElement != GuildWarsButton)
        {
            GuildWarsButton.LinkDown = Menu.SelectedElement;
        }
        else if (controllerEvent.Button == GameController.Buttons.DPadDown && Menu.SelectedElement != GuildActivityButton)
        {
            GuildActivityButton.LinkUp = Menu.SelectedElement;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void ShowStatueInfo()
    {
        SoundManager.Inst.PlayByPath(Menu.MenuSystem.ButtonDownSound);

        // Only a GuildStatue selection opens the popup; any other selection just logs a warning,
        // after the click sound has already played.
        GuildStatue statue = Menu.SelectedElement as GuildStatue;
        if (statue != null)
        {
            Menu.MenuSystem.PushMenu(StatueOverviewMenuPrefab, null, false, false, new GuildPopupMenuStatueOverview.InitData(GuildData, statue.GuardianColor));
        }
        else
        {
            Debug.LogWarning("Selected element on Guild Guardian Statues tab is not a statue");
        }
    }

    public void LaunchGuildManagementMenu()
    {
    }

    public void LaunchGuildActivityLogMenu()
    {
        GWMenuSuperSystem.Inst.LaunchGuildActivityLogMenu();
    }
}

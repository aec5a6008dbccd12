using Xunit;

namespace Tests.Jobs
{
	/// <summary>The help menus, from the pad.</summary>
	[Collection(JobsCollection.Name)]
	public class HelpTests
	{
		private readonly JobsHost m_Host;

		public HelpTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheGuildsHelpOpensOnItsPanelAndPagesRoundUntilBack()
		{
			m_Host.ToMap();
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => !m_Host.Primary.Transitioning && (m_Host.Primary.GetTopMenu() is BaseChoiceMenu || m_Host.Primary.GetTopMenu() is GuildPopup));
			GWMenu guild = m_Host.Primary.GetTopMenu();
			// A hero in a guild has it from the hub's guild button (get_user_guild); l3 asks for the help.
			if (guild is GuildPopup)
			{
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildMenu && !m_Host.Primary.Transitioning);
				guild = m_Host.Primary.GetTopMenu();
			}
			m_Host.Press("l3", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildHelpMenu && !m_Host.Primary.Transitioning);
			GuildHelpMenu help = (GuildHelpMenu)m_Host.Primary.GetTopMenu();
			Assert.True(GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.GuildHelp));
			// Its seals panel counts the hero's seal tasks done (its battles won since its last claim).
			m_Host.Until(() => help.SealTasksParent.GetComponentsInChildren<GuildSealTaskDisplay>(true).Length > 0);
			int won = GWGameState.Inst.UserData.SealsTasksCompleteWeekly[0];
			GuildSealTaskDisplay battles = help.SealTasksParent.GetComponentsInChildren<GuildSealTaskDisplay>(true)[0];
			Assert.Equal(won > 0 ? "x" + won : null, battles.TimesCompleted.enabled ? battles.TimesCompleted.text : null);

			// It opens on the open tab's panel (the last for a hero in no guild); right pages on, round to the first.
			int first = help.PanelSelected;
			Assert.Equal(GWGameState.Inst.UserData.IsInGuild ? ((GuildMenu)guild).ActiveTabIndex : 5, first);
			Assert.True(help.Panels[first].gameObject.activeSelf);
			m_Host.Press("right", 0.5f);
			Assert.Equal((first + 1) % help.Panels.Count, help.PanelSelected);
			Assert.False(help.Panels[first].gameObject.activeSelf);
			m_Host.Press("back", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == guild && !m_Host.Primary.Transitioning);
		}

		[Fact]
		public void TheMapShowsTheDailyTasksStepAfterTheFirstQuestsAndTheRecordKeepsIt()
		{
			m_Host.ToMap();
			// The step as the debug tab's Reset Tutorials leaves it (the shared hero has finished them all).
			GWUserData user = GWGameState.Inst.UserData;
			user.SetTutorialIncomplete(TutorialMenu.TutorialStep.DailyTasks);

			// The map shows it when it is entered again (here from the guild button's menu), its earlier steps done.
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => !m_Host.Primary.Transitioning && !(m_Host.Primary.GetTopMenu() is WorldMap));
			m_Host.Press("back", 1f);
			GWMenuSystem overlay = GWMenuSuperSystem.Inst.OverlayMenuSystem;
			m_Host.Until(() => overlay.GetTopMenu() is TutorialMenu && !overlay.Transitioning);
			Assert.Equal("Daily tasks", ((TutorialMenu)overlay.GetTopMenu()).Heading.text);
			// It is kept as seen once the player closes it (one that the next menu to open closes shows again).
			Assert.False(user.HasCompletedTutorial(TutorialMenu.TutorialStep.DailyTasks));

			// The map's task data load (update_tasks_v2) takes the hero's tutorial progress into the record.
			m_Host.Until(() => (bool?)m_Host.Record().Hero["ProgressTutorial"]?["2900"] == true);
			// The confirm that closes it is the step's alone: the map's selected guild button stays unpressed.
			WorldMap map = (WorldMap)m_Host.Primary.GetTopMenu();
			Assert.Equal("GuildButton", map.SelectedElement.name);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => !TutorialMenu.TutorialActive);
			Assert.True(user.HasCompletedTutorial(TutorialMenu.TutorialStep.DailyTasks));
			m_Host.Press("wait 1", 1f);
			Assert.Equal(new GWMenu[] { map }, m_Host.Primary.MenuStack);
			Assert.Null(overlay.GetTopMenu());
		}
	}
}

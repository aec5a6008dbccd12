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
	}
}

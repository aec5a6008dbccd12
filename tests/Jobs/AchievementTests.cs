using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class AchievementTests
	{
		private readonly JobsHost m_Host;

		public AchievementTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheKingdomMenuAwardsTheTrophyOfTheKingdomsOwned()
		{
			// On the map the cursor's kingdom opens: an owned one's popup, whose last button opens its kingdom
			// menu, or an unowned one's conquest screen; each checks the trophies of the kingdoms owned (one:
			// "Student"). A tribute due is collected and shown first (confirm skips it, confirm closes it).
			m_Host.ToMap();
			m_Host.Press("y", 1f);
			for (int i = 0; i < 6 && !(m_Host.Primary.GetTopMenu() is KingdomPopupMenu || m_Host.Primary.GetTopMenu() is ConquestMenu); i++)
				m_Host.Press("confirm", 2f);
			if (m_Host.Primary.GetTopMenu() is KingdomPopupMenu)
			{
				for (int i = 0; i < 3; i++)
					m_Host.Press("down", 0.5f);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is KingdomMenu);
			}
			GWMenu top = m_Host.Primary.GetTopMenu();
			Assert.True(top is KingdomMenu || top is ConquestMenu, "On " + top);
			Assert.True(GWTrophyMgr.Inst.Trophies.Find(t => t.Name == "Student").Awarded);
			m_Host.ToMap();
		}
	}
}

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
			// The map's cursor is on the hero's kingdom; its popup's last button opens its kingdom menu,
			// which checks the trophies of the kingdoms owned (one: "Student").
			m_Host.ToMap();
			m_Host.Press("y", 1f);
			// A tribute due is collected and shown first (confirm skips it, confirm closes it).
			for (int i = 0; i < 6 && !(m_Host.Primary.GetTopMenu() is KingdomPopupMenu); i++)
				m_Host.Press("confirm", 2f);
			Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
			for (int i = 0; i < 3; i++)
				m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is KingdomMenu);
			Assert.True(GWTrophyMgr.Inst.Trophies.Find(t => t.Name == "Student").Awarded);
			m_Host.ToMap();
		}
	}
}

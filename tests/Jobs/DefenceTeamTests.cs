using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The defence team sent from the PvP defenders tab's set defenders menu (set_defenders) is the one the tab
	/// shows and keeps: the PvP menu closed and opened again, the record still has it.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class DefenceTeamTests
	{
		private readonly JobsHost m_Host;

		public DefenceTeamTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The PvP menu's defenders tab.</summary>
		private GWPvPDefenderTabPanel DefendersTab()
		{
			return (GWPvPDefenderTabPanel)((PvPv2Menu)m_Host.Primary.GetTopMenu()).TabButtons[(int)PvPv2Menu.PvPTabs.Defenders].ActivatedPanel;
		}

		[Fact]
		public void TheDefenceTeamSetInTheDefendersTabIsKeptAfterThePvPMenuClosesAndOpens()
		{
			// The hero at level 11 has two teams; the other than its defence team is chosen, by the README's keys.
			PvPTests pvp = new PvPTests(m_Host);
			pvp.OpenPvPMenu();
			int chosen = GWGameState.Inst.UserData.DefenseTeam == 0 ? 1 : 0;
			foreach (string line in new[] { "rb", "rb", "rb", "rb", "down", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is SetDefendersMenu && !m_Host.Primary.Transitioning);
			foreach (string line in new[] { chosen == 1 ? "down" : "up", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PvPv2Menu && !m_Host.Primary.Transitioning);
			Assert.Equal(chosen, DefendersTab().TeamList.SelectedTeam.TeamIndex);

			// Closed (back) and opened again (get_pvp_data), the record and the defenders tab still have it.
			m_Host.ToMap();
			pvp.OpenPvPMenu();
			Assert.Equal(chosen, (int)m_Host.Record().Hero["DefenseTeam"]);
			Assert.Equal(chosen, DefendersTab().TeamList.SelectedTeam.TeamIndex);
			m_Host.ToMap();
		}
	}
}

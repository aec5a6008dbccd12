using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The PvP team screen after a vault battle, which left the vault's kingdom the map's current one: the screen's
	/// title reads the current kingdom's progress, which the hero has for the vault's kingdom too.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class VaultPvPTests
	{
		private readonly JobsHost m_Host;

		public VaultPvPTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void AfterAVaultBattleThePvPTeamScreenShowsItsTitleAndStartsItsBattle()
		{
			PvPTests pvp = new PvPTests(m_Host);
			if (pvp.Defenders().Length == 0)
				pvp.SecondPlayer("Osric");

			// A vault battle (for a vault key the debug menu adds), won, its results confirmed to the map.
			m_Host.ToMap();
			TeamSlotTests.WinVaultBattle(m_Host);
			m_Host.Until(() =>
			{
				GWMenu top = m_Host.Primary.GetTopMenu();
				if (UnityEngine.Time.frameCount % 20 == 0 && !(top is WorldMap) && !m_Host.Primary.Transitioning && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
					m_Host.Press("confirm", 0f);
				return top is WorldMap && !m_Host.Primary.Transitioning;
			}, 60);
			Assert.Equal(GWGameState.Inst.Features.VaultKingdomId, GWGameState.Inst.UserData.CurrentKingdomId);

			// The first opponent's team screen is headed with the opponent's home kingdom, and its battle button starts
			// the battle (start_battle), which a retreat from the settings gives up.
			pvp.OpenPvPMenu();
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
			PuzzleIntroMenu screen = (PuzzleIntroMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(GWGameState.Inst.WorldData.GetKingdom(GWGameState.Inst.PvPUserData.HomeKingdomId).Name, screen.KingdomTitle.text);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && !board.IsBusy && !board.CurrentPlayer.IsAI);
			Assert.NotNull(m_Host.Record().Battle.OpponentId);
			foreach (string line in new[] { "start", "confirm", "right", "confirm" })
				m_Host.Press(line, 2f);
			m_Host.ToMap();
		}
	}
}

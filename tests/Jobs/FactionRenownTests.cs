using Xunit;

namespace Tests.Jobs
{
	/// <summary>A faction's renown: its delve won to its end and claimed (submit_delve) raises the delve task's points.</summary>
	[Collection(JobsCollection.Name)]
	public class FactionRenownTests
	{
		private const int Faction = 3100;

		private readonly JobsHost m_Host;

		public FactionRenownTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>
		/// The delve (Delve.json's layout 3100) started at the level the choice selects, its three rooms won, and y on the
		/// finished delve claims it at once: the faction's renown, in the record and the game's progress, rises by the
		/// delve task's points (its level times RenownPerTaskLevel, at most MaxRenownPerTask).
		/// </summary>
		[Fact]
		public void ADelveWonToItsEndAndClaimed_RaisesTheFactionsRenownByTheDelveTasksPoints()
		{
			DelveTests delve = new DelveTests(m_Host);
			DelveMapTests map = new DelveMapTests(m_Host);
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				delve.GoldForTheFaction();
				delve.OpenFaction();
				GWProgress progress = GWGameState.Inst.UserData.GetKingdomProgressData(Faction);
				GWEconomyModel economy = GWGameState.Inst.EconomyModel;
				int Points(int level) => System.Math.Min(UnityEngine.Mathf.FloorToInt(level * economy.RenownPerTaskLevel[0]), economy.MaxRenownPerTask[0]);
				int renown = progress.Renown, before = Points(progress.CurrentDelveLevel);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveChoiceMenu && !m_Host.Primary.Transitioning);
				int delveLevel = ((DelveChoiceButton)m_Host.Primary.GetTopMenu().SelectedElement).DelveLevel;
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveMenu && !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
				foreach (var step in new[] { (Keys: "", Room: 16000), (Keys: "up 1", Room: 16001), (Keys: "right 1", Room: 16002) })
				{
					if (step.Keys != "")
						m_Host.Press(step.Keys, 2f);
					map.OpenRoom(step.Room);
					m_Host.Press("confirm", 2f);
					m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
					m_Host.Press("confirm", 2f);
					m_Host.WinBattle();
					GoWApplication.CHEATS = true;
					delve.ConfirmUntil<DelveMenu>();
				}

				m_Host.Press("y", 1f);
				m_Host.Until(() => m_Host.Record().Delves.Count == 0);
				delve.ConfirmUntil<DelveChoiceMenu>();
				int after = renown + Points(delveLevel) - before;
				Assert.True(after > renown);
				Assert.Equal(after, (int?)m_Host.Record().Hero["Progress"][Faction.ToString()]["Renown"] ?? 0);
				Assert.Equal(after, GWGameState.Inst.UserData.GetKingdomProgressData(Faction).Renown);
			}
			finally
			{
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delve.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// A kingdom's level walkthrough started as its kingdom menu opens: a hero of level 13 who has not seen it opens
	/// the menu of a kingdom at its first level.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class KingdomTutorialTests
	{
		private const int Second = 3002;

		private readonly JobsHost m_Host;

		public KingdomTutorialTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The second kingdom's popup from the map (bought on its conquest screen first, where no test did), then its menu.</summary>
		private void OpenKingdomMenu()
		{
			m_Host.OpenKingdom(Second);
			if (m_Host.Primary.GetTopMenu() is ConquestMenu)
			{
				m_Host.Press("confirm", 3f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is KingdomRevealMenu);
				m_Host.OpenKingdom(Second);
			}
			Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
			foreach (string line in new[] { "down", "down", "down", "confirm" })
				m_Host.Press(line, 2f);
		}

		[Fact]
		public void AKingdomsMenuOpenedAtItsFirstLevelShowsItsWalkthrough_AndBackThenLeavesIt()
		{
			// The debug menu's Set Level and Add Gold, only where short (the kingdom is bought and levelled, and later tests
			// level it again).
			GWUserData user = GWGameState.Inst.UserData;
			foreach (string cheat in new[] { user.Level < 13 ? "setlevel" : null, user.Gold < 1000 ? "gold_1000" : null })
			{
				if (cheat != null)
					GWSubmitCheatLoader.DoRequest(cheat, 13, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			}
			// The kingdom at its first level: levelled in its menu, with the walkthrough seen, where no test did before.
			if (user.GetKingdomLevel(Second) == 0)
			{
				OpenKingdomMenu();
				m_Host.Press("confirm", 3f);
				m_Host.ToMap();
			}
			Assert.Equal(1, (int)m_Host.Record().Hero["KingdomLevels"][Second.ToString()]);
			// Its walkthrough not yet seen, as the kingdom menu's rerun clears it.
			user.SetTutorialIncomplete(new[] { TutorialMenu.TutorialStep.KingdomInfoGeneral1, TutorialMenu.TutorialStep.KingdomInfoGeneral2, TutorialMenu.TutorialStep.KingdomInfoTribute,
				TutorialMenu.TutorialStep.KingdomInfoMastery, TutorialMenu.TutorialStep.KingdomInfoSkillPoint, TutorialMenu.TutorialStep.KingdomInfoPower, TutorialMenu.TutorialStep.KingdomPowerGeneral,
				TutorialMenu.TutorialStep.KingdomPowerTasks, TutorialMenu.TutorialStep.KingdomPowerViewBonuses, TutorialMenu.TutorialStep.KingdomPowerComplete });
			try
			{
				OpenKingdomMenu();
				Assert.IsType<TutorialMenu>(m_Host.Primary.GetTopMenu());
				Assert.IsType<KingdomMenu>(m_Host.Primary.MenuStack[m_Host.Primary.MenuStack.Count - 2]);
				Assert.Contains(LocalizationMgr.GetText("[TUTORIAL_HEADING_3092]"), global::Start.Device.ScreenText());
				for (int presses = 0; !user.HasCompletedTutorial(TutorialMenu.TutorialStep.KingdomPowerComplete); presses++)
				{
					Assert.True(presses < 15, "The walkthrough stopped with on the screen:\n" + global::Start.Device.ScreenText());
					m_Host.Press("confirm", 1f);
				}
				Assert.False(TutorialMenu.TutorialActive);
				Assert.IsType<KingdomMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("back", 2f);
				Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
				m_Host.ToMap();
			}
			finally
			{
				user.MarkAllTutorialsComplete();
			}
		}
	}
}

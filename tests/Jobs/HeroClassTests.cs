using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The hero's class: chosen for a team in the troop collection, and the wins an orb gives it
	/// (hero_class_gain_wins).
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class HeroClassTests
	{
		/// <summary>The first kingdom's class, which its quests give.</summary>
		private const string Class = "Warden";
		private readonly JobsHost m_Host;

		public HeroClassTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>A cheat of the debug menu's, sent with the game's own loader.</summary>
		private void Cheat(string name, int value0, int value1 = 0)
		{
			GWSubmitCheatLoader.DoRequest(name, value0, value1);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
		}

		[Fact]
		public void AClassChosenForTheTeamIsKeptAndAnAscensionOrbCountsItsWins()
		{
			int wins = (int)m_Host.Record().Hero["ClassData"][Class]["Wins"];
			Cheat("awardorb", (int)OrbType.Ascension, 1);
			int orbs = GWGameState.Inst.UserData.GetNumOrbs(OrbType.Ascension);
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
			TroopCollectionMenu troops = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());

			// The first team taken, the classes tab (three along), and right to its first class: its dialog.
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => troops.TeamList.TeamIsSelected && !troops.TeamList.ChangingUIMode, 10f);
			// A press while the tab's list is built is not taken, so the bumper goes on until the tab shows.
			for (int i = 0; i < 12 && troops.UIMode != TroopCollectionMenu.UIModes.Class; i++)
				m_Host.Press("rb", 1f);
			for (int i = 0; i < 3 && (troops.TeamList.HasFocus || !(troops.SelectedElement is HeroClassButton)); i++)
				m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ClassDialog, 10f);
			Assert.IsType<ClassDialog>(m_Host.Primary.GetTopMenu());
			// Down to the change button: the team takes the class.
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => troops.TeamList.Team.Class == Class, 10f);

			// Confirmed again, the team's own class opens its upgrade menu; its orbs tab, right to the
			// ascension orb, confirmed in its dialog.
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenu, 10f);
			UpgradeMenu upgrade = Assert.IsType<UpgradeMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(Class, upgrade.ClassData.Code);
			foreach (string line in new[] { "rb", "right", "right", "right", "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int)m_Host.Record().Hero["ClassData"][Class]["Wins"] == wins + GWGameState.Inst.EconomyModel.OrbPowerIncrementAscensionHero);
			Assert.Equal(orbs - 1, (int)m_Host.Record().Hero["Orbs"][((int)OrbType.Ascension).ToString()]);

			// Leaving the collection keeps the team with its class (save_hero).
			m_Host.ToMap();
			m_Host.Until(() => (string)m_Host.Record().Hero["Teams"][0]["Class"] == Class);
		}
	}
}

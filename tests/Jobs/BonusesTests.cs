using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The bonuses menus: a kingdom's power bonuses from its kingdom menu's power tab, a power rank
	/// gained shown on the map, and the hero's bonuses from the map's bonuses button.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class BonusesTests
	{
		private const int Home = 3001;

		private readonly JobsHost m_Host;

		public BonusesTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void AKingdomsPowerTabShowsItsPowerBonuses()
		{
			m_Host.OpenKingdom(Home);
			foreach (string line in new[] { "down", "down", "down", "confirm" })
				m_Host.Press(line, 1f);
			KingdomMenu menu = Assert.IsType<KingdomMenu>(m_Host.Primary.GetTopMenu());
			for (int i = 0; i < 4 && menu.ActiveTab != KingdomMenu.KingdomTabs.Power; i++)
				m_Host.Press("rb", 1f);
			Assert.Equal(KingdomMenu.KingdomTabs.Power, menu.ActiveTab);
			// The power tab's view bonuses button, selected first, lists a row per power level, the first selected.
			m_Host.Press("confirm", 2f);
			KingdomPowerBonusesMenu bonuses = Assert.IsType<KingdomPowerBonusesMenu>(m_Host.Primary.GetTopMenu());
			KingdomPowerBonusesItem[] rows = bonuses.GetComponentsInChildren<KingdomPowerBonusesItem>(true);
			Assert.Equal(GWGameState.Inst.Features.NumKingdomPowerLevels, rows.Length);
			Assert.Same(rows[0], bonuses.SelectedElement);
			m_Host.ToMap();
		}

		[Fact]
		public void AHomeTroopLevelledUpRaisesTheKingdomsPower_WhoseRankUpTheMapShowsOnce()
		{
			JObject Progress() => (JObject)m_Host.Record().Hero["Progress"][Home.ToString()];
			int rank = (int)Progress()["PowerRank"];
			// Souls for the level from the debug menu's Add Souls (the general tab's eighth entry, y held for hundreds).
			m_Host.ToMap();
			int souls = (int)m_Host.Record().Hero["Souls"];
			GoWApplication.CHEATS = true;
			try
			{
				DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
				for (int i = 0; i < 7; i++)
					m_Host.Press("down", 0.5f);
				for (int i = 0; i < 6; i++)
				{
					m_Host.Press("hold y", 0f);
					m_Host.Press("right", 0.5f);
				}
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int)m_Host.Record().Hero["Souls"] == souls + 600);
				m_Host.Press("back", 2f);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			// The collection's first card (A to Z), the home kingdom's Archer, levelled up with souls.
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
			foreach (string line in new[] { "right", "confirm", "y", "confirm", "confirm" })
				m_Host.Press(line, 2f);
			Assert.IsType<LevelUpMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(rank + 1, (int)Progress()["PowerRank"]);

			// The map shows the rank gained when the kingdom is chosen, once.
			m_Host.ToMap();
			m_Host.SelectKingdom(Home);
			m_Host.Press("confirm", 3f);
			if (m_Host.Primary.GetTopMenu() is TributeMenu)
			{
				for (int j = 0; j < 4 && !(m_Host.Primary.GetTopMenu() is WorldMap); j++)
					m_Host.Press("back", 1f);
				m_Host.Press("confirm", 3f);
			}
			Assert.IsType<KingdomPowerRankupMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Until(() => (int)Progress()["PowerRankViewed"] == rank + 1);
			Assert.False(GWGameState.Inst.UserData.GetKingdomProgressData(Home).HasRankedUpPower);
			m_Host.Press("back", 1f);
			m_Host.Press("confirm", 3f);
			Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
			m_Host.ToMap();
		}

		[Fact]
		public void TheMapsBonusesButtonShowsTheHerosBonuses()
		{
			m_Host.ToMap();
			m_Host.MapButton("BonusesButton");
			BonusesMenu menu = Assert.IsType<BonusesMenu>(m_Host.Primary.GetTopMenu());
			// Each source's gold bonus (VIP, armour, guild, special, ring, pets), and their total.
			int Percent(UILabel label) => int.Parse(label.text.Trim('+', '%'));
			int sum = new[] { menu.VipGold, menu.ArmorGold, menu.GuildGold, menu.SpecialGold, menu.RingOfWonderGold, menu.PetsGold }.Sum(Percent);
			Assert.Equal(sum, Percent(menu.TotalGold));
			Assert.Equal(GWGameState.Inst.UserData.VIPBonus.BonusGold, Percent(menu.VipGold));
			m_Host.ToMap();
		}
	}
}

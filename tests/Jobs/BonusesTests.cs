using System.Linq;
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

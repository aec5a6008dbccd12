using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The upgrade menu's other tabs, from a troop's card in the collection: copies disenchanted for
	/// souls; traits and ascensions the record cannot pay for refused.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class TroopUpgradeTests
	{
		private const string Archer = "6001";
		private readonly JobsHost m_Host;

		public TroopUpgradeTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The troops button, the first card (A to Z: the Archer), its upgrade menu.</summary>
		private UpgradeMenu OpenArcherUpgrades()
		{
			return OpenUpgrades(m_Host, 1);
		}

		/// <summary>The Archer's upgrade menu, and its upgrade tab's ascension button (its third).</summary>
		private void OpenArcherAscension()
		{
			OpenArcherUpgrades();
			foreach (string line in new[] { "down", "down", "confirm" })
				m_Host.Press(line, 1f);
			Assert.IsType<UpgradeMenuAscension>(m_Host.Primary.GetTopMenu());
		}

		/// <summary>The troops button, the card-th card (right from the team list), its upgrade menu.</summary>
		internal static UpgradeMenu OpenUpgrades(JobsHost host, int card)
		{
			host.ToMap();
			host.MapButton("TroopsButton");
			for (int i = 0; i < card; i++)
				host.Press("right", 1f);
			host.Press("confirm", 1f);
			host.Until(() => host.Primary.GetTopMenu() is TroopInfoMenu, 10f);
			host.Press("y", 1f);
			host.Until(() => host.Primary.GetTopMenu() is UpgradeMenu, 10f);
			return (UpgradeMenu)host.Primary.GetTopMenu();
		}

		[Fact]
		public void ACopyIsDisenchantedForSouls()
		{
			// Spare copies, from the debug menu's cheat.
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("addtroop_" + Archer, 2, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			UpgradeMenu upgrade = OpenArcherUpgrades();
			m_Host.Press("rb", 1f);
			m_Host.Press("rb", 1f);
			Assert.IsType<UpgradeMenuTabPanelDisenchant>(upgrade.ActivePanel);
			JObject before = m_Host.Record().Hero;
			// One copy chosen, its button, and the dialog's second button (disenchant).
			foreach (string line in new[] { "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int)m_Host.Record().Hero["Troops"][Archer]["Amount"] != (int)before["Troops"][Archer]["Amount"], 20f);

			JObject after = m_Host.Record().Hero;
			Assert.Equal((int)before["Troops"][Archer]["Amount"] - 1, (int)after["Troops"][Archer]["Amount"]);
			Assert.Equal((int)before["Souls"] + GWGameState.Inst.EconomyModel.Disenchant_Souls[0], (int)after["Souls"]);
			m_Host.ToMap();
		}

		[Fact]
		public void ATroopIsAscendedWithItsCopies()
		{
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("addtroop_" + Archer, 10, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			OpenArcherAscension();
			JObject before = m_Host.Record().Hero;
			// The next rarity's button, and the dialog's second button (yes).
			foreach (string line in new[] { "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["Troops"][Archer]["CurrentRarity"] != (int?)before["Troops"][Archer]["CurrentRarity"], 20f);

			// A common troop's first ascension costs the economy's cards for it, in copies.
			JObject after = m_Host.Record().Hero;
			Assert.Equal(1, (int)after["Troops"][Archer]["CurrentRarity"]);
			Assert.Equal((int)before["Troops"][Archer]["Amount"] - GWGameState.Inst.EconomyModel.TroopFusionCost_Cards[1], (int)after["Troops"][Archer]["Amount"]);
			Assert.Equal(1, GWGameState.Inst.UserData.GetTroopProgress(int.Parse(Archer)).CurrentRarity);
			m_Host.ToMap();
		}

		[Fact]
		public void APowerOrbRaisesATroopToItsLastRarityLevelAndTraits()
		{
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("awardorb", (int)OrbType.Power, 1);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			// The second card (not the Archer, which the ascension test wants at its first rarity).
			UpgradeMenu upgrade = OpenUpgrades(m_Host, 2);
			string troop = upgrade.Troop.GetTroopId().ToString();
			UpgradeMenuTabPanelSkills skills = (UpgradeMenuTabPanelSkills)upgrade.TabButtons[(int)UpgradeMenu.TabTypes.Skills].ActivatedPanel;
			string openedLife = skills.Health.Title.text;
			m_Host.Press("rb", 1f);
			Assert.IsType<UpgradeMenuTabPanelOrbs>(upgrade.ActivePanel);
			JObject before = m_Host.Record().Hero;
			// The power orb's button is the row's last; the dialog's second button (yes).
			foreach (string line in new[] { "right", "right", "right", "right", "right", "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 0.5f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["Orbs"]?[((int)OrbType.Power).ToString()] != (int?)before["Orbs"][((int)OrbType.Power).ToString()], 20f);
			// Once the troop's level-up is closed (confirm), the skills tab, not visited yet, shows no Life from when
			// the menu opened; visited, the new one.
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is LevelUpMenu);
			for (int presses = 0; presses < 5 && m_Host.Primary.GetTopMenu() != upgrade; presses++)
				m_Host.Press("confirm", 1f);
			Assert.DoesNotContain(": " + openedLife + System.Environment.NewLine, global::Start.Device.ScreenText());
			m_Host.Press("rb", 1f);
			m_Host.Press("rb", 1f);
			Assert.Same(skills, upgrade.ActivePanel);
			Assert.StartsWith(HelperFunctions.LocalizeInt(upgrade.Troop.Health()) + " ", skills.Health.Title.text);

			JObject after = m_Host.Record().Hero;
			GWEconomyModel economy = GWGameState.Inst.EconomyModel;
			Assert.Equal((int)before["Orbs"][((int)OrbType.Power).ToString()] - 1, (int)after["Orbs"][((int)OrbType.Power).ToString()]);
			Assert.Equal(economy.TroopFusion_MaxRarity, (int)after["Troops"][troop]["CurrentRarity"]);
			Assert.Equal(economy.GetTroopMaxLevel(economy.TroopFusion_MaxRarity), (int)after["Troops"][troop]["Level"]);
			Assert.Equal(upgrade.Troop.GetTotalTraits(), (int)after["Troops"][troop]["TraitsOwned"]);
			m_Host.ToMap();
		}

		[Fact]
		public void TheLevelUpScreenShowsTheTroopsNewLevel()
		{
			OpenArcherUpgrades();
			// The level-up button, and the popup's submit button (one level).
			m_Host.Press("confirm", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is LevelUpMenu, 20f);

			int level = (int)m_Host.Record().Hero["Troops"][Archer]["Level"];
			Assert.Contains(": " + LocalizationMgr.GetText("[LEVEL]") + " " + level + System.Environment.NewLine, global::Start.Device.ScreenText());
			m_Host.ToMap();
		}

		[Fact]
		public void AClosedUpgradeMenuLeavesAnOpenOneToShowARecordChange()
		{
			System.Collections.Generic.List<string> exceptions = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback onLog = (condition, stackTrace, type) =>
			{
				if (type == UnityEngine.LogType.Exception)
					exceptions.Add(condition + "\n" + stackTrace);
			};
			UnityEngine.Application.logMessageReceived += onLog;
			try
			{
				// A menu closed on its orbs tab, then another open on it; a power orb comes to the record.
				OpenArcherUpgrades();
				m_Host.Press("rb", 1f);
				UpgradeMenu upgrade = OpenArcherUpgrades();
				m_Host.Press("rb", 1f);
				UpgradeMenuOrbButton power = System.Array.Find(((UpgradeMenuTabPanelOrbs)upgrade.ActivePanel).OrbButtons, orb => orb.OrbType == OrbType.Power);
				GWSubmitCheatLoader.DoRequest("awardorb", (int)OrbType.Power, 1);
				// The game state tells the listeners of the change on its next frame.
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && !GWGameState.Inst.UserData.Dirty);

				Assert.Equal(HelperFunctions.LocalizeInt((int)m_Host.Record().Hero["Orbs"][((int)OrbType.Power).ToString()]), power.CountLabel.text);
				Assert.Empty(exceptions);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= onLog;
			}
			m_Host.ToMap();
		}

		[Fact]
		public void TheAscensionMenuAscendsEveryTroopItsCopiesPayFor()
		{
			// The Stoneguard's copies, enough for its next ascension.
			const string Stoneguard = "6000";
			m_Host.ToMap();
			GWTroopDataProgress stoneguard = GWGameState.Inst.UserData.GetTroopProgress(int.Parse(Stoneguard));
			GWSubmitCheatLoader.DoRequest("addtroop_" + Stoneguard, GWGameState.Inst.EconomyModel.TroopFusionCost_Cards[stoneguard.CurrentRarity + 1] + 1, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			OpenArcherAscension();
			JObject before = m_Host.Record().Hero;
			// x (ascend all), and the dialog's second button (yes).
			foreach (string line in new[] { "x", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["Troops"][Stoneguard]["CurrentRarity"] != (int?)before["Troops"][Stoneguard]["CurrentRarity"], 20f);

			JObject after = m_Host.Record().Hero;
			int rarity = (int?)before["Troops"][Stoneguard]["CurrentRarity"] ?? 0;
			Assert.Equal(rarity + 1, (int)after["Troops"][Stoneguard]["CurrentRarity"]);
			Assert.Equal((int)before["Troops"][Stoneguard]["Amount"] - GWGameState.Inst.EconomyModel.TroopFusionCost_Cards[rarity + 1], (int)after["Troops"][Stoneguard]["Amount"]);
			m_Host.ToMap();
		}

		[Fact]
		public void TheCollectionOpensItsFilterAndItsBreakdown()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			// From the cards: y the filter, x the breakdown; back closes each (and leaves the filter as it was).
			m_Host.Press("right", 1f);
			m_Host.Press("y", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionFilterMenu, 10f);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection, 10f);
			m_Host.Press("x", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionBreakdownMenu, 10f);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection, 10f);
			m_Host.ToMap();
		}

		[Fact]
		public void TraitsAndAscensionsTheRecordCannotPayForAreRefused()
		{
			m_Host.ToMap();
			JObject before = m_Host.Record().Hero;
			GWTroopDataProgress troop = GWGameState.Inst.UserData.GetTroopProgress(6002);
			// The next trait wants its recipe's traitstones; an ascension wants its card cost in spare copies.
			troop.UnlockTrait(troop.TraitsOwned + 1);
			Assert.Contains("traitstones", m_Host.ErrorShown());
			troop.Ascend(troop.Amount);
			Assert.Contains("copies", m_Host.ErrorShown());
			// A refund is only for a troop on the hero's refund list.
			GWSimpleLoader.LoadAction("refund_troop", new System.Collections.Generic.Dictionary<string, object> { { "TroopId", 6002 } });
			Assert.Contains("refunded", m_Host.ErrorShown());

			JObject after = m_Host.Record().Hero;
			Assert.Equal(before["Troops"]["6002"].ToString(), after["Troops"]["6002"].ToString());
			Assert.Equal(before["Runes"].ToString(), after["Runes"].ToString());
		}
	}
}

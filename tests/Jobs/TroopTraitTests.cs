using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// A troop's next trait bought with traitstones in the upgrade menu's traits popup (upgrade_trait).
	/// It runs after TroopUpgradeTests (the collection's run order), whose refusal wants a hero without traitstones.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class TroopTraitTests
	{
		private readonly JobsHost m_Host;

		public TroopTraitTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void ATraitIsBoughtWithItsTraitstones()
		{
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("awardtraitstones");
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			// The troops button, the first card, its upgrade menu; the upgrade tab's traits button.
			GWTroopDataProgress troop = TroopUpgradeTests.OpenUpgrades(m_Host, 1).Troop;
			string id = troop.GetTroopId().ToString();
			int owned = troop.TraitsOwned;
			TraitRecipe.Rune[] cost = troop.Traits.GetRunes(owned);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenuTraits, 10f);
			JObject before = m_Host.Record().Hero;
			// The row's next trait (the first is selected), its button, and the dialog's second button (yes).
			for (int i = 0; i < owned; i++)
				m_Host.Press("right", 0.5f);
			// Below the trait's button, its traitstones: one opens the region the traitstone is found in.
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TraitstoneRegionMenu, 10f);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenuTraits && !m_Host.Primary.Transitioning, 10f);
			m_Host.Press("up", 0.5f);
			foreach (string line in new[] { "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["Troops"][id]["TraitsOwned"] != (int?)before["Troops"][id]["TraitsOwned"], 20f);

			JObject after = m_Host.Record().Hero;
			Assert.Equal(owned + 1, (int)after["Troops"][id]["TraitsOwned"]);
			foreach (TraitRecipe.Rune rune in cost)
				Assert.Equal((int)before["Runes"][rune.Id.ToString()] - rune.Required, (int)after["Runes"][rune.Id.ToString()]);
			Assert.Equal(owned + 1, GWGameState.Inst.UserData.GetTroopProgress(int.Parse(id)).TraitsOwned);
			m_Host.ToMap();
		}

		[Fact]
		public void TheTraitTutorialEndsWithTheTraitButtonsAndTheirTraitstonesOn()
		{
			// The upgrade menu of a troop that owns a trait (a new hero's 6000), reached card by card.
			UpgradeMenu upgrade = null;
			for (int card = 1; card < 12 && (upgrade == null || upgrade.Troop.GetTroopId() != 6000); card++)
				upgrade = TroopUpgradeTests.OpenUpgrades(m_Host, card);
			Assert.InRange(upgrade.Troop.TraitsOwned, 1, 2);
			// The traits popup's tutorial, as the upgrade menu's trait step sets it on its traits button.
			GWUserData user = GWGameState.Inst.UserData;
			user.SetTutorialIncomplete(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsGeneral, TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsDescription,
				TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsCost, TutorialMenu.TutorialStep.UpgradeMenuTraitTroopUpgradeTrait, TutorialMenu.TutorialStep.UpgradeMenuTraitTroopComplete);
			try
			{
				((UpgradeMenuTabPanelUpgrade)upgrade.TabButtons[0].ActivatedPanel).RunTutorialOnButtonSelect = TutorialMenu.TutorialStep.UpgradeMenuTraitTroopTraitsGeneral;
				m_Host.Press("down", 1f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => TutorialMenu.TutorialActive, 10f);
				// Its steps: the traits, their descriptions, their costs, and (a trait owned) its end.
				for (int presses = 0; TutorialMenu.TutorialActive && presses < 10; presses++)
					m_Host.Press("confirm", 1f);
				Assert.True(user.HasCompletedTutorial(TutorialMenu.TutorialStep.UpgradeMenuTraitTroopComplete));
				UpgradeMenuTraits traits = Assert.IsType<UpgradeMenuTraits>(m_Host.Primary.GetTopMenu());
				Assert.All(traits.Traits, t => Assert.False(t.Button.Disabled));
				GWButton[] traitstones = traits.Traits.Where(t => t.RunesRequired != null).SelectMany(t => t.RunesRequired).ToArray();
				Assert.NotEmpty(traitstones);
				Assert.All(traitstones, b => Assert.False(b.Disabled));
				m_Host.ToMap();
			}
			finally
			{
				user.MarkAllTutorialsComplete();
			}
		}
	}
}

using System.Linq;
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
		private const string Class = "warden";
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

		/// <summary>
		/// The troops button, the first team taken, the classes tab (three along), and right to its
		/// first class, confirmed: its dialog (or, when the team has that class, its upgrade menu).
		/// </summary>
		private TroopCollectionMenu OpenClass()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
			TroopCollectionMenu troops = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => troops.TeamList.TeamIsSelected && !troops.TeamList.ChangingUIMode, 10f);
			// A press while the tab's list is built is not taken, so the bumper goes on until the tab shows.
			for (int i = 0; i < 12 && troops.UIMode != TroopCollectionMenu.UIModes.Class; i++)
				m_Host.Press("rb", 1f);
			for (int i = 0; i < 3 && (troops.TeamList.HasFocus || !(troops.SelectedElement is HeroClassButton)); i++)
				m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ClassDialog || m_Host.Primary.GetTopMenu() is UpgradeMenu, 10f);
			return troops;
		}

		[Fact]
		public void TheClassStepsEquipTheirClassOnTheTeam()
		{
			// The map's "Hero classes" step, as a new hero meets it when the map next shows.
			m_Host.ToMap();
			GWUserData user = GWGameState.Inst.UserData;
			user.SetTutorialIncomplete(new[] { TutorialMenu.TutorialStep.WorldMapGoToTroopsClass, TutorialMenu.TutorialStep.TroopsMenuClassGoToTab,
				TutorialMenu.TutorialStep.TroopsMenuClassSelectClass, TutorialMenu.TutorialStep.TroopsMenuClassEquip, TutorialMenu.TutorialStep.TroopsMenuClassComplete });
			m_Host.MapButton("MinigameButton");
			m_Host.Press("back", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TutorialMenu);
			// Its troops button, the classes tab, the class, its change button, the class label.
			foreach (string line in new[] { "confirm", "rb", "confirm", "confirm", "confirm" })
				m_Host.Press(line, 3f);
			TroopCollectionMenu troops = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Until(() => !troops.IsShowingTutorial, 10f);
			Assert.Equal(Class, troops.TeamList.Team.Class);

			// Leaving the collection saves the team with it (save_hero); then it goes off again, as the other tests find the team.
			m_Host.ToMap();
			m_Host.Until(() => (string)m_Host.Record().Hero["Teams"][0]["Class"] == Class);
			m_Host.MapButton("TroopsButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
			((TroopCollectionMenu)m_Host.Primary.GetTopMenu()).TeamList.ChangeTeamClass("none");
			m_Host.ToMap();
		}

		[Fact]
		public void AChampionTraitIsChosenInTheRowsItsLevelReached()
		{
			// Champion XP for the first milestone's level only, from the debug menu's classes tab.
			JObject classes = (JObject)m_Host.Record().Hero["ClassData"].DeepClone();
			classes[Class]["ChampionXP"] = 100 * GWGameState.Inst.EconomyModel.ChampionMilestoneLevels[0];
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("setheroclassdata", classes.ToString());
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			Assert.Equal(1, HeroClassProgress.GetNumTraitsForChampionLevel((int)m_Host.Record().Hero["ClassData"][Class]["ChampionLevel"]));

			// The class's dialog customises it: its upgrade menu, down to its class button, the champion menu.
			OpenClass();
			if (m_Host.Primary.GetTopMenu() is ClassDialog)
				m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenu, 10f);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenuChampionLevel, 10f);

			// The first row's second tree, and the second row's, which is locked; back saves.
			foreach (string line in new[] { "right", "confirm", "down", "confirm", "back" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenu, 10f);
			Assert.Equal(new[] { 2, 0, 0, 0, 0, 0, 0 }, m_Host.Record().Hero["ClassData"][Class]["ChampionTraits"].ToObject<int[]>());
			m_Host.ToMap();
		}

		[Fact]
		public void AClassButtonShowsTheChampionLevelItsClassGains()
		{
			// With the classes tab open, the class's champion XP from the debug menu's classes tab: none, then the first
			// milestone's; its button shows the champion level once there is one.
			JObject classes = (JObject)m_Host.Record().Hero["ClassData"].DeepClone();
			TroopCollectionMenu troops = OpenClass();
			HeroClassButton button = troops.GetComponentsInChildren<HeroClassButton>().Single(b => b.ClassData?.Code == Class);
			foreach (int xp in new[] { 0, 100 * GWGameState.Inst.EconomyModel.ChampionMilestoneLevels[0], (int)classes[Class]["ChampionXP"] })
			{
				JObject changed = (JObject)classes.DeepClone();
				changed[Class]["ChampionXP"] = xp;
				GWSubmitCheatLoader.DoRequest("setheroclassdata", changed.ToString());
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && !GWGameState.Inst.UserData.Dirty);
				int level = (int)m_Host.Record().Hero["ClassData"][Class]["ChampionLevel"];
				Assert.Equal(level > 0, button.ChampionLevel.gameObject.activeSelf);
				if (level > 0)
					Assert.Equal(HelperFunctions.LocalizeInt(level), button.ChampionLevel.text);
			}
			m_Host.ToMap();
		}

		[Fact]
		public void APowerOrbTakesTheClassToItsLastLevelAndAllItsTraits()
		{
			Cheat("awardorb", (int)OrbType.Power, 1);
			int orbs = GWGameState.Inst.UserData.GetNumOrbs(OrbType.Power);
			OpenClass();
			if (m_Host.Primary.GetTopMenu() is ClassDialog)
				m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UpgradeMenu, 10f);
			// The orbs tab, right to its last orb (the power orb), confirmed in its dialog: the level-up shows.
			foreach (string line in new[] { "rb", "right", "right", "right", "right", "right", "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is LevelUpMenu, 10f);
			JToken progress = m_Host.Record().Hero["ClassData"][Class];
			Assert.Equal(GWGameState.Inst.EconomyModel.MaxHeroClassLevel, (int)progress["Level"]);
			Assert.Equal(GWGameState.Inst.WorldData.GetHeroClass(Class).Traits.Length, (int)progress["TraitsOwned"]);
			Assert.Equal(orbs - 1, (int)m_Host.Record().Hero["Orbs"][((int)OrbType.Power).ToString()]);
			m_Host.ToMap();
		}

		[Fact]
		public void AClassChosenForTheTeamIsKeptAndAnAscensionOrbCountsItsWins()
		{
			int wins = (int)m_Host.Record().Hero["ClassData"][Class]["Wins"];
			Cheat("awardorb", (int)OrbType.Ascension, 1);
			int orbs = GWGameState.Inst.UserData.GetNumOrbs(OrbType.Ascension);
			TroopCollectionMenu troops = OpenClass();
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

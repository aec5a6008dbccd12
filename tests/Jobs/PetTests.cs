using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The pets, from the troop collection's pets tab: a pet's card and its upgrade menu, where food raises its level (feed_pet).</summary>
	[Collection(JobsCollection.Name)]
	public class PetTests
	{
		private const string EmberPup = "13000";
		private readonly JobsHost m_Host;

		public PetTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>Presses the line until the state is reached: a menu that is busy lets a press pass by.</summary>
		private void PressUntil(string line, Func<bool> done, int presses = 3)
		{
			for (int i = 0; i < presses && !done(); i++)
			{
				m_Host.Press(line, 0.5f);
				float end = UnityEngine.Time.realtimeSinceStartup + 3f;
				m_Host.Until(() => done() || UnityEngine.Time.realtimeSinceStartup >= end);
			}
			Assert.True(done(), line + " did not get there:\n" + global::Start.Device.ScreenText());
		}

		/// <summary>
		/// The troops button, the pets tab, the pet's card, its info screen. The team list takes the pad (left from
		/// the cards' first column, when they have it); the bumpers walk the tabs round, so the pets, the last, are
		/// one to the left; right hands the pad from the team list to the pets' first card, and on along them.
		/// </summary>
		private void OpenPetInfo(string pet)
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			PressUntil("left", () => collection.TeamListActive, 5);
			PressUntil("lb", () => collection.UIMode == TroopCollectionMenu.UIModes.Pets);
			PressUntil("right", () => !collection.TeamListActive && collection.SelectedElement is PetCard card && card.CurrentPetData.Id.ToString() == pet, 5);
			PressUntil("confirm", () => m_Host.Primary.GetTopMenu() is PetInfoMenu info && info.IsInitialized);
		}

		[Fact]
		public void APetIsFedFromItsUpgradeMenu()
		{
			try
			{
				OpenPetInfo(EmberPup);
				PressUntil("y", () => m_Host.Primary.GetTopMenu() is PetUpgradeMenu);

				JObject before = m_Host.Record().Hero;
				foreach (string line in new[] { "confirm", "confirm", "right", "confirm" })
					m_Host.Press(line, 1f);
				m_Host.Until(() => (int)m_Host.Record().Hero["Pets"][EmberPup]["Level"] > (int)before["Pets"][EmberPup]["Level"], 20f);
				JObject after = m_Host.Record().Hero;
				Assert.True((int)after["Pets"][EmberPup]["XP"] > (int)before["Pets"][EmberPup]["XP"]);
				Assert.True(((JArray)after["PetFood"]).ToObject<int[]>().Sum() < ((JArray)before["PetFood"]).ToObject<int[]>().Sum());
			}
			finally
			{
				// Nothing is left open for the next test, even when a step fails.
				m_Host.ToMap();
			}
		}

		[Fact]
		public void APetIsHandFedTheFoodPicked()
		{
			// A second pet (the debug menu's Unlock Pet), below its level cap whatever the other tests fed.
			const string FrostKit = "13001";
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("addpet_" + FrostKit, 1);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			try
			{
				OpenPetInfo(FrostKit);
				PressUntil("y", () => m_Host.Primary.GetTopMenu() is PetUpgradeMenu);
				PressUntil("confirm", () => m_Host.Primary.GetTopMenu() is PetUpgradeMenuLevelUp);

				// The hand-feed button (right of the max-level and next-bonus ones); down to the food, confirm picks
				// one; up to the submit button, confirm, and the dialog's second button (yes).
				JObject before = m_Host.Record().Hero;
				foreach (string line in new[] { "right", "right", "confirm", "down", "confirm", "up", "confirm", "right", "confirm" })
					m_Host.Press(line, 1.5f);
				m_Host.Until(() => (int?)m_Host.Record().Hero["Pets"][FrostKit]["XP"] != (int?)before["Pets"][FrostKit]["XP"], 20f);
				Assert.Equal(((JArray)before["PetFood"]).ToObject<int[]>().Sum() - 1, ((JArray)m_Host.Record().Hero["PetFood"]).ToObject<int[]>().Sum());
			}
			finally
			{
				m_Host.ToMap();
			}
		}

		[Fact]
		public void ALevelsFoodIsFoundInAColourOtherThanThePetsOwn()
		{
			// FrostKit is blue. With no blue and no generic food, two red (10 XP each) pay the 20 XP of its level 2,
			// as the level-up menu's two-colour buttons ask.
			m_Host.ToMap();
			int[] food = GWGameState.Inst.UserData.PetFood;
			try
			{
				GWGameState.Inst.UserData.PetFood = new[] { 0, 0, 5, 0, 0, 0 };
				var needed = new PetDataProgress(13001).GetFoodRequiredForLevel(2, true, 2);
				Assert.NotNull(needed);
				Assert.Equal(new[] { new System.Collections.Generic.KeyValuePair<PetData.FoodType, int>(PetData.FoodType.Red, 2) }, needed);
			}
			finally
			{
				GWGameState.Inst.UserData.PetFood = food;
			}
		}

		[Fact]
		public void APetsInfoOpenedAgainShowsItsCard()
		{
			try
			{
				OpenPetInfo(EmberPup);
				PressUntil("back", () => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
				PressUntil("confirm", () => m_Host.Primary.GetTopMenu() is PetInfoMenu info && info.IsInitialized);
				PetCardPet card = Assert.Single(m_Host.Primary.GetTopMenu().GetComponentsInChildren<PetCardPet>());
				Assert.Equal(LocalizationMgr.GetText("[PET_EMBERPUP]"), card.PetName.text);
			}
			finally
			{
				m_Host.ToMap();
			}
		}
	}
}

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

		[Fact]
		public void APetIsFedFromItsUpgradeMenu()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			// The team list takes the pad (left from the cards' first column, when they have it); the
			// bumpers walk the tabs round, so the pets, the last, are one to the left; right hands the
			// pad from the team list to the pets' first card.
			try
			{
				PressUntil("left", () => collection.TeamListActive, 5);
				PressUntil("lb", () => collection.UIMode == TroopCollectionMenu.UIModes.Pets);
				PressUntil("right", () => !collection.TeamListActive && collection.SelectedElement is PetCard);
				PressUntil("confirm", () => m_Host.Primary.GetTopMenu() is PetInfoMenu);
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
	}
}

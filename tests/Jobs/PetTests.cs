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

		[Fact]
		public void APetIsFedFromItsUpgradeMenu()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			// The bumpers walk the collection's tabs round, so the pets, the last, are one to the left;
			// the team list keeps the pad, and right hands it to the pets' cards.
			m_Host.Press("lb", 1f);
			Assert.Equal(TroopCollectionMenu.UIModes.Pets, collection.UIMode);
			m_Host.Until(() => collection.SelectedElement is PetCard, 10f);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PetInfoMenu, 10f);
			Assert.IsType<PetInfoMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("y", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PetUpgradeMenu, 10f);
			Assert.IsType<PetUpgradeMenu>(m_Host.Primary.GetTopMenu());

			JObject before = m_Host.Record().Hero;
			foreach (string line in new[] { "confirm", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int)m_Host.Record().Hero["Pets"][EmberPup]["Level"] > (int)before["Pets"][EmberPup]["Level"], 20f);
			JObject after = m_Host.Record().Hero;
			Assert.True((int)after["Pets"][EmberPup]["XP"] > (int)before["Pets"][EmberPup]["XP"]);
			Assert.True(((JArray)after["PetFood"]).ToObject<int[]>().Sum() < ((JArray)before["PetFood"]).ToObject<int[]>().Sum());
			m_Host.ToMap();
		}
	}
}

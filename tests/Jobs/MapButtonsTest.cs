using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class MapButtonsTest
	{
		private readonly JobsHost m_Host;

		public MapButtonsTest(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheMapsFirstTwoQuestsWonOpenItsButtonsToThePad()
		{
			m_Host.ToMap();
			Assert.True((int)m_Host.Record().Hero["ProgressQuest"]["9001"]["Status"] > 3);
		}

		[Fact]
		public void ABackdropStartedOnceTheDataIsLoadedShowsItsKingdom()
		{
			// A backdrop that starts (here a copy, shown over the map) with the world and the user already loaded, as on
			// coming back into the scene, loads its kingdom's picture at once.
			m_Host.ToMap();
			KingdomBackdrop backdrop = KingdomBackdrop.Inst;
			KingdomBackdrop again = UnityEngine.Object.Instantiate(backdrop, backdrop.transform.parent);
			again.BackdropTexture.mainTexture = null;
			again.gameObject.SetActive(true);
			try
			{
				m_Host.Until(() => again.BackdropTexture.mainTexture != null, 5f);
				Assert.Same(GWGameState.Inst.UserData.GetKingdomData() ?? GWGameState.Inst.WorldData.Kingdoms[0], again.Kingdom);
			}
			finally
			{
				GWMenuSuperSystem.Inst.KingdomBackdrop = backdrop;
				UnityEngine.Object.Destroy(again.gameObject);
			}
		}
	}
}

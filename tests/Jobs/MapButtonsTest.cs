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
	}
}

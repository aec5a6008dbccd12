using Xunit;

namespace Tests.Jobs
{
	/// <summary>The troop filter's keyword, typed and cleared by the pad.</summary>
	[Collection(JobsCollection.Name)]
	public class TroopFilterKeywordTests
	{
		private readonly JobsHost m_Host;

		public TroopFilterKeywordTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void AKeywordClearedByEditingListsEveryTroopAgain()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			PadMenuTests pad = new PadMenuTests(m_Host);
			m_Host.Press("right", 1f);
			int[] every = PadMenuTests.Listed(collection);

			// The filter (y) opens on its apply button: up to the keyword, confirm, type it, confirm; down to apply, confirm.
			pad.Press("y", "up", "confirm", "type er", "confirm", "down", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection && !m_Host.Primary.Transitioning);
			Assert.Equal("er", collection.ActiveFilter.FilterKeyword);
			Assert.NotEqual(every, PadMenuTests.Listed(collection));

			// Again: the keyword deleted with backspaces and applied: every troop is listed again.
			pad.Press("y", "up", "confirm", "type \b\b", "confirm", "down", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection && !m_Host.Primary.Transitioning);
			Assert.Equal(string.Empty, collection.ActiveFilter.FilterKeyword);
			Assert.Equal(every, PadMenuTests.Listed(collection));

			collection.TroopsFilter.Init(true);
			m_Host.ToMap();
		}
	}
}

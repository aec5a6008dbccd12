using System.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The troop filter's Reset button, pressed by the pad.</summary>
	[Collection(JobsCollection.Name)]
	public class TroopFilterResetTests
	{
		private readonly JobsHost m_Host;

		public TroopFilterResetTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The pad's lines, each once the top menu has come in (as PadMenuTests presses them).</summary>
		private void Press(params string[] lines) => new PadMenuTests(m_Host).Press(lines);

		/// <summary>The troops the collection shows (as PadMenuTests reads them).</summary>
		private static int[] Listed(TroopCollectionMenu collection) => PadMenuTests.Listed(collection);

		[Fact]
		public void TheResetButtonClearsTheKingdomAndTheColourSoEveryTroopIsListedAgain()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("right", 1f);
			int[] every = Listed(collection);

			// The filter (y) opens on its apply button: up past the keyword, the shown kinds and the other drop-downs to the
			// kingdom's, whose options are walked down to Ironhold; up past the colours' any/all to the first colour, confirm;
			// applied (y).
			Press("y", "up", "up", "up", "up", "up", "up", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is DropDownOptionsMenu && !m_Host.Primary.Transitioning);
			DropDownOptionsMenu options = (DropDownOptionsMenu)m_Host.Primary.GetTopMenu();
			for (int i = 0; i < 6 && ((DropDownMenuOption)options.SelectedElement).OptionName.text != "Ironhold"; i++)
				Press("down");
			Press("confirm", "up", "up", "confirm", "y");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection && !m_Host.Primary.Transitioning);
			Assert.Equal(GWGameState.Inst.WorldData.Kingdoms.First(k => k.Name == "Ironhold").Id, collection.ActiveFilter.FilterKingdom);
			Assert.NotEmpty(collection.ActiveFilter.FilterManaColor);
			Assert.NotEqual(every, Listed(collection));

			// Again: right from apply to Reset, confirm; left to apply, confirm: every troop is listed again.
			Press("y", "right", "confirm", "left", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection && !m_Host.Primary.Transitioning);
			Assert.Equal(every, Listed(collection));

			m_Host.ToMap();
		}
	}
}

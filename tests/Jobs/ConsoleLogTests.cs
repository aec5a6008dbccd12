using System.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The console log that the debug menu's general tab opens (the log viewer's window), by the pad.</summary>
	[Collection(JobsCollection.Name)]
	public class ConsoleLogTests
	{
		private readonly JobsHost m_Host;

		public ConsoleLogTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>Opens the debug menu's general tab and confirms its first entry, Show Console Log.</summary>
		private DebugTabMenu ShowConsoleLog()
		{
			DebugTabMenu debug = DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
			GWScrollingList list = ((DebugTabMenuTab)debug.TabButtons[(int)DebugTabMenu.TabType.General].ActivatedPanel).ScrollInfo.ButtonScrollingList;
			GWMenuChild entry = list.ListEntries.First(e => (e as CheatEntryButton)?.NameLabel.text == "Show Console Log");
			for (int i = 0; i < list.ListEntries.Count && debug.SelectedElement != entry; i++)
				m_Host.Press("up", 0.2f);
			m_Host.Press("confirm", 1f);
			return debug;
		}

		[Fact]
		public void TheConsoleLogShowsTheGamesLogLinesAndItsCloseGivesTheDebugMenuItsInputBack()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				// The log viewer turned on (and shown) from the debug menu, closed, and the debug menu closed.
				ShowConsoleLog();
				m_Host.Press("back", 1f);
				m_Host.Press("back", 2f);

				// A gold chest opened, its reveal skipped: the game logs the unlocks it clears.
				m_Host.MapButton("ChestButton");
				foreach (string line in new[] { "down", "right", "confirm", "confirm" })
					m_Host.Press(line, 1f);
				m_Host.Press("back", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu);

				// The console log shows the line; its close (back) leaves the debug menu, which takes the next back.
				DebugTabMenu debug = ShowConsoleLog();
				string screen = global::Start.Device.ScreenText();
				Assert.Contains("Reporter / log" + System.Environment.NewLine, screen);
				Assert.Contains("    ClearCachedUnlockData" + System.Environment.NewLine, screen);
				m_Host.Press("back", 1f);
				Assert.DoesNotContain("Reporter / log", global::Start.Device.ScreenText());
				Assert.Same(debug, GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());
				m_Host.Press("back", 2f);
				Assert.Null(GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());
			}
			finally
			{
				LogReporter.Reporter.ShowReporter = false;
				if (GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu() != null)
					m_Host.Press("back", 2f);
				m_Host.ToMap();
				GoWApplication.CHEATS = false;
			}
		}
	}
}

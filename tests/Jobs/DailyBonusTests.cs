using GameServer;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class DailyBonusTests
	{
		private readonly JobsHost m_Host;

		public DailyBonusTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheDailyBonusTakenOnTheMapShowsInTheCalendarAndASecondIsRefused()
		{
			// The map came back on the player's first day: DailyBonusMenu took the day's bonus and
			// the calendar's first day.
			UserRecord record = m_Host.Record();
			long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			Assert.True(record.LastDailyBonusTime > now - now % (24L * 3600 * 1000));
			Assert.Equal(1, record.CalendarDays);

			m_Host.ToMap();
			m_Host.MapButton("CalendarsButton");
			Assert.IsType<LoginCalendarMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(0, GWGameState.Inst.DailyLoginCalendarData[0].CurrentDay);

			// A second bonus the same day is refused, and the record keeps the first.
			m_Host.ToMap();
			GWDoDailyBonusLoader loader = (GWDoDailyBonusLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWDoDailyBonusLoader));
			loader.Load();
			Assert.Contains("taken already", m_Host.ErrorShown());
			UserRecord after = m_Host.Record();
			Assert.Equal((int)record.Hero["Gold"], (int)after.Hero["Gold"]);
			Assert.Equal(1, after.CalendarDays);
		}
	}
}

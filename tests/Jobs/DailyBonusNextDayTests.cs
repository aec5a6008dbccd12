using System.Collections;
using System.IO;
using GameServer;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The day's bonus taken after midnight, in a session begun the day before.</summary>
	[Collection(JobsCollection.Name)]
	public class DailyBonusNextDayTests
	{
		private readonly JobsHost m_Host;

		public DailyBonusNextDayTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void ABonusTakenInASessionBegunTheDayBeforeIsNotAskedForAtTheNextSignInThatDay()
		{
			m_Host.ToMap();
			// The session began yesterday, before today's bonus was taken: the record as it was then (the server reads
			// it at each call).
			UserRecord record = m_Host.Record();
			record.LastLoginTime = record.LastDailyBonusTime = System.DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds();
			record.CalendarDays--;
			File.WriteAllText(Path.Combine(m_Host.Dir, "server", "users", record.Username + ".json"), JsonConvert.SerializeObject(record));

			// Today's bonus is taken (do_daily_bonus), and the game signs in again as a new start does (login_user).
			bool done = false;
			IEnumerator BonusAndSignIn()
			{
				yield return GWLoaderMgr.Inst.GetLoader(typeof(GWDoDailyBonusLoader)).Load();
				yield return ((WorldMap)m_Host.Primary.GetTopMenu()).ReloadLoginData(true);
				done = true;
			}
			GWGameState.Inst.StartCoroutine(BonusAndSignIn());
			m_Host.Until(() => done);
			Assert.Equal(1, m_Host.Record().CalendarDays);
			Assert.False(GWGameState.Inst.UserData.IsNewDay);
		}
	}
}

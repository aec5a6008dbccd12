using System.IO;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The Tower of Doom's floor won to its end room, from the guild's hub (RaidInvasionTests.InGuild).</summary>
	[Collection(JobsCollection.Name)]
	public class TowerOfDoomFloorTests
	{
		private readonly JobsHost m_Host;

		public TowerOfDoomFloorTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>
		/// The tower's three rooms won in turn, the last moving the event's stage on: the floor stays, complete, and its
		/// map's button claims the chest its rooms raised (x1.5 and 100%, x1.5 and 50%, x2 and 100%); leaving it
		/// (submit_delve) pays the chest (Delve.json's 50 gold a chest level, two levels, times x3) and shows the next floor in place.
		/// The tower's progress is put back after, for the other tower tests.
		/// </summary>
		[Fact]
		public void ATowerFloorWonToItsEndRoomClaimsItsChestWhichLeavingPays()
		{
			JObject before = (JObject)m_Host.Record().LiveEvents.DeepClone();
			RaidInvasionTests.InGuild(m_Host, () =>
			{
				LiveEventsMenu tower = TowerOfDoomRoomTests.OpenTower(m_Host);
				m_Host.Press("rb", 1f);
				foreach (var step in new[] { (Keys: "", Room: 16000), (Keys: "up 1", Room: 16001), (Keys: "right 1", Room: 16002) })
				{
					new DelveMapTests(m_Host).WinRoom(step.Keys, step.Room);
					Assert.Same(tower, new DelveTests(m_Host).ConfirmUntil<LiveEventsMenu>());
					m_Host.Until(() => !tower.InputBlocked);
				}
				DelveMap map = tower.GetComponentInChildren<TowerOfDoomFightTab>(true).Map;
				m_Host.Until(() => map.CompleteDelveButton.Label.text == "Claim rewards", 10);
				int gold = (int)m_Host.Record().Hero["Gold"];
				new DelveEventFloorTests(m_Host).LeaveFloor(tower, map, true, "4001");
				Assert.Equal(gold + 300, (int)m_Host.Record().Hero["Gold"]);
			});
			UserRecord record = m_Host.Record();
			record.LiveEvents = before;
			File.WriteAllText(Path.Combine(m_Host.Dir, "server", "users", record.Username + ".json"), JsonConvert.SerializeObject(record));
		}
	}
}

using System.IO;
using GameServer;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The total faction renown's rewards paid: the income with the tribute, the stat bonuses on the troops.</summary>
	[Collection(JobsCollection.Name)]
	public class FactionRenownPaidTests
	{
		private const int Faction = 3100;

		private readonly JobsHost m_Host;

		public FactionRenownPaidTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The hero's last collection, in the record (the server reads it at each call) and the game's copy.</summary>
		private void SetLastCollectTime(long time)
		{
			UserRecord record = m_Host.Record();
			record.Hero["LastCollectTime"] = time;
			File.WriteAllText(Path.Combine(m_Host.Dir, "server", "users", record.Username + ".json"), JsonConvert.SerializeObject(record));
			GWGameState.Inst.UserData.LastCollectTime = time;
		}

		/// <summary>
		/// The faction's renown raised to 100 (the debug menu's highest delve level 10), past the first income and stat
		/// rewards: the faction's info shows the attack bonus, and the tribute a day after the last collection (the map's
		/// location button collects it) pays the day's income as the map counts it, the renown's income with it.
		/// </summary>
		[Fact]
		public void ARenownPastItsFirstRewards_TheTributePaysItsIncomeAndTheInfoShowsItsStat()
		{
			DelveTests delve = new DelveTests(m_Host);
			FactionPopupRenownTests renown = new FactionPopupRenownTests(m_Host);
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			GWUserData user = GWGameState.Inst.UserData;
			long last = user.LastCollectTime;
			int level = -1;
			try
			{
				delve.GoldForTheFaction();
				delve.OpenFaction();
				level = user.GetKingdomProgressData(Faction).CurrentDelveLevel;
				renown.Cheat(10);

				new PadMenuTests(m_Host).Press("down", "down", "down", "confirm");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is FactionInfoMenu && !m_Host.Primary.Transitioning);
				Assert.Equal("+1", ((FactionInfoMenu)m_Host.Primary.GetTopMenu()).StatLabels[0].text);

				m_Host.ToMap();
				SetLastCollectTime(0);
				m_Host.MapButton("LocationChangeButton");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is TributeMenu);
				GWCollectGoldLoader.Result collected = ((GWCollectGoldLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWCollectGoldLoader))).Results;
				Assert.Equal(user.GetTotalGoldPerDay(), collected.GoldToCollect);
				m_Host.Press("confirm", 1f);
				m_Host.Press("confirm", 1f);
			}
			finally
			{
				if (level >= 0)
					renown.Cheat(level);
				SetLastCollectTime(last);
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delve.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

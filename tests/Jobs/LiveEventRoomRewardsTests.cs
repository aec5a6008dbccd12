using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// What a live event's room pays once won, fought by another real player as its game sends the room's battle
	/// (start_battle, submit_result), so the hero's own floors stay as the other classes find them.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class LiveEventRoomRewardsTests
	{
		private readonly JobsHost m_Host;

		public LiveEventRoomRewardsTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The player's battle of the event's room won, every troop of the room's line-up killed.</summary>
		private UserRecord WinRoom(UserRecord player, int eventId, int roomId)
		{
			JObject started = GuildTests.CallAs(m_Host, player, new JObject { ["functionName"] = "start_battle", ["LiveEventId"] = eventId, ["CurrentBattleId"] = 0, ["KingdomId"] = 3001, ["HeroData"] = new JObject() });
			Assert.Null(started["error"]);
			Assert.Null(GuildTests.CallAs(m_Host, player, new JObject { ["functionName"] = "submit_result", ["BattleToken"] = started["result"]["BattleToken"], ["KingdomId"] = 3001, ["Result"] = 1,
				["TroopIdsKilled"] = new JArray(RoomDataMgr.Inst.GetRoomData(roomId).TroopIds), ["HeroData"] = new JObject() })["error"]);
			return new PadMenuTests(m_Host).Player((string)player.Hero["Name"]);
		}

		/// <summary>A Tower of Doom room won pays the glory of its kills, counted from the room's line-up, besides the win's.</summary>
		[Fact]
		public void ATowerRoomWonPaysTheGloryOfItsKills()
		{
			UserRecord player = new PadMenuTests(m_Host).Player("Tancred");
			GWEconomyModel economy = GWGameState.Inst.EconomyModel;
			int glory = (int)player.Hero["Glory"];
			player = WinRoom(player, 4001, 16000);
			Assert.Equal(glory + economy.Base_XP + RoomDataMgr.Inst.GetRoomData(16000).TroopIds.Length * economy.Kill_XP, (int)player.Hero["Glory"]);
		}

		/// <summary>
		/// The delve event's start room card (the minigames' delve event card, its fights tab's map, confirm) offers
		/// the room's event points; the room won earns them, and they are the event's points earned.
		/// </summary>
		[Fact]
		public void ADelveEventRoomWonEarnsThePointsItsCardOffers()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				m_Host.ToMap();
				LiveEventTests.OpenMinigameEvent(m_Host, LiveEventsData.EventType.Delve, "right", "down", "right", "right", "right");
				m_Host.Press("rb", 1f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoomInfoMenu room && room.IsInitialized && !m_Host.Primary.Transitioning);
				RoomInfoMenu card = (RoomInfoMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(16000, card.RoomId);
				int offered = card.GetComponentInChildren<RoomCardRoom>(true).ExtraRoomRewards.Single(r => r.Type == "liveEventPoints").Amount;
				Assert.True(offered > 0, "The card offers " + offered + " event points.");

				UserRecord player = WinRoom(new PadMenuTests(m_Host).Player("Tancred"), 4002, 16000);
				JObject info = GuildTests.CallAs(m_Host, player, new JObject { ["functionName"] = "live_event_get_info", ["EventType"] = (int)LiveEventsData.EventType.Delve, ["HeroData"] = new JObject() });
				Assert.Equal(offered, (int)info["result"]["LiveEventData"]["ProgressArray"][(int)LiveEventsData.ScoreType.IndividualScore]);
			}
			finally
			{
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

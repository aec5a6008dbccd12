using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The delve event's floor (Events.json's 4002: three rooms in a row, a stage of three), on its fights tab's map.</summary>
	[Collection(JobsCollection.Name)]
	public class DelveEventFloorTests
	{
		private readonly JobsHost m_Host;

		public DelveEventFloorTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>With the game's modes unlocked, the minigames' delve event card, its menu's fights tab: the event's map.</summary>
		private (LiveEventsMenu Menu, DelveMap Map) OpenFloor()
		{
			m_Host.ToMap();
			LiveEventsMenu delve = LiveEventTests.OpenMinigameEvent(m_Host, LiveEventsData.EventType.Delve, "right", "down", "right", "right", "right");
			m_Host.Press("rb", 1f);
			return (delve, delve.GetComponentInChildren<DelveFightTab>(true).Map);
		}

		private JArray Rooms(string eventId = "4002")
		{
			return (JArray)m_Host.Record().LiveEvents[eventId]["Floor"]["Rooms"];
		}

		/// <summary>
		/// The map's button (y), and for a floor not complete the dialog's Run away (right, confirm): submit_delve leaves the
		/// floor, its chest (if a room raised it) revealed and listed, and the map shows the event's floor anew in place,
		/// its start room open, and takes the pad again (the delve event's floor, or the event's of eventId).
		/// </summary>
		internal void LeaveFloor(LiveEventsMenu delve, DelveMap map, bool complete, string eventId = "4002")
		{
			bool chest = map.DelveProgress.ChestLevel > 0;
			m_Host.Press("y", 1f);
			if (!complete)
			{
				m_Host.Until(() => MessageDialog.ShowingDialog);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 1f);
			}
			if (chest)
			{
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RevealDelveChestContentsMenu, 30);
				new DelveTests(m_Host).ConfirmUntil<UnlocksListMenu>();
				new DelveTests(m_Host).ConfirmUntil<LiveEventsMenu>();
			}
			m_Host.Until(() => Rooms(eventId).All(room => (int)room["Status"] != (int)DelveRoomData.RoomStatus.Complete), 10);
			m_Host.Until(() => !map.InputBlocked && !GWMenuSuperSystem.Inst.IsShowingLoadingScreen(), 10);
			Assert.Same(delve, m_Host.Primary.GetTopMenu());
			Assert.Equal(DelveRoomData.RoomStatus.Unlocked, map.DelveProgress.Rooms[0].Status);
			Assert.Equal(DelveRoomData.RoomStatus.Locked, map.DelveProgress.Rooms[2].Status);
		}

		private RoomInfoMenu OpenRoom(int roomId) => new DelveMapTests(m_Host).OpenRoom(roomId);

		/// <summary>
		/// The first two rooms won by their battles (start_battle, one energy each) and the end room cleared by the hero's
		/// event scroll (live_event_use_scroll): the floor is complete, and the map's button claims the chest its rooms
		/// raised; leaving it (submit_delve) pays the chest and moves on to the event's floor anew, shown in place, and the
		/// event opened again shows its stage's fights done.
		/// </summary>
		[Fact]
		public void ADelveEventFloorWithARoomClearedByAScrollMovesOnWhenItsEndRoomIsCleared()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				(LiveEventsMenu delve, DelveMap map) = OpenFloor();
				// Another class's test may have cleared a room of the floor: it is left first.
				if (Rooms().Any(room => (int)room["Status"] == (int)DelveRoomData.RoomStatus.Complete))
					LeaveFloor(delve, map, false);
				int wins = (int)m_Host.Record().LiveEvents["4002"]["Wins"];
				foreach (var step in new[] { (Keys: "", Room: 16000), (Keys: "up 1", Room: 16001) })
				{
					new DelveMapTests(m_Host).WinRoom(step.Keys, step.Room);
					Assert.Same(delve, new DelveTests(m_Host).ConfirmUntil<LiveEventsMenu>());
				}
				m_Host.Press("right 1", 2f);
				RoomInfoMenu end = OpenRoom(16002);
				m_Host.Press("down", 0.5f);
				Assert.Same(end.UseScrollCallout, end.SelectedElement);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => MessageDialog.ShowingDialog);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => (int)Rooms()[2]["Status"] == (int)DelveRoomData.RoomStatus.Complete);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() == delve && !m_Host.Primary.Transitioning);

				JObject progress = (JObject)m_Host.Record().LiveEvents["4002"];
				Assert.Equal((int)DelveDataProgress.ProgressStatus.Complete, (int)progress["Floor"]["Status"]);
				Assert.Equal(wins + 3, (int)progress["Wins"]);
				// Its rooms' values raised its chest (x1.5 and 100%, x1.5 and 50%, x2 and 100%): the button claims it, and
				// leaving pays it (Delve.json's 50 gold a chest level, two levels, times x3).
				m_Host.Until(() => map.CompleteDelveButton.Label.text == "Claim rewards", 10);
				int gold = (int)m_Host.Record().Hero["Gold"];
				LeaveFloor(delve, map, true);
				Assert.Equal(gold + 300, (int)m_Host.Record().Hero["Gold"]);
				// Opened again (live_event_get_info), its overview shows the stage's fights done.
				GoWApplication.CHEATS = true;
				(delve, map) = OpenFloor();
				Assert.Equal("3 / 3", delve.GetComponentInChildren<DelveEventOverviewTab>(true).StageProgress.text);
			}
			finally
			{
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		/// <summary>
		/// Run away from the event's floor in progress (y, and the dialog's Run away): submit_delve is answered, and the
		/// map shows the event's floor anew in place and takes the pad again (confirm opens its start room's card).
		/// </summary>
		[Fact]
		public void RunningAwayFromTheDelveEventsFloorShowsItAnewOnTheMap()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				(LiveEventsMenu delve, DelveMap map) = OpenFloor();
				LeaveFloor(delve, map, false);
				OpenRoom(16000);
			}
			finally
			{
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

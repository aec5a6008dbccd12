using Xunit;

namespace Tests.Jobs
{
	/// <summary>The delve map's room selector, walked by the d-pad from room to room of a faction delve's floor.</summary>
	[Collection(JobsCollection.Name)]
	public class DelveMapTests
	{
		private readonly JobsHost m_Host;

		public DelveMapTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>Confirm on the map's selected room: its card, of the given room, showing its name.</summary>
		internal RoomInfoMenu OpenRoom(int roomId)
		{
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoomInfoMenu menu && menu.IsInitialized && !m_Host.Primary.Transitioning);
			RoomInfoMenu room = (RoomInfoMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(roomId, room.RoomId);
			// Every card shows its room, not only the first of the session.
			Assert.Contains("RoomName: " + LocalizationMgr.Inst.GetEntry(room.RoomData.Name), global::Start.Device.ScreenText());
			return room;
		}

		/// <summary>The d-pad's keys (if any) to a room of the map, its card, its fight, and its battle won.</summary>
		internal void WinRoom(string keys, int roomId)
		{
			if (keys != "")
				m_Host.Press(keys, 2f);
			OpenRoom(roomId);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 2f);
			m_Host.WinBattle();
		}

		/// <summary>
		/// A delve started (Delve.json's layout 3100: three rooms), each room's battle won in turn: the d-pad (held up, then
		/// right) brings the selector to the second room and then to the last, whose card opens its fight (the team screen).
		/// </summary>
		[Fact]
		public void TheDPadBringsTheSelectorToTheFloorsLastRoom_WhoseCardOpensItsFight()
		{
			DelveTests delve = new DelveTests(m_Host);
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				delve.GoldForTheFaction();
				delve.OpenFaction();
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveChoiceMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveMenu && !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
				foreach (var step in new[] { (Keys: "", Room: 16000), (Keys: "up 1", Room: 16001) })
				{
					WinRoom(step.Keys, step.Room);
					GoWApplication.CHEATS = true;
					delve.ConfirmUntil<DelveMenu>();
				}
				m_Host.Press("right 1", 2f);
				OpenRoom(16002);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);

				// Back to the map, and away from the delve (y, yes: submit_delve), so that it is not left in progress.
				while (!(m_Host.Primary.GetTopMenu() is DelveMenu))
					m_Host.Press("back", 1f);
				m_Host.Press("y", 1f);
				m_Host.Until(() => MessageDialog.ShowingDialog);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Record().Delves.Count == 0);
				delve.ConfirmUntil<DelveChoiceMenu>();
			}
			finally
			{
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delve.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

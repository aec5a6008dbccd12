using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The Tower of Doom's rooms, from the guild's hub (RaidInvasionTests.InGuild founds the hero's guild when it has none and disbands it after).</summary>
	[Collection(JobsCollection.Name)]
	public class TowerOfDoomRoomTests
	{
		private readonly JobsHost m_Host;

		public TowerOfDoomRoomTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The guild hub's Tower of Doom (live_event_get_info), its team the hero's troops of its colour (live_event_save_team).</summary>
		internal static LiveEventsMenu OpenTower(JobsHost host)
		{
			GuildEventTests.OpenGuildHub(host);
			host.Press("right", 1f);
			host.Press("confirm", 2f);
			host.Until(() => host.Primary.GetTopMenu() is LiveEventsMenu menu && menu.EventData != null && !host.Primary.Transitioning);
			LiveEventsMenu tower = (LiveEventsMenu)host.Primary.GetTopMenu();
			Assert.Equal(LiveEventsData.EventType.TowerOfDoom, tower.EventData.Type);
			int[] troops = ((JObject)host.Record().Hero["Troops"]).Properties().Select(p => int.Parse(p.Name))
				.Where(id => GWTroopDataMgr.Inst.GetTroopData(id).ManaColors.HasColor((GemColor)tower.EventData.Color)).Take(4).ToArray();
			GWLiveEventSaveTeamLoader.Inst.EventId = tower.EventData.Id;
			GWLiveEventSaveTeamLoader.Inst.EventTeam = new Team(troops);
			GWLiveEventSaveTeamLoader.Inst.Load();
			host.Until(() => host.Record().LiveEvents["4001"]?["Team"]?.Type == JTokenType.Object && !GWLiveEventSaveTeamLoader.Inst.Loading);
			return tower;
		}

		/// <summary>
		/// The hub's Tower of Doom, its fights tab's floor map: confirm on the open start room opens its room card (a room of
		/// the world's), whose fight goes to the team screen (the tower's team, the hero's troops of its colour, kept with
		/// live_event_save_team), and its battle won (start_battle, submit_result) clears the room in the record and opens
		/// the next and raises the floor's chest, which Run away pays; the overview shows the room cleared and the doom
		/// defeated.
		/// </summary>
		[Fact]
		public void ATowerRoomsBattleWonFromTheGuildHubClearsTheRoomOnItsOverview()
		{
			RaidInvasionTests.InGuild(m_Host, () =>
			{
				LiveEventsMenu tower = OpenTower(m_Host);
				int wins = (int)m_Host.Record().LiveEvents["4001"]["Wins"];

				m_Host.Press("rb", 1f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoomInfoMenu room && room.IsInitialized && !m_Host.Primary.Transitioning);
				Assert.Equal(16000, ((RoomInfoMenu)m_Host.Primary.GetTopMenu()).RoomId);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("confirm", 2f);
				m_Host.WinBattle();
				JArray rooms = (JArray)m_Host.Record().LiveEvents["4001"]["Floor"]["Rooms"];
				Assert.Equal((int)DelveRoomData.RoomStatus.Complete, (int)rooms[0]["Status"]);
				Assert.Equal((int)DelveRoomData.RoomStatus.Unlocked, (int)rooms[1]["Status"]);
				Assert.Equal(wins + 1, (int)m_Host.Record().LiveEvents["4001"]["Wins"]);

				// The results confirmed away, back on the tower (live_event_get_info); lb to its overview.
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					if (!(top is LiveEventsMenu) && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
						m_Host.Press("confirm", 0f);
					return top == tower;
				}, 30);
				m_Host.Until(() => !tower.InputBlocked && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null && !GWMenuSuperSystem.Inst.IsShowingLoadingScreen());
				// The floor's map: the room's values (its card's x1.5 and 100%) added to the floor's multiplier and chest.
				DelveMap map = tower.GetComponentInChildren<TowerOfDoomFightTab>(true).Map;
				Assert.Equal("x1.5", map.TreasureMultiplierLabel.text);
				Assert.Equal("Level 1", map.ChestLevel.text);
				// Run away leaves the floor, which starts in progress as a delve does, and pays its chest as it is.
				int gold = (int)m_Host.Record().Hero["Gold"];
				new DelveEventFloorTests(m_Host).LeaveFloor(tower, map, false, "4001");
				Assert.True((int)m_Host.Record().Hero["Gold"] > gold);
				m_Host.Press("lb", 1f);
				TowerOfDoomOverviewTab overview = tower.GetComponentInChildren<TowerOfDoomOverviewTab>(true);
				m_Host.Until(() => overview.StageName.text == "Floor 1 - 1/3 rooms", 10);
				Assert.Equal("1 doom defeated", overview.CurrentPointsLabel.text);
			});
		}
	}
}

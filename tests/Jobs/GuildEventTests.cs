using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The guild's live event, the Tower of Doom, from the guild's hub (GuildTests, which runs before, founds the hero's guild).</summary>
	[Collection(JobsCollection.Name)]
	public class GuildEventTests
	{
		private readonly JobsHost m_Host;

		public GuildEventTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>From the map to the guild's hub (alone, the hero founds a guild first, as the create guild menu does).</summary>
		internal static void OpenGuildHub(JobsHost host)
		{
			host.ToMap();
			if (!GWGameState.Inst.UserData.IsInGuild)
			{
				GWCreateGuildLoader.DoRequest("Tower Watch");
				host.Until(() => GWGameState.Inst.UserData.IsInGuild);
			}
			host.MapButton("GuildButton");
			host.Until(() => host.Primary.GetTopMenu() is GuildPopup && !host.Primary.Transitioning);
		}

		[Fact]
		public void TheTowerOfDoomOpensFromTheGuildHubOnItsFloorWithItsMapAndItsHelp()
		{
			// The hub's guild button, selected first, leads sideways to the running Tower of Doom's button (the day's energy,
			// less a battle of TowerOfDoomRoomTests when it ran before).
			int energy = (int?)m_Host.Record().LiveEvents["4001"]?["Energy"] ?? 5;
			OpenGuildHub(m_Host);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is LiveEventsMenu menu && menu.EventData != null && !m_Host.Primary.Transitioning);
			LiveEventsMenu tower = (LiveEventsMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(LiveEventsData.EventType.TowerOfDoom, tower.EventData.Type);
			// Its overview shows the floor (live_event_get_info) with its rooms, those cleared the record's (none, or the room
			// of TowerOfDoomRoomTests when it ran before).
			TowerOfDoomOverviewTab overview = tower.GetComponentInChildren<TowerOfDoomOverviewTab>(true);
			JArray rooms = (JArray)m_Host.Record().LiveEvents["4001"]["Floor"]["Rooms"];
			Assert.Contains(rooms.Count(room => (int)room["Status"] == (int)DelveRoomData.RoomStatus.Complete) + "/3", overview.StageName.text);

			// Its fights tab shows the floor's map; the left stick opens the tower's help, which back leaves.
			m_Host.Press("rb", 1f);
			Assert.Equal(LiveEventsMenu.LiveEventTabs.Fight, tower.ActiveTab);
			Assert.Equal("Floor 1", tower.GetComponentInChildren<TowerOfDoomFightTab>(true).Map.DelveLevelLabel.text);
			Assert.Equal(energy, (int)m_Host.Record().LiveEvents["4001"]["Energy"]);
			m_Host.Press("l3", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TowerOfDoomHelpMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == tower && !m_Host.Primary.Transitioning);
			m_Host.ToMap();
		}

		/// <summary>The tower's overall leaderboard: x lists the tower's rewards, a banner a rank band with its one reward.</summary>
		[Fact]
		public void TheTowerOfDoomsLeaderboardListsItsRewardsOneABand()
		{
			OpenGuildHub(m_Host);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is LiveEventsMenu menu && menu.EventData != null && !m_Host.Primary.Transitioning);
			LiveEventsMenu tower = (LiveEventsMenu)m_Host.Primary.GetTopMenu();
			for (int presses = 0; tower.ActiveTab != LiveEventsMenu.LiveEventTabs.OverallLeaderboard; presses++)
			{
				Assert.True(presses < 6, "Still on the tab " + tower.ActiveTab);
				m_Host.Press("rb", 1f);
			}
			m_Host.Press("x", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is RewardBannersMenu && !m_Host.Primary.Transitioning);
			RewardBannersMenu rewards = (RewardBannersMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(2, rewards.BannersList.GetEntryCount());
			string Band(int i) => string.Join(" ", new[] { ((RewardsBanner)rewards.BannersList.GetEntry(i)).Title.text }
				.Concat(((RewardsBanner)rewards.BannersList.GetEntry(i)).RewardIcons.Select(r => r.rewardLabel.text)));
			Assert.Equal(new[] { "Rank 1 x20", "Rank 2 - Rank 100 x500" }, new[] { Band(0), Band(1) }.OrderBy(b => b, System.StringComparer.Ordinal));
			m_Host.ToMap();
		}
	}
}

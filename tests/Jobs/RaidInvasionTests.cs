using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The guild's raid boss and invasion, from the guild's hub (GuildEventTests.OpenGuildHub founds the hero's guild when it has none; InGuild disbands it after).</summary>
	[Collection(JobsCollection.Name)]
	public class RaidInvasionTests
	{
		private readonly JobsHost m_Host;

		public RaidInvasionTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>
		/// Runs the test in the hero's guild; one that it founds for the test (alone) it disbands after, as the admin menu
		/// does, and the debug menu's cheat gives back the gold it had, so that the guild tests that may follow find the
		/// hero as it was.
		/// </summary>
		internal static void InGuild(JobsHost host, System.Action test)
		{
			bool founds = !GWGameState.Inst.UserData.IsInGuild;
			int gold = (int)host.Record().Hero["Gold"];
			try
			{
				test();
			}
			finally
			{
				host.ToMap();
				if (founds && GWGameState.Inst.UserData.IsInGuild)
				{
					GWDisbandGuildLoader.DoRequest();
					host.Until(() => !GWGameState.Inst.UserData.IsInGuild);
					GWSubmitCheatLoader.DoRequest("gold_" + gold);
					host.Until(() => !GWSubmitCheatLoader.Inst.Loading && GWGameState.Inst.UserData.Gold == gold);
				}
			}
		}

		/// <summary>
		/// In the hub, sideways from the guild button to the last running event's button (the Tower of Doom's), then up
		/// the column to the event's: its menu opens with its event (live_event_get_info), and a battle of it is won
		/// (start_battle, submit_result), which counts for the event and takes one energy in the record.
		/// </summary>
		private LiveEventsMenu WinGuildEventBattle(LiveEventsData.EventType type, string id, int ups)
		{
			GuildEventTests.OpenGuildHub(m_Host);
			m_Host.Press("right", 1f);
			for (int i = 0; i < ups; i++)
				m_Host.Press("up", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is LiveEventsMenu menu && menu.EventData != null && !m_Host.Primary.Transitioning);
			LiveEventsMenu guildEvent = (LiveEventsMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(type, guildEvent.EventData.Type);
			JObject before = (JObject)m_Host.Record().LiveEvents[id];
			LiveEventTests.WinLiveEventBattle(m_Host);
			// The menu fetches its event again (live_event_get_info) behind its loading screen, which takes no pad.
			m_Host.Until(() => !guildEvent.InputBlocked && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null && !GWMenuSuperSystem.Inst.IsShowingLoadingScreen());
			JObject progress = (JObject)m_Host.Record().LiveEvents[id];
			Assert.Equal((before == null ? 0 : (int)before["Wins"]) + 1, (int)progress["Wins"]);
			Assert.Equal((before == null ? 5 : (int)before["Energy"]) - 1, (int)progress["Energy"]);
			Assert.Same(guildEvent, m_Host.Primary.GetTopMenu());
			return guildEvent;
		}

		/// <summary>
		/// The raid boss (up twice from the Tower of Doom's button): the hero's battles won are its points, the boss's
		/// damage on its overview (lb, back from its fights), and its guild's points are its members' (their records').
		/// </summary>
		[Fact]
		public void ARaidBossBattleWonFromTheGuildHubCountsForTheHeroAndItsGuild()
		{
			InGuild(m_Host, () =>
			{
				LiveEventsMenu raid = WinGuildEventBattle(LiveEventsData.EventType.RaidBoss, "5001", 2);
				m_Host.Press("lb", 1f);
				int wins = (int)m_Host.Record().LiveEvents["5001"]["Wins"];
				m_Host.Until(() => raid.GetComponentInChildren<RaidBossOverviewTab>(true).DamageDone.text == wins + " damage to the boss", 10);
				string guild = (string)m_Host.Record().Hero["GuildId"];
				int guildWins = Directory.GetFiles(Path.Combine(m_Host.Dir, "server", "users"), "*.json")
					.Select(f => JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(f)))
					.Where(r => r.Hero != null && (string)r.Hero["GuildId"] == guild)
					.Sum(r => (int?)r.LiveEvents["5001"]?["Wins"] ?? 0);
				Assert.Equal(guildWins, raid.EventData.GetProgress(LiveEventsData.ScoreType.GuildTotalScore));
			});
		}

		/// <summary>
		/// The invasion (up once from the Tower of Doom's button): its first stage won, its fights tab offers the next
		/// stage's reward, and the hero's battles won are its towers destroyed on its overview (lb).
		/// </summary>
		[Fact]
		public void AnInvasionBattleWonFromTheGuildHubCountsItsTowersAndStage()
		{
			InGuild(m_Host, () =>
			{
				LiveEventsMenu invasion = WinGuildEventBattle(LiveEventsData.EventType.Invasion, "5002", 1);
				Assert.Equal("Stage 2 reward", invasion.GetComponentInChildren<InvasionFightTab>(true).StageReward.text);
				m_Host.Press("lb", 1f);
				int wins = (int)m_Host.Record().LiveEvents["5002"]["Wins"];
				m_Host.Until(() => invasion.GetComponentInChildren<InvasionOverviewTab>(true).DamageDone.text == wins + " towers destroyed", 10);
			});
		}
	}
}

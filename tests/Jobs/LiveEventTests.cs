using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class LiveEventTests
	{
		private readonly JobsHost Host;

		public LiveEventTests(JobsHost host)
		{
			Host = host;
		}

		/// <summary>
		/// From the map's buttons to the minigames and the bounty's menu (live_event_get_info), its fights tab, the
		/// stage's team screen and the LiveEvents battle, which the game's AI wins for the player; back on the bounty.
		/// </summary>
		public static void WinBountyBattle(JobsHost host)
		{
			if (GWMenuSuperSystem.Inst.WorldMap.MapMode != WorldMap.MapBehavior.UI)
				host.Press("y", 1f);
			host.MapButton("MinigameButton");
			Assert.IsType<MinigameChoiceMenu>(host.Primary.GetTopMenu());
			host.Press("confirm", 3f);
			Assert.Equal(LiveEventsData.EventType.Bounty, Assert.IsType<LiveEventsMenu>(host.Primary.GetTopMenu()).EventData.Type);
			host.Press("rb", 1f);
			host.Press("confirm", 3f);
			Assert.IsType<PuzzleIntroMenu>(host.Primary.GetTopMenu());
			host.Press("confirm", 3f);
			host.WinBattle();
			Assert.Equal(1, host.Record().Results.Last().Result);
			// The results (and a mastery choice, when the hero levels up) are confirmed away, back to the bounty.
			host.Until(() =>
			{
				GWMenu top = host.Primary.GetTopMenu();
				if (!(top is LiveEventsMenu) && !host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
					host.Press("confirm", 0f);
				return top is LiveEventsMenu;
			}, 30);
			host.Until(() => !host.Primary.Transitioning);
		}

		/// <summary>Back, as often as it takes, to the world map (over the map's own pop-ups too).</summary>
		public static void BackToMap(JobsHost host)
		{
			for (int presses = 0; !(host.Primary.GetTopMenu() is WorldMap); presses++)
			{
				Assert.True(presses < 6, "Still on " + host.Primary.GetTopMenu());
				host.Press("back", 1f);
			}
		}

		[Fact]
		public void ABountyBattleWonFromTheMapReachesARewardStageThatIsCollectedOnce()
		{
			Host.ToMap();
			JObject before = (JObject)Host.Record().LiveEvents["1"];
			WinBountyBattle(Host);

			// The win counts for the event and took one energy.
			JObject progress = (JObject)Host.Record().LiveEvents["1"];
			Assert.Equal((before == null ? 0 : (int)before["Wins"]) + 1, (int)progress["Wins"]);
			Assert.Equal((before == null ? 5 : (int)before["Energy"]) - 1, (int)progress["Energy"]);

			// Its rewards tab: collect, selected first, pays the first stage (200 gold) once; the button is then disabled.
			int gold = (int)Host.Record().Hero["Gold"];
			LiveEventsMenu menu = Assert.IsType<LiveEventsMenu>(Host.Primary.GetTopMenu());
			for (int presses = 0; menu.ActiveTab != LiveEventsMenu.LiveEventTabs.Rewards; presses++)
			{
				Assert.True(presses < 4, "Still on the tab " + menu.ActiveTab);
				Host.Press("rb", 1f);
			}
			Host.Press("confirm", 3f);
			Assert.Equal(gold + 200, (int)Host.Record().Hero["Gold"]);
			Assert.Equal(new[] { 0 }, ((JArray)Host.Record().LiveEvents["1"]["Collected"]).Values<int>());
			for (int presses = 0; !(Host.Primary.GetTopMenu() is LiveEventsMenu); presses++)
			{
				Assert.True(presses < 3, "Still on " + Host.Primary.GetTopMenu());
				Host.Press("back", 1f);
			}
			Host.Press("confirm", 2f);
			Assert.Equal(gold + 200, (int)Host.Record().Hero["Gold"]);
			BackToMap(Host);
		}
	}
}

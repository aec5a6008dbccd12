using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class EventTests
	{
		private readonly JobsHost Host;

		public EventTests(JobsHost host)
		{
			Host = host;
		}

		[Fact]
		public void TheRunningEventsReachedTierIsClaimedOnceFromItsMenu()
		{
			Host.ToMap();
			// A won battle gives the running event 10 points (the map's first two quests gave 20), which reach its
			// first tier: the events menu opens on its events tab with the event's collect button.
			if (((int?)Host.Record().Hero["EventPoints"] ?? 0) < 10)
			{
				LiveEventTests.WinBountyBattle(Host);
				LiveEventTests.BackToMap(Host);
			}
			if (GWMenuSuperSystem.Inst.WorldMap.MapMode != WorldMap.MapBehavior.UI)
				Host.Press("y", 1f);
			Host.MapButton("EventsButton");
			Host.Press("wait 2", 2f);
			EventsMenu menu = Assert.IsType<EventsMenu>(Host.Primary.GetTopMenu());
			EventItemElement item = Assert.IsType<EventItemElement>(menu.CommunityItems[0]);
			Assert.True(item.CanCollectRewards);

			// x collects: the first tier pays 100 gold and is marked claimed; the button is then disabled.
			int gold = (int)Host.Record().Hero["Gold"];
			Host.Press("x", 3f);
			Assert.Equal(gold + 100, (int)Host.Record().Hero["Gold"]);
			Assert.Equal(1, (int)((JArray)Host.Record().Hero["EventRewardsCollected"])[0]);
			Assert.False(item.CanCollectRewards);
			LiveEventTests.BackToMap(Host);
		}
	}
}

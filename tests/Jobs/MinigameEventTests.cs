using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The minigames' live events beside the bounty: the pet rescue (its card below the bounty's) and the class event
	/// (its card right of the bounty's), each a menu of its own tabs whose battles count in the hero's record.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class MinigameEventTests
	{
		private readonly JobsHost Host;

		public MinigameEventTests(JobsHost host)
		{
			Host = host;
		}

		/// <summary>
		/// The pet rescue's card opens its menu on the rescue's pet; a battle of its fights tab, which takes no energy,
		/// is won and counts for the rescue's stages and points.
		/// </summary>
		[Fact]
		public void APetRescueBattleWonFromItsCardCountsForTheRescue()
		{
			Host.ToMap();
			JObject before = (JObject)Host.Record().LiveEvents["4105"];
			LiveEventsMenu menu = LiveEventTests.OpenMinigameEvent(Host, LiveEventsData.EventType.PetRescue, "right", "right", "right", "down");
			Assert.IsType<PetRescueOverviewTab>(menu.ActivePanel);
			Assert.Equal(13001, menu.EventData.GachaTroop);
			LiveEventTests.WinLiveEventBattle(Host);

			JObject progress = (JObject)Host.Record().LiveEvents["4105"];
			int wins = (before == null ? 0 : (int)before["Wins"]) + 1;
			Assert.Equal(wins, (int)progress["Wins"]);
			Assert.Equal(0, (int)progress["Energy"]);
			menu.RefreshData();
			Host.Until(() => menu.EventData.GetProgress(LiveEventsData.ScoreType.IndividualScore) == wins);
			LiveEventTests.BackToMap(Host);
		}

		/// <summary>
		/// The class event's card opens its menu on the event's class; its first open battle is won for one energy,
		/// scores the battle's level in points and is won for this round.
		/// </summary>
		[Fact]
		public void AClassEventBattleWonFromItsCardScoresItsLevel()
		{
			Host.ToMap();
			LiveEventsMenu menu = LiveEventTests.OpenMinigameEvent(Host, LiveEventsData.EventType.Class, "right", "right", "right", "right");
			Assert.IsType<ClassEventOverviewTab>(menu.ActivePanel);
			Assert.Equal("warden", GWUserData.GetClassCodeFromId(menu.EventData.GachaTroop));
			JObject before = (JObject)Host.Record().LiveEvents["4106"];
			LiveEventTests.WinLiveEventBattle(Host);

			// The first battle (level 3) of a new round.
			JObject progress = (JObject)Host.Record().LiveEvents["4106"];
			Assert.Equal((int)before["Wins"] + 1, (int)progress["Wins"]);
			Assert.Equal((int)before["Energy"] - 1, (int)progress["Energy"]);
			Assert.Equal(((int?)before["Points"] ?? 0) + 3, (int)progress["Points"]);
			Assert.Equal(new[] { 0 }, ((JArray)progress["Round"]).Values<int>());
			menu.RefreshData();
			Host.Until(() => menu.EventData.GetProgress(LiveEventsData.ScoreType.IndividualScore) == (int)progress["Points"]);
			LiveEventTests.BackToMap(Host);
		}
	}
}

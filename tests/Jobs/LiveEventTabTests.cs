using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// A live event menu's tabs by the pad: its rewards tab's stages, and the class event's battles picked in a row.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class LiveEventTabTests
	{
		private readonly JobsHost Host;

		public LiveEventTabTests(JobsHost host)
		{
			Host = host;
		}

		/// <summary>
		/// The bounty's rewards tab (`rb` twice) shows a display for each of the event's reward stages, with its progress.
		/// </summary>
		[Fact]
		public void ARewardsTabListsADisplayForEachRewardStage()
		{
			Host.ToMap();
			LiveEventsMenu menu = LiveEventTests.OpenMinigameEvent(Host, LiveEventsData.EventType.Bounty, "right", "right", "right");
			Host.Press("rb", 1f);
			Host.Press("rb", 1f);
			LiveEventsRewardsTab tab = Assert.IsType<LiveEventsRewardsTab>(menu.ActivePanel);
			LiveEventsReward[] stages = menu.EventData.RewardStageArray;
			Assert.NotEmpty(stages);
			LiveEventsRewardsDisplay[] shown = tab.GetComponentsInChildren<LiveEventsRewardsDisplay>();
			Assert.Equal(stages.Select(s => Math.Min(s.Current, s.Total) + " / " + s.Total), shown.Select(d => d.ProgressLabel.text));
			LiveEventTests.BackToMap(Host);
		}

		/// <summary>
		/// On the class event's fights tab, `right` from the first open battle picks the next, whose battle is fought and
		/// won for this round. The round's other battles are then won too, so that a new round is open as before.
		/// </summary>
		[Fact]
		public void TheClassEventsBattlePickedByThePadIsTheOneFought()
		{
			Host.ToMap();
			LiveEventsMenu menu = LiveEventTests.OpenMinigameEvent(Host, LiveEventsData.EventType.Class, "right", "right", "right", "right");
			Host.Press("rb", 1f);
			ClassEventFightTab fights = Assert.IsType<ClassEventFightTab>(menu.ActivePanel);
			int first = Array.IndexOf(fights.FightStageDisplays, menu.SelectedElement);
			Assert.InRange(first, 0, fights.FightStageDisplays.Length - 2);
			Host.Press("right", 0.5f);
			Assert.Same(fights.FightStageDisplays[first + 1], menu.SelectedElement);
			JObject before = (JObject)Host.Record().LiveEvents["4106"];
			Host.Press("confirm", 3f);
			Assert.IsType<PuzzleIntroMenu>(Host.Primary.GetTopMenu());
			Host.Press("confirm", 3f);
			Host.WinBattle();
			Host.Until(() =>
			{
				GWMenu top = Host.Primary.GetTopMenu();
				if (!(top is LiveEventsMenu) && !Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
					Host.Press("confirm", 0f);
				return top is LiveEventsMenu;
			}, 30);

			// The picked battle (its level in points) is won for this round.
			JObject progress = (JObject)Host.Record().LiveEvents["4106"];
			Assert.Equal(((int?)before["Points"] ?? 0) + menu.EventData.BattleArray[first + 1].Level, (int)progress["Points"]);
			Assert.Contains(first + 1, ((JArray)progress["Round"]).Values<int>());
			while (((JArray)Host.Record().LiveEvents["4106"]["Round"]).Count > 0)
			{
				LiveEventTests.BackToMap(Host);
				LiveEventTests.OpenMinigameEvent(Host, LiveEventsData.EventType.Class, "right", "right", "right", "right");
				LiveEventTests.WinLiveEventBattle(Host);
			}
			LiveEventTests.BackToMap(Host);
		}
	}
}

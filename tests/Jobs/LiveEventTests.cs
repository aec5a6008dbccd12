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
		/// From the map's buttons to the minigames and, by the pad's keys from its first card, to a live event's card,
		/// which opens the event's menu (live_event_get_info) with its event.
		/// </summary>
		public static LiveEventsMenu OpenMinigameEvent(JobsHost host, LiveEventsData.EventType type, params string[] keys)
		{
			if (GWMenuSuperSystem.Inst.WorldMap.MapMode != WorldMap.MapBehavior.UI)
				host.Press("y", 1f);
			host.MapButton("MinigameButton");
			Assert.IsType<MinigameChoiceMenu>(host.Primary.GetTopMenu());
			foreach (string key in keys)
				host.Press(key, 0.5f);
			host.Press("confirm", 1f);
			host.Until(() => host.Primary.GetTopMenu() is LiveEventsMenu menu && menu.EventData != null && !host.Primary.Transitioning);
			LiveEventsMenu opened = (LiveEventsMenu)host.Primary.GetTopMenu();
			Assert.Equal(type, opened.EventData.Type);
			return opened;
		}

		/// <summary>
		/// From the map's buttons to the minigames and the bounty's menu, and a battle of it won.
		/// </summary>
		public static void WinBountyBattle(JobsHost host)
		{
			OpenMinigameEvent(host, LiveEventsData.EventType.Bounty, "right", "right", "right");
			WinLiveEventBattle(host);
		}

		/// <summary>
		/// The open live event menu's fights tab, its selected stage's team screen and the LiveEvents battle, which the
		/// game's AI wins for the player; back on the event's menu.
		/// </summary>
		public static void WinLiveEventBattle(JobsHost host)
		{
			host.Press("rb", 1f);
			host.Press("confirm", 3f);
			Assert.IsType<PuzzleIntroMenu>(host.Primary.GetTopMenu());
			host.Press("confirm", 3f);
			host.WinBattle();
			Assert.Equal(1, host.Record().Results.Last().Result);
			// The results (and a mastery choice, when the hero levels up) are confirmed away, back to the event's menu.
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

		/// <summary>
		/// With the game's modes unlocked (the debug menu's unlock), the minigames' delve event card opens the delve event
		/// (live_event_get_info); its fights tab holds the event's delve map, and its open room's card uses one of the
		/// hero's event scrolls (live_event_use_scroll): the room is cleared and the next one opens.
		/// </summary>
		[Fact]
		public void ADelveEventsOpenRoomIsClearedWithAnEventScroll()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				Host.ToMap();
				Host.MapButton("MinigameButton");
				GWMenu minigames = Assert.IsType<MinigameChoiceMenu>(Host.Primary.GetTopMenu());
				// The grid's second row, to its last card.
				foreach (string line in new[] { "right", "down", "right", "right", "right" })
					Host.Press(line, 0.5f);
				Assert.Equal("Delve event", minigames.SelectedElement.GetComponentInParent<BaseChoiceButton>().Heading.text);
				Host.Press("confirm", 1f);
				Host.Until(() => Host.Primary.GetTopMenu() is LiveEventsMenu menu && menu.EventData != null && !Host.Primary.Transitioning);
				LiveEventsMenu delve = (LiveEventsMenu)Host.Primary.GetTopMenu();
				Assert.Equal(LiveEventsData.EventType.Delve, delve.EventData.Type);
				// Its fights tab's map, on its start room: the room's card, whose fight button leads down to the scroll.
				Host.Press("rb", 1f);
				Assert.NotNull(delve.GetComponentInChildren<DelveFightTab>(true).Map);
				Host.Press("confirm", 1f);
				Host.Until(() => Host.Primary.GetTopMenu() is RoomInfoMenu room && room.IsInitialized && !Host.Primary.Transitioning);
				RoomInfoMenu card = (RoomInfoMenu)Host.Primary.GetTopMenu();
				Host.Press("down", 0.5f);
				Assert.Same(card.UseScrollCallout, card.SelectedElement);
				Host.Press("confirm", 1f);
				Host.Until(() => MessageDialog.ShowingDialog);
				// Yes, the dialog's second button: the room is cleared, the next one open, the scroll spent.
				Host.Press("right", 0.5f);
				Host.Press("confirm", 1f);
				Host.Until(() => (int)Host.Record().LiveEvents["4002"]["Floor"]["Rooms"][0]["Status"] == (int)DelveRoomData.RoomStatus.Complete);
				JObject progress = (JObject)Host.Record().LiveEvents["4002"];
				Assert.Equal((int)DelveRoomData.RoomStatus.Unlocked, (int)progress["Floor"]["Rooms"][1]["Status"]);
				Assert.Equal(0, (int)progress["Scrolls"]["9"]);
				Host.Until(() => Host.Primary.GetTopMenu() == delve && !Host.Primary.Transitioning);
			}
			finally
			{
				Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		/// <summary>
		/// The class event's fights tab, its battles last set up while the hero lacked the event's class (as before the
		/// overview's quest won it): shown now, every battle of the round not yet won is open.
		/// </summary>
		[Fact]
		public void TheClassEventsBattlesOpenOnceTheHeroHasItsClass()
		{
			Host.ToMap();
			LiveEventsMenu menu = OpenMinigameEvent(Host, LiveEventsData.EventType.Class, "right", "right", "right", "right");
			ClassEventFightTab fights = menu.GetComponentInChildren<ClassEventFightTab>(true);
			foreach (ClassEventFightStage stage in fights.FightStageDisplays)
				stage.SetHasClass(false);
			Host.Press("rb", 1f);
			Assert.Same(fights, menu.ActivePanel);
			Assert.True(fights.HasClass);
			Assert.Equal(menu.EventData.BattleArray.Select(b => b.State == LiveEventsReward.RewardState.Complete), fights.FightStageDisplays.Select(s => s.Disabled));
			BackToMap(Host);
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

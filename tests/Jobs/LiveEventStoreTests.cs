using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class LiveEventStoreTests
	{
		private readonly JobsHost m_Host;

		public LiveEventStoreTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The live event menu's bumper, round to the tab.</summary>
		private void ToTab(LiveEventsMenu menu, LiveEventsMenu.LiveEventTabs tab)
		{
			for (int presses = 0; menu.ActiveTab != tab; presses++)
			{
				Assert.True(presses < 6, "Still on the tab " + menu.ActiveTab);
				m_Host.Press("rb", 1f);
			}
		}

		/// <summary>
		/// A second player (a real record) has no bounty points yet; the hero wins a bounty battle. The bounty's overall
		/// leaderboard lists the hero first, above the second player, and shows the hero's own rank, the first.
		/// </summary>
		[Fact]
		public void TheBountysLeaderboardListsThePlayersByTheirPointsWithTheHerosOwnRank()
		{
			m_Host.ToMap();
			GameServer.UserRecord other = HeroTests.SecondPlayer(m_Host, "Wystan", "leaderboard");
			LiveEventTests.WinBountyBattle(m_Host);
			int wins = (int)m_Host.Record().LiveEvents["1"]["Wins"];
			LiveEventsMenu menu = Assert.IsType<LiveEventsMenu>(m_Host.Primary.GetTopMenu());
			ToTab(menu, LiveEventsMenu.LiveEventTabs.OverallLeaderboard);

			LiveEventsOverallLeaderboardTab board = menu.GetComponentInChildren<LiveEventsOverallLeaderboardTab>();
			string[] names = board.GetComponentsInChildren<LiveEventsLeaderboardEntry>().Select(e => e.Name.text).ToArray();
			string hero = (string)m_Host.Record().Hero["Name"];
			Assert.Equal(hero, names[0]);
			Assert.Contains((string)other.Hero["Name"], names.Skip(1));
			Assert.Equal(wins.ToString(), board.PlayerScore.text);
			Assert.Equal(LocalizationMgr.GetText("[RANK_N]", "1"), board.PlayerPosition.text);
			m_Host.ToMap();
		}

		/// <summary>
		/// The bounty's store: its first step, selected first, is bought for its gems (after the game's own warning): it
		/// gives its gold keys and the next step opens. Short of the next step's gems, it is refused and nothing changes.
		/// </summary>
		[Fact]
		public void AStoreStepBoughtWithGemsGivesItsItemsAndOpensTheNextOneShortOfGemsItIsRefused()
		{
			m_Host.ToMap();
			GWSubmitCheatLoader.DoRequest("gems_50", 0, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			int keys = (int)m_Host.Record().Hero["KeyTypes"][(int)RewardKeyType.GoldKeys];
			// The minigames' bounty card, to its store.
			LiveEventsMenu menu = LiveEventTests.OpenMinigameEvent(m_Host, LiveEventsData.EventType.Bounty, "right", "right", "right");
			ToTab(menu, LiveEventsMenu.LiveEventTabs.StepGacha);
			LiveEventsStepGachaTab store = menu.GetComponentInChildren<LiveEventsStepGachaTab>();
			Assert.Equal(0, store.CurrentPurchaseIndex);
			foreach (string line in new[] { "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int?)m_Host.Record().LiveEvents["1"]["GachaProgress"] == 1);
			GameServer.UserRecord after = m_Host.Record();
			Assert.Equal(30, (int)after.Hero["Gems"]);
			Assert.Equal(keys + 3, (int)after.Hero["KeyTypes"][(int)RewardKeyType.GoldKeys]);
			Assert.Equal(1, (int)after.LiveEvents["1"]["GachaProgress"]);

			// Back from the items listed, the next step is the one selected: it costs 40 gems, which the hero's 30 do
			// not pay, and the game refuses it.
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu unlocks && !unlocks.InputBlocked && store.CurrentPurchaseIndex == 1);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == menu && !menu.InputBlocked);
			OfferBundleDisplay[] steps = store.GetComponentsInChildren<OfferBundleDisplay>();
			Assert.True(steps[0].PurchaseButton.Disabled);
			Assert.Same(steps[1].PurchaseButton, menu.SelectedElement);
			foreach (string line in new[] { "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			MessageDialog refusal = Assert.IsType<MessageDialog>(GWMenuSuperSystem.Inst.PopupMenuSystem.GetTopMenu());
			Assert.Contains(LocalizationMgr.GetText("[NOT_ENOUGH_RESOURCES]", LocalizationMgr.Inst.GetEntry("[GEMS]")), refusal.Message.text);
			m_Host.Press("confirm", 1f);
			Assert.Equal(30, (int)m_Host.Record().Hero["Gems"]);
			Assert.Equal(1, (int)m_Host.Record().LiveEvents["1"]["GachaProgress"]);
			m_Host.ToMap();
		}
	}
}

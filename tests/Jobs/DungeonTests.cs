using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The dungeon from the map's minigames: its menu (dungeon_get_info), the day's current battle
	/// (start_battle in Dungeon mode) won, its rewards and the day's progress kept in the record.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class DungeonTests
	{
		private readonly JobsHost m_Host;

		public DungeonTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The minigames menu from the map, and the pad on its dungeon button (the grid's second row, second column).</summary>
		private void OpenDungeon()
		{
			m_Host.ToMap();
			m_Host.MapButton("MinigameButton");
			GWMenu minigames = Assert.IsType<MinigameChoiceMenu>(m_Host.Primary.GetTopMenu());
			foreach (string line in new[] { "right", "down", "right" })
				m_Host.Press(line, 0.5f);
			Assert.Equal(LocalizationMgr.GetText("[MINIGAME_DUNGEON]"), minigames.SelectedElement.GetComponentInParent<BaseChoiceButton>().Heading.text);
			m_Host.Press("confirm", 1f);
			// Its cards come with dungeon_get_info's answer, the day's current one selected.
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is DungeonMenu menu && menu.ButtonHolder.GetComponentsInChildren<DungeonOpponentCard>().Length == 3 && menu.SelectedElement != null && !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
			GWGameState.UnlockAllGameModes = false;
		}

		[Fact]
		public void TheDungeonsCurrentBattleIsWonAndKept()
		{
			// The dungeon opens after its quest line, or with the debug menu's unlock of all modes.
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				OpenDungeon();
				JObject before = m_Host.Record().Hero;
				// The day's first card is selected, and its fight goes to the team screen.
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() =>
				{
					PuzzleUI board = m_Host.Primary.GetTopMenu() as PuzzleUI;
					if (board != null && !board.IsGameOver && !board.IsBusy && !board.CurrentPlayer.IsAI)
						board.CheatWinGame();
					return m_Host.Record().Battle == null && (int?)m_Host.Record().Dungeon["BattleIndex"] == 1;
				}, 300);
				Assert.Equal(GWGameState.BattleModes.Dungeon, GWGameState.Inst.BattleMode);
				// The first battle's reward: five jewel shards.
				Assert.Equal(((int?)before["JewelShards"] ?? 0) + 5, (int)m_Host.Record().Hero["JewelShards"]);
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					if (!(top is DungeonMenu) && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
						m_Host.Press("confirm", 0f);
					return top is DungeonMenu;
				}, 60);
				// Back on the dungeon, the day's second card is the one to fight.
				DungeonMenu menu = (DungeonMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(1, GWGameState.Inst.DungeonData.BattleIndex);
				Assert.Same(menu.ButtonHolder.GetComponentsInChildren<DungeonOpponentCard>()[1].ButtonBack, menu.SelectedElement);

				// The battle won is not fought again the same day.
				GWStartBattleLoader startBattle = (GWStartBattleLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWStartBattleLoader));
				startBattle.DungeonBattleId = GWGameState.Inst.DungeonData.BattleArray[0].DungeonBattleId;
				startBattle.Load();
				Assert.Contains("not the dungeon's next battle", m_Host.ErrorShown());
				Assert.Null(m_Host.Record().Battle);
				m_Host.ToMap();
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void TheDungeonsGemOfferIsTakenOnceForItsGems()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				// The offer costs ten gems: the debug menu's general tab adds them (Add Gems, its seventh entry, x held for tens).
				if ((int)m_Host.Record().Hero["Gems"] < 10)
				{
					int gems = (int)m_Host.Record().Hero["Gems"];
					DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
					for (int i = 0; i < 6; i++)
						m_Host.Press("down", 0.3f);
					m_Host.Press("hold x", 0f);
					m_Host.Press("right", 0.5f);
					m_Host.Press("confirm", 0.5f);
					m_Host.Until(() => (int)m_Host.Record().Hero["Gems"] == gems + 10);
					m_Host.Press("back", 2f);
				}
				GWGameState.UnlockAllGameModes = true;
				OpenDungeon();
				JObject before = m_Host.Record().Hero;

				// y opens the day's offer on its paid tab, which is not on offer; rb to the gem offer's tab, which
				// shows its price and its bundle.
				m_Host.Press("y", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DungeonOffer && !m_Host.Primary.Transitioning);
				DungeonOffer offer = (DungeonOffer)m_Host.Primary.GetTopMenu();
				Assert.Equal(DungeonOffer.TabType.Paid, offer.ActiveTab);
				Assert.False(((DungeonOfferTab)offer.PaidGroup).BuyButton.gameObject.activeSelf);
				m_Host.Press("rb", 1f);
				DungeonOfferTab gemTab = Assert.IsType<DungeonOfferTab>(offer.ActivePanel);
				Assert.Equal(DungeonOffer.TabType.Gems, offer.ActiveTab);
				Assert.Equal("10", gemTab.PurchaseCost.text);
				Assert.Contains("x20", gemTab.RewardValue[0].text);
				Assert.Same(gemTab.BuyButton, offer.SelectedElement);

				// Bought: the gems paid, the shards kept, the rewards listed.
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu);
				JObject after = m_Host.Record().Hero;
				Assert.Equal((int)before["Gems"] - 10, (int)after["Gems"]);
				Assert.Equal(((int?)before["JewelShards"] ?? 0) + 20, (int)after["JewelShards"]);
				m_Host.Press("back", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DungeonMenu && !m_Host.Primary.Transitioning);

				// The day's offer is bought: no buy button the second time.
				m_Host.Press("y", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DungeonOffer && !m_Host.Primary.Transitioning);
				gemTab = (DungeonOfferTab)((DungeonOffer)m_Host.Primary.GetTopMenu()).GemGroup;
				Assert.False(gemTab.BuyButton.gameObject.activeSelf);
				Assert.True(gemTab.PurchasedText.gameObject.activeSelf);
				m_Host.ToMap();
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void AVaultBattleCostsAVaultKey()
		{
			m_Host.ToMap();
			int keys = (int?)m_Host.Record().Hero["VaultKeys"] ?? 0;
			GoWApplication.CHEATS = true;
			try
			{
				// The debug menu's general tab: Add Vault Keys (its fifteenth entry) by one.
				DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
				for (int i = 0; i < 14; i++)
					m_Host.Press("down", 0.3f);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int)m_Host.Record().Hero["VaultKeys"] == keys + 1);
				m_Host.Press("back", 2f);
				GoWApplication.CHEATS = false;

				// The minigames' vault (the grid's first row, second column) goes straight to its team screen.
				m_Host.MapButton("MinigameButton");
				GWMenu minigames = Assert.IsType<MinigameChoiceMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("right", 0.5f);
				m_Host.Press("right", 0.5f);
				Assert.Equal("Vault", minigames.SelectedElement.GetComponentInParent<BaseChoiceButton>().Heading.text);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
				int results = m_Host.Record().Results.Count;
				GoWApplication.CHEATS = true;
				m_Host.Press("confirm", 2f);
				m_Host.Until(() =>
				{
					PuzzleUI board = m_Host.Primary.GetTopMenu() as PuzzleUI;
					if (board != null && !board.IsGameOver && !board.IsBusy && !board.CurrentPlayer.IsAI)
						board.CheatWinGame();
					return m_Host.Record().Results.Count > results;
				}, 300);
				Assert.Equal(GWGameState.BattleModes.Vault, GWGameState.Inst.BattleMode);
				Assert.Equal(keys, (int)m_Host.Record().Hero["VaultKeys"]);
				Assert.Equal(1, m_Host.Record().Results[results].Result);
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					if (!(top is WorldMap) && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
						m_Host.Press("confirm", 0f);
					return top is WorldMap;
				}, 60);

				// Without a key (when the hero had none before), no vault battle starts.
				if (keys == 0)
				{
					GWStartBattleLoader startBattle = (GWStartBattleLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWStartBattleLoader));
					startBattle.Load();
					Assert.Contains("Not enough vault keys", m_Host.ErrorShown());
				}
				m_Host.ToMap();
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}
	}
}

using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The world map's kingdoms, from the map with the pad: a kingdom bought on its conquest screen,
	/// its kingdom menu, the home kingdom's tribute, and a kingdom's explore battle.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class KingdomTests
	{
		private const int Home = 3001;
		private const int Second = 3002;
		private const int Third = 3003;

		private readonly JobsHost m_Host;

		public KingdomTests(JobsHost host)
		{
			m_Host = host;
		}

		private JObject Kingdom(int id)
		{
			return (JObject)m_Host.Record().Hero["Progress"][id.ToString()];
		}

		/// <summary>The map's cursor, in its map mode, moved with the held d-pad to the kingdom there; then confirm.</summary>
		private void SelectOnMap(int kingdomId, params string[] dpad)
		{
			m_Host.ToMap();
			m_Host.Press("y", 1f);
			foreach (string line in dpad)
				m_Host.Press(line, 1f);
			Assert.Equal(kingdomId, ((WorldMap)m_Host.Primary.GetTopMenu()).KingdomManager.SelectedKingdom.Kingdom.Id);
			m_Host.Press("confirm", 2f);
		}

		/// <summary>The second kingdom, unlocked by the first's quests, is bought from its conquest screen.</summary>
		private void UnlockSecond()
		{
			if ((int)Kingdom(Second)["Status"] == (int)KingdomStatus.Owned)
				return;
			SelectOnMap(Second, "down 0.3", "left 0.3", "right 0.2");
			Assert.IsType<ConquestMenu>(m_Host.Primary.GetTopMenu());
			int gold = (int)m_Host.Record().Hero["Gold"];
			m_Host.Press("confirm", 3f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is KingdomRevealMenu);
			Assert.Equal((int)KingdomStatus.Owned, (int)Kingdom(Second)["Status"]);
			Assert.Equal(gold - GWGameState.Inst.EconomyModel.UnlockKingdom_Gold[0], (int)m_Host.Record().Hero["Gold"]);
		}

		[Fact]
		public void AKingdomIsBoughtWithGold_AndOneTheRecordCannotPayForIsRefused()
		{
			UnlockSecond();
			// Owning it reveals its neighbour, whose price (for a third kingdom) is more than the hero has
			// (the debug menu's Add Gold, the general tab's sixth entry with y held for hundreds, takes the
			// gold of the other tests' rewards below it).
			Assert.Equal((int)KingdomStatus.Unlocked, (int)Kingdom(Third)["Status"]);
			int price = GWGameState.Inst.EconomyModel.UnlockKingdom_Gold[1];
			int hundreds = Math.Max(0, ((int)m_Host.Record().Hero["Gold"] - price) / 100 + 1);
			if (hundreds > 0)
			{
				m_Host.ToMap();
				GoWApplication.CHEATS = true;
				try
				{
					DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
					for (int i = 0; i < 5; i++)
						m_Host.Press("down", 0.5f);
					for (int i = 0; i < hundreds; i++)
					{
						m_Host.Press("hold y", 0f);
						m_Host.Press("left", 0.5f);
					}
					m_Host.Press("confirm", 0.5f);
					m_Host.Until(() => (int)m_Host.Record().Hero["Gold"] < price);
					m_Host.Press("back", 2f);
				}
				finally
				{
					GoWApplication.CHEATS = false;
				}
			}
			SelectOnMap(Third, "down 0.3", "left 0.3", "right 0.2", "up 0.2");
			Assert.IsType<ConquestMenu>(m_Host.Primary.GetTopMenu());
			int gold = (int)m_Host.Record().Hero["Gold"];
			Assert.True(gold < price);
			m_Host.Press("confirm", 2f);
			Assert.Contains(LocalizationMgr.GetText("[NOT_ENOUGH_GOLD_UNLOCK]"), global::Start.Device.ScreenText());
			Assert.Equal((int)KingdomStatus.Unlocked, (int)Kingdom(Third)["Status"]);
			Assert.Equal(gold, (int)m_Host.Record().Hero["Gold"]);
			m_Host.Press("confirm", 1f);
			m_Host.ToMap();
		}

		[Fact]
		public void TheHomeKingdomsTributeIsCollectedFromTheMap()
		{
			GWUserData user = GWGameState.Inst.UserData;
			// The tribute builds up from the start, and is collected at most once in the economy's wait.
			Assert.True(user.CanCollectGoldFromKingdom(Home));
			// Another player honours the hero (honor_player, as that player's game sends it): the tribute tells it.
			GameServer.UserRecord own = m_Host.Record(), other = HeroTests.SecondPlayer(m_Host, "Hilda", "tribute");
			Assert.Null(GuildTests.CallAs(m_Host, other, new JObject { ["functionName"] = "honor_player", ["UserId"] = own.Username, ["NameCode"] = own.Hero["NameCode"], ["HonorType"] = (int)HonorType.Fun, ["HeroData"] = new JObject() })["error"]);
			int gold = (int)m_Host.Record().Hero["Gold"];
			SelectOnMap(Home, "down 0.3", "left 0.3");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TributeMenu);
			GWCollectGoldLoader.Result collected = ((GWCollectGoldLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWCollectGoldLoader))).Results;
			Assert.True(collected.HomeGoldToCollect > 0);
			Assert.Equal(1, collected.FunHonorCount);
			Assert.Equal(gold + collected.GoldToCollect + collected.TributeGoldToCollect, (int)m_Host.Record().Hero["Gold"]);
			Assert.False(GWGameState.Inst.UserData.CanCollectGoldFromKingdom(Home));
			m_Host.Press("confirm", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.ToMap();
		}

		[Fact]
		public void AKingdomsMenuLevelsItUpForGold_AndShowsItsPowerTab()
		{
			UnlockSecond();
			SelectOnMap(Second, "down 0.3", "left 0.3", "right 0.2");
			foreach (string line in new[] { "down", "down", "down", "confirm" })
				m_Host.Press(line, 1f);
			KingdomMenu menu = Assert.IsType<KingdomMenu>(m_Host.Primary.GetTopMenu());
			int gold = (int)m_Host.Record().Hero["Gold"], level = GWGameState.Inst.UserData.GetKingdomLevel(Second);
			Assert.Equal(KingdomMenu.KingdomTabs.Level, menu.ActiveTab);
			m_Host.Press("confirm", 3f);
			Assert.Equal(level + 1, (int)m_Host.Record().Hero["KingdomLevels"][Second.ToString()]);
			Assert.Equal(gold - GWGameState.Inst.EconomyModel.KingdomLevelCost[level + 1], (int)m_Host.Record().Hero["Gold"]);
			foreach (string line in new[] { "rb", "rb", "rb" })
				m_Host.Press(line, 1f);
			Assert.Equal(KingdomMenu.KingdomTabs.Power, menu.ActiveTab);
			Assert.True(menu.PowerTabPanel.gameObject.activeSelf);
			m_Host.ToMap();
		}

		[Fact]
		public void AKingdomsFirstLevelUpRunsItsWalkthroughToTheEnd_AndBackThenLeavesItsMenu()
		{
			// The walkthrough is for a hero of level 13 with 500 gold (the debug menu's Set Level and Add Gold, only where short:
			// later tests spend the gold the hero has) who has not seen it, at a kingdom's first level.
			GWUserData user = GWGameState.Inst.UserData;
			foreach (string cheat in new[] { user.Level < 13 ? "setlevel" : null, user.Gold < 500 ? "gold_500" : null })
			{
				if (cheat != null)
					GWSubmitCheatLoader.DoRequest(cheat, 13, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			}
			user.SetTutorialIncomplete(new[] { TutorialMenu.TutorialStep.KingdomInfoGeneral1, TutorialMenu.TutorialStep.KingdomInfoGeneral2, TutorialMenu.TutorialStep.KingdomInfoTribute,
				TutorialMenu.TutorialStep.KingdomInfoMastery, TutorialMenu.TutorialStep.KingdomInfoSkillPoint, TutorialMenu.TutorialStep.KingdomInfoPower, TutorialMenu.TutorialStep.KingdomPowerGeneral,
				TutorialMenu.TutorialStep.KingdomPowerTasks, TutorialMenu.TutorialStep.KingdomPowerViewBonuses, TutorialMenu.TutorialStep.KingdomPowerComplete });
			try
			{
				// The home kingdom's tribute, when due, is collected first, and what the map shows as it is entered again (the
				// kingdom's power rank-up that the new level brings) is closed.
				SelectOnMap(Home, "down 0.3", "left 0.3");
				for (int tries = 0; !(m_Host.Primary.GetTopMenu() is KingdomPopupMenu); tries++)
				{
					Assert.True(tries < 3, global::Start.Device.ScreenText());
					m_Host.Press("confirm", 1f);
					m_Host.Press("confirm", 2f);
					SelectOnMap(Home, "down 0.3", "left 0.3");
				}
				Assert.Equal(0, user.GetKingdomLevel(Home));
				foreach (string line in new[] { "down", "down", "down", "confirm", "confirm" })
					m_Host.Press(line, 2f);
				Assert.True(user.GetKingdomLevel(Home) == 1, global::Start.Device.ScreenText());
				for (int presses = 0; !user.HasCompletedTutorial(TutorialMenu.TutorialStep.KingdomPowerComplete); presses++)
				{
					Assert.True(presses < 15, "The walkthrough stopped with on the screen:\n" + global::Start.Device.ScreenText());
					m_Host.Press("confirm", 1f);
				}
				Assert.False(TutorialMenu.TutorialActive);
				Assert.IsType<KingdomMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("back", 2f);
				Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
				m_Host.ToMap();
			}
			finally
			{
				user.MarkAllTutorialsComplete();
			}
		}

		[Fact]
		public void AnExploreBattleStartsFromAKingdomsPopup()
		{
			UnlockSecond();
			// Explore opens after a kingdom's quests, or with the debug menu's unlock of all modes.
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				SelectOnMap(Second, "down 0.3", "left 0.3", "right 0.2");
				Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("down", 1f);
				m_Host.Press("confirm", 2f);
				Assert.IsType<PuzzleIntroMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI);
				Assert.Equal(GWGameState.BattleModes.Explore, GWGameState.Inst.BattleMode);
				Assert.Equal(Second, m_Host.Record().Battle.KingdomId);

				// Its result goes to the server and shows.
				int results = m_Host.Record().Results.Count;
				m_Host.WinBattle();
				Assert.Equal(results + 1, m_Host.Record().Results.Count);
				Assert.Null(m_Host.Record().Battle);
				m_Host.ToMap();
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		/// <summary>The map's location button (with the home kingdom's tribute due, it collects that first).</summary>
		internal static void LocationButton(JobsHost host)
		{
			host.ToMap();
			host.MapButton("LocationChangeButton");
			if (host.Primary.GetTopMenu() is TributeMenu)
			{
				host.Press("confirm", 1f);
				host.Press("confirm", 1f);
				host.ToMap();
				host.MapButton("LocationChangeButton");
			}
		}

		[Fact]
		public void TheMapsLocationButtonOffersTheUnderworld_LockedUntilItsQuest()
		{
			LocationButton(m_Host);
			GWMenuSystem popups = GWMenuSuperSystem.Inst.PopupMenuSystem;
			m_Host.Until(() => popups.GetTopMenu() is MessageDialog);
			Assert.Contains(LocalizationMgr.GetText("[MAPNAME_UNDERWORLD]"), global::Start.Device.ScreenText());
			Assert.Equal(WorldMapManager.MapType.Main, WorldMapManager.Inst.ActiveMap);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => popups.GetTopMenu() == null);
			m_Host.ToMap();
			// The map keeps the button last selected: back to the row's first.
			for (int i = 0; i < 20 && m_Host.Primary.GetTopMenu().SelectedElement.LinkLeft != null; i++)
				m_Host.Press("left", 0.5f);
		}
	}
}

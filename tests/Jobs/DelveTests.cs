using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The underworld's faction popup (the map's location button, then a faction), its treasure hoard levelled
	/// up with treasures (levelup_treasure_hoard), and its delve (start_delve, a room's battle, submit_delve).
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class DelveTests
	{
		private const int Faction = 3100, Treasure = 6007;

		private readonly JobsHost m_Host;

		public DelveTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The map's location button: to the other map.</summary>
		internal void ChangeMap(WorldMapManager.MapType to)
		{
			KingdomTests.LocationButton(m_Host);
			m_Host.Until(() => WorldMapManager.Inst.ActiveMap == to && !WorldMapManager.Inst.IsTransitioning);
		}

		/// <summary>
		/// The underworld (open after its quest, or with the debug menu's unlock of all modes), and confirm on its
		/// faction in the map's kingdom mode: the first time it is bought (unlock_kingdom) and revealed, then its popup.
		/// </summary>
		internal FactionPopupMenu OpenFaction()
		{
			ChangeMap(WorldMapManager.MapType.Underworld);
			m_Host.Press("y", 1f);
			m_Host.Until(() =>
			{
				GWMenu top = m_Host.Primary.GetTopMenu();
				if (!m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null && UnityEngine.Time.frameCount % 30 == 0 && !(top is FactionPopupMenu))
					m_Host.Press(top is WorldMap map && map.MapMode == WorldMap.MapBehavior.UI ? "y" : "confirm", 0f);
				return top is FactionPopupMenu && !m_Host.Primary.Transitioning;
			});
			Assert.Equal((int)KingdomStatus.Owned, (int)m_Host.Record().Hero["Progress"][Faction.ToString()]["Status"]);
			return (FactionPopupMenu)m_Host.Primary.GetTopMenu();
		}

		private static JObject Hoard(JObject hero) => (JObject)hero["Progress"][Faction.ToString()];

		private static int Treasures(JObject hero) => (int?)hero["Troops"]?[Treasure.ToString()]?["Amount"] ?? 0;

		/// <summary>Gold for the faction (its price grows with the kingdoms owned) and the hoard (the debug menu's gold field).</summary>
		internal void GoldForTheFaction()
		{
			if ((int)m_Host.Record().Hero["Gold"] < 15000)
			{
				GWSubmitCheatLoader.DoRequest("gold_15000", 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int)m_Host.Record().Hero["Gold"] == 15000);
			}
		}

		/// <summary>
		/// Confirm until the menu is on top (past a battle's results, a level-up, the chest reveal; back past the rewards'
		/// list): a press once the menu on top has stood still a while and no loading screen is asked for, so that a menu
		/// on its way out (the results under a level-up's mastery choice) is not pressed again.
		/// </summary>
		internal T ConfirmUntil<T>() where T : GWMenu
		{
			GWMenu last = null;
			int since = 0;
			m_Host.Until(() =>
			{
				GWMenu top = m_Host.Primary.GetTopMenu();
				bool idle = !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null && !GWMenuSuperSystem.Inst.IsShowingLoadingScreen();
				since = top == last && idle ? since + 1 : 0;
				last = top;
				if (!(top is T) && since == 20 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
				{
					m_Host.Press(top is UnlocksListMenu ? "back" : "confirm", 0f);
					since = 0;
				}
				return top is T && idle;
			}, 120);
			return (T)m_Host.Primary.GetTopMenu();
		}

		private static JObject Delve(GameServer.UserRecord record) => (JObject)record.Delves[Faction.ToString()];

		[Fact]
		public void ADelveRoomIsClearedAndKept_AndLeavingPaysItsChest()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				GoldForTheFaction();
				OpenFaction();
				// The popup's delve button (selected first): no delve started, so its level choice, the start level
				// (the middle choice) selected.
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveChoiceMenu && !m_Host.Primary.Transitioning);
				DelveChoiceMenu choice = (DelveChoiceMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(5, ((DelveChoiceButton)choice.SelectedElement).DelveLevel);
				int attempts = (int)m_Host.Record().Hero["DelveAttempts"];
				m_Host.Press("confirm", 1f);
				// start_delve: the delve menu with its map; l3 shows its help, closed with back.
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveMenu && !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
				m_Host.Press("l3", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveHelpMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("back", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveMenu && !m_Host.Primary.Transitioning);
				Assert.Equal(attempts - 1, (int)m_Host.Record().Hero["DelveAttempts"]);
				Assert.Equal((int)DelveDataProgress.ProgressStatus.InProgress, (int)Delve(m_Host.Record())["Status"]);

				// Confirm on the map's selected room (the start room): its room card, its fight button selected; the
				// fight goes to the team screen, and its battle is won.
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoomInfoMenu menu && menu.IsInitialized && !m_Host.Primary.Transitioning);
				RoomInfoMenu room = (RoomInfoMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(16000, room.RoomId);
				Assert.Same(room.FightCallout, room.SelectedElement);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("confirm", 2f);
				m_Host.WinBattle();
				GoWApplication.CHEATS = true;
				m_Host.Until(() => m_Host.Record().Battle == null && (int)Delve(m_Host.Record())["Rooms"][0]["Status"] == (int)DelveRoomData.RoomStatus.Complete);
				// Back on the delve's map (delve_get_info): the room cleared, the next one open, the chest's first level.
				ConfirmUntil<DelveMenu>();
				JObject delve = Delve(m_Host.Record());
				Assert.Equal((int)DelveRoomData.RoomStatus.Unlocked, (int)delve["Rooms"][1]["Status"]);
				Assert.Equal(1, (int)delve["ChestLevel"]);
				Assert.Contains("ChestLevel: Level 1", global::Start.Device.ScreenText());

				// y runs away (the dialog's second button): submit_delve pays the chest (its reward a chest level, times
				// the treasure multiplier), which is revealed, and the delve is over; its level choice again.
				int gold = (int)m_Host.Record().Hero["Gold"];
				m_Host.Press("y", 1f);
				m_Host.Until(() => MessageDialog.ShowingDialog);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RevealDelveChestContentsMenu, 30);
				m_Host.Until(() => m_Host.Record().Delves.Count == 0);
				Assert.Equal(gold + (int)System.Math.Round(50 * (float)delve["TreasureMultiplier"]), (int)m_Host.Record().Hero["Gold"]);
				ConfirmUntil<DelveChoiceMenu>();
				Assert.Equal(attempts - 1, (int)m_Host.Record().Hero["DelveAttempts"]);
				// A level past the one after the highest completed is not on offer: refused, no attempt taken.
				GWStartDelveLoader.Inst.SetupDelveRequestData(Faction, 15);
				GWStartDelveLoader.Inst.Load();
				Assert.Contains("not on offer", m_Host.ErrorShown());
				Assert.Equal(0, m_Host.Record().Delves.Count);
				Assert.Equal(attempts - 1, (int)m_Host.Record().Hero["DelveAttempts"]);
			}
			finally
			{
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void TheFactionsHoardLevelsUpWithTreasures_AndGoldShortIsRefused()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				GoldForTheFaction();
				// Treasures from the debug menu's troops tab (addtroop).
				int had = Treasures(m_Host.Record().Hero);
				GWSubmitCheatLoader.DoRequest("addtroop_" + Treasure, 3, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && Treasures(m_Host.Record().Hero) == had + 3);
				FactionPopupMenu popup = OpenFaction();
				Assert.Contains("Ashen Court", global::Start.Device.ScreenText());
				// Down from the delve past the portals to the hoard, on its upgrade tab with the treasure selected.
				m_Host.Press("down", 0.5f);
				m_Host.Press("down", 0.5f);
				Assert.Same(popup.HoardBtn.ButtonComponent, popup.SelectedElement);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is FactionTreasureHoardMenu menu && menu.SelectedElement is FactionTreasureHoardTreasure && !m_Host.Primary.Transitioning);
				JObject before = m_Host.Record().Hero;
				// Two treasures (confirm adds one each), right to the upgrade button, and confirm: the gold for two at
				// the hoard's level, their XP to the hoard, its level the one that XP reaches.
				m_Host.Press("confirm", 0.5f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Press("right", 0.5f);
				FactionTreasureHoardUpgradeTab tab = (FactionTreasureHoardUpgradeTab)((FactionTreasureHoardMenu)m_Host.Primary.GetTopMenu()).ActivePanel;
				Assert.Same(tab.UpgradeButton, m_Host.Primary.GetTopMenu().SelectedElement);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => Treasures(m_Host.Record().Hero) == had + 1 && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
				JObject after = m_Host.Record().Hero;
				GWEconomyModel economy = GWGameState.Inst.EconomyModel;
				int level = (int?)Hoard(before)["TreasureHoardLevel"] ?? 1, xp = ((int?)Hoard(before)["TreasureHoardXP"] ?? 0) + 2 * economy.TreasureHoardTreasureData[Treasure].XP;
				Assert.Equal((int)before["Gold"] - economy.GetTreasureHoardUpgradeCost(level, 2), (int)after["Gold"]);
				Assert.Equal(xp, (int)Hoard(after)["TreasureHoardXP"]);
				Assert.Equal(FactionTreasureHoardMenuTab.GetLevelForXP(xp), (int)Hoard(after)["TreasureHoardLevel"]);
				Assert.True((int)Hoard(after)["TreasureHoardLevel"] > level);
				Assert.Equal((int)Hoard(after)["TreasureHoardLevel"], GWGameState.Inst.UserData.GetKingdomProgressData(Faction).TreasureHoardLevel);

				// With too little gold (the debug menu's gold field), the server refuses the last treasure; the record keeps it.
				GWSubmitCheatLoader.DoRequest("gold_10", 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int)m_Host.Record().Hero["Gold"] == 10);
				GWLevelupTreasureHoardLoader.Inst.SetupHoardLevelUpRequestData(Faction, new System.Collections.Generic.Dictionary<int, int> { { Treasure, 1 } }, 0, 0);
				GWLevelupTreasureHoardLoader.Inst.Load();
				Assert.Contains(LocalizationMgr.GetText("[NOT_ENOUGH_GOLD]"), m_Host.ErrorShown());
				Assert.Equal(had + 1, Treasures(m_Host.Record().Hero));
				Assert.Equal(xp, (int)Hoard(m_Host.Record().Hero)["TreasureHoardXP"]);
				GWSubmitCheatLoader.DoRequest("gold_" + after["Gold"], 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int)m_Host.Record().Hero["Gold"] == (int)after["Gold"]);
			}
			finally
			{
				// Back to the main map, which the later tests use.
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

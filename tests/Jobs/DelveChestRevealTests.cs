using System.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// A faction delve won to its end, its chest claimed (y on its map: submit_delve) and revealed; the claim raises the
	/// faction's renown tasks, and its renown by their points.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class DelveChestRevealTests
	{
		private const int Faction = 3100;

		private readonly JobsHost m_Host;

		public DelveChestRevealTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>
		/// The delve's three rooms (Delve.json's layout 3100) won in turn, y claims its chest at once: confirm plays the
		/// chest's reveal, which ends (its effect's clip events) on "Press to continue"; confirm then shows the rewards' list.
		/// The delve's team is the faction's troops (the debug menu's troops tab adds those not owned), and its battles lose
		/// none: the faction's three delve tasks (the highest level, with no troop lost, with a team of the faction's troops)
		/// rise to the delve's level, in the record and the game's progress, and its renown by their points (a level times
		/// RenownPerTaskLevel, at most MaxRenownPerTask).
		/// </summary>
		[Fact]
		public void AFinishedDelvesChestIsRevealed_AndItsRewardsListed_AndTheFactionsRenownRaised()
		{
			DelveTests delve = new DelveTests(m_Host);
			DelveMapTests map = new DelveMapTests(m_Host);
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			Team Selected() => GWGameState.Inst.UserData.Teams[GWGameState.Inst.UserData.LastSelectedTeam];
			int?[] team = (int?[])Selected().Troops.Clone();
			int[] troops = KingdomDataMgr.Inst.GetKingdomData(Faction).TroopIds;
			try
			{
				foreach (int troop in troops.Where(id => GWGameState.Inst.UserData.GetTroopProgress(id) == null))
				{
					GWSubmitCheatLoader.DoRequest("addtroop_" + troop, 1, 0);
					m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && GWGameState.Inst.UserData.GetTroopProgress(troop) != null);
				}
				// The test brings its own delve attempt (the debug menu's field), so the others' stay.
				int attempts = (int)m_Host.Record().Hero["DelveAttempts"];
				GWSubmitCheatLoader.DoRequest("delveattempts_" + (attempts + 1), 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int)m_Host.Record().Hero["DelveAttempts"] == attempts + 1);
				delve.GoldForTheFaction();
				delve.OpenFaction();
				GWProgress progress = GWGameState.Inst.UserData.GetKingdomProgressData(Faction);
				GWEconomyModel economy = GWGameState.Inst.EconomyModel;
				int[] Levels(GWProgress p) => new[] { p.CurrentDelveLevel, p.CurrentDelveLevelNoDeaths, p.CurrentDelveLevelFactionTeam };
				int Points(int[] levels) => levels.Select((level, i) => System.Math.Min(UnityEngine.Mathf.FloorToInt(level * economy.RenownPerTaskLevel[i]), economy.MaxRenownPerTask[i])).Sum();
				int renown = progress.Renown;
				int[] before = Levels(progress);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveChoiceMenu && !m_Host.Primary.Transitioning);
				int delveLevel = ((DelveChoiceButton)m_Host.Primary.GetTopMenu().SelectedElement).DelveLevel;
				Selected().Troops = troops.Select(id => (int?)id).ToArray();
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is DelveMenu && !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
				foreach (var step in new[] { (Keys: "", Room: 16000), (Keys: "up 1", Room: 16001), (Keys: "right 1", Room: 16002) })
				{
					map.WinRoom(step.Keys, step.Room);
					GoWApplication.CHEATS = true;
					delve.ConfirmUntil<DelveMenu>();
				}
				Assert.Equal((int)DelveDataProgress.ProgressStatus.Complete, (int)m_Host.Record().Delves[Faction.ToString()]["Status"]);
				int gold = (int)m_Host.Record().Hero["Gold"];

				m_Host.Press("y", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RevealDelveChestContentsMenu && !m_Host.Primary.Transitioning, 30);
				RevealDelveChestContentsMenu reveal = (RevealDelveChestContentsMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(0, m_Host.Record().Delves.Count);
				int won = (int)m_Host.Record().Hero["Gold"] - gold;
				Assert.True(won > 0);
				int[] levels = Levels(GWGameState.Inst.UserData.GetKingdomProgressData(Faction));
				Assert.Equal(before.Select(level => System.Math.Max(level, delveLevel)), levels);
				Assert.Equal(levels, m_Host.Record().Hero["Progress"][Faction.ToString()]["RenownTaskLevels"].Take(3).Select(level => (int)level));
				int after = renown + Points(levels) - Points(before);
				Assert.True(after > renown);
				Assert.Equal(after, (int?)m_Host.Record().Hero["Progress"][Faction.ToString()]["Renown"] ?? 0);
				Assert.Equal(after, GWGameState.Inst.UserData.GetKingdomProgressData(Faction).Renown);
				Assert.Equal(LocalizationMgr.GetText("[TAP_TO_REVEAL_DELVE_CHEST]"), reveal.ContinueLabel.text);
				// Confirm once the menu's content has faded in (input is ignored while it opens).
				m_Host.Until(() => reveal.ContentWidget.alpha >= 1f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => reveal.ContinueLabel.text == LocalizationMgr.GetText("[TAP_TO_CONTINUE]"), 10);
				Assert.Same(reveal, m_Host.Primary.GetTopMenu());
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu && !m_Host.Primary.Transitioning);
				Assert.Contains("QuantityLabel: " + won, global::Start.Device.ScreenText());
				delve.ConfirmUntil<DelveChoiceMenu>();
			}
			finally
			{
				Selected().Troops = team;
				GWSaveHeroLoader.Inst.Load();
				m_Host.Until(() => !GWSaveHeroLoader.Inst.Loading);
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delve.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}

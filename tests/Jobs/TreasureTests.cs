using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class TreasureTests
	{
		private readonly JobsHost m_Host;

		public TreasureTests(JobsHost host)
		{
			m_Host = host;
		}

		private void Cheat(string name)
		{
			GWSubmitCheatLoader.DoRequest(name, 0, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
		}

		/// <summary>
		/// The pad plays the board as a player does, until its turns run out and the results show: the player waits for
		/// the board's hint (a match tutorial over the board holds the player to it), the cursor goes to a gem of the
		/// hinted match, confirm picks it up, and the direction swaps it.
		/// </summary>
		private void PlayToTheResults(PuzzleUI board)
		{
			while (!board.IsGameOver)
			{
				m_Host.Press("wait 6", 6f);
				PuzzleUI.MatchData move = board.GetPossibleMatches().First(m => board.IsSuggestedMatch(m.GridLoc, m.ToMatchGridLoc));
				for (Point at = board.GetSelectedGem().Grid; at.X != move.GridLoc.X || at.Y != move.GridLoc.Y; at = board.GetSelectedGem().Grid)
					m_Host.Press(at.X != move.GridLoc.X ? (move.GridLoc.X > at.X ? "right" : "left") : (move.GridLoc.Y > at.Y ? "up" : "down"), 0.2f);
				m_Host.Press("confirm", 0.2f);
				m_Host.Press(move.ToMatchGridLoc.X != move.GridLoc.X ? (move.ToMatchGridLoc.X > move.GridLoc.X ? "right" : "left") : (move.ToMatchGridLoc.Y > move.GridLoc.Y ? "up" : "down"), 1f);
				m_Host.Until(() => board.IsGameOver || !board.IsBusy);
			}
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoundResultsMenu && !RoundResultsMenu.IntroAnimationRunning);
		}

		[Fact]
		public void ATreasureHuntFromTheMapIsPaidByTheBoardItReached()
		{
			m_Host.ToMap();
			Cheat("TreasureMaps_3");
			UserRecord before = m_Host.Record();
			// As for a new player, the board's tutorials of a match of four and of five are still to come.
			GWGameState.Inst.UserData.SetTutorialIncomplete(new[] { TutorialMenu.TutorialStep.TreasureMapGameMatch4, TutorialMenu.TutorialStep.TreasureMapGameMatch5 });
			m_Host.MapButton("MinigameButton");
			Assert.IsType<MinigameChoiceMenu>(m_Host.Primary.GetTopMenu());
			// The big button is selected first; the treasure hunt's card stands right of it.
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && !board.IsBusy);
			PuzzleUI board = (PuzzleUI)m_Host.Primary.GetTopMenu();
			Assert.Equal(GWGameState.BattleModes.Treasure, GWGameState.Inst.BattleMode);
			Assert.Equal(2, (int)m_Host.Record().Hero["TreasureMaps"]);

			// Then submit_loot pays the final board.
			PlayToTheResults(board);
			// The board's hint showed the tutorial of a match of four on the way.
			Assert.True(GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TreasureMapGameMatch4));

			// Each gem of the final board pays its tier's loot into the record.
			GWSubmitLootLoader loot = (GWSubmitLootLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitLootLoader));
			JObject table = JObject.Parse(File.ReadAllText(Path.Combine(GameServerHost.ContentFolder, "Loot.json")));
			UserRecord after = m_Host.Record();
			for (int type = 0; type < table["LootTypes"].Count(); type++)
			{
				string field = (string)table["LootTypes"][type];
				int expected = loot.FinalGems.SelectMany(row => row).Select(tier => table["LootPerTier"][tier]).Where(l => (int)l["Type"] == type).Sum(l => (int)l["Amount"]);
				Assert.Equal((int)before.Hero[field] + expected, (int)after.Hero[field]);
			}
			Assert.Equal(2, (int)after.Hero["TreasureMaps"]);
			Assert.Null(after.Battle);

			for (int i = 0; i < 10 && !(m_Host.Primary.GetTopMenu() is WorldMap); i++)
				m_Host.Press("confirm", 2f);
			m_Host.ToMap();
		}

		[Fact]
		public void ATreasureHuntStartedAsTheMapsStepClosesStaysAHunt()
		{
			m_Host.ToMap();
			Cheat("TreasureMaps_3");
			// The map's steps still to come after its first quests: the daily tasks, then the hero classes (whose steps
			// go on in the troops menu).
			GWUserData user = GWGameState.Inst.UserData;
			TutorialMenu.TutorialStep[] classes = { TutorialMenu.TutorialStep.WorldMapGoToTroopsClass, TutorialMenu.TutorialStep.TroopsMenuClassGoToTab, TutorialMenu.TutorialStep.TroopsMenuClassSelectClass, TutorialMenu.TutorialStep.TroopsMenuClassEquip, TutorialMenu.TutorialStep.TroopsMenuClassComplete };
			user.SetTutorialIncomplete(classes.Append(TutorialMenu.TutorialStep.DailyTasks).ToArray());

			// Back from the minigames shows the daily tasks' step on the map; confirm closes it.
			m_Host.MapButton("MinigameButton");
			m_Host.Press("back", 2f);
			Assert.IsType<TutorialMenu>(GWMenuSuperSystem.Inst.OverlayMenuSystem.GetTopMenu());
			m_Host.Press("confirm", 2f);
			// The minigames again: the map shows its next step as they close for the hunt, and the board closes it.
			m_Host.Press("confirm", 2f);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && !board.IsBusy);
			Assert.Equal(GWGameState.BattleModes.Treasure, GWGameState.Inst.BattleMode);
			// The step the board closed before the player could close it is not kept.
			Assert.False(user.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroopsClass));
			PlayToTheResults((PuzzleUI)m_Host.Primary.GetTopMenu());
			Assert.Null(m_Host.Record().Battle);

			// Back on the map, it shows; its troops button opens the class steps, which the pad goes through.
			m_Host.Until(() =>
			{
				if (!(m_Host.Primary.GetTopMenu() is TutorialMenu) && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0)
					m_Host.Press("confirm", 0f);
				return m_Host.Primary.GetTopMenu() is TutorialMenu;
			});
			Assert.Equal("Hero classes", ((TutorialMenu)m_Host.Primary.GetTopMenu()).Heading.text);
			for (int i = 0; i < 10 && !(m_Host.Primary.GetTopMenu() is TroopCollectionMenu troops && !troops.IsShowingTutorial); i++)
				m_Host.Press("confirm", 2f);
			Assert.True(classes.All(user.HasCompletedTutorial), global::Start.Device.ScreenText());
			// The class the steps equipped goes off the team again, as the other tests find it.
			((TroopCollectionMenu)m_Host.Primary.GetTopMenu()).TeamList.ChangeTeamClass("none");
			user.MarkAllTutorialsComplete();
			m_Host.ToMap();
		}

		[Fact]
		public void ATreasureHuntWithoutTreasureMapsIsRefused()
		{
			m_Host.ToMap();
			Cheat("TreasureMaps_0");
			string battle = m_Host.Record().Battle?.Token;
			GWMenuSuperSystem.Inst.LaunchTreasureHuntMinigame();
			Assert.Contains("Not enough treasure maps", m_Host.ErrorShown());
			m_Host.Until(() => GWMenuSuperSystem.Inst.LoadingMenuSystem.MenuStack.Count == 0);
			Assert.Equal(battle, m_Host.Record().Battle?.Token);
			Assert.IsType<WorldMap>(m_Host.Primary.GetTopMenu());
		}
	}
}

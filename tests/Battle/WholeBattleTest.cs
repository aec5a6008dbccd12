using System.Linq;
using Xunit;

namespace Tests.Battle
{
	public class WholeBattleTest
	{
		[Fact]
		public void ANewPlayerNamesTheHeroAndPlaysAQuestBattleWithThePadToTheResult()
		{
			// The start's scene against its own server: a new player, on the world map under character creation.
			using (BattleHost host = new BattleHost())
			{
				GWMenuSystem primary = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
				host.Until(() => primary.GetTopMenu() is InitialCharacterCreationMenu);

				// X customizes the portrait, whose Continue opens the name dialog; confirm types into its field (backspaces first clear the
				// name the server offers), down goes to its confirm button.
				foreach (string line in new[] { "x", "confirm", "confirm", "type " + new string('\b', 20) + "Aldric", "confirm", "down", "confirm" })
					host.Press(line, 2f);
				host.Until(() => primary.GetTopMenu() is TutorialMenu && (string)host.Record().Hero["Name"] == "Aldric");

				// Over the map's tutorial, the home kingdom, its quests, two steps of the quest's conversation, the fight, and the
				// team screen's battle button; the game's AI plays the player's side, from a fixed seed.
				GoWApplication.CHEATS = GWGameState.PlayerAIOverride = true;
				UnityEngine.Random.InitState(1234);
				for (int i = 0; i < 6; i++)
					host.Press("confirm", 4f);
				host.Until(() => primary.GetTopMenu() is PuzzleUI);
				PuzzleUI board = (PuzzleUI)primary.GetTopMenu();
				// It covers the screen: the team screen and its loading popup beneath it are hidden.
				host.Until(() => primary.MenuStack.All(m => m == board || !m.gameObject.activeSelf), 10);
				Assert.Equal(new int?[] { 6000, 6001, 6002, 6003 }, primary.MenuStack.OfType<PuzzleIntroMenu>().Single().TeamListAttacker.Team.Troops);
				Assert.Equal(3100, host.Record().Battle.BattleId);

				// Played to its end: the side left standing is the result the server takes.
				host.Until(() => host.SubmittedResults().Length > 0, 1200);
				bool victory = host.SubmittedResults().Single();
				Assert.True(board.IsGameOver);
				Assert.True((victory ? board.AIPlayer : board.HumanPlayer).IsDead());
				Assert.False((victory ? board.HumanPlayer : board.AIPlayer).IsDead());

				// Continue on the results skips their animations, then goes back to the quest screen, which the map's first quest keeps open (back does nothing there).
				host.Until(() => primary.GetTopMenu() is RoundResultsMenu && !RoundResultsMenu.IntroAnimationRunning);
				for (int presses = 0; !(primary.GetTopMenu() is QuestMenu); presses++)
				{
					Assert.True(presses < 5, "Still on " + primary.GetTopMenu() + ", victory " + victory);
					host.Press("confirm", 1f);
				}
				host.Press("back", 1f);
				Assert.Equal(new[] { typeof(WorldMap), typeof(KingdomPopupMenu), typeof(QuestMenu) }, primary.MenuStack.Select(m => m.GetType()));
				// The map's kingdom, which the tutorial lifts over its fade, is still on the map.
				Assert.True(GWMenuSuperSystem.Inst.WorldMap.KingdomManager.SelectedKingdom != null);
			}
		}
	}
}

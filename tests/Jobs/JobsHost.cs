using Tests.Battle;
using Xunit;

namespace Tests.Jobs
{
	[CollectionDefinition(Name)]
	public sealed class JobsCollection : ICollectionFixture<JobsHost>
	{
		public const string Name = "Jobs";
	}

	/// <summary>
	/// One game for all the job tests: the start's scene booted against the server stand-in with a new
	/// player, who names the hero and wins the map's first two quests (the game's AI plays the player's
	/// side), so that the world map's buttons mode opens to the pad.
	/// </summary>
	public sealed class JobsHost : BattleHost
	{
		public GWMenuSystem Primary => GWMenuSuperSystem.Inst.PrimaryMenuSystem;

		public JobsHost()
		{
			Until(() => Primary.GetTopMenu() is InitialCharacterCreationMenu);
			foreach (string line in new[] { "x", "confirm", "confirm", "type " + new string('\b', 20) + "Aldric", "confirm", "down", "confirm" })
				Press(line, 2f);
			Until(() => Primary.GetTopMenu() is TutorialMenu && (string)Record().Hero["Name"] == "Aldric");

			// The pad confirms its way through the quests' screens; each battle is won with the game's own
			// debug cheat (CheatWinGame) on the player's first turn.
			GoWApplication.CHEATS = true;
			Until(() =>
			{
				GWMenu top = Primary.GetTopMenu();
				PuzzleUI board = top as PuzzleUI;
				if (board != null && !board.IsGameOver && !board.IsBusy && !board.CurrentPlayer.IsAI)
					board.CheatWinGame();
				else if (board == null && !Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
					Press("confirm", 0f);
				GWUserData user = GWGameState.Inst.UserData;
				return user.IsFirstMapQuestComplete() && user.IsSecondMapQuestComplete() && !Primary.MenuStack.Exists(m => m is QuestMenu || m is RoundResultsMenu || m is MasteryChoiceMenu);
			}, 900);
			// From here on the hero has seen every tutorial step, as the debug tab's Finish Tutorials marks them, so no
			// test's first-time step stands over its menu.
			GWGameState.Inst.UserData.MarkAllTutorialsComplete();
			for (int presses = 0; TutorialMenu.TutorialActive && presses < 10; presses++)
				Press("confirm", 1f);
			// Once the screens over it are closed (back), the first map shows the shop's running flash offer, once;
			// back closes it too.
			Until(() =>
			{
				if (!(Primary.GetTopMenu() is PopupOfferMenu) && Primary.MenuStack.Count > 1 && !Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0)
					Press("back", 0f);
				return Primary.GetTopMenu() is PopupOfferMenu offer && !offer.InputBlocked;
			});
			GoWApplication.CHEATS = false;
			ToMap();
		}

		/// <summary>
		/// Plays the battle now opening to its results: the game's own debug cheat (CheatWinGame) wins it on the
		/// player's turn, with cheats on as in a development build.
		/// </summary>
		public void WinBattle()
		{
			GoWApplication.CHEATS = true;
			int results = Record().Results.Count;
			Until(() =>
			{
				PuzzleUI board = Primary.GetTopMenu() as PuzzleUI;
				if (board != null && !board.IsGameOver && !board.IsBusy && !board.CurrentPlayer.IsAI)
					board.CheatWinGame();
				return Record().Results.Count > results && Primary.GetTopMenu() is RoundResultsMenu;
			}, 120);
			GoWApplication.CHEATS = false;
		}

		/// <summary>Back to the bare world map, in its buttons mode.</summary>
		public void ToMap()
		{
			// The pet rescue's call to rescue its pet (once a start, from level 10) pops up over the map or a battle's
			// results; back dismisses it.
			for (int presses = 0; Primary.MenuStack.Count > 1 || !(Primary.GetTopMenu() is WorldMap) || GWMenuSuperSystem.Inst.PopupMenuSystem.GetTopMenu() is MessageDialog; presses++)
			{
				Assert.True(presses < 20, "Still on " + Primary.GetTopMenu() + " with on the screen:\n" + global::Start.Device.ScreenText());
				// A level gained in a battle is taken with the mastery choice, which back doesn't leave.
				Press(Primary.GetTopMenu() is MasteryChoiceMenu ? "confirm" : "back", 1f);
			}
			WorldMap map = (WorldMap)Primary.GetTopMenu();
			if (map.MapMode != WorldMap.MapBehavior.UI)
				Press("y", 1f);
			Assert.Equal(WorldMap.MapBehavior.UI, map.MapMode);
		}
	}
}

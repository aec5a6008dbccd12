using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The hero's growth past the hero menu: a level-up's mastery choice.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class HeroClassTests
	{
		private const int Home = 3001;
		private readonly JobsHost m_Host;

		public HeroClassTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>A cheat of the debug menu's, sent with the game's own loader.</summary>
		private void Cheat(string name, int value0, int value1 = 0)
		{
			GWSubmitCheatLoader.DoRequest(name, value0, value1);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
		}

		/// <summary>
		/// The home kingdom's explore battle from the map (open with the debug menu's unlock of all modes), won
		/// with the game's cheat on the player's turn; then the results are confirmed until the menu wanted shows.
		/// </summary>
		private void WinExploreBattleUntil<T>() where T : GWMenu
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				m_Host.Press("y", 1f);
				WorldMap map = (WorldMap)m_Host.Primary.GetTopMenu();
				for (int presses = 0; map.KingdomManager.SelectedKingdom.Kingdom.Id != Home; presses++)
				{
					Assert.True(presses < 4);
					m_Host.Press("left 0.3", 1f);
				}
				m_Host.Press("confirm", 2f);
				// A tribute due is collected first: its screen is skipped and closed, and the kingdom confirmed again.
				if (m_Host.Primary.GetTopMenu() is TributeMenu)
				{
					m_Host.Press("confirm", 1f);
					m_Host.Press("confirm", 2f);
					m_Host.Press("confirm", 2f);
				}
				Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("down", 1f);
				m_Host.Press("confirm", 2f);
				Assert.IsType<PuzzleIntroMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press("confirm", 2f);
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					PuzzleUI board = top as PuzzleUI;
					if (board != null && !board.IsGameOver && !board.IsBusy && !board.CurrentPlayer.IsAI)
						board.CheatWinGame();
					else if (board == null && !(top is T) && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
						m_Host.Press("confirm", 0f);
					return top is T && !m_Host.Primary.Transitioning;
				}, 300);
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void ALevelUpsMasteryChoiceShowsTheMasteriesAndAddsTheOneChosen()
		{
			m_Host.ToMap();
			// The hero a little short of its next level, which the battle's glory passes.
			Cheat("glory_" + (GWGameState.Inst.UserData.GloryTargetNext - 1), 0);
			int[] before = ((JArray)m_Host.Record().Hero["GemMastery"]).ToObject<int[]>();
			WinExploreBattleUntil<MasteryChoiceMenu>();

			// Each colour's mastery shows; the left card, selected first, is chosen.
			MasteryChoiceMenu menu = (MasteryChoiceMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(before.Select(m => m.ToString()), menu.MasteryValues.Select(l => l.text));
			int color = (int)menu.LeftChoice.GetColor();
			// The pad's confirm, until the card is taken (both cards are then disabled).
			m_Host.Until(() =>
			{
				if (!menu.LeftChoice.Disabled && UnityEngine.Time.frameCount % 20 == 0)
					m_Host.Press("confirm", 0f);
				return menu.LeftChoice.Disabled;
			}, 10);
			m_Host.Until(() => GWGameState.Inst.UserData.GemMastery[color] == before[color] + 1);
			Assert.Equal(before[color] + 1, (int)m_Host.Record().Hero["GemMastery"][color]);
			m_Host.Until(() => !m_Host.Primary.MenuStack.Exists(m => m is MasteryChoiceMenu), 30);
			m_Host.ToMap();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	internal static class MapKingdoms
	{
		/// <summary>
		/// On the map: its map mode, then the d-pad held toward the kingdom (from the one the cursor is on,
		/// which earlier tests move), longer while the cursor stays, until the cursor selects it.
		/// </summary>
		public static void SelectKingdom(this JobsHost host, int kingdomId)
		{
			WorldMap map = (WorldMap)host.Primary.GetTopMenu();
			if (map.MapMode != WorldMap.MapBehavior.Map)
				host.Press("y", 1f);
			MapKingdomManager kingdoms = map.KingdomManager;
			float hold = 0.1f;
			for (int i = 0; i < 30 && kingdoms.SelectedKingdom.Kingdom.Id != kingdomId; i++)
			{
				MapKingdom from = kingdoms.SelectedKingdom;
				UnityEngine.Vector3 to = kingdoms.FindMapKingdom(kingdomId).transform.localPosition - from.transform.localPosition;
				string held = FormattableString.Invariant($" {hold}");
				if (Math.Abs(to.x) > Math.Abs(to.y) / 3)
					host.Press((to.x > 0 ? "right" : "left") + held, 0f);
				if (Math.Abs(to.y) > Math.Abs(to.x) / 3)
					host.Press((to.y > 0 ? "up" : "down") + held, 0f);
				host.Press("wait 0", hold + 1f);
				hold = kingdoms.SelectedKingdom == from ? hold + 0.1f : 0.1f;
			}
			Assert.Equal(kingdomId, kingdoms.SelectedKingdom.Kingdom.Id);
		}

		/// <summary>
		/// The kingdom chosen on the map, past the tribute collected and a power rank-up shown on the
		/// way (each shows first, once), to what it opens then.
		/// </summary>
		public static void OpenKingdom(this JobsHost host, int kingdomId)
		{
			host.ToMap();
			host.SelectKingdom(kingdomId);
			host.Press("confirm", 3f);
			for (int i = 0; i < 3 && (host.Primary.GetTopMenu() is TributeMenu || host.Primary.GetTopMenu() is KingdomPowerRankupMenu); i++)
			{
				// The tribute's first back skips its count-up.
				for (int j = 0; j < 4 && !(host.Primary.GetTopMenu() is WorldMap); j++)
					host.Press("back", 1f);
				host.Press("confirm", 3f);
			}
		}
	}

	/// <summary>
	/// A kingdom's challenges, from its popup on the map: the challenge battle won raises the challenge's
	/// difficulty in the record; and the level the glory of such battles reaches, taken with the mastery
	/// choice (submit_levelup).
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class ChallengeTests
	{
		private const int Home = 3001;

		private readonly JobsHost m_Host;

		public ChallengeTests(JobsHost host)
		{
			m_Host = host;
		}

		private int ChallengeStatus()
		{
			return (int)m_Host.Record().Hero["Progress"][Home.ToString()]["Battles"][0];
		}

		/// <summary>
		/// From the map to the home kingdom's challenges (its tribute, when due, collected on the way)
		/// and the first challenge's team screen.
		/// </summary>
		private void OpenChallenge()
		{
			m_Host.OpenKingdom(Home);
			Assert.IsType<KingdomPopupMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("down", 1f);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 3f);
			ChallengesChoiceMenu menu = Assert.IsType<ChallengesChoiceMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal("Hill Giant", menu.Buttons[0].Heading.text);
			m_Host.Press("confirm", 3f);
			Assert.IsType<PuzzleIntroMenu>(m_Host.Primary.GetTopMenu());
		}

		/// <summary>
		/// The first challenge's battle, won with the game's debug cheat on the player's turn; then the
		/// results and what follows them are confirmed away. Returns the menus shown after the battle
		/// (for a mastery choice, the masteries it showed).
		/// </summary>
		private Dictionary<Type, string> WinChallenge()
		{
			OpenChallenge();
			int results = m_Host.Record().Results.Count;
			Dictionary<Type, string> shown = new Dictionary<Type, string>();
			GoWApplication.CHEATS = true;
			try
			{
				m_Host.Press("confirm", 2f);
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					PuzzleUI board = top as PuzzleUI;
					if (board != null && !board.IsGameOver && !board.IsBusy && !board.CurrentPlayer.IsAI)
						board.CheatWinGame();
					return m_Host.Record().Results.Count > results && top is RoundResultsMenu;
				}, 120);
				Assert.Equal(GWGameState.BattleModes.Challenge, GWGameState.Inst.BattleMode);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			Assert.Equal(1, m_Host.Record().Results.Last().Result);
			m_Host.Until(() =>
			{
				GWMenu top = m_Host.Primary.GetTopMenu();
				shown.TryAdd(top.GetType(), top is MasteryChoiceMenu choice ? string.Join(",", choice.MasteryValues.Select(l => l.text)) : string.Empty);
				if (!(top is ChallengesChoiceMenu) && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0 && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
					m_Host.Press("confirm", 0f);
				return top is ChallengesChoiceMenu && !m_Host.Primary.Transitioning;
			}, 60);
			m_Host.ToMap();
			return shown;
		}

		[Fact]
		public void AChallengeWonFromAKingdomsPopupRaisesItsDifficulty()
		{
			// The home kingdom's quests, done, opened its challenge.
			int status = ChallengeStatus();
			Assert.True(status >= (int)ChallengeButtonInfo.ChallengeUnlockLevel.Normal);
			WinChallenge();
			Assert.Equal(Math.Min(status + 1, (int)GWProgress.BattleResults.Mastered), ChallengeStatus());
			Assert.Equal(ChallengeStatus(), GWGameState.Inst.UserData.GetKingdomProgressData(Home).GetBattleStatus(0));
		}

		[Fact]
		public void ARetreatFromTheSettingsGivesTheBattleUpAsLost()
		{
			int status = ChallengeStatus();
			OpenChallenge();
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && !board.IsBusy && !board.CurrentPlayer.IsAI);
			Assert.NotNull(m_Host.Record().Battle);
			int results = m_Host.Record().Results.Count;
			// Start opens the settings on their general tab, whose retreat button is selected first; it asks first.
			m_Host.Press("start", 2f);
			Assert.Equal("RetreatButton", Assert.IsType<SettingsMenu>(m_Host.Primary.GetTopMenu()).SelectedElement.name);
			m_Host.Press("confirm", 2f);
			Assert.IsType<MessageDialog>(GWMenuSuperSystem.Inst.PopupMenuSystem.GetTopMenu());
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ChallengesChoiceMenu && m_Host.Record().Results.Count > results);
			Assert.Equal(0, m_Host.Record().Results.Last().Result);
			Assert.Null(m_Host.Record().Battle);
			Assert.Equal(status, ChallengeStatus());
			m_Host.ToMap();
		}

		[Fact]
		public void TheGloryOfAWonBattleGainsALevel_TakenWithAMasteryChoice()
		{
			JObject hero = m_Host.Record().Hero;
			int level = (int)hero["Level"];
			int[] masteries = ((JArray)hero["GemMastery"]).Select(m => (int)m).ToArray();
			// The game's masteries: the hero's own and the owned kingdoms' bonuses (which a battle adds
			// to its side's masteries only).
			string shownMasteries = string.Join(",", Enumerable.Range(0, 6).Select(i => GWGameState.Inst.UserData.GetGemMastery((GemColor)i)));
			// The debug menu's Add XP (the general tab's fifth entry, y held for hundreds) brings the hero's
			// glory up to the next level; the battle's glory then passes it.
			int hundreds = (50 * (level + 1) * level - (int)hero["Glory"] + 99) / 100;
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
				for (int i = 0; i < 4; i++)
					m_Host.Press("down", 0.5f);
				for (int i = 0; i < hundreds; i++)
				{
					m_Host.Press("hold y", 0f);
					m_Host.Press("right", 0.5f);
				}
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int)m_Host.Record().Hero["Glory"] == (int)hero["Glory"] + 100 * hundreds);
				m_Host.Press("back", 2f);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			Assert.Equal(level, (int)m_Host.Record().Hero["Level"]);

			Dictionary<Type, string> shown = WinChallenge();
			hero = m_Host.Record().Hero;
			Assert.Contains(typeof(LevelUpMenu), shown.Keys);
			// The mastery choice showed the masteries before it, and the colour chosen gained one.
			Assert.Equal(shownMasteries, shown[typeof(MasteryChoiceMenu)]);
			Assert.Equal(level + 1, (int)hero["Level"]);
			Assert.Equal((int)hero["LevelNew"], (int)hero["Level"]);
			Assert.Equal(masteries.Sum() + 1, ((JArray)hero["GemMastery"]).Sum(m => (int)m));
			Assert.Equal(level + 1, GWGameState.Inst.UserData.Level);
		}

	}
}

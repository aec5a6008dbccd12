using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class PvPTests
	{
		private readonly JobsHost m_Host;

		public PvPTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The other players in the server's data folder whose defence team is full.</summary>
		internal string[] Defenders()
		{
			return Directory.GetFiles(Path.Combine(m_Host.Dir, "server", "users"), "*.json")
				.Select(f => JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(f)))
				.Where(r => r.Username != m_Host.Record().Username && (string)r.Hero["Name"] != "unknown")
				.Where(r => r.Hero["Teams"][(int?)r.Hero["DefenseTeam"] ?? 0]["Troops"].Count(t => t.Type == JTokenType.Integer) == 4)
				.Select(r => r.Username).OrderBy(u => u).ToArray();
		}

		/// <summary>A second real player (HeroTests.SecondPlayer) in a player folder of its own, once its defence team is full.</summary>
		internal void SecondPlayer(string name)
		{
			HeroTests.SecondPlayer(m_Host, name, "pvp-" + name);
			m_Host.Until(() => UnityEngine.Time.frameCount % 20 == 0 && Defenders().Length > 0, 600);
		}

		/// <summary>From the map's buttons, the PvP menu (it opens at level 10, scouting above it: the debug menu's cheat gets there),
		/// with its data asked for anew (or, over it, the defence rewards it collects).</summary>
		private PvPv2Menu OpenPvP()
		{
			m_Host.ToMap();
			if (GWGameState.Inst.UserData.Level < 11)
			{
				GWSubmitCheatLoader.DoRequest("setlevel", 11, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			}
			GWGameState.Inst.ForcePvPUpdate = true;
			m_Host.MapButton("PvPButton");
			m_Host.Until(() => (m_Host.Primary.GetTopMenu() is PvPv2Menu || m_Host.Primary.GetTopMenu() is CollectRewardsMenu) && GWGameState.Inst.RankedOpponents != null && !m_Host.Primary.Transitioning);
			return m_Host.Primary.GetTopMenu() as PvPv2Menu;
		}

		[Fact]
		public void APvPVictoryOverASecondPlayersDefenceTeamMovesTheRank_AndItsOpponentIsHonouredFromTheRankMenu()
		{
			if (Defenders().Length == 0)
				SecondPlayer("Osric");
			OpenPvP();
			// The first card whose player the hero has not honoured yet (right from the first, selected first).
			int card = System.Array.FindIndex(GWGameState.Inst.RankedOpponents, o => !GWGameState.Inst.UserData.RecentlyHonoredPlayers.ContainsKey(o.Id));
			string opponent = GWGameState.Inst.RankedOpponents[card].Id;
			UserRecord before = m_Host.Record();
			UserRecord defender = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", opponent + ".json")));

			// The card opens the team screen; its battle button starts the battle, which the board's debug cheat wins.
			for (int i = 0; i < card; i++)
				m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
			Assert.Equal(GWGameState.BattleModes.PvP, GWGameState.Inst.BattleMode);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && !board.IsBusy);
			GoWApplication.CHEATS = true;
			((PuzzleUI)m_Host.Primary.GetTopMenu()).CheatWinGame();
			GoWApplication.CHEATS = false;

			// The results, then the rank menu with the new rank.
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoundResultsMenu && !RoundResultsMenu.IntroAnimationRunning);
			for (int i = 0; i < 10 && !(m_Host.Primary.GetTopMenu() is PvPRankMenu); i++)
				m_Host.Press("confirm", 2f);
			PvPRankMenu rank = Assert.IsType<PvPRankMenu>(m_Host.Primary.GetTopMenu());
			UserRecord after = m_Host.Record();
			Assert.Equal(((int?)before.Hero["PvPScore"] ?? 0) + 20, (int)after.Hero["PvPScore"]);
			Assert.True(GWGameState.Inst.RankData.RankNew < GWGameState.Inst.RankData.RankOld);
			Assert.Equal(GWGameState.Inst.RankData.RankNew, (int)after.Hero["Rank"]);
			Assert.Equal(((int?)before.Hero["PvPStats"]?["InvadesWon"] ?? 0) + 1, (int)after.Hero["PvPStats"]["InvadesWon"]);
			Assert.Equal((int)before.Hero["Gold"] + 50, (int)after.Hero["Gold"]);
			UserRecord defended = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", opponent + ".json")));
			Assert.Equal(((int?)defender.Hero["PvPStats"]?["DefendsLost"] ?? 0) + 1, (int)defended.Hero["PvPStats"]["DefendsLost"]);

			// Its opening counts the score up to the new one (with the points won) and heads it with the new rank.
			m_Host.Until(() => rank.PvPScoreTotal.text == HelperFunctions.LocalizeInt((int)after.Hero["PvPScore"]) + " (+20)");
			Assert.Equal(LocalizationMgr.GetText("[PVP_RANK_" + GWGameState.Inst.RankData.RankNew + "]"), rank.RankTitle.text);
			m_Host.Until(() => !rank.InputBlocked);

			// Its honour button (right of the close button, selected first) honours the opponent, whose record counts it.
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (int)m_Host.Record().Hero["HonorToAward"] == (int)after.Hero["HonorToAward"] - 1);
			Assert.Equal((int)HonorType.Fun, (int)m_Host.Record().Hero["RecentlyHonoredPlayers"][opponent]);
			UserRecord honoured = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", opponent + ".json")));
			Assert.Equal(defender.HonorsReceived[(int)HonorType.Fun] + 1, honoured.HonorsReceived[(int)HonorType.Fun]);
			m_Host.Press("left", 1f);
			m_Host.Press("confirm", 2f);

			// The reward of the new rank's tier (PvP.json's RankRewards) waits, and is paid as the PvP menu opens.
			Assert.True((bool)after.Hero["HasPvPRewards"]);
			OpenPvP();
			GWCollectRewardsLoader collect = GWCollectRewardsLoader.Inst;
			m_Host.Until(() => !collect.Loading && collect.LoadResult?.result?.TierData != null);
			UserRecord paid = m_Host.Record();
			Assert.True(collect.RewardTierCollected >= (int)after.Hero["Rank"]);
			Assert.Equal((int)after.Hero["Gold"] + collect.TierRewards.Gold + (collect.DefenseRewards?.Gold ?? 0), (int)paid.Hero["Gold"]);
			Assert.True(collect.TierRewards.Gold > 0);
			Assert.False((bool)paid.Hero["HasPvPRewards"]);
			m_Host.ToMap();
		}

		/// <summary>The PvP menu, over the defence rewards if they showed (closed with back).</summary>
		internal void OpenPvPMenu()
		{
			OpenPvP();
			for (int i = 0; i < 6 && !(m_Host.Primary.GetTopMenu() is PvPv2Menu && !m_Host.Primary.Transitioning); i++)
				m_Host.Press("back", 1f);
			Assert.IsType<PvPv2Menu>(m_Host.Primary.GetTopMenu());
		}

		[Fact]
		public void AnOpponentIsScoutedFromTheTeamScreenForItsGold()
		{
			if (Defenders().Length == 0)
				SecondPlayer("Osric");
			OpenPvPMenu();
			int cost = GWGameState.Inst.UserData.ScoutCost;
			UserRecord before = m_Host.Record();

			// The first card's team screen shows the defence team hidden behind the scout button, which the
			// pad reaches to the right; it pays the scout's gold and shows the troops.
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
			PuzzleIntroMenu screen = (PuzzleIntroMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(TeamList.UIModes.ScoutMode, screen.TeamListDefender.UIMode);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => !screen.ActionStarted && (int)m_Host.Record().Hero["Gold"] != (int)before.Hero["Gold"]);
			Assert.Equal(TeamList.UIModes.TroopSelect, screen.TeamListDefender.UIMode);
			Assert.Equal((int)before.Hero["Gold"] - cost, (int)m_Host.Record().Hero["Gold"]);
			m_Host.ToMap();
		}

		[Fact]
		public void TheDefendersTabSendsTheDefenceTeamChosenInItsMenu_KeptAfterThePvPMenuClosesAndOpens()
		{
			OpenPvPMenu();
			// A second full team, as a team slot filled in the troops menu gives (kept with the hero's data).
			GWUserData user = GWGameState.Inst.UserData;
			if (user.Teams.Length < 2)
				user.Teams = user.Teams.Append(new Team(user.Teams[0])).ToArray();
			int chosen = user.DefenseTeam == 0 ? 1 : 0;

			// The defenders tab, its button below the revenge rewards, the menu's team list (the defence team
			// selected), the other team, the defend button to its right.
			foreach (string line in new[] { "rb", "rb", "rb", "rb", "down", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is SetDefendersMenu && !m_Host.Primary.Transitioning);
			foreach (string line in new[] { chosen == 1 ? "down" : "up", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PvPv2Menu && !m_Host.Primary.Transitioning);
			Assert.Equal(chosen, (int)m_Host.Record().Hero["DefenseTeam"]);
			Assert.Equal(chosen, GWGameState.Inst.UserData.DefenseTeam);
			Assert.Equal(chosen, DefendersTab().TeamList.SelectedTeam.TeamIndex);

			// Closed (back) and opened again (get_pvp_data), the record and the defenders tab still have it.
			m_Host.ToMap();
			OpenPvPMenu();
			Assert.Equal(chosen, (int)m_Host.Record().Hero["DefenseTeam"]);
			Assert.Equal(chosen, DefendersTab().TeamList.SelectedTeam.TeamIndex);
			m_Host.ToMap();
		}

		/// <summary>The PvP menu's defenders tab.</summary>
		private GWPvPDefenderTabPanel DefendersTab()
		{
			return (GWPvPDefenderTabPanel)((PvPv2Menu)m_Host.Primary.GetTopMenu()).TabButtons[(int)PvPv2Menu.PvPTabs.Defenders].ActivatedPanel;
		}

		/// <summary>A call to the server as another player, as the game's loaders post it.</summary>
		private JObject Call(UserRecord player, JObject request)
		{
			request["username"] = player.Username;
			request["password"] = player.Password;
			using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
				return JObject.Parse(client.PostAsync(m_Host.Server.Url + "call_function", new System.Net.Http.StringContent(request.ToString())).Result.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void ADefenceWonAgainstAnotherPlayersInvasionIsCollectedInThePvPMenu()
		{
			if (Defenders().Length == 0)
				SecondPlayer("Osric");
			UserRecord invader = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", Defenders()[0] + ".json")));
			UserRecord before = m_Host.Record();

			// The other player invades the hero's defence team and loses.
			int kingdom = (int)before.Hero["HomeKingdomId"];
			JObject battle = Call(invader, new JObject { ["functionName"] = "start_battle", ["IsPvP"] = true, ["OpponentId"] = before.Username, ["KingdomId"] = kingdom });
			Call(invader, new JObject { ["functionName"] = "submit_result", ["BattleToken"] = battle["result"]["BattleToken"], ["KingdomId"] = kingdom, ["Result"] = 0 });

			// The PvP menu collects the defence's rewards and shows them.
			OpenPvP();
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is CollectRewardsMenu && !m_Host.Primary.Transitioning);
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["Gold"] + 30, (int)after.Hero["Gold"]);
			Assert.False((bool)after.Hero["HasPvPRewards"]);
			Assert.Equal(((int?)before.Hero["PvPStats"]?["DefendsWon"] ?? 0) + 1, (int)after.Hero["PvPStats"]["DefendsWon"]);
			m_Host.ToMap();
		}

		[Fact]
		public void ThePvPMenuFromTheMapListsTheOtherPlayersDefenceTeams()
		{
			PvPv2Menu menu = OpenPvP();
			Assert.Equal(PvPv2Menu.PvPTabs.Ranked, menu.ActiveTab);

			// Without other players the list is empty and no opponent's card shows.
			string[] defenders = Defenders();
			Assert.Equal(defenders.Take(3), GWGameState.Inst.RankedOpponents.Select(o => o.Id).OrderBy(u => u));
			GWPvPOpponentTabPanel ranked = (GWPvPOpponentTabPanel)menu.TabButtons[0].ActivatedPanel;
			Assert.Equal(System.Math.Min(3, defenders.Length), ranked.OpponentButtons.Count(b => b.gameObject.activeSelf));
			// Each card's team score is its defence team's, as the game scores a team.
			Assert.All(GWGameState.Inst.RankedOpponents, o => Assert.Equal(Team.GetTeamScore(o.Teams[o.DefenseTeam], false, o), o.TeamScoreDefense));
			Assert.All(ranked.OpponentButtons.Where(b => b.gameObject.activeSelf), b => Assert.NotEqual("0", b.PlayerTeamScore.text));
			// Its help opens over it with the left stick's click, and back returns to it.
			m_Host.Press("l3", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PvPHelpMenu && !m_Host.Primary.Transitioning, 10f);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == menu && !m_Host.Primary.Transitioning, 10f);
			m_Host.ToMap();
		}
	}
}

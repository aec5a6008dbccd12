using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The debug and cheat menus of a development build (the start's --cheats), opened with the pad.</summary>
	[Collection(JobsCollection.Name)]
	public class DebugTests
	{
		private readonly JobsHost m_Host;

		public DebugTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>Opens the debug menu with the pad, on the given tab (it opens on the tab it was left on).</summary>
		public static DebugTabMenu OpenDebugMenu(JobsHost host, DebugTabMenu.TabType tab)
		{
			host.Press("hold x", 0f);
			host.Press("rb", 2f);
			DebugTabMenu menu = Assert.IsType<DebugTabMenu>(GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());
			for (int i = 0; i < (int)DebugTabMenu.TabType.Count && menu.ActiveTab != tab; i++)
				host.Press("rb", 1f);
			Assert.Equal(tab, menu.ActiveTab);
			return menu;
		}

		[Fact]
		public void AGoldCheatFromTheGeneralTabIsKeptInTheRecord()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = false;
			m_Host.Press("hold x", 0f);
			m_Host.Press("rb", 2f);
			Assert.Null(GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());

			GoWApplication.CHEATS = true;
			try
			{
				OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
				int gold = (int)m_Host.Record().Hero["Gold"];
				// Add Gold is the list's sixth entry; y held with right adds a hundred.
				for (int i = 0; i < 5; i++)
					m_Host.Press("down", 0.5f);
				m_Host.Press("hold y", 0f);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int)m_Host.Record().Hero["Gold"] == gold + 100);
				Assert.Equal(gold + 100, GWGameState.Inst.UserData.Gold);
				m_Host.Press("back", 2f);
				Assert.Null(GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}

		[Fact]
		public void TheTroopsTabsSwitchLetsTheAIPlayThePlayersSide()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				OpenDebugMenu(m_Host, DebugTabMenu.TabType.Troops);
				for (int i = 0; i < 4; i++)
					m_Host.Press("down", 0.5f);
				m_Host.Press("confirm", 0.5f);
				Assert.True(GWGameState.PlayerAIOverride);
				m_Host.Press("confirm", 0.5f);
				Assert.False(GWGameState.PlayerAIOverride);
				m_Host.Press("back", 2f);
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.PlayerAIOverride = false;
			}
		}

		[Fact]
		public void TheTroopsTabsUnlockPetGivesTheHeroThePet()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				int kits = (int?)m_Host.Record().Hero["Pets"]?["13001"]?["Amount"] ?? 0;
				DebugTabMenu debug = OpenDebugMenu(m_Host, DebugTabMenu.TabType.Troops);
				GWScrollingList list = ((DebugTabMenuTab)debug.TabButtons[(int)DebugTabMenu.TabType.Troops].ActivatedPanel).ScrollInfo.ButtonScrollingList;
				GWMenuChild entry = list.ListEntries.First(e => e is CheatEntryList l && l.NameLabel.text == "Unlock Pet");
				for (int i = 0; i < list.ListEntries.Count && debug.SelectedElement != entry; i++)
					m_Host.Press("down", 0.2f);
				// Its pets: all of them, then the world's by id; the second is the Frost Kit (addpet_13001).
				m_Host.Press("right", 0.5f);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int?)m_Host.Record().Hero["Pets"]["13001"]?["Amount"] == kits + 1);
				m_Host.Press("back", 2f);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}

		/// <summary>Opens the debug menu's tab and moves down its list to the entry with the label.</summary>
		private void SelectCheat(DebugTabMenu.TabType tab, string label)
		{
			DebugTabMenu debug = OpenDebugMenu(m_Host, tab);
			GWScrollingList list = ((DebugTabMenuTab)debug.TabButtons[(int)tab].ActivatedPanel).ScrollInfo.ButtonScrollingList;
			GWMenuChild entry = list.ListEntries.First(e => (e as CheatEntryNumber)?.NameLabel.text == label || (e as CheatEntryButton)?.NameLabel.text == label);
			for (int i = 0; i < list.ListEntries.Count && debug.SelectedElement != entry; i++)
				m_Host.Press("down", 0.2f);
			Assert.Same(entry, debug.SelectedElement);
		}

		[Fact]
		public void TheTabsCheatsChangeTheRecordAsTheirLabelsSay()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				// Add Guild Seals: three seals go where claimed seals go, the chest's currency among them.
				int seals = (int?)m_Host.Record().Hero["Seals"] ?? 0, total = (int?)m_Host.Record().Hero["GuildSealsTotal"] ?? 0;
				SelectCheat(DebugTabMenu.TabType.General, "Add Guild Seals");
				for (int i = 0; i < 3; i++)
					m_Host.Press("right", 0.2f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int?)m_Host.Record().Hero["Seals"] == seals + 3 && GWGameState.Inst.UserData.Seals == seals + 3);
				Assert.Equal(total + 3, (int)m_Host.Record().Hero["GuildSealsTotal"]);
				m_Host.Press("back", 2f);

				// Set Honor Rank at 1 raised to 5.
				SelectCheat(DebugTabMenu.TabType.General, "Set Honor Rank");
				for (int i = 0; i < 4; i++)
					m_Host.Press("right", 0.2f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int?)m_Host.Record().Hero["HonorRank"] == 5 && GWGameState.Inst.UserData.HonorRank == 5);
				m_Host.Press("back", 2f);

				// Get Tower of Doom scrolls: the running tower's scrolls the fight tab counts.
				int fireballs = (int?)m_Host.Record().LiveEvents["4001"]?["Scrolls"]?["9"] ?? 0;
				SelectCheat(DebugTabMenu.TabType.LiveEvents, "Get Tower of Doom scrolls");
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => (int?)m_Host.Record().LiveEvents["4001"]?["Scrolls"]?["9"] > fireballs);
				m_Host.Press("back", 2f);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}

		[Fact]
		public void TheBumperGoesRoundTheTabsAndEachShowsItsOwnPanel()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				DebugTabMenu menu = OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
				for (int i = 1; i <= (int)DebugTabMenu.TabType.Count; i++)
				{
					m_Host.Press("rb", 0.5f);
					DebugTabMenu.TabType tab = (DebugTabMenu.TabType)(i % (int)DebugTabMenu.TabType.Count);
					// The bumper goes round the tabs; only the tab's own panel shows.
					Assert.Equal(tab, menu.ActiveTab);
					Assert.Equal(tab, ((DebugTabMenuTab)menu.TabButtons.Single(t => t.ActivatedPanel.gameObject.activeInHierarchy).ActivatedPanel).TabType);
				}
				m_Host.Press("back", 2f);
				Assert.Null(GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}
	}

	/// <summary>The exhibition goes on round after round once started, so it is played in a game of its own.</summary>
	[CollectionDefinition(Name)]
	public sealed class ExhibitionCollection : ICollectionFixture<JobsHost>
	{
		public const string Name = "Exhibition";
	}

	[Collection(ExhibitionCollection.Name)]
	public class ExhibitionTests
	{
		private readonly JobsHost m_Host;

		public ExhibitionTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheGeneralTabsExhibitionIsPlayedByTheAIOnBothSidesToItsEnd()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.General);
				// Start SaltyBet Battle is the list's third entry.
				m_Host.Press("down", 0.5f);
				m_Host.Press("down", 0.5f);
				m_Host.Press("confirm", 0.5f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is SaltyBetIntroOutroMenu);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && board.IsSaltyBet, 30);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is SaltyBetIntroOutroMenu outro && outro.DisplayResults != SaltyBetMgr.Results.NotStarted, 900);

				// The next round sends the results: the fighters who are players keep them in their records.
				SaltyBetMgr.SaltyBetData[] fought = (SaltyBetMgr.SaltyBetData[])SaltyBetMgr.Inst.SelectedTeams.Clone();
				// Each fighter of the round is a different player (or one of the game's random teams).
				string[] players = fought.Select(f => f.UserId).Where(id => id != null).ToArray();
				Assert.Equal(players.Distinct().Count(), players.Length);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is SaltyBetIntroOutroMenu intro && intro.DisplayResults == SaltyBetMgr.Results.NotStarted, 60);
				foreach (string userId in fought.Select(f => f.UserId).Where(id => id != null).Distinct())
				{
					SaltyBetMgr.SaltyBetData.SaltyBetRecord kept = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", userId + ".json"))).SaltyBet;
					Assert.Equal(fought.Count(f => f.UserId == userId), kept.Wins + kept.Losses + kept.Draws);
					Assert.Equal((int)fought.Last(f => f.UserId == userId).Result, kept.LastResult);
				}
				m_Host.Primary.PopToMenu(typeof(WorldMap));
				m_Host.Until(() => !m_Host.Primary.Transitioning && !GWGameState.Inst.IsSaltyBetMode());
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}
	}
}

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

		[Fact]
		public void ATreasureHuntFromTheMapIsPaidByTheBoardItReached()
		{
			m_Host.ToMap();
			Cheat("TreasureMaps_3");
			UserRecord before = m_Host.Record();
			m_Host.MapButton("MinigameButton");
			Assert.IsType<MinigameChoiceMenu>(m_Host.Primary.GetTopMenu());
			// The big button is selected first; the treasure hunt's card stands right of it.
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleUI board && !board.IsBusy);
			PuzzleUI board = (PuzzleUI)m_Host.Primary.GetTopMenu();
			Assert.Equal(GWGameState.BattleModes.Treasure, GWGameState.Inst.BattleMode);
			Assert.Equal(2, (int)m_Host.Record().Hero["TreasureMaps"]);

			// One move with the pad: the cursor to a gem of a possible match, confirm picks it up, and
			// the direction swaps it. Then the board's debug cheat ends the hunt.
			PuzzleUI.MatchData move = board.GetPossibleMatches()[0];
			Point at = board.GetSelectedGem().Grid;
			for (; at.X != move.GridLoc.X; at.X += move.GridLoc.X > at.X ? 1 : -1)
				m_Host.Press(move.GridLoc.X > at.X ? "right" : "left", 0.2f);
			for (; at.Y != move.GridLoc.Y; at.Y += move.GridLoc.Y > at.Y ? 1 : -1)
				m_Host.Press(move.GridLoc.Y > at.Y ? "up" : "down", 0.2f);
			m_Host.Press("confirm", 0.2f);
			m_Host.Press(move.ToMatchGridLoc.X != at.X ? (move.ToMatchGridLoc.X > at.X ? "right" : "left") : (move.ToMatchGridLoc.Y > at.Y ? "up" : "down"), 1f);
			m_Host.Until(() => !board.IsBusy);
			board.CheatEndLoot();
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is RoundResultsMenu && !RoundResultsMenu.IntroAnimationRunning);

			// Each gem of the final board pays its tier's loot into the record.
			GWSubmitLootLoader loot = (GWSubmitLootLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitLootLoader));
			Assert.Equal(1, loot.Moves);
			JObject table = JObject.Parse(File.ReadAllText(Path.Combine(GameServerHost.ContentFolder, "Loot.json")));
			UserRecord after = m_Host.Record();
			for (int type = 0; type < table["LootTypes"].Count(); type++)
			{
				string field = (string)table["LootTypes"][type];
				int expected = loot.FinalGems.SelectMany(row => row).Select(tier => table["LootPerTier"][tier]).Where(l => (int)l["Type"] == type).Sum(l => (int)l["Amount"]);
				Assert.Equal((int)before.Hero[field] + expected, (int)after.Hero[field]);
			}
			Assert.Contains(7, loot.FinalGems.SelectMany(row => row));
			Assert.Equal(2, (int)after.Hero["TreasureMaps"]);
			Assert.Null(after.Battle);

			for (int i = 0; i < 10 && !(m_Host.Primary.GetTopMenu() is WorldMap); i++)
				m_Host.Press("confirm", 2f);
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

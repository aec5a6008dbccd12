using System.Linq;
using Xunit;

namespace Tests.Battle
{
	[Collection(BattleCollection.Name)]
	public class WholeBattleTest
	{
		private readonly BattleHost m_Host;

		public WholeBattleTest(BattleHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void ABattleIsPlayedFromItsStartToTheResultTheServerTakes()
		{
			// The game's AI plays both sides, from start_battle to the result the server takes.
			int submitted = m_Host.SubmittedResults().Length;
			PuzzleUI board = m_Host.Launch(null, aiPlaysPlayer: true);
			m_Host.Until(() => m_Host.SubmittedResults().Length > submitted, 1200);
			bool victory = m_Host.SubmittedResults().Last();
			Assert.True(board.IsGameOver);
			Assert.True((victory ? board.AIPlayer : board.HumanPlayer).IsDead());
			Assert.False((victory ? board.HumanPlayer : board.AIPlayer).IsDead());
			m_Host.Until(() => GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() is RoundResultsMenu);
		}
	}
}

using System.Linq;
using Xunit;

namespace Tests.Battle
{
	/// <summary>
	/// The player's moves as the game reads them from the pad: the start's device presses the
	/// buttons on the engine's input, GameController turns them into events for the board.
	/// </summary>
	[Collection(BattleCollection.Name)]
	public class PadMoveTest
	{
		private static readonly string[] Pattern = { "RYPOBPPY", "BGRYPOBP", "POBGRYPO", "RYPOBGRY", "BGRYPOBG", "POBGRYPO" };

		// The cursor starts at (3,4); it goes to (2,1), picks the gem up and swaps it down with (2,0).
		private static readonly string[] Swap = { "left", "down", "down", "down", "confirm", "down" };

		private readonly BattleHost m_Host;

		public PadMoveTest(BattleHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheDPadSwapsAGemAndAQuickCastSpendsTheFullMana()
		{
			// Four greens line up on the bottom row; green is the archer's colour alone.
			PuzzleUI board = m_Host.Launch(Pattern.Concat(new[] { "RYGOBGRY", "GGRGPOBG" }).ToArray());
			PuzzleTroop archer = board.HumanPlayer.Troops[1];
			archer.SetMana(archer.ManaRequired - 2);
			PuzzleGem[] greens = { board.GetGemYX(0, 0), board.GetGemYX(0, 1), board.GetGemYX(1, 2), board.GetGemYX(0, 3) };
			Assert.Equal("(3, 4)", board.GetSelectedGem().Grid.ToString());

			foreach (string button in Swap)
				m_Host.Press(button, 2 * BattleHost.Frame);
			m_Host.Until(() => greens[0].MarkedForDestroy);
			Assert.Equal(greens.OrderBy(g => g.name), board.GetGemsOfType().Where(g => g.MarkedForDestroy).OrderBy(g => g.name));
			Assert.Equal(archer.ManaRequired, archer.Mana);

			// Quick cast: the bumper held with the troop's face button (slot 1 is X) opens its card on Cast; confirm casts.
			m_Host.Until(() => !board.IsBusy && board.CanTroopCast(archer));
			PuzzleTroop enemy = board.AIPlayer.GetActiveTroop();
			int before = enemy.Armor + enemy.Health;
			foreach (string button in new[] { "hold lb", "x", "confirm" })
				m_Host.Press(button, 2 * BattleHost.Frame);
			m_Host.Until(() => board.GetPlayerTurn() == 1);
			Assert.Equal(0, archer.Mana);
			Assert.True(enemy.Armor + enemy.Health < before);
		}
	}
}

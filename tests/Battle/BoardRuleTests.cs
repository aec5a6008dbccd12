using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Battle
{
	/// <summary>
	/// The rules the battle rests on, played on the game's own board. Each board is the same
	/// no-match pattern of the six colours with three spare purple moves at the top right (so that
	/// the board is never reshuffled under a test) and the test's own move at the bottom.
	/// </summary>
	[Collection(BattleCollection.Name)]
	public class BoardRuleTests
	{
		private static readonly string[] Pattern = { "RYPOBPPY", "BGRYPOBP", "POBGRYPO", "RYPOBGRY", "BGRYPOBG", "POBGRYPO", "RYPOBGRY", "BGRYPOBG" };

		// Swapping (2,1) down with (2,0) lines up three (or four) skulls on the bottom row.
		private static readonly Point From = new Point(2, 1), To = new Point(2, 0);
		private static readonly string[] ThreeSkulls = Board("RYSOBGRY", "SSRYPOBG");
		private static readonly string[] FourSkulls = Board("RYSOBGRY", "SSRSPOBG");

		// Refills that can never match, so that no cascade follows the test's move.
		private static readonly GemWeightDataSet BlockDrops = new GemWeightDataSet
		{
			GemWeightings = new Dictionary<GemColor, int> { { GemColor.Skull, 0 }, { GemColor.Block, 1 } },
			InitialGemWeightings = new Dictionary<GemColor, int> { { GemColor.Blue, 1 }, { GemColor.Green, 1 }, { GemColor.Red, 1 }, { GemColor.Yellow, 1 }, { GemColor.Purple, 1 }, { GemColor.Brown, 1 } },
		};

		private readonly BattleHost m_Host;

		public BoardRuleTests(BattleHost host)
		{
			m_Host = host;
		}

		private static string[] Board(string row1, string row0)
		{
			return Pattern.Take(6).Concat(new[] { row1, row0 }).ToArray();
		}

		[Fact]
		public void MatchesAreFoundAndOnlyTheMatchedGemsAreRemoved()
		{
			PuzzleUI board = m_Host.Launch(FourSkulls, weights: BlockDrops);
			// The moves on offer are the swaps that line up gems: two of the skulls, three purple.
			var moves = board.GetPossibleMatches().Select(m => string.Join("-", new[] { m.GridLoc, m.ToMatchGridLoc }.Select(p => p.ToString()).OrderBy(s => s))).Distinct().OrderBy(s => s);
			Assert.Equal(new[] { "(2, 0)-(2, 1)", "(2, 0)-(3, 0)", "(4, 6)-(4, 7)", "(6, 6)-(7, 6)", "(7, 6)-(7, 7)" }, moves);

			// A swap that lines up nothing is taken back, and the player keeps the move.
			PuzzleGem left = board.GetGemYX(4, 0), right = board.GetGemYX(4, 1);
			board.SwapGems(new Point(0, 4), new Point(1, 4));
			m_Host.Until(() => !board.IsBusy && !board.AreGemsMoving());
			Assert.Same(left, board.GetGemYX(4, 0));
			Assert.Same(right, board.GetGemYX(4, 1));

			// Lined up, the whole run of four goes, and nothing else.
			PuzzleGem[] skulls = { board.GetGemYX(0, 0), board.GetGemYX(0, 1), board.GetGemYX(1, 2), board.GetGemYX(0, 3) };
			board.SwapGems(From, To);
			m_Host.Until(() => skulls[0].MarkedForDestroy);
			Assert.Equal(skulls.OrderBy(g => g.name), board.GetGemsOfType().Where(g => g.MarkedForDestroy).OrderBy(g => g.name));
		}

		[Fact]
		public void GemsFallIntoTheGapsAndTheRefillIsDrawnFromTheWeights()
		{
			// Swapping (4,1) left with (3,1) lines up green in column 3, rows 1 to 3.
			string[] layout = (string[])Pattern.Clone();
			layout[4] = "BGRGPOBG";
			layout[6] = "RYPOGGRY";
			PuzzleUI board = m_Host.Launch(layout, weights: BlockDrops);
			PuzzleGem[] above = Enumerable.Range(4, 4).Select(y => board.GetGemYX(y, 3)).ToArray();
			PuzzleGem[] column4 = Enumerable.Range(0, 8).Select(y => board.GetGemYX(y, 4)).ToArray();
			board.SwapGems(new Point(4, 1), new Point(3, 1));
			m_Host.Until(() => board.GetPlayerTurn() == 1);

			Assert.Equal(above, Enumerable.Range(1, 4).Select(y => board.GetGemYX(y, 3)));
			Assert.All(new[] { 5, 6, 7 }, y => Assert.Equal(GemColor.Block, board.GetGemYX(y, 3).GemColor));
			column4[1] = board.GetGemYX(1, 4);
			Assert.Equal(column4, Enumerable.Range(0, 8).Select(y => board.GetGemYX(y, 4)));
			Assert.Equal(3, board.CountGemsOfType(GemColor.Block));
		}

		[Fact]
		public void SkullsDealTheAttackersAttackToArmourFirstThenLife()
		{
			foreach (int armour in new[] { 10, 2 })
			{
				PuzzleUI board = m_Host.Launch(ThreeSkulls);
				PuzzleTroop target = board.AIPlayer.Troops[0];
				target.SetArmor(armour);
				target.SetHealth(20);
				int attack = board.HumanPlayer.Troops[0].GetAttack();
				PuzzleGem skull = board.GetGemYX(0, 0);
				board.SwapGems(From, To);
				m_Host.Until(() => skull.MarkedForDestroy);
				Assert.Equal(System.Math.Max(0, armour - attack), target.Armor);
				Assert.Equal(20 - System.Math.Max(0, attack - armour), target.Health);
			}
		}

		[Fact]
		public void MatchedManaFillsTheTroopThenItsSpellCanBeCast()
		{
			// Green is the archer's colour alone; Volley deals 3 + magic to the first enemy. Four
			// greens give another turn to cast in.
			PuzzleUI board = m_Host.Launch(Board("RYGOBGRY", "GGRGPOBG"), weights: BlockDrops);
			PuzzleTroop archer = board.HumanPlayer.Troops[1];
			archer.SetMana(archer.ManaRequired - 2);
			Assert.False(archer.CanCastSpell());
			PuzzleGem green = board.GetGemYX(0, 0);
			board.SwapGems(From, To);
			m_Host.Until(() => green.MarkedForDestroy);
			Assert.Equal(archer.ManaRequired, archer.Mana);

			m_Host.Until(() => !board.IsBusy && board.CanTroopCast(archer));
			PuzzleTroop enemy = board.AIPlayer.GetActiveTroop();
			int before = enemy.Armor + enemy.Health;
			board.OnCastButtonPressed(archer);
			m_Host.Until(() => board.GetPlayerTurn() == 1);
			Assert.Equal(0, archer.Mana);
			Assert.Equal(before - (3 + archer.GetSpellPower()), enemy.Armor + enemy.Health);
		}

		[Fact]
		public void APickedUpGemDraggedOntoANeighbourSwapsWithIt()
		{
			// Dragged right, (2,0) swaps with (3,0) and lines up three skulls on the bottom row; (2,1)
			// dragged down lines up four.
			foreach (var drag in new[] { (Gem: To, Delta: new UnityEngine.Vector2(1f, 0f)), (Gem: From, Delta: new UnityEngine.Vector2(0f, -1f)) })
			{
				PuzzleUI board = m_Host.Launch(FourSkulls, weights: BlockDrops);
				PuzzleGem skull = board.GetGemYX(0, 0), gem = board.GetGemYX(drag.Gem.Y, drag.Gem.X);
				gem.OnPress(true);
				gem.OnClick();
				gem.OnDragStart();
				gem.OnDrag(drag.Delta * (gem.DragTolerance + 1f));
				m_Host.Until(() => skull.MarkedForDestroy, 5f);
			}
		}

		[Fact]
		public void FourInARowGivesAnotherTurnAndThreeDoNot()
		{
			PuzzleUI board = m_Host.Launch(FourSkulls, weights: BlockDrops);
			board.SwapGems(From, To);
			m_Host.Until(() => board.HumanPlayer.m_nTurnsTaken == 2 || board.AIPlayer.m_nTurnsTaken > 0);
			Assert.Equal(0, board.GetPlayerTurn());
			Assert.Equal(0, board.AIPlayer.m_nTurnsTaken);

			board = m_Host.Launch(ThreeSkulls, weights: BlockDrops);
			board.SwapGems(From, To);
			m_Host.Until(() => board.HumanPlayer.m_nTurnsTaken == 2 || board.AIPlayer.m_nTurnsTaken > 0);
			Assert.Equal(1, board.GetPlayerTurn());
			Assert.Equal(1, board.HumanPlayer.m_nTurnsTaken);
		}

		[Fact]
		public void TheAIFindsAndMakesTheOnlyLegalMove()
		{
			// The AI plays the player's side on the first turn, on a board (without the spare moves)
			// whose only move is the skull line.
			PuzzleUI board = m_Host.Launch(new[] { "RYPOBGRY", "BGRYPOBG" }.Concat(ThreeSkulls.Skip(2)).ToArray(), weights: BlockDrops, aiPlaysPlayer: true);
			PuzzleGem[] skulls = { board.GetGemYX(0, 0), board.GetGemYX(0, 1), board.GetGemYX(1, 2) };
			m_Host.Until(() => board.GetGemsOfType().Any(g => g.MarkedForDestroy));
			Assert.Equal(skulls.OrderBy(g => g.name), board.GetGemsOfType().Where(g => g.MarkedForDestroy).OrderBy(g => g.name));
		}

		[Fact]
		public void KillingTheLastEnemyWinsAndLosingTheLastTroopLoses()
		{
			// The skulls kill the one enemy left: victory, as the server is told.
			PuzzleUI board = m_Host.Launch(ThreeSkulls);
			board.AIPlayer.AdjustHealth(-100, new List<int> { 1, 2, 3 });
			board.AIPlayer.Troops[0].SetArmor(0);
			board.AIPlayer.Troops[0].SetHealth(1);
			int submitted = m_Host.SubmittedResults().Length;
			board.SwapGems(From, To);
			m_Host.Until(() => m_Host.SubmittedResults().Length > submitted);
			Assert.True(m_Host.SubmittedResults().Last());

			// With all the player's troops killed (as by a spell), the move ends the battle in defeat.
			board = m_Host.Launch(ThreeSkulls);
			board.HumanPlayer.AdjustHealth(-100, new List<int> { 0, 1, 2, 3 });
			board.SwapGems(From, To);
			m_Host.Until(() => m_Host.SubmittedResults().Length > submitted + 1);
			Assert.False(m_Host.SubmittedResults().Last());
		}
	}
}

using System.Linq;
using Xunit;

namespace Tests.Battle
{
	/// <summary>Spells that reach every enemy.</summary>
	[Collection(BattleCollection.Name)]
	public class SpellAndAITests
	{
		// No match anywhere but three spare purple moves at the top right, so the board is never reshuffled.
		private static readonly string[] NoMatch = { "RYPOBPPY", "BGRYPOBP", "POBGRYPO", "RYPOBGRY", "BGRYPOBG", "POBGRYPO", "RYPOBGRY", "BGRYPOBG" };

		private readonly BattleHost m_Host;

		public SpellAndAITests(BattleHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void ASpellOnAllEnemiesHitsEachEnemyArmourFirstThenLifeAndTheirCardsShowIt()
		{
			// Fireball deals 1 + half the fire mage's magic to all enemies; the first has no armour and falls to it.
			PuzzleUI board = m_Host.Launch(NoMatch);
			PuzzleTroop mage = board.HumanPlayer.Troops[3];
			int damage = 1 + mage.GetSpellPower() / 2;
			PuzzleTroop[] enemies = board.AIPlayer.Troops.ToArray();
			int[] armour = { 0, damage - 1, damage, damage + 5 };
			int[] life = { damage, 20, 20, 20 };
			for (int i = 0; i < enemies.Length; i++)
			{
				enemies[i].SetArmor(armour[i]);
				enemies[i].SetHealth(life[i]);
			}
			mage.SetMana(mage.ManaRequired);

			// Its card, held open with lb and the fourth troop's button, casts on confirm.
			m_Host.Until(() => !board.IsBusy && board.CanTroopCast(mage));
			m_Host.Press("hold lb", 0.5f);
			m_Host.Press("a", 1f);
			m_Host.Press("confirm", 0.5f);
			m_Host.Until(() => board.GetPlayerTurn() == 1);
			Assert.Equal(armour.Select(a => System.Math.Max(0, a - damage)), enemies.Select(e => e.Armor));
			Assert.Equal(armour.Select((a, i) => life[i] - System.Math.Max(0, damage - a)), enemies.Select(e => e.Health));
			// The cards on the screen show it once the spell's effect has reached them.
			m_Host.Press("wait 3", 3f);
			Assert.Equal(enemies.Select(e => e.Armor + "/" + e.Health), enemies.Select(e => e.GetTroopCard().ArmorValue.text + "/" + e.GetTroopCard().HealthValue.text));
		}
	}
}

/*
 * Decides how an AI opponent uses a troop's spell in a gem-matching battle. It gives a chance to
 * cast the spell, then picks either a troop target or a board cell. Each entry point reads the
 * spell's Id, which a positive OverrideAI replaces, and switches on it to a tuned formula or a
 * shared scoring helper. The helpers give each live troop, board line or 3x3 area an integer
 * priority and keep the best, breaking ties with UnityEngine.Random, so the same board can give
 * different answers. The color helpers weigh board gem counts against the mana needs of both
 * sides' live troops, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Holds only static helpers. The empty constructor has no effect, and every method reads from the
/// PuzzleUI and PuzzlePlayer objects passed to it.
/// </summary>
public class PuzzleAISpell
{
    public PuzzleAISpell()
    {
    }

	/// <summary>
	/// Returns an integer used as a percentage chance that the caster casts now. It is 0 when the
	/// spell's gem target is missing from the board; otherwise the value comes from the case for
	/// the effective Id. Results are not clamped: several cases can go above 100, such as 7025 with
	/// two damaged troops giving 200. Ids with no case get 50.
	/// </summary>
	public static int GetSpellCastPercentage(PuzzlePlayer pPlayer, PuzzleTroop pCaster) {
		PuzzleUI board = pPlayer.PuzzleUI;
		PuzzlePlayer otherPlayer = board.GetOtherPlayer(pPlayer);

		Spell spell = pCaster.GetSpellData ();
		int spellId = spell.Id;

		PuzzleTroop otherTroop;
		GemColor c = GemColor.None;

		// Slot indices of the opponent's living troops, added in ascending order. Cases 7020,
		// 7003, 7023, 7156, 7033, 7143 and 7001 read this list.
		List<int> targets = new List<int> ();


		// Only slots 0 to 3 are checked, and null or dead troops are left out, so the list may be
		// empty.
		for (int i = 0; i < 4; i++) {
			otherTroop = otherPlayer.GetTroop (i);
			if (otherTroop != null && otherTroop.GetHealth () > 0) {
				targets.Add (i);
			}
		}

		// From here the AI formula of the OverrideAI Id is used, while the gem check below still
		// uses this spell's own Target string.
		if (spell.OverrideAI > 0) {
			spellId = spell.OverrideAI;
		}

		// Returns 0 when the spell targets a gem color of which the board has none, for example
		// "SkullGems" with no skulls. Any other Target string passes through to the switch.
		if (
			(spell.Target == "BlueGems" && board.CountGemsOfType(GemColor.Blue) == 0)
			|| (spell.Target == "GreenGems" && board.CountGemsOfType(GemColor.Green) == 0)
			|| (spell.Target == "RedGems" && board.CountGemsOfType(GemColor.Red) == 0)
			|| (spell.Target == "YellowGems" && board.CountGemsOfType(GemColor.Yellow) == 0)
			|| (spell.Target == "BrownGems" && board.CountGemsOfType(GemColor.Brown) == 0)
			|| (spell.Target == "PurpleGems" && board.CountGemsOfType(GemColor.Purple) == 0)
			|| (spell.Target == "SkullGems" && board.CountGemsOfType(GemColor.Skull) == 0)
			|| (spell.Target == "DoomskullGems" && board.CountGemsOfType(GemColor.Doomskull) == 0)
			|| (spell.Target == "BlockGems" && board.CountGemsOfType(GemColor.Block) == 0)
		) {
			return 0;
		}
		switch (spellId) {

	    case 7130:
			return (80);
		case 7131:
			return (75);
		case 7132:
			return (80);
		case 7135:
			return (80);
		case 7151:
			return (90);
		case 7004:
			return (80);
		case 7005:
			return (50);
		case 7007:
			return (90);
		case 7006:
			return (90);
		case 7152:
			return (90);
		case 7136:
			// Base 50 plus 5 per skull on the board. With 4 skulls this gives 70, and with 10
			// skulls it gives 100.
			return (50 + (board.CountGemsOfType (GemColor.Skull) * 5));
		case 7008:
			// Base 10 plus 4 per brown gem and 4 per skull. With 3 brown and 2 skulls this is 10 +
			// 12 + 8 = 30.
			return (10 + (board.CountGemsOfType (GemColor.Brown) * 4) + (board.CountGemsOfType (GemColor.Skull) * 4));
		case 7009:
			return (80);
		case 7010:
			return (25 + (board.CountGemsOfType (GemColor.Purple) * 6));
		case 7011:
			return (90);
		case 7153:
			return (80);
		case 7137:
			return (100);
		case 7012:
			return (80);
		case 7013:
			return (80);
		case 7014:
			return (40 + (board.CountGemsOfType (GemColor.Blue) * 6));
		case 7015:
			// Adds 50 for each full-mana count the opponent reports. With 0 this gives 50, and
			// with 2 it gives 150.
			return (50 + (otherPlayer.CountFullMana (null) * 50));
		case 7154:
			return (40);
		case 7138:
			return (90);
		case 7016:
			return (90);
		case 7017:
			return (90);
		case 7018:
			return (90);
		case 7019:
			// There is no base value, so a board with neither yellow gems nor skulls gives 0.
			return ((board.CountGemsOfType (GemColor.Yellow) * 5) + (board.CountGemsOfType (GemColor.Skull) * 5));
		case 7155:
			return (90);
		case 7139:
			return (100);
		case 7020:
			// Returns 100 when the opponent has poison among the living slots in targets, and 60
			// otherwise.
			if (otherPlayer.HasStatusEffect (targets, PuzzleTroop.StatusEffect.Poison)) {
				return (100);
			}
			return (60);
		case 7021:
			// Returns 100 when the board has any green gem, and 0 otherwise.
			return (board.CountGemsOfType (GemColor.Green) > 0 ? 100 : 0);
		case 7022:
			return (90);
		case 7023:
			// Walks neighbouring pairs in targets and treats two slots as adjacent when their
			// indices differ by 1. For targets {0, 2, 3}, only the pair (2, 3) qualifies. The
			// result is 100 when either troop of such a pair has attack above 0. With fewer than
			// two live enemies the loop does not run, and the result is 0.
			for (int i = 0; i < targets.Count - 1; i++) {
				if (targets [i] == (targets [i + 1] - 1)) {
					if (
						otherPlayer.GetTroop (targets [i]).GetAttack () > 0
						|| otherPlayer.GetTroop (targets [i + 1]).GetAttack () > 0
						) {
						return (100);
					}
				}
			}
			return (0);
		case 7156:
			for (int i = 0; i < targets.Count; i++) {
				// Returns 100 as soon as one live enemy has health at most 3 plus the caster's
				// spell power. With power 2, an enemy at health 5 qualifies. If none qualifies,
				// the result is 50.
				if ((otherPlayer.GetTroop (targets [i]).GetHealth () <= 3 + pCaster.GetSpellPower ())) {
					return (100);
				}
			}
			return (50);
		case 7140:
			return (100);
		case 7003:
			if (otherPlayer.HasStatusEffect (targets, PuzzleTroop.StatusEffect.Entangle)) {
				return (100);
			}
			return (70);
		case 7024:
			// Same shape as several later cases: base 10 plus 9 per gem of one color. With 5 green
			// gems this is 10 + 45 = 55, and with 10 it is 100.
			return (10 + (board.CountGemsOfType (GemColor.Green) * 9));
		case 7025:
			// Gives 100 for each damaged troop on the caster's own side. With none damaged the
			// result is 0, so the spell is never cast.
			return (pPlayer.GetNumberOfDamagedTroops () * 100);
		case 7026:
			return (100);
		case 7027:
			return (10 + (board.CountGemsOfType (GemColor.Brown) * 9));
		case 7157:
			return (100);
		case 7141:
			return (100);
		case 7028:
			// Returns 70, raised to 100 when the caster's own side has poison.
			return (70 + (pPlayer.HasStatusEffect(PuzzleTroop.StatusEffect.Poison) ? 30 : 0));
		case 7029:
			return (90);
		case 7030:
			return (100);
		case 7031:
			return (100);
		case 7158:
			return (10 + (board.CountGemsOfType (GemColor.Red) * 9));
		case 7142:
			return (100);
		case 7002:
			return (100);
		case 7032:
			return (80);
		case 7033:
			// Mathf.Min limits the check to the first one or two live enemies in slot order. The
			// result is 100 if either of them lacks entangle, and 0 when both are entangled or no
			// enemy is alive.
			for (int i = 0; i < Mathf.Min(targets.Count, 2); i++) {
				if (
					!otherPlayer.GetTroop (targets [i]).HasEntangle ()) {
					return (100);
				}
			}
			return (0);
		case 7034:
			return (80);
		case 7035:
			return (100);
		case 7159:
			return (20 + (board.CountGemsOfType (GemColor.Yellow) * 8));
		case 7143:
			for (int i = 0; i < targets.Count; i++) {
				// Returns 100 if any live enemy holds mana, and 0 otherwise.
				if (otherPlayer.GetTroop (targets [i]).GetMana() > 0) {
					return (100);
				}
			}
			return (0);
		case 7169:
			return (100);
		case 7036:
			return (100);
		case 7037:
			return (50 + (board.CountGemsOfType (GemColor.Yellow) * 5));
		case 7038:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 9));
		case 7039:
			return (90);
		case 7160:
			return (10 + (board.CountGemsOfType (GemColor.Purple) * 9));
		case 7144:
			// Asks the skull-transform helper for a color. A result ordered before GemColor.Blue
			// gives 0; any other result gives 100.
			c = GetColorToTransformToSkulls(board);
			if (c < GemColor.Blue) {
			    return(0);
			}
			return (100);
		case 7040:
			return (80);
		case 7041:
			return (90);
		case 7042:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 9));
		case 7043:
			return (100);
		case 7161:
			return (100);
		case 7145:
			return (100);
		case 7167:
			return (80);
		case 7168:
			return (80);
		case 7044:
			return (100);
		case 7045:
			return (100);
		case 7046:
			return (100);
		case 7047:
			// Returns 70 only when more than one of the caster's troops is alive, which
			// ChooseTroopTarget's 7047 branch needs because it picks an ally other than the
			// caster. Otherwise the result is 0.
			return (pPlayer.GetTroopsAlive(PuzzlePlayer.TroopOptions.AllTroops) > 1 ? 70 : 0);
		case 7162:
			return (80);
		case 7146:
			return (100);
		case 7048:
			return (90);
		case 7049:
			return (90);
		case 7050:
			return (20 + (board.CountGemsOfType (GemColor.Blue) * 8));
		case 7051:
			return (100);
		case 7163:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 9));
		case 7147:
			return (100);
		case 7173:
			return (100);
		case 7052:
			return (40 + (board.CountGemsOfType (GemColor.Skull) * 6));
		case 7053:
			return (20 + (board.CountGemsOfType (GemColor.Blue) * 8));
		case 7054:
			// Returns 100 when the caster is below full health, and 80 otherwise.
			return (pCaster.GetHealthPercentage() < 100 ? 100 : 80);
		case 7055:
			return (100);
		case 7065:
			return (50);
		case 7164:
			return (100);
		case 7148:
			return (100);
		case 7175:
			return (100);
		case 7056:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 5) + (board.CountGemsOfType (GemColor.Green) * 4));
		case 7057:
			return (90);
		case 7058:
			return (50 + (board.CountGemsOfType (GemColor.Yellow) * 5));
		case 7059:
			return (10 + (board.CountGemsOfType (GemColor.Purple) * 9));
		case 7165:
			return (20 + (board.CountGemsOfType (GemColor.Red) * 8));
		case 7149:
			return (100);
		case 7001:
			// Looks only at the first live enemy slot, targets[0]. The result is 0 when that
			// troop's attack is 0 or less, and 80 otherwise.
			if (otherPlayer.GetTroop (targets [0]).GetAttack() <= 0) {
				return(0);
			}
			return (80);
		case 7000:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 9));
		case 7060:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 9));
		case 7061:
			// Returns 0 when the caster's health plus armor is 2 or less, and 100 otherwise.
			return (pCaster.GetHealth() + pCaster.GetArmor() <= 2) ? 0 : 100;
		case 7062:
			return (50);
		case 7063:
			return (80);
		case 7150:
			return (100);
		case 7166:
			return (100);
		case 7231:
			return (100);
		// Stacked case labels share one return value. An Id added to a group takes that group's
		// value.
		case 7064:
		case 7066:
		case 7067:
		case 7068:
		case 7069:
		case 7070:
		case 7071:
			return (90);
		case 7072:
		case 7087:
			return (80);
		case 7076:
		case 7091:
			return (90);
		case 7083:
		case 7098:
		case 7112:
			return (90);
		case 7080:
		case 7095:
			return (90);
		case 7085:
		case 7100:
		case 7114:
			return (80);
		case 7082:
		case 7097:
		case 7111:
			return (90);
		case 7086:
		case 7101:
		case 7115:
			return (100);
		case 7081:
		case 7096:
		case 7110:
			return (100);
		case 7084:
		case 7099:
		case 7113:
			return (100);
		case 7075:
		case 7090:
			return (90);
		case 7073:
		case 7088:
			return (75);
		case 7077:
		case 7092:
		case 7106:
			return (100);
		case 7074:
		case 7089:
		case 7116:
			return (10 + (board.CountGemsOfType (GemColor.Red) * 9));
		case 7078:
		case 7093:
		case 7107:
			return (100);
		case 7079:
			return (75);
		case 7094:
			return (20 + (board.CountGemsOfType (GemColor.Skull) * 7));
		case 7108:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 8));
		case 7102:
			return (10 + (board.CountGemsOfType (GemColor.Purple) * 9));
		case 7105:
			return (10 + (board.CountGemsOfType (GemColor.Yellow) * 9));
		case 7109:
			return (10 + (board.CountGemsOfType (GemColor.Green) * 9));
		case 7104:
			return (20 + (board.CountGemsOfType (GemColor.Brown) * 8));
		case 7103:
			return (10 + (board.CountGemsOfType (GemColor.Blue) * 9));
		case 7117:
			return (100);
		case 7118:
			return (100);
		case 7119:
			return (100);
		case 7120:
			return (100);
		case 7121:
			return (100);
		case 7122:
			return (30 + (board.CountGemsOfType (GemColor.Brown) * 7));
		case 7123:
			return (100);
		case 7124:
			return (10 + (board.CountGemsOfType (GemColor.Purple) * 9));
		case 7125:
			return (100);
		case 7126:
			return (100);
		case 7127:
			return (100);
		case 7128:
			return (100);
		case 7129:
			return (10 + (board.CountGemsOfType (GemColor.Skull) * 9));
		}
		// Any Id not listed above, whether its own or from OverrideAI, gets an even 50.
		return(50);
	}


	/// <summary>
	/// Picks the player and troop slot that a troop-targeted spell should hit. Named Ids use a
	/// dedicated scorer or a shared helper; all other Ids fall to a random choice driven by
	/// sTarget. The result starts at player 0, troop 0. Branches that do not set nPlayerIndex, such
	/// as 7003, 7020 and 7142, leave it at 0. The method returns null only from the default branch.
	/// </summary>
	public static PuzzleSpell.TargetData ChooseTroopTarget(PuzzleUI pPuzzleMenu, PuzzleUI pPuzzleBoard, PuzzlePlayer pPlayer, PuzzlePlayer pOtherPlayer, int nTroopCasterIndex, Spell pSpellData, string sTarget) {
		PuzzleSpell.TargetData target = new PuzzleSpell.TargetData ();
		target.nTroopIndex = 0;
		target.nPlayerIndex = 0;

		int spellId = pSpellData.Id;

		bool pass1;
		PuzzleTroop ot;
		PuzzleTroop my = pPlayer.GetTroop (nTroopCasterIndex);
		int casterPower = my.GetSpellPower ();
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		int idealTroop = 0;
		int idealDamage = 0;
		// True when the opponent has only stealth troops left. Every stealth check below is then
		// lifted, so such troops can still be chosen.
		bool ignoreStealth = pOtherPlayer.AreOnlyStealthTroopsRemaining ();

		if (pSpellData.OverrideAI > 0) {
			spellId = pSpellData.OverrideAI;
		}

		switch (spellId) {
		case 7044:
			target = GetTroopTargetForDamage (2 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7003:
			// Scores each enemy slot in tiers. An entangled troop whose health plus armor is at
			// most twice (3 + power) scores 4, any other entangled troop scores 3, a troop
			// killable by 3 + power scores 2, and other eligible troops score 1. Dead or stealthed
			// troops keep 0. With power 1, an entangled troop at health 5 and armor 2 totals 7,
			// which is at most 8, so it scores 4.
			var pass = new List<int>();
			for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			    currentPriority = 0;
				ot = pOtherPlayer.GetTroop (i);
				if (ot.GetHealth () > 0) {
					if (!ot.IsTraitStealth() || ignoreStealth) {
					    if (ot.HasEntangle() && ((ot.GetHealth() + ot.GetArmor()) <= ((3 + casterPower) * 2))) {
						   currentPriority = 4;
						} else if (ot.HasEntangle()) {
						   currentPriority = 3;
						} else if (ot.GetHealth() + ot.GetArmor() <= 3 + casterPower) {
						   currentPriority = 2;
						} else {
						   currentPriority = 1;
						}
					}
				}
				// On a new high score the list of tied slots is cleared; an equal score is added
				// to it. Every slot scores at least 0, so the list is filled whenever the opponent
				// has troops. The pick is then uniform among the tied slots.
				if (currentPriority > highestPriority) {
					highestPriority = currentPriority;
					pass.Clear();
					pass.Add(i);
				} else if (currentPriority == highestPriority) {
					pass.Add(i);
				}
			}
			idealTroop = pass[UnityEngine.Random.Range(0, pass.Count)];
			target.nTroopIndex = idealTroop;
			break;
		case 7111:
		case 7082:
		case 7097:
		case 7123:
		case 7132:
			idealDamage = 2 + casterPower;
			if (spellId == 7097) {
				idealDamage = 3 + casterPower;
			}
			if (spellId == 7111) {
				idealDamage = 4 + casterPower;
			}
			if (spellId == 7123) {
				idealDamage = 5 + casterPower;
			}

			var pass2 = new List<int>();
			// This group writes the opponent's player index before scoring, so the returned target
			// points at the enemy side.
			target.nPlayerIndex = pOtherPlayer.PlayerIndex;

			idealTroop = 0;
			highestPriority = int.MinValue;
			for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			    currentPriority = 0;
				ot = pOtherPlayer.GetTroop (i);
				if (ot.GetHealth () > 0) {
				    if (!ot.IsTraitStealth() || ignoreStealth) {
				        // An eligible troop starts at 1, and gains 3 when its own health is at
				        // most 2 + power. It gains 1 for each live neighbour slot, plus 2 more
				        // when that neighbour has exactly 1 health. With power 0, a health-2 troop
				        // between a health-1 neighbour and a health-4 neighbour scores 1 + 3 + 1 +
				        // 2 + 1 = 8. Neighbours count even when stealthed.
				        currentPriority = 1;
					    if (ot.GetHealth() <= (2 + casterPower))
						   currentPriority += 3;
					    if ((i > 0) && (pOtherPlayer.GetTroop(i - 1) != null) && (pOtherPlayer.GetTroop(i - 1).GetHealth() > 0)) {
						    currentPriority++;
						    if (pOtherPlayer.GetTroop(i - 1).GetHealth() == 1) {
						        currentPriority += 2;
						    }
					    }
					    // The i < 3 bound stops the right-neighbour check at slot 3.
					    if ((i < 3) && (pOtherPlayer.GetTroop(i + 1) != null) && (pOtherPlayer.GetTroop(i + 1).GetHealth() > 0)) {
						    currentPriority++;
						    if (pOtherPlayer.GetTroop(i + 1).GetHealth() == 1) {
						        currentPriority += 2;
						    }
					    }
					}
				}
				if (currentPriority > highestPriority) {
					highestPriority = currentPriority;
					pass2.Clear();
					pass2.Add(i);
				} else if (currentPriority == highestPriority) {
					pass2.Add(i);
				}
			}
			idealTroop = pass2[UnityEngine.Random.Range(0, pass2.Count)];
			target.nTroopIndex = idealTroop;
			break;
		case 7004:
			target = GetTroopTargetForDamage (3 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7152:
			target = GetAllyToBuff (pPlayer);
			break;
		case 7010:
			target = GetTroopTargetForDamage (casterPower + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType (GemColor.Purple) / 3), pOtherPlayer, ignoreStealth);
			break;
		case 7011:
			target = GetTroopTargetForDamage (3 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7013:
			target = GetTroopTargetForPoison (casterPower, pOtherPlayer, false, ignoreStealth);
			break;
		case 7015:
			var pass3 = new List<int>();
			target.nPlayerIndex = pOtherPlayer.PlayerIndex;

			idealTroop = 0;
			highestPriority = int.MinValue;
			for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			    // Starts at int.MinValue, so dead or stealthed troops here rank below every
			    // eligible troop.
			    currentPriority = int.MinValue;
				ot = pOtherPlayer.GetTroop (i);
				if (ot.GetHealth () > 0) {
					if (!ot.IsTraitStealth() || ignoreStealth) {
					    // Priority is armor plus three times mana, plus 10 when the troop's mana
					    // has reached its required amount. For example, armor 2 and mana 4 of 4
					    // required gives 2 + 12 + 10 = 24.
					    currentPriority = ot.GetArmor() + (ot.GetMana() * 3);
					    if (ot.GetMana() >= ot.GetManaRequired()) {
					        currentPriority += 10;
					    }
					}
				}
				if (currentPriority > highestPriority) {
					highestPriority = currentPriority;
					pass3.Clear();
					pass3.Add(i);
				} else if (currentPriority == highestPriority) {
					pass3.Add(i);
				}
			}
			idealTroop = pass3[UnityEngine.Random.Range(0, pass3.Count)];
			target.nTroopIndex = idealTroop;
			break;
		case 7017:
			target = GetAllyToBuff (pPlayer);
			break;
		case 7020:
			var pass4 = new List<int>();
			for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			    currentPriority = 0;
				ot = pOtherPlayer.GetTroop (i);
				if (ot.GetHealth () > 0) {
					if (!ot.IsTraitStealth() || ignoreStealth) {
					    // Uses the same tier layout as 7003, keyed on poison. A poisoned troop
					    // whose health plus armor is at most 8 + power scores 4, another poisoned
					    // troop scores 3, a troop at most 2 + power scores 2, and any other
					    // eligible troop scores 1.
					    if (ot.HasPoison() && ((ot.GetHealth() + ot.GetArmor()) <= (8 + casterPower))) {
						   currentPriority = 4;
						} else if (ot.HasPoison()) {
						   currentPriority = 3;
						} else if (ot.GetHealth() + ot.GetArmor() <= 2 + casterPower) {
						   currentPriority = 2;
						} else {
						   currentPriority = 1;
						}
					}
				}
				if (currentPriority > highestPriority) {
					highestPriority = currentPriority;
					pass4.Clear();
					pass4.Add(i);
				} else if (currentPriority == highestPriority) {
					pass4.Add(i);
				}
			}
			idealTroop = pass4[UnityEngine.Random.Range(0, pass4.Count)];
			target.nTroopIndex = idealTroop;
			break;
		case 7024:
			target = GetTroopTargetForDamage (casterPower + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType(GemColor.Green) / 3), pOtherPlayer, ignoreStealth);
			break;
		case 7025:
			target = GetAllyToHeal (4 + casterPower, pPlayer);
			break;
		case 7026:
			target = GetTroopTargetForDamage (4, pOtherPlayer, ignoreStealth);
			// Keeps the 4-damage pick only when that troop's health plus armor is 4 or less and
			// Random.value is 0.5 or lower. Otherwise the target switches to the biggest attack
			// threat.
			ot = pOtherPlayer.GetTroop(target.nTroopIndex);
			if (ot.GetHealth() + ot.GetArmor() > 4 || UnityEngine.Random.value > 0.5f) {
			    target = GetBiggestAttackThreat(pOtherPlayer, ignoreStealth);
			}
			break;
		case 7028:
			// Starts from the best ally to buff, but the first live ally in slot order with any
			// status effect replaces that choice.
			target = GetAllyToBuff(pPlayer);
			for (int i = 0; i < pPlayer.Troops.Count; i++) {
			    ot = pPlayer.GetTroop(i);
			    if (ot.GetHealth() > 0 && ot.HasStatusEffect()) {
			        target.nTroopIndex = i;
				    break;
				}
			}
			break;
		case 7029:
			target = GetTroopTargetForDamage (casterPower + my.GetArmor(), pOtherPlayer, ignoreStealth);
			break;
		case 7031:
			target = GetTroopTargetForDamage(casterPower + 2, pOtherPlayer, ignoreStealth);
			break;
		case 7033:
			// Starts from the 10-damage pick and then moves to the first live enemy without
			// entangle. The first such troop with health 1 or less is passed over once. With slot
			// 0 at health 1 and slot 1 at health 6, both without entangle, slot 1 is chosen. If no
			// slot qualifies, the damage pick stands.
			pass1 = true;
			target = GetTroopTargetForDamage (10, pOtherPlayer, ignoreStealth);

			for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
				ot = pOtherPlayer.GetTroop (i);
				if (ot.GetHealth() > 0 && !ot.HasEntangle()) {
					if (pass1 && ot.GetHealth () <= 1) {
						pass1 = false;
					} else {
						target.nTroopIndex = i;
						break;
					}
				}
			}
			break;
		case 7034:
			target = GetTroopTargetForDamage (6, pOtherPlayer, ignoreStealth);
			break;
		case 7037:
			// The gem count is an int, so the division already floors it. With 9 yellow gems and
			// power 1, the damage is 1 + 1 + 2 = 4. The true-damage flag makes the helper ignore
			// armor.
			target = GetTroopTargetForDamage (1 + casterPower + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType(GemColor.Yellow) / 4), pOtherPlayer, ignoreStealth, true);
			break;
		case 7047:
			// Passes the caster's slot so the caster is never offered as the sacrifice.
			target = GetAllyToSacrifice(pPlayer, nTroopCasterIndex);
			break;
		case 7049:
			target = GetTroopTargetForDamage (3 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7053:
			target = GetTroopTargetForDamage (2 + casterPower + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType(GemColor.Blue) / 3), pOtherPlayer, ignoreStealth, true);
			break;
		case 7054:
			target = GetTroopTargetForDamage (1 + casterPower + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType(GemColor.Red) / 4), pOtherPlayer, ignoreStealth, true);
			break;
		case 7057:
			// The extra argument adds 2 planned damage against enemies already below maximum
			// health.
			target = GetTroopTargetForDamage (casterPower + 2, pOtherPlayer, ignoreStealth, true, 2);
			break;
		case 7061:
			target = GetTroopTargetForDamage (4 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7139:
			target = GetTroopTargetForDamage (9 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7141:
			target = GetBiggestAttackThreat(pOtherPlayer, ignoreStealth);
			break;
		case 7142:
			var pass5 = new List<int>();
			for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			    currentPriority = 0;
				ot = pOtherPlayer.GetTroop (i);
				if (ot.GetHealth () > 0) {
					if (!ot.IsTraitStealth() || ignoreStealth) {
					    currentPriority = 1;
					    // A troop at exactly 1 + power health scores 10, one below that scores 8,
					    // one with full mana scores 5, and others score 1. Current mana is then
					    // added. With power 1, a troop at health 2 with mana 3 scores 10 + 3 = 13.
					    if (ot.GetHealth() == 1 + casterPower) {
					        currentPriority = 10;
					    } else if (ot.GetHealth() < 1 + casterPower) {
					        currentPriority = 8;
					    } else if (ot.GetMana() >= ot.GetManaRequired()) {
					        currentPriority = 5;
					    }
					    currentPriority += ot.GetMana();
					}
				}
				if (currentPriority > highestPriority) {
					highestPriority = currentPriority;
					pass5.Clear();
					pass5.Add(i);
				} else if (currentPriority == highestPriority) {
					pass5.Add(i);
				}
			}
			idealTroop = pass5[UnityEngine.Random.Range(0, pass5.Count)];
			target.nTroopIndex = idealTroop;
			break;
		case 7150:
			target = GetTroopTargetForDamage (7, pOtherPlayer, ignoreStealth);
			break;
		case 7155:
			target = GetTroopTargetForDamage(3 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7161:
			target = GetAllyToBuff (pPlayer);
			break;
		case 7164:
			target = GetTroopTargetForDamage (6 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7169:
			target = GetBiggestAttackThreat(pOtherPlayer, ignoreStealth);
			break;
		case 7175:
			target = GetTroopTargetForDamage(1 + casterPower, pOtherPlayer, ignoreStealth, true);
			break;
		case 7166:
			target = GetBiggestAttackThreat(pOtherPlayer, ignoreStealth);
			break;
		case 7231:
			target = GetBiggestArmored(pOtherPlayer, ignoreStealth);
			break;
		case 7067:
			target = GetTroopTargetForDamage(2 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7080:
			target = GetTroopTargetForDamage(3 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7095:
			target = GetTroopTargetForDamage(4 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7109:
			target = GetTroopTargetForDamage(3 + casterPower + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType(GemColor.Green) / 3), pOtherPlayer, ignoreStealth);
			break;
		case 7110:
			target = GetTroopTargetForDamage (5 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		case 7077:
			target = GetTroopTargetForDamage (1 + casterPower, pOtherPlayer, ignoreStealth, true);
			break;
		case 7092:
			target = GetTroopTargetForDamage (2 + casterPower, pOtherPlayer, ignoreStealth, true);
			break;
		case 7106:
			target = GetTroopTargetForDamage (3 + casterPower, pOtherPlayer, ignoreStealth, true);
			break;
		case 7116:
			target = GetTroopTargetForDamage (4 + Mathf.FloorToInt(pPuzzleBoard.CountGemsOfType(GemColor.Red) / 3), pOtherPlayer, ignoreStealth);
			break;
		case 7120:
			target = GetTroopTargetForDamage (5 + casterPower, pOtherPlayer, ignoreStealth);
			break;
		default:
			// Picks a random slot by the sTarget string. "Enemy" passes -1 and asks to honour
			// stealth unless only stealth troops remain, and "AllyButNotSelf" passes the caster's
			// slot. Any other string keeps player 0 and troop 0.
			if (sTarget == "Enemy") {
				target.nPlayerIndex = pOtherPlayer.PlayerIndex;
				target.nTroopIndex = pOtherPlayer.GetRandomTroopIndex (-1, !ignoreStealth);
			} else if (sTarget == "Ally") {
				target.nPlayerIndex = pPlayer.PlayerIndex;
				target.nTroopIndex = pPlayer.GetRandomTroopIndex ();
			} else if (sTarget == "AllyButNotSelf") {
				target.nPlayerIndex = pPlayer.PlayerIndex;
				target.nTroopIndex = pPlayer.GetRandomTroopIndex (nTroopCasterIndex);
			}
			// A troop index at int.MinValue makes the method return null instead of a target.
			if (target.nTroopIndex <= int.MinValue) {
			   return null;
			}
			break;
		}

		return target;
	}

    /// <summary>
    /// Picks a board cell for a cell-targeted spell, using nGridX as the first and nGridY as the
    /// second GetGemType index. Most cases score lines, crosses or 3x3 areas and keep the best,
    /// starting from (4, 4). An equal score replaces the best on a 50% coin flip, so later ties are
    /// favoured. Because the best score starts at 0, a board with nothing to score still moves the
    /// cell among zero-score regions. Unlisted Ids draw from pValidGrids.
    /// </summary>
    public static PuzzleSpell.TargetData ChooseBoardTarget(PuzzleUI pPuzzleMenu, PuzzleUI pPuzzleBoard, PuzzlePlayer pPlayer, PuzzlePlayer pOtherPlayer, int nTroopCasterIndex, Spell pSpellData, List<PuzzleSpell.TargetData> pValidGrids) {
		PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nGridX = 0,
			nGridY = 0,
			fRandom = 0
		};

		int i;
		int i2;

		int colorTotal;

		GemColor color = GemColor.None;

		int idealCount = 0;
		int idealColorCount = 0;
		int runningTotal = 0;

		int spellId = pSpellData.Id;

		if (pSpellData.OverrideAI > 0) {
			spellId = pSpellData.OverrideAI;
		}

		switch (spellId) {
		case 7133:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};

			idealCount = 0;
			// Scores each whole line at a fixed nGridX and leaves nGridY at 4.
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				idealColorCount = 0;
				colorTotal = 0;
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Skull) {
						colorTotal++;
					}
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Purple) {
						idealColorCount++;
					}
				}
				// Weights skulls at 3 and purple at 4. A line with 2 skulls and 3 purple scores 6
				// + 12 = 18.
				runningTotal = (3 * colorTotal) + (4 * idealColorCount);
				if (
					(runningTotal > idealCount)
					|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
				) {
					idealCount = runningTotal;

					target.nGridX = i;
				}
			}
			break;

		case 7000:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};

			idealCount = 0;
			// Starting at 1 and stopping before 7 keeps the three-wide band i - 1 to i + 1 from
			// going below index 0. Each band is scored at one nGridY, with skulls worth 4 and
			// yellow worth 1.
			for (i = 1; i < 7; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					runningTotal = 0;
					for (int j = (i - 1); j <= (i + 1); j++) {
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Skull) {
							runningTotal += 4;
						}
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Yellow) {
							runningTotal++;
						}
					}
					if (
						(runningTotal > idealCount)
						|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
					) {
						idealCount = runningTotal;

						target.nGridX = i;
						target.nGridY = i2;
					}
				}
			}
			break;


		case 7005:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Finds the color the AI needs least, never Yellow, then a random cell of that color.
			color = GetColorIDontNeed (pPuzzleBoard, pPlayer, pOtherPlayer, GemColor.Yellow);
			target = FindGridWithColor (pPuzzleBoard, color);
			break;

		case 7008:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					runningTotal = 0;
					// Sums the 3x3 area around each cell and skips neighbours off the grid, so
					// edge and corner cells see fewer cells. Skulls count 3 and brown counts 1: 2
					// skulls and 1 brown score 7.
					for (int j = (i - 1); j <= (i + 1); j++) {
						for (int k = (i2 - 1); k <= (i2 + 1); k++) {
							if ((j >= 0) && (j < PuzzleUI.GRID_SIZE) && (k >= 0) && (k < PuzzleUI.GRID_SIZE)) {
								if (pPuzzleBoard.GetGemType (j, k) == GemColor.Skull) {
									runningTotal += 3;
								}
								if (pPuzzleBoard.GetGemType (j, k) == GemColor.Brown) {
									runningTotal++;
								}
							}
						}
					}
					if (
						(runningTotal > idealCount)
						|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
					) {
						idealCount = runningTotal;

						target.nGridX = i;
						target.nGridY = i2;
					}
				}
			}
			break;

		case 7016:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			// Scores each line at a fixed nGridY by skull count only; nGridX stays 4.
			for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
				runningTotal = 0;
				for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Skull) {
						runningTotal++;
					}
				}
				if (
					(runningTotal > idealCount)
					|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
				) {
					idealCount = runningTotal;

					target.nGridY = i2;
				}
			}
			break;
		case 7021:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					// Only green cells can be chosen. Each is scored by its 3x3 area, with skulls
					// worth 4 and blue or purple worth 1. With no green on the board the target
					// stays at (4, 4).
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Green) {
					    runningTotal = 0;
						for (int j = (i - 1); j <= (i + 1); j++) {
							for (int k = (i2 - 1); k <= (i2 + 1); k++) {
								if ((j >= 0) && (j < PuzzleUI.GRID_SIZE) && (k >= 0) && (k < PuzzleUI.GRID_SIZE)) {
									if (pPuzzleBoard.GetGemType (j, k) == GemColor.Skull) {
										runningTotal += 4;
									}
									if (pPuzzleBoard.GetGemType (j, k) == GemColor.Blue) {
										runningTotal += 1;
									}
									if (pPuzzleBoard.GetGemType (j, k) == GemColor.Purple) {
										runningTotal += 1;
									}
								}
							}
						}
						if (
							(runningTotal > idealCount)
							|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
						) {
							idealCount = runningTotal;

							target.nGridX = i;
							target.nGridY = i2;
						}
					}
				}
			}
		    break;
		case 7040:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Picks a random skull cell, or (4, 4) when there is none.
			target = FindGridWithColor (pPuzzleBoard, GemColor.Skull);
			break;
		case 7041:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			// Scores each 3x3 area clipped to the grid, with skulls worth 4 and red or brown worth
			// 1 each.
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					runningTotal = 0;
					for (int j = (i - 1); j <= (i + 1); j++) {
						for (int k = (i2 - 1); k <= (i2 + 1); k++) {
							if ((j >= 0) && (j < PuzzleUI.GRID_SIZE) && (k >= 0) && (k < PuzzleUI.GRID_SIZE)) {
								if (pPuzzleBoard.GetGemType (j, k) == GemColor.Skull) {
									runningTotal += 4;
								}
								if (pPuzzleBoard.GetGemType (j, k) == GemColor.Red) {
									runningTotal++;
								}
								if (pPuzzleBoard.GetGemType (j, k) == GemColor.Brown) {
									runningTotal++;
								}
							}
						}
					}
					if (
						(runningTotal > idealCount)
						|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
					) {
						idealCount = runningTotal;

						target.nGridX = i;
						target.nGridY = i2;
					}
				}
			}
			break;
		case 7042:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				idealColorCount = 0;
				colorTotal = 0;
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Skull) {
						colorTotal++;
					}
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Red) {
						idealColorCount++;
					}
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Blue) {
						idealColorCount++;
					}
				}
				// Scores a line at a fixed nGridX as 4 per skull plus 1 per red or blue gem. For
				// example, 3 skulls, 2 red and 1 blue give 15.
				runningTotal = 4 * colorTotal + idealColorCount;
				if (
					(runningTotal > idealCount)
					|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
				) {
					idealCount = runningTotal;

					target.nGridX = i;
				}
			}
			break;
		case 7046:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
				idealColorCount = 0;
				colorTotal = 0;
				for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Skull) {
						colorTotal++;
					}
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Green) {
						idealColorCount++;
					}
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Purple) {
						idealColorCount++;
					}
				}
				// Subtracts from 100, so the line with the fewest skulls, green and purple wins.
				// For example, 2 skulls and 3 green give 100 - 8 - 3 = 89.
				runningTotal = 100 - 4 * colorTotal - idealColorCount;
				if (
					(runningTotal > idealCount)
					|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
				) {
					idealCount = runningTotal;

					target.nGridY = i2;
				}
			}
			break;
		case 7056:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
				runningTotal = 0;
				for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Skull) {
						// Scores each line at a fixed nGridY, with skulls worth 5 and green worth
						// 3.
						runningTotal += 5;
					}
					if (pPuzzleBoard.GetGemType (i, i2) == GemColor.Green) {
						runningTotal += 3;
					}
				}
				if (
					(runningTotal > idealCount)
					|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
				) {
					idealCount = runningTotal;

					target.nGridY = i2;
				}
			}
			break;

		case 7062:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Finds the least-needed color other than Blue, then a random cell of it.
			color = GetColorIDontNeed (pPuzzleBoard, pPlayer, pOtherPlayer, GemColor.Blue);
			target = FindGridWithColor (pPuzzleBoard, color);
			break;
		case 7154:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Finds the least-needed color with none excluded.
			color = GetColorIDontNeed (pPuzzleBoard, pPlayer, pOtherPlayer);
			target = FindGridWithColor (pPuzzleBoard, color);
			break;
		case 7159:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
				    runningTotal = 0;
					// Scores a cross through (i, i2): the full line at nGridY i2, plus the line at
					// nGridX i. The j != i2 test keeps the shared center cell from counting twice.
					// Skulls and yellow are worth 1 each.
					for (int j = 0; j < PuzzleUI.GRID_SIZE; j++) {
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Skull) {
							runningTotal += 1;
						}
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Yellow) {
							runningTotal += 1;
						}
					}
					for (int j = 0; j < PuzzleUI.GRID_SIZE; j++) {
						if (j != i2 && pPuzzleBoard.GetGemType (i, j) == GemColor.Skull) {
							runningTotal += 1;
						}
						if (j != i2 && pPuzzleBoard.GetGemType (i, j) == GemColor.Yellow) {
							runningTotal += 1;
						}
					}
					if (
						(runningTotal > idealCount)
						|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
					) {
						idealCount = runningTotal;

						target.nGridX = i;
						target.nGridY = i2;
					}
				}
			}
			break;
		case 7144:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Prefers the color found by the skull-transform helper, and falls back to the
			// least-needed color when that result orders before Blue.
			color = GetColorToTransformToSkulls(pPuzzleBoard);
			if (color < GemColor.Blue) {
			    color = GetColorIDontNeed (pPuzzleBoard, pPlayer, pOtherPlayer);
			}
			target = FindGridWithColor (pPuzzleBoard, color);
			break;
		case 7163:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Finds a random cell of the color the AI needs most.
			color = GetColorINeed (pPuzzleBoard, pPlayer, pOtherPlayer);
			target = FindGridWithColor (pPuzzleBoard, color);
			break;
		case 7079:
			// Unlike the other cases this one sets no (4, 4) default itself, but FindGridWithColor
			// returns (4, 4) when no skull exists.
			target = FindGridWithColor (pPuzzleBoard, GemColor.Skull);
			break;
		case 7094:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					runningTotal = 0;
					// Scores each 3x3 area clipped to the grid, with skulls worth 4 and green or
					// purple worth 1.
					for (int j = (i - 1); j <= (i + 1); j++) {
						for (int k = (i2 - 1); k <= (i2 + 1); k++) {
							if ((j >= 0) && (j < PuzzleUI.GRID_SIZE) && (k >= 0) && (k < PuzzleUI.GRID_SIZE)) {
								if (pPuzzleBoard.GetGemType (j, k) == GemColor.Skull) {
									runningTotal += 4;
								}
					            if (pPuzzleBoard.GetGemType (j, k) == GemColor.Green) {
									runningTotal += 1;
								}
					            if (pPuzzleBoard.GetGemType (j, k) == GemColor.Purple) {
									runningTotal += 1;
								}
							}
						}
					}
					if (
						(runningTotal > idealCount)
						|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
					) {
						idealCount = runningTotal;

						target.nGridX = i;
						target.nGridY = i2;
					}
				}
			}
			break;
		case 7108:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			idealCount = 0;
			for (i = 0; i < PuzzleUI.GRID_SIZE; i++) {
				for (i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
					runningTotal = 0;
					// Uses the same cross scoring as 7159, with its center counted once, weighting
					// skulls at 4 and green or purple at 1.
					for (int j = 0; j < PuzzleUI.GRID_SIZE; j++) {
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Skull) {
							runningTotal += 4;
						}
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Green) {
							runningTotal += 1;
						}
						if (pPuzzleBoard.GetGemType (j, i2) == GemColor.Purple) {
							runningTotal += 1;
						}
					}
					for (int j = 0; j < PuzzleUI.GRID_SIZE; j++) {
						if (j != i2 && pPuzzleBoard.GetGemType (i, j) == GemColor.Skull) {
							runningTotal += 4;
						}
						if (j != i2 && pPuzzleBoard.GetGemType (i, j) == GemColor.Green) {
							runningTotal += 1;
						}
						if (j != i2 && pPuzzleBoard.GetGemType (i, j) == GemColor.Purple) {
							runningTotal += 1;
						}
					}
					if (
						(runningTotal > idealCount)
						|| ((runningTotal == idealCount) && (UnityEngine.Random.value < 0.5))
					) {
						idealCount = runningTotal;

						target.nGridX = i;
						target.nGridY = i2;
					}
				}
			}
			break;
		case 7118:
			target = new PuzzleSpell.TargetData () {
				nGridX = 4,
				nGridY = 4,
				fRandom = 0
			};
			// Finds the most-needed color other than Blue, then a random cell of it.
			color = GetColorINeed (pPuzzleBoard, pPlayer, pOtherPlayer, GemColor.Blue);
			target = FindGridWithColor (pPuzzleBoard, color);
			break;
		default:
			// Picks a random entry from pValidGrids, so the list must not be empty when the spell
			// has no case above.
			int pass = Mathf.FloorToInt(UnityEngine.Random.value * pValidGrids.Count);
			target = pValidGrids[pass];
			break;
		}

		return target;
	}

	/// <summary>
	/// Returns the caster's own live troop with the best buff score. It falls back to slot 0 when
	/// no troop is alive.
	/// </summary>
	public static PuzzleSpell.TargetData GetAllyToBuff(PuzzlePlayer pPlayer) {
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = pPlayer.PlayerIndex
		};
		int idealTroop = 0;
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
			    // Scores 2 per health, 3 per attack and 1 per armor, plus 3 times (3 - slot),
			    // which favours front slots: slot 0 gets +9 and slot 3 gets +0. A slot-1 troop
			    // with health 5, attack 3 and armor 1 scores 10 + 9 + 1 + 6 = 26.
			    currentPriority = (my.GetHealth() * 2) + (my.GetAttack() * 3) + my.GetArmor() + ((3 - i) * 3);
				if (
				        (currentPriority > highestPriority)
						|| ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
					) {
						highestPriority = currentPriority;
						idealTroop = i;
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }
	
	/// <summary>
	/// Returns the live ally that most needs healing. nAmount is not read by the scoring.
	/// </summary>
	public static PuzzleSpell.TargetData GetAllyToHeal(int nAmount, PuzzlePlayer pPlayer) {
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = pPlayer.PlayerIndex
		};
		bool bFirstTroop = true;
		int idealTroop = 0;
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
				currentPriority = 1;
			    if (my.GetHealth() < my.GetMaxHealth()) {
			        // An unhurt troop stays at 1. A hurt troop adds 5 per missing health point
			        // plus its attack, and the first hurt troop in slot order gets +3 more. One
			        // missing 2 health with attack 3 that comes first scores 1 + 10 + 3 + 3 = 17.
			        currentPriority = currentPriority + ((my.GetMaxHealth() - my.GetHealth()) * 5) + my.GetAttack();
			    	if (bFirstTroop) {
						currentPriority += 3;
						bFirstTroop = false;
					}
			    }
				if (
				        (currentPriority > highestPriority)
						|| ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
					) {
						highestPriority = currentPriority;
						idealTroop = i;
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }
    
	/// <summary>
	/// Picks a live ally other than the slot in notMe. It falls back to slot 0 when no other troop
	/// is alive.
	/// </summary>
	public static PuzzleSpell.TargetData GetAllyToSacrifice(PuzzlePlayer pPlayer, int notMe) {
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = pPlayer.PlayerIndex
		};
		int idealTroop = 0;
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
		    if (i == notMe) {
		        continue;
			}
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
				// Lower health raises the score through (20 - health) times 2; attack counts 3 and
				// armor counts 2. A troop with health 4, attack 2 and armor 1 scores 32 + 6 + 2 =
				// 40.
				currentPriority = ((20 - my.GetHealth()) * 2) + (my.GetAttack() * 3) + (my.GetArmor() * 2);
				if (
				        (currentPriority > highestPriority)
						|| ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
					) {
						highestPriority = currentPriority;
						idealTroop = i;
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }

   	/// <summary>
   	/// Works like the damage picker on health plus armor, adding a strong bonus for troops not yet
   	/// poisoned. When bMustNotBePoisoned is true, poisoned troops are skipped entirely. It falls
   	/// back to slot 0 when nothing is eligible.
   	/// </summary>
   	public static PuzzleSpell.TargetData GetTroopTargetForPoison(int nDamage, PuzzlePlayer pPlayer, bool bMustNotBePoisoned, bool ignoreStealth){
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = 0
		};
		int idealTroop = 0;
		int highestPriority = int.MinValue;
		int currentPriority = 0;

		target.nPlayerIndex = pPlayer.PlayerIndex;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
				if ((!bMustNotBePoisoned) || (!my.HasPoison ())) {
				    if (!my.IsTraitStealth() || ignoreStealth) {
					    int totalHealth = my.GetHealth() + my.GetArmor();

					    if (totalHealth <= nDamage) {
					        // A killable troop scores 10 plus the overkill margin. With nDamage 3
					        // and a total of 2, the score is 11.
					        currentPriority = 10 - (totalHealth - nDamage);
					    } else if (totalHealth <= nDamage + 2) {
					       currentPriority = 4 - (totalHealth - nDamage);
					    } else {
					       currentPriority = 1;
					    }
						if (!my.HasPoison()) {
					       // An unpoisoned troop gets +8, which outranks every non-killable tier.
					       // A total 2 above nDamage scores 2 + 8 = 10, beating a poisoned troop
					       // that is barely killed at 10.
					       currentPriority += 8;
					    }
					    if (
					            (currentPriority > highestPriority)
							    || ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
						    ) {
							    highestPriority = currentPriority;
							    idealTroop = i;
					    }
					}
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }

	/// <summary>
	/// Finds the enemy slot that a hit of nDamage best uses. Killable troops rank highest, and
	/// among them the lowest total ranks first. With bTrueDamage only health counts.
	/// nBonusIfDamaged raises the planned damage against wounded troops. nPlayerIndex is set to
	/// pPlayer's index.
	/// </summary>
	public static PuzzleSpell.TargetData GetTroopTargetForDamage(int nDamage, PuzzlePlayer pPlayer, bool ignoreStealth, bool bTrueDamage = false, int nBonusIfDamaged = 0) {
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = 0
		};
		// Starts at -1 rather than 0, so with no live or visible troop the returned slot is -1.
		int idealTroop = -1;
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		int totalDamage = 0;
		int plannedDamage = 0;
		
		target.nPlayerIndex = pPlayer.PlayerIndex;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
			    if (!my.IsTraitStealth() || ignoreStealth) {
			        totalDamage = my.GetHealth() + my.GetArmor();
			    	if (bTrueDamage) {
						totalDamage -= my.GetArmor();
					}
			        plannedDamage = nDamage;
			        if ((nBonusIfDamaged > 0) && (my.GetHealth() < my.GetMaxHealth())) {
			            plannedDamage = plannedDamage + nBonusIfDamaged;
			        }

			        // Worked cases with planned damage 5: a total of 3 scores 12, a total of 5
			        // scores 10, 6 scores 3, 7 scores 2, and 9 or more scores 1.
			        if (totalDamage <= plannedDamage) {
			            currentPriority = 10 - (totalDamage - plannedDamage);
			        } else if (totalDamage <= plannedDamage + 2) {
			           currentPriority = 4 - (totalDamage - plannedDamage);
			        } else {
			           currentPriority = 1;
			        }
				    if (
				            (currentPriority > highestPriority)
						    || ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
					    ) {
						    highestPriority = currentPriority;
						    idealTroop = i;
				    }
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }

	/// <summary>
	/// Ranks visible live enemies by attack, with a bonus for the first eligible slot and a penalty
	/// for troops nearly dead.
	/// </summary>
	public static PuzzleSpell.TargetData GetBiggestAttackThreat(PuzzlePlayer pPlayer, bool ignoreStealth) {
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = 0
		};
		int idealTroop = 0;
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		bool bFirstTroop = true;
		
		target.nPlayerIndex = pPlayer.PlayerIndex;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
			    if (!my.IsTraitStealth() || ignoreStealth) {
			        // Each troop starts at 3. The first eligible troop in slot order gets +3, a
			        // troop whose health plus armor is at most 2 loses 2, and attack adds 2 per
			        // point. A first troop with attack 4 and health 6 scores 3 + 3 + 8 = 14.
			        currentPriority = 3;
				    if (bFirstTroop) {
				        bFirstTroop = false;
				        currentPriority += 3;
				    }
				    if (my.GetHealth() + my.GetArmor() <= 2) {
				        currentPriority -= 2;
				    }
				    currentPriority += (my.GetAttack() * 2);
				    if (
				            (currentPriority > highestPriority)
						    || ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
					    ) {
						    highestPriority = currentPriority;
						    idealTroop = i;
				    }
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }

	/// <summary>
	/// Ranks visible live enemies by armor, at 5 per point. The first eligible slot gets the same
	/// +3 bonus as in the attack-threat picker.
	/// </summary>
	public static PuzzleSpell.TargetData GetBiggestArmored(PuzzlePlayer pPlayer, bool ignoreStealth) {
	    PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nTroopIndex = 0,
			nPlayerIndex = 0
		};
		int idealTroop = 0;
		int highestPriority = int.MinValue;
		int currentPriority = 0;
		bool bFirstTroop = true;
		
		target.nPlayerIndex = pPlayer.PlayerIndex;
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			PuzzleTroop my = pPlayer.GetTroop (i);
			if (my.GetHealth () > 0) {
			    if (!my.IsTraitStealth() || ignoreStealth) {
			        currentPriority = 3;
				    if (bFirstTroop) {
				        bFirstTroop = false;
				        currentPriority += 3;
				    }
				    currentPriority += (my.GetArmor() * 5);
				    if (
				            (currentPriority > highestPriority)
						    || ((currentPriority == highestPriority) && (UnityEngine.Random.value < 0.5))
					    ) {
						    highestPriority = currentPriority;
						    idealTroop = i;
				    }
				}
			}
		}
		target.nTroopIndex = idealTroop;
		
		return target;
    }

	/// <summary>
	/// Returns a random cell holding nColor, biased toward cells found later in the scan. It
	/// returns (4, 4) when the color is absent.
	/// </summary>
	public static PuzzleSpell.TargetData FindGridWithColor(PuzzleUI pPuzzleBoard, GemColor nColor) {
		PuzzleSpell.TargetData target = new PuzzleSpell.TargetData () {
			nGridX = 4,
			nGridY = 4,
			fRandom = 0
		};

		// The first match returns with a 0.1 chance, and each further match raises the chance by
		// 0.1. If the scan ends first, the last match found is returned.
		float fIncrement = 0.1f;

		for (int i = 0; i < PuzzleUI.GRID_SIZE; i++) {
			for (int i2 = 0; i2 < PuzzleUI.GRID_SIZE; i2++) {
				if (pPuzzleBoard.GetGemType (i, i2) == nColor) {
					target.nGridX = i;
					target.nGridY = i2;

					if (UnityEngine.Random.value < fIncrement) {
						return target;
					} else {
						fIncrement += 0.1f;
					}
				}
			}
		}
		return target;
	}

	/// <summary>
	/// Picks the color whose gems the AI side gains least from removing. The colors run from Blue
	/// up to, but not including, Skull, and the arrays are indexed by each color's integer value.
	/// </summary>
	public static GemColor GetColorIDontNeed(PuzzleUI pPuzzleBoard, PuzzlePlayer pPlayer, PuzzlePlayer pOtherPlayer, GemColor excludeColor = GemColor.None) {
		int[] colorValue = new int[6];
		int[] colorCount = new int[6];
		int idealColor = 0;
		int idealValue = 0;
		GemColor retval = GemColor.None;
		PuzzleTroop my;

		for (GemColor i = GemColor.Blue; i < GemColor.Skull; i++) {
			// Every color starts at 100, and excludeColor starts at 0 so its product cannot rise
			// above 0.
			colorValue [(int)i] = 100;
			if (i == excludeColor) {
			    colorValue [(int)i] = 0;
			}
			colorCount [(int)i] = pPuzzleBoard.CountGemsOfType (i);
		}
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			my = pPlayer.GetTroop (i);
			for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {
				if (my.GetHealth () > 0 && my.NeedsManaOfType (j)) {
					// Each live own troop needing a color lowers it by 25, and each live enemy
					// troop needing it raises it by 10. For example, yellow needed by 2 own troops
					// and 1 enemy gives 100 - 50 + 10 = 60.
					colorValue [(int)j] -= 25;
				}
			}
		}
		for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			my = pOtherPlayer.GetTroop (i);
			for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {
				if (my.GetHealth () > 0 && my.NeedsManaOfType (j)) {
					colorValue [(int)j] += 10;
				}
			}
		}
		for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {

			// Multiplies value by board count, so with 7 yellow gems the example scores 420. A
			// color absent from the board scores 0.
			idealColor = colorValue [(int)j] * colorCount [(int)j];

			// The best value starts at 0, so a zero product can still win on the coin flip. None
			// is returned only when no color is picked.
			if (idealColor > idealValue || ((idealColor == idealValue) && (UnityEngine.Random.value < 0.5))) {
				idealValue = idealColor;

				retval = j;
			}
		}


		return retval;
	}

	/// <summary>
	/// Mirrors GetColorIDontNeed: own needs add 25 and enemy needs subtract 10. It defaults to Blue
	/// rather than None.
	/// </summary>
	public static GemColor GetColorINeed(PuzzleUI pPuzzleBoard, PuzzlePlayer pPlayer, PuzzlePlayer pOtherPlayer, GemColor excludeColor = GemColor.None) {
		int[] colorValue = new int[6];
		int[] colorCount = new int[6];
		int idealColor = 0;
		int idealValue = 0;
		GemColor retval = GemColor.Blue;
		PuzzleTroop my;

		for (GemColor i = GemColor.Blue; i < GemColor.Skull; i++) {
			colorValue [(int)i] = 100;
			colorCount [(int)i] = pPuzzleBoard.CountGemsOfType (i);
		}
		for (int i = 0; i < pPlayer.Troops.Count; i++) {
			my = pPlayer.GetTroop (i);
			for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {
				if (my.GetHealth () > 0 && my.NeedsManaOfType (j)) {
					colorValue [(int)j] += 25;
				}
			}
		}
		for (int i = 0; i < pOtherPlayer.Troops.Count; i++) {
			my = pOtherPlayer.GetTroop (i);
			for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {
				if (my.GetHealth () > 0 && my.NeedsManaOfType (j)) {
					colorValue [(int)j] -= 10;
				}
			}
		}
		if (excludeColor != GemColor.None) {
			// Applied after the need adjustments, so an excluded color is zeroed however much it
			// is needed.
			colorValue [(int)excludeColor] = 0;
		}
		for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {
			// Colors with no gems on the board are zeroed. Their product is 0 either way, so they
			// can win only on a tie with a best of 0.
			if (pPuzzleBoard.CountGemsOfType (j) <= 0) {
				colorValue [(int)j] = 0;
			}
		}
		for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {

			idealColor = colorValue [(int)j] * colorCount [(int)j];

			if (idealColor > idealValue || ((idealColor == idealValue) && (UnityEngine.Random.value < 0.5))) {
				idealValue = idealColor;

				retval = j;
			}
		}


		return retval;
	}

	/// <summary>
	/// Finds the color that most often sits in a run with a skull, or None when there is none.
	/// </summary>
	public static GemColor GetColorToTransformToSkulls(PuzzleUI pPuzzleBoard){
		int[] colorValue = new int[9];
		int idealValue = 0;
		GemColor retval = GemColor.None;
		bool adjacent = false;

		for (GemColor i = GemColor.Blue; i < GemColor.Skull; i++) {
			colorValue [(int)i] = 100;
		}

		for (int i = 0; i < 6; i++) {
			for (int j = 0; j < 6; j++) {
				var a = pPuzzleBoard.GetGemType (j, i);
				var b = pPuzzleBoard.GetGemType (j + 1, i);
				var c = pPuzzleBoard.GetGemType (j + 2, i);
				if (a == GemColor.Skull || b == GemColor.Skull || c == GemColor.Skull) {
					if (a == b || b == c || a == c) {
						// Credits the first non-skull cell in the window. For example, (Red, Red,
						// Skull) adds 1 to Red, and (Skull, Skull, Blue) adds 1 to Blue.
						if (a != GemColor.Skull) {
							colorValue [(int)a]++;
						} else if (b != GemColor.Skull) {
							colorValue [(int)b]++;
						} else if (c != GemColor.Skull) {
							colorValue [(int)c]++;
						}
						adjacent = true;
					}
				}
			}
		}
		// Returns None when no window qualified. Callers test the result against GemColor.Blue to
		// detect this.
		if (!adjacent) {
		    return retval;
		}
		// Every color starts at 100, so an uncredited color can still win ties. A credited color,
		// such as Red at 101, ranks above every uncredited one.
		for (GemColor j = GemColor.Blue; j < GemColor.Skull; j++) {
			int val = colorValue [(int)j];
			if ((val > idealValue) || ((val == idealValue) && (UnityEngine.Random.value < 0.5))) {
				idealValue = val;
				retval = j;
			}
		}

		return retval;
	}
}

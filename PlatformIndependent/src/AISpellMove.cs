/*
 * Spell-casting AI move recording the casting troop, the spell and an optional troop or board-area
 * target, with both troops' indices cached at construction. GetSpellTarget lazily builds a
 * PuzzleSpell.TargetData from whichever targets are set, caches it and sets TargetType as a side
 * effect. ToString reports the caster and any targets.
 */
using System;
using UnityEngine;
public class AISpellMove : AIBaseMove
{
	public enum SpellTargetType
	{
		TroopTarget,
		BoardTarget,
		Count
	}

	public PuzzleTroop CastingTroop;
	public PuzzleTroop TargetTroop;
	public Spell TargetSpell;
	public int CastTroopIndex;
	public int TargetTroopIndex;
	public PuzzleAI.BoardSpellArea BoardTarget;
	public SpellTargetType TargetType;

	private PuzzleSpell.TargetData SpellTarget = null;

	public AISpellMove(int weighting, PuzzleTroop castingTroop, Spell spell, 
		PuzzleAI.BoardSpellArea boardTarget = null, PuzzleTroop targetTroop = null) : base(weighting)
	{
		Type = MoveType.CastSpell;
		CastingTroop = castingTroop;
		TargetSpell = spell;
		TargetTroop = targetTroop;
		BoardTarget = boardTarget;
		if (CastingTroop != null)
			CastTroopIndex = CastingTroop.GetTroopIndex();
		if (TargetTroop != null)
			TargetTroopIndex = TargetTroop.GetTroopIndex();
	}

	public PuzzleSpell.TargetData GetSpellTarget()
	{
		if (SpellTarget == null)
		{
			bool hasTarget = false;
			SpellTarget = new PuzzleSpell.TargetData();
			if (TargetTroop != null)
			{
				SpellTarget.nTroopIndex = TargetTroopIndex;
				SpellTarget.nPlayerIndex = (TargetTroop != null) ? TargetTroop.GetPlayer().GetIndex() : 1;
				TargetType = SpellTargetType.TroopTarget;
				hasTarget = true;
			}

			// When both a troop and a board area are given, both sets of fields are filled and
			// this branch runs last, so TargetType ends as BoardTarget.
			if(BoardTarget != null)
			{
				Point gridCoord = BoardTarget.CenterPosition;
				SpellTarget.nGridX = gridCoord.X;
				SpellTarget.nGridY = gridCoord.Y;
				TargetType = SpellTargetType.BoardTarget;
				hasTarget = true;
			}

			// With no target the cache is cleared again, so every later call rebuilds it and
			// returns null, leaving TargetType unchanged.
			if (!hasTarget)
            {
				SpellTarget = null; // We didn't use it so don't set it.
            }
		}
		return SpellTarget;
	}
	
	public override string ToString()
    {
		string temp = base.ToString();
		temp += ", Position Index: " + CastingTroop.GetTroopIndex();
		temp += ", Casting Troop: p" + CastingTroop.GetPlayer().GetIndex() + " t" + CastingTroop.GetTroopIndex() + " (" + CastingTroop.GetReferenceName() + ")";
		if (BoardTarget != null)
        {
			temp += ", Board Target: (" + BoardTarget.CenterPosition.X + ", " + BoardTarget.CenterPosition.Y + ")";
		}
		if (TargetTroop != null)
        {
			temp += ", Target Troop: p" + TargetTroop.GetPlayer().GetIndex() + " t" + TargetTroop.GetTroopIndex() + " (" + TargetTroop.GetReferenceName() + ")";
        }
		return temp;
	}
}

/*
 * Puts the charm particle effect on a troop's card and plays the charm sound. A null troop skips
 * both.
 */
using UnityEngine;

public class CharmEffect 
{
    public void Init(PuzzleUI puzzleUI, PuzzleTroop troop)
    {
        if (troop == null)
            return;

        if (puzzleUI.EffectCharm && troop.GetTroopCard())
            ParticleEffect.Create(puzzleUI.EffectCharm, troop.GetTroopCard().transform, 150);

        // The sound plays even when no particle was created.
        SoundManager.Inst.PlayByPath("Sounds/FX/CharmEffect");
    }
}

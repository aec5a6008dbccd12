/*
 * Spawns the troop-select animation at the troop's effects position, under the puzzle UI. A null
 * troop spawns nothing.
 */
using UnityEngine;

public class TroopSelect
{
    public void Init(PuzzleUI puzzleUI, PuzzleTroop troop)
    {
        if (troop == null)
            return;

        SCMLEffect effect = puzzleUI.CreateEffect(troop.EffectsPosition, puzzleUI.transform);
        effect.Init("TroopSelect", "PuzzleEffects1", 1f, 1f, 95);
    }
}

/*
 * Spawns the primary gem-select animation at a gem's on-screen position, parented to the puzzle
 * UI. A null gem is ignored.
 */
using UnityEngine;

public class GemSelectPrimary
{
    public void Init(PuzzleUI puzzleUI, PuzzleGem puzzleGem)
    {
        if (puzzleGem == null)
            return;

        SCMLEffect effect = puzzleUI.CreateEffect(puzzleUI.GetObjectPosition(puzzleGem.gameObject), puzzleUI.transform);
        effect.Init("GemSelectPrimary", "PuzzleEffects1", 1f, 1f, 95);
    }
}

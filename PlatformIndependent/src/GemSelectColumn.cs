/*
 * Spawns an animation at a gem's on-screen position, parented to the puzzle UI. A null gem spawns
 * nothing.
 */
using UnityEngine;

public class GemSelectColumn
{
    public void Init(PuzzleUI puzzleUI, PuzzleGem puzzleGem)
    {
        if (puzzleGem == null)
            return;

        SCMLEffect effect = puzzleUI.CreateEffect(puzzleUI.GetObjectPosition(puzzleGem.gameObject), puzzleUI.transform);
        // These are the same arguments that GemSelectPrimary passes.
        effect.Init("GemSelectPrimary", "PuzzleEffects1", 1f, 1f, 95);
    }
}

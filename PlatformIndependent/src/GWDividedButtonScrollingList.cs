/*
 * Holds the list at zero scroll while the leftmost visible index is below half the onscreen count,
 * for example indices 0 and 1 when five are shown.
 */
using UnityEngine;

public class GWDividedButtonScrollingList : GWButtonScrollingList
{
    protected override float CalculateScrollPercentage(ref int leftmostIndex, out bool sameRow)
    {
        float scrollPercentage = base.CalculateScrollPercentage(ref leftmostIndex, out sameRow);

        if (leftmostIndex < (OnscreenElementCount / 2))
        {
            scrollPercentage = 0f;
        }

        return scrollPercentage;
    }
}

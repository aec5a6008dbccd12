/*
 * Shifts an object inward from its starting local position by the game state's safe-area
 * fractions, scaled to a 1920x1080 design, and reapplies this every frame from Update.
 */
using UnityEngine;

public class GWSafeAdjust : MonoBehaviour
{
    public bool AdjustTop;
    public bool AdjustLeft;
    public bool AdjustBottom;
    public bool AdjustRight;
    Vector3 initialPosition;

    // Use this for initialization
    void Awake()
    {
        // Captured once, so each adjustment is an offset from the start and repeated calls never
        // compound.
        initialPosition = transform.localPosition;
    }

    public void DoAdjust()
    {
        float safeLR = GWGameState.Inst.SafeAdjustLR;
        float safeTB = GWGameState.Inst.SafeAdjustTB;
        float designedWidth = 1920f;
        float designedHeight = 1080f;

        // Left wins over Right and Bottom wins over Top when both are set; e.g. safeLR 0.05 moves
        // a left-adjusted object +96 in x and a right-adjusted one -96.
        transform.localPosition = initialPosition + new Vector3(AdjustLeft ? designedWidth * safeLR : AdjustRight ? -designedWidth * safeLR : 0,
                                                                AdjustBottom ? designedHeight * safeTB : AdjustTop ? -designedHeight * safeTB : 0,
                                                                0);
    }

    void Update()
    {
        DoAdjust();
    }
}

using UnityEngine;

[System.Serializable]
public class TroopLayoutData {
    public int TroopsInRow;
    public int TroopSpacing;

    public float XOffset;
    public float YOffset;

    public float CardScale;

    /// <summary>
    /// Negates the row step, so a downward (negative) YOffset gives a positive scroll amount.
    /// </summary>
    public float ScrollAmount {
        get {
            return -YOffset;
        }
    }

    /// <summary>
    /// Places cards row by row, for example index 5 with TroopsInRow 3 goes to column 2, row 1;
    /// TroopsInRow must be nonzero.
    /// </summary>
    public Vector3 GetCardPosition(int index) {
        return new Vector3(XOffset * (index % TroopsInRow), YOffset * (index / TroopsInRow));
    }
}

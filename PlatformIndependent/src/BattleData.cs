    /// <summary>
    /// Plain data holder with one public integer field named Cost.
    /// </summary>
    public class BattleData
    {
        public int Cost;
    }

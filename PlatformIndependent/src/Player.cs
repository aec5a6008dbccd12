/// <summary>
/// Troop slots of one side in a battle.
/// </summary>
public enum Player
{
    /// <summary>
    /// Number of troop slots per side.
    /// </summary>
    Total = 4
}

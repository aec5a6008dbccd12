/// <summary>
/// Told when an info menu adds a troop to, or removes it from, the team being edited.
/// </summary>
public interface TroopUsageHandler
{
    void OnTroopUsageChanged(int troopId, bool recruited);
}

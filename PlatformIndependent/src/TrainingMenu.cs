using System.Collections.Generic;

/// <summary>
/// The troops picked for training (levelling up) during the troop menu's crafting tutorial. A picked
/// troop counts as trained once its level is above the level it had when it was picked.
/// </summary>
public static class TrainingMenu
{
    private static readonly Dictionary<int, int> LevelWhenSelected = new Dictionary<int, int>();

    public static void SelectTroopForTraining(TroopShim troop, bool select)
    {
        if (troop == null)
        {
            return;
        }

        if (select)
        {
            LevelWhenSelected[troop.Id] = GetLevel(troop.Id);
        }
        else
        {
            LevelWhenSelected.Remove(troop.Id);
        }
    }

    /// <summary>
    /// True while any picked troop is not trained yet.
    /// </summary>
    public static bool IsSelectedTroopsForAllTroopsAreNotTrained()
    {
        foreach (KeyValuePair<int, int> selected in LevelWhenSelected)
        {
            if (GetLevel(selected.Key) <= selected.Value)
            {
                return true;
            }
        }
        return false;
    }

    private static int GetLevel(int troopId)
    {
        GWTroopDataProgress progress = GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.GetTroopProgress(troopId) : null;
        return progress != null ? progress.GetLevel() : 0;
    }
}

/*
 * Adds the loot board's gem weightings to the fields inherited from StatsData.
 */
using UnityEngine;

public class LootStatsData : StatsData
{
    public GemWeightDataSet LootBoardGemWeightings;

    public LootStatsData()
    {
    }
}

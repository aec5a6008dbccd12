using System;

/// <summary>
/// Carries one battle's results and per-side troop and gem-weight details as public fields,
/// inheriting StatsData's JSON masking and CRC helpers.
/// </summary>
public class BattleStatsData : StatsData
{
    public string Type;

    public int Result;
    public long BattleLength;

    public int[] CombatDamage;
    public int[] SpellDamage;
    public int[] TurnsTaken;
    public int[] ManaEarned;
    public int[] SpellsCast;

    public TroopDataStats[] MyTroops;
    public TroopDataStats[] EnemyTroops;
    public GemWeightDataSet GemWeightings;

    public int Total5Matches;
    
    public string PVPMVPTroop;
}

/*
 * Holds one troop's battle statistics, copied once from a dictionary keyed by
 * PuzzleTroop.TroopStatType into flat public int fields. The constructor is the only logic: it
 * indexes the dictionary for every listed stat, so each of those keys must be present or the
 * indexer throws KeyNotFoundException, and a null dictionary throws as well. The fields fall into
 * running counters gathered during battle and three snapshots of armor, health, max health, magic
 * and attack taken at spawn, at battle start and at end of round.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Class of Troop that keep track of overall information on how to easily load on-battle.
/// </summary>
public class TroopDataStats
{

    /// <summary>
    /// Troop unique data stat identification.  0 is beginning player starter stat.
    /// </summary>
    public int ID;

    /// <summary>
    /// Specific reference name of the troop.
    /// </summary>
    public String IDName;

    #region Memory based

    // Memory Based
    public int StatDamageTaken;
    public int StatSpellDamageDealt;
    public int StatSkullDamageDealt;
    public int StatGemsCreated;
    public int StatGemsTransformed;
    public int StatGemsExploded;
    public int StatGemsDestroyed;
    public int StatAlliesSummoned;
    public int StatEnemiesTransformed;
    public int StatEnemiesKilled;
    public int StatEnemiesDevoured;
    public int StatEnemiesDealtLethalDamage;
    public int StatSpellCharmCast;
    public int StatSpellsCast;
    public int StatAlliesStatArmorAdded;
    public int StatAlliesStatMagicAdded;
    public int StatAlliesStatLifeAdded;
    public int StatAlliesStatAttackAdded;
    public int StatSurvivalsStatEffectDeathmark;

    #endregion

    #region Round Information

    /// <summary>
    /// Snapshot of the troop's stats when the round ended.
    /// </summary>
    public int StatEndOfRoundArmor;
    public int StatEndOfRoundHealth;
    public int StatEndOfRoundMaxHealth;
    public int StatEndOfRoundMagic;
    public int StatEndOfRoundAttack;

    /// <summary>
    /// Snapshot of the troop's stats when it was spawned.
    /// </summary>
    public int StatSpawnArmor;
    public int StatSpawnHealth;
    public int StatSpawnMaxHealth;
    public int StatSpawnMagic;
    public int StatSpawnAttack;

    /// <summary>
    /// Snapshot of the troop's stats when the battle started.
    /// </summary>
    public int StatStartBattleArmor;
    public int StatStartBattleHealth;
    public int StatStartBattleMaxHealth;
    public int StatStartBattleMagic;
    public int StatStartBattleAttack;

    #endregion

    /// <summary>
    /// Create a troop stat record of specific stat profile.
    /// </summary>
    /// <param name="id">Unique troop stat identification.</param>
    /// <param name="referenceName">Specific reference name of the troop.</param>
    /// <param name="statsRecorded"> A dictionary that contains all of the recorded statistics.</param>
    public TroopDataStats(int id, string referenceName, Dictionary<PuzzleTroop.TroopStatType, int> statsRecorded)
    {
        // ID and IDName are stored as given with no validation, so duplicates or a null name pass
        // through.
        ID = id;
        IDName = referenceName;

        // Values are copied into int fields, so later changes to the dictionary do not affect this
        // record; any extra keys in the dictionary are ignored.
        StatDamageTaken = statsRecorded[PuzzleTroop.TroopStatType.DamageTaken];
        StatSpellDamageDealt = statsRecorded[PuzzleTroop.TroopStatType.SpellDamageDealt];
        StatSkullDamageDealt = statsRecorded[PuzzleTroop.TroopStatType.SkullDamageDealt];
        StatGemsCreated = statsRecorded[PuzzleTroop.TroopStatType.GemsCreated];
        StatGemsTransformed = statsRecorded[PuzzleTroop.TroopStatType.GemsTransformed];
        StatGemsExploded = statsRecorded[PuzzleTroop.TroopStatType.GemsExploded];
        StatGemsDestroyed = statsRecorded[PuzzleTroop.TroopStatType.GemsDestroyed];
        StatAlliesSummoned = statsRecorded[PuzzleTroop.TroopStatType.AlliesSummoned];
        StatEnemiesTransformed = statsRecorded[PuzzleTroop.TroopStatType.EnemiesTransformed];
        StatEnemiesKilled = statsRecorded[PuzzleTroop.TroopStatType.EnemiesKilled];
        StatEnemiesDevoured = statsRecorded[PuzzleTroop.TroopStatType.EnemiesDevoured];
        StatEnemiesDealtLethalDamage = statsRecorded[PuzzleTroop.TroopStatType.EnemiesDealtLethalDamage];
        StatSpellCharmCast = statsRecorded[PuzzleTroop.TroopStatType.SpellCharmCast];
        StatSpellsCast = statsRecorded[PuzzleTroop.TroopStatType.SpellsCast];
        StatAlliesStatArmorAdded = statsRecorded[PuzzleTroop.TroopStatType.AlliesStatArmorAdded];
        StatAlliesStatMagicAdded = statsRecorded[PuzzleTroop.TroopStatType.AlliesStatMagicAdded];
        StatAlliesStatLifeAdded = statsRecorded[PuzzleTroop.TroopStatType.AlliesStatLifeAdded];
        StatAlliesStatAttackAdded = statsRecorded[PuzzleTroop.TroopStatType.AlliesStatAttackAdded];
        StatSurvivalsStatEffectDeathmark = statsRecorded[PuzzleTroop.TroopStatType.SurvivalsStatEffectDeathmark];

        // The snapshot groups are read in the same order as their fields are declared, and each
        // group must supply all five stats.
        StatEndOfRoundArmor = statsRecorded[PuzzleTroop.TroopStatType.EndOfRoundArmor];
        StatEndOfRoundHealth = statsRecorded[PuzzleTroop.TroopStatType.EndOfRoundHealth];
        StatEndOfRoundMaxHealth = statsRecorded[PuzzleTroop.TroopStatType.EndOfRoundMaxHealth];
        StatEndOfRoundMagic = statsRecorded[PuzzleTroop.TroopStatType.EndOfRoundMagic];
        StatEndOfRoundAttack = statsRecorded[PuzzleTroop.TroopStatType.EndOfRoundAttack];

        StatSpawnArmor = statsRecorded[PuzzleTroop.TroopStatType.SpawnArmor];
        StatSpawnHealth = statsRecorded[PuzzleTroop.TroopStatType.SpawnHealth];
        StatSpawnMaxHealth = statsRecorded[PuzzleTroop.TroopStatType.SpawnMaxHealth];
        StatSpawnMagic = statsRecorded[PuzzleTroop.TroopStatType.SpawnMagic];
        StatSpawnAttack = statsRecorded[PuzzleTroop.TroopStatType.SpawnAttack];

        StatStartBattleArmor = statsRecorded[PuzzleTroop.TroopStatType.StartBattleArmor];
        StatStartBattleHealth = statsRecorded[PuzzleTroop.TroopStatType.StartBattleHealth];
        StatStartBattleMaxHealth = statsRecorded[PuzzleTroop.TroopStatType.StartBattleMaxHealth];
        StatStartBattleMagic = statsRecorded[PuzzleTroop.TroopStatType.StartBattleMagic];
        StatStartBattleAttack = statsRecorded[PuzzleTroop.TroopStatType.StartBattleAttack];
    }
}

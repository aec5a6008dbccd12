/*
 * Plain data for dungeon battles, their rewards, gem and paid offers, and the day's battle index
 * and colour; DungeonData can look up a battle by id.
 */
using UnityEngine;

// Dungeon Battle
public class DungeonBattle
{
    public uint DungeonBattleId = 0;
    public int[] TroopIdArray;
    public bool Defeated;
    public DungeonReward[] RewardArray;
    public int DisplayTroopId;
    public int DungeonBattleVariant = 0;
}

// Dungeon Reward
public class DungeonReward
{
    public string Type;
    public int Data = 0;
    public int Amount = 0;
    public int Chance = 0;
}

public class DungeonOfferData
{
    public DungeonGemOfferData GemOffer;
    public DungeonPaidOfferData PaidOffer;
}

public class DungeonBaseOfferData
{
    public bool Available;
    public bool Purchased;
    public string ReferenceName;
}

public class DungeonGemOfferData : DungeonBaseOfferData
{
    public int GemCost;
}

public class DungeonPaidOfferData : DungeonBaseOfferData
{
    public string DisplayReferenceName;
}

// Dungeon
public class DungeonData
{
    /// <summary>
    /// Static and writable, so a change applies to every reader.
    /// </summary>
    public static int NUM_DUNGEON_BATTLES_PER_DAY = 3;

    public DungeonBattle[] BattleArray;
    public DungeonOfferData OfferData;

    public int BattleIndex;
    public int DayColor;

    /// <summary>
    /// Scans in order and returns the first battle with a matching id, or null when none match.
    /// BattleArray and its entries must be non-null, because reading Length or an id through null
    /// throws.
    /// </summary>
    public DungeonBattle FindDungeonBattle( uint dungeonBattleId ) {
        // Find the battle that matches the arg's ID and return it
        for( int battleIter = 0; battleIter < BattleArray.Length; ++battleIter )
        {
            if( BattleArray[battleIter].DungeonBattleId == dungeonBattleId )
            {
                return BattleArray[battleIter];
            }
        }
        // Return null if no battle matches the arg's ID
        return null;
    }
}

/// <summary>
/// Reduced form that holds only the battle index and the current boss troop id.
/// </summary>
public class DungeonDataSmall
{
    public int BattleIndex;
    public int CurrentBossTroopId;
}

/// <summary>
/// Gem types on the puzzle board. The numbers are fixed: they index the 9- and 18-slot mana
/// arrays, the gem sprite names (PuzzleGem{n}) and the tables in GemColorFunctions, and they are
/// compared with < and > (None sorts below Blue, the loot gems follow Wildcard).
/// </summary>
public enum GemColor
{
    None = -1,

    // The six mana colours.
    Blue = 0,
    Green = 1,
    Red = 2,
    Yellow = 3,
    Purple = 4,
    Brown = 5,

    // Damage gems; slots 6 and 7 of a mana array carry skull damage.
    Skull = 6,
    Doomskull = 7,

    Block = 8,
    Wildcard = 9,

    // Treasure hunt gems, contiguous from LootBronze to LootSafe.
    LootBronze = 10,
    LootSilver = 11,
    LootGold = 12,
    LootBag = 13,
    LootChest0 = 14,
    LootChest1 = 15,
    LootChest2 = 16,
    LootSafe = 17,

    /// <summary>
    /// End of the named gem types (GemColors.GetValue loops up to it).
    /// </summary>
    Count = 18,

    /// <summary>
    /// Only tested by the board cheats; no gem of this type is spawned.
    /// </summary>
    White = 19,

    // Aliases. Where a number has several names, ToString() must give the real gem name above
    // (GemColors.GetValue and the [GEM_...] keys are built from it); the order below does so.

    /// <summary>
    /// Size of the per-colour mana and mastery arrays: the six mana colours.
    /// </summary>
    Total = 6,

    /// <summary>
    /// End of the mana colours (loops from Blue up to, not including, this value).
    /// </summary>
    MagicMana = 6,

    /// <summary>
    /// The slot of a mana array that holds match damage.
    /// </summary>
    DamageMatch1 = 6,

    /// <summary>
    /// End of the gems that give mana or damage, so loops up to it include both skull types (and
    /// Block, which gives neither).
    /// </summary>
    LASTMANA = 9,

    /// <summary>
    /// One past the last gem type of a normal battle board (Blue to Block).
    /// </summary>
    BaseGemTypes = 9
}

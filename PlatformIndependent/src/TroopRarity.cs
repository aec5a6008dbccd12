/// <summary>
/// Troop rarity by index, as Hero.GetRarityIndex returns it (Common 0 to Mythic 5).
/// </summary>
public enum TroopRarity
{
    Common = 0,
    Uncommon = 1,
    Rare = 2,
    UltraRare = 3,
    Epic = 4,
    Mythic = 5,

    /// <summary>
    /// The arena's hero pick, ahead of the Common, Uncommon and Rare picks; no troop data has it.
    /// </summary>
    Hero = 6,

    /// <summary>
    /// The top rarity under its older name, declared after Mythic so that ToString() gives Mythic.
    /// </summary>
    Legendary = 5
}

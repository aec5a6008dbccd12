/// <summary>
/// Kingdom ids by the kingdoms' reference names, for the kingdoms that have a mini game
/// (HeroClassData.HasMiniGame). The arena's kingdom is Broken Spire (the arena button and its
/// MINIGAME_3000 texts use kingdom 3000). The others are not named in the code; they take the ids
/// that KingdomIds leaves out between BrokenSpireTutorial and GnomeVault, in the order the mini
/// game check lists them.
/// </summary>
public enum eKingdoms
{
    /// <summary>
    /// The arena kingdom.
    /// </summary>
    crescent01 = KingdomIds.BrokenSpire,

    /// <summary>
    /// The mana fall kingdom.
    /// </summary>
    amore06 = 3033,

    /// <summary>
    /// The lightning storm kingdom.
    /// </summary>
    kingdom04 = 3034,

    /// <summary>
    /// The vine kingdom.
    /// </summary>
    shemuyin01 = 3035
}

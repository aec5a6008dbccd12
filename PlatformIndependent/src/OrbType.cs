/// <summary>
/// Orb ids as the server and the user's Orbs dictionary use them. The code fixes these numbers:
/// None is the "no orb used" value sent to the server, the award list is 0 to 10, the two chaos
/// orbs are 8 and 9 (ConsolidateChaosOrbs), and each minor orb is followed by its major form, so
/// stepping by 2 from Minor or Major walks one kind (RevealChaosOrbEffect). The value also builds
/// the [ORB_nn_...] text keys, and the name builds the Orb_{name} image name.
/// </summary>
public enum OrbType
{
    None = -1,

    Growth = 0,
    GrowthMajor = 1,
    Wisdom = 2,
    WisdomMajor = 3,
    Ascension = 4,
    AscensionMajor = 5,
    Clans = 6,
    ClansMajor = 7,
    Chaos = 8,
    ChaosMajor = 9,
    Power = 10,

    ShadowGold = 13,
    FireSoul = 14,

    /// <summary>
    /// Number of orb types.
    /// </summary>
    NUMTYPES = 15,

    // Aliases. Where a number has several names, ToString() must give the name above (the image
    // name is built from it); the declaration order below is the one that does so.

    /// <summary>
    /// First minor and first major orb: the start of the two kinds.
    /// </summary>
    Minor = 0,
    Major = 1,

    /// <summary>
    /// The chaos orbs as the unlock check names them: their unlock opens the reveal of their contents
    /// (TryLaunchChaosOrbContentsMenu), which reveals the chaos orbs (CHAOSCHARM, CHAOSMAJORCHARM).
    /// </summary>
    Unholy = 8,
    Wild = 9,

    ChaosMinor = 8,
    CHAOSMAJORCHARM = 9,
    CHAOSCHARM = 8,

    /// <summary>
    /// A reveal entry that names no real orb.
    /// </summary>
    INVALID_ORB = -1
}

/// <summary>
/// Maps each game statistic to its per-platform identifiers and produces the stat list handed to
/// the platform layer. StatId numbers the stats, and Data holds one StatData at the same index as
/// each StatId. GetStats walks indexes 0 to Count-1 and passes each index with its Data entry to
/// GetPlatformStat. Adding a stat means adding an enum member before Count and a Data entry at the
/// matching position, or the two arrays fall out of step.
/// </summary>
public class GWStats
{
    public enum StatId
    {
        /// <summary>
        /// These values are used directly as indexes into Data and into the array GetStats returns,
        /// so reordering members changes which StatData each stat gets.
        /// </summary>
        Level = 0,
        Kingdoms,
        Troops,
        TroopLevel,
        ChallengeLevel,
        PvPLevel,
        KingdomPower,
        HeroClassWins,
        TroopRarity,
        VaultCount,
        InvasionTowers,
        RaidBossDamage,
        PetRescueWins,
        PetLevel,
        ChampionLevel,
        WeaponAffixes,
        Factions,
        DelveLevel,
        DelveLevelNoDeaths,
        DelveLevelFactionTeam,
        HoardLevel,
        HoardQuality,
        FactionRenown,
        TotalFactionRenown,
        DoomsDefeated,
        HonorGiven,
        SocialItems,
        MVPLevel,

        // This one needs to always remain the last item
        Count,
    }

    /// <summary>
    /// IsInt marks an integer-valued stat, and SteamId and XB1Id hold that stat's name on each
    /// platform. XB1Id values can repeat: DelveComplete serves indexes 17, 18 and 19, so one Xbox
    /// name may cover several stats.
    /// </summary>
    public struct StatData
    {
        public bool IsInt;
        public string SteamId;
        public string XB1Id;

        public StatData(bool isInt, string steamId, string xb1Id)
        {
            this.IsInt = isInt;
            this.SteamId = steamId;
            this.XB1Id = xb1Id;
        }
    }

    /// <summary>
    /// Indexed by (int)StatId, with 28 entries matching Level=0 through MVPLevel=27. Every entry
    /// here has IsInt set to true.
    /// </summary>
    public static readonly StatData[] Data = new StatData[]
    {
        new StatData(true, "stat_level", "levelUp"),
        new StatData(true, "stat_kingdoms", "unlockKingdom"),
        new StatData(true, "stat_troops", "troopGained"),
        new StatData(true, "stat_trooplevel", "troopTrained"),
        new StatData(true, "stat_challengelevel", "ChallengeStars"),
        new StatData(true, "stat_pvplevel", "NewPvPTierReached"),
        new StatData(true, "stat_kingdompower", "KingdomPower"),
        new StatData(true, "stat_heroclasswins", "HeroClassWins"),
        new StatData(true, "stat_trooprarity", "TroopRarity"),
        new StatData(true, "stat_vaultcount", "VaultsOpened"),
        new StatData(true, "stat_invasiontowers", "InvasionTowersDestroyed"),
        new StatData(true, "stat_raidbossdamage", "RaidBossDamage"),
        new StatData(true, "stat_petrescuewins", "PetRescueWins"),
        new StatData(true, "stat_petlevel", "PetLevel"),
        new StatData(true, "stat_championlevel", "ChampionLevel"),
        new StatData(true, "stat_weaponaffixes", "WeaponAffixesUsed"),
        new StatData(true, "stat_factions", "unlockFaction"),
        new StatData(true, "stat_delvelevel", "DelveComplete"),
        new StatData(true, "stat_delvelevelnodeaths", "DelveComplete"),
        new StatData(true, "stat_delvelevelfactionteam", "DelveComplete"),
        new StatData(true, "stat_hoardlevel", "TreasureHoardLevelUp"),
        new StatData(true, "stat_hoardquality", "TreasureHoardLevelUp"),
        new StatData(true, "stat_factionrenown", "FactionRenown"),
        new StatData(true, "stat_totalfactionrenown", "FactionRenown"),
        new StatData(true, "stat_towerofdoomdefeated", "TowerOfDoomDefeated"),
        new StatData(true, "stat_honorgiven", "HonorGiven"),
        new StatData(true, "stat_socialitems", "SocialItemsCollected"),
        new StatData(true, "stat_mvplevel", "MVPLevel"),
    };

    public static PlatformIndependent.UserStat[] GetStats()
    {
        // Count resolves to 28, so the output has 28 slots. If Data had fewer entries than Count,
        // Data[ii] would throw IndexOutOfRangeException.
        int index = (int)StatId.Count;
        PlatformIndependent.UserStat[] output = new PlatformIndependent.UserStat[index];

        for (int ii = 0; ii < index; ++ii)
        {
            output[ii] = GetPlatformStat(ii, Data[ii]);
        }

        return output;
    }

    protected static PlatformIndependent.UserStat GetPlatformStat(int enumIndex, StatData data)
    {
        PlatformIndependent.UserStat output = null;
		string statName = string.Empty;
		// The stat is built from the enum index and data.IsInt, with the statName set above as its
		// name. Neither SteamId nor XB1Id is read here.
		output = new PlatformIndependent.UserStat(enumIndex, statName, data.IsInt);

        return output;
    }
}

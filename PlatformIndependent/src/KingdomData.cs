/*
 * Defines the JSON-loaded kingdom and battle records, the constant kingdom ids, and
 * KingdomDataMgr, which looks kingdoms up and filters them for the world map. KingdomData builds
 * derived lists (released weapons, pets and troops, localized names) lazily on first access and
 * keeps them in private JsonIgnore fields. Lookups assume kingdom ids start at 3000, and battle
 * ids are encoded relative to their kingdom's id. KingdomDataMgr also marks kingdoms unreleased
 * from the economy model's release dates and feeds owned-kingdom counts and renown to achievements
 * and trophies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PlatformIndependent;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One battle in a kingdom; KingdomId and Id are excluded from JSON, so they stay 0 unless assigned
/// after loading.
/// </summary>
[Serializable]
public class KingdomBattle
{
	[DefaultValue(0)]
	public int ChallengeId;

	public ManaColors ManaColors;

	public string Name;

	public int[] TroopIds;

	[JsonIgnore]
	public int KingdomId;

	[JsonIgnore]
	public int Id;

	/// <summary>
	/// Field initializers match the DefaultValue attributes, so a battle built with the
	/// parameterless constructor starts with LootTableId -1, Type "Normal" and Used true.
	/// </summary>
	[DefaultValue(-1)]
	public int LootTableId = -1;

	[DefaultValue("Normal")]
	public string Type = "Normal";

	[DefaultValue(true)]
	public bool Used = true;

    public KingdomBattle()
    {
        // empty ctor needed for deserialization
    }

	/// <summary>
	/// Copies only the data fields: KingdomId and Id are left at 0, TroopIds is cloned into a new
	/// array and ManaColors is rebuilt through its copy constructor, so editing the copy's troop
	/// list leaves the source untouched.
	/// </summary>
	public KingdomBattle(KingdomBattle other)
	{
		Name = other.Name;
		Used = other.Used;
		LootTableId = other.LootTableId;
		ChallengeId = other.ChallengeId;
		Type = other.Type;
		TroopIds = other.TroopIds.Clone() as int[];
		ManaColors = new ManaColors(other.ManaColors);
	}
}

/// <summary>
/// Kingdoms named by what they are for.
/// </summary>
public static class KingdomIdentifier
{
    public const int Treasure = GWDataConstants.KINGDOM_ID_TREASURE_HUNT;
}

public class KingdomIds
{
    /// <summary>
    /// Both equal 3000; GetKingdomData subtracts BrokenSpire from an id to guess its array index,
    /// and GetBattle uses the same offset.
    /// </summary>
    public const int BaseKingdomId = 3000;
    public const int BrokenSpire = 3000;
    public const int Adana = 3001;
    public const int BrightForest = 3002;
    public const int PansVail = 3003;
    public const int Zaejin = 3004;
    public const int Pridelands = 3005;
    public const int SwordsEdge = 3006;
    public const int Ghulvania = 3007;
    public const int MaugrimWoods = 3008;
    public const int Silvergate = 3009;
    public const int FrozenCaverns = 3010;
    public const int GlacialPeaks = 3011;
    public const int Khaziel = 3012;
    public const int Stormheim = 3013;
    public const int Whitehelm = 3014;
    public const int ForstOfThorns = 3015;
    public const int MistOfScales = 3016;
    public const int Karakoth = 3017;
    public const int GroshNak = 3018;
    public const int Highcrest = 3019;
    public const int Khetar = 3020;
    public const int BlightedLands = 3021;
    public const int Darkstone = 3022;
    public const int DhrakZum = 3023;
    public const int DriftingSands = 3024;
    public const int LeonisEmpire = 3025;
    public const int Gurakk = 3026;
    public const int WildPlains = 3027;
    public const int DivinionFields = 3028;
    public const int ZhulKari = 3029;
    public const int Blackhawk = 3030;
    public const int BrokenSpireTutorial = 3031;
    public const int Elementals = 3032;
    public const int Merlantis = 3036;
    public const int GnomeVault = 3038;

    // The kingdomIds below are never used in the data for any kingdom. They are used
    // for special cases
    // This means that they should all be less than 0
    public const int AllKingdoms = -1;
    /// <summary>
    /// Shares the value -1 with AllKingdoms, so GetKingdomId resolves either one to the user's
    /// current kingdom.
    /// </summary>
    public const int CurrentKingdom = -1;
    public const int BattleKingdom = -3;
    public const int HomeKingdom = -4;

    public const int GNOME_KING_TROOP_ID = 6498;

    /// <summary>
    /// Swaps the negative placeholder ids for live values from game state and returns any other
    /// value unchanged, e.g. -4 gives the user's home kingdom id while 3005 stays 3005.
    /// </summary>
    public static int GetKingdomId(int kingdomId)
    {
        switch (kingdomId)
        {
            case KingdomIds.CurrentKingdom:
                return GWGameState.Inst.UserData.CurrentKingdomId;

            case KingdomIds.BattleKingdom:
                return GWGameState.Inst.BattleKingdomId;

            case KingdomIds.HomeKingdom:
                return GWGameState.Inst.UserData.HomeKingdomId;

            default:
                return kingdomId;
        }
    }
}

// KingdomData must be kept in sync with the json data files!
// These values are sent other places, do not just change the name of members! Monsters!
[Serializable]
public class KingdomData
{
    public int[] BannerColors;

    public string BannerDescription;

    public string BannerName;

    public KingdomBattle[] Battles;

    public string[][] BoardSetup;

    public string ByLine;

    public string Description;

    public string FileBase;

    public int Id;

    public string KingdomTroopType;

    public int LevelRequired;

    public int[] Links;

    public int LootTableId;

    public ManaColors ManaColors;

    /// <summary>
    /// MapIndex picks the world map; 1 marks a faction kingdom through IsFaction, and any non-zero
    /// value makes HasLinks true.
    /// </summary>
    [DefaultValue(0)]
    public int MapIndex = 0;

    public string Name;

    public int PassiveManaBonusPercentage;

    public string ReferenceName;

    public int[] TroopIds;

    [DefaultValue(false)]
    public bool Tutorial = false;

    public float XPos;

    public float YPos;

    [DefaultValue(true)]
    public bool Used = true;

    // used to cache the released weapons of this kingdom
    [JsonIgnore]
    private int[] _WeaponIds;

    // used to cache the released pets of this kingdom
    [JsonIgnore]
    private int[] _PetIds;

    /// <summary>
    /// Cache for ReleasedTroopIds; null until the first read, and nothing in this class resets it,
    /// so later release changes do not alter the cached array.
    /// </summary>
    [JsonIgnore]
    private int[] _ReleasedTroopIds;

    public const int TUTORIAL_KINGDOM_ID = KingdomIds.BrokenSpireTutorial;

    public const int BROKEN_SPIRE_ID = KingdomIds.BrokenSpire;

    /// <summary>
    /// Empty means not yet looked up; LocalizedName fills it on first access.
    /// </summary>
    [JsonIgnore]
    private string _LocalizedName = string.Empty;

    [JsonIgnore]
    private string _LocalizedBannerName = string.Empty;

    [JsonIgnore]
    public bool IsFaction
    {
        get
        {
            return this.MapIndex == 1;
        }
    }

    [JsonIgnore]
    public string LocalizedName
    {
        get
        {
            // If the lookup returns empty text the cache stays empty, so the lookup repeats on
            // every access until it yields text.
            if (string.IsNullOrEmpty(this._LocalizedName))
                this._LocalizedName = LocalizationMgr.GetTextNonParams(this.Name);

            return this._LocalizedName;
        }
    }

    [JsonIgnore]
    public string LocalizedBannerName
    {
        get
        {
            if (string.IsNullOrEmpty(this._LocalizedBannerName))
                this._LocalizedBannerName = LocalizationMgr.GetTextNonParams(this.BannerName);

            return this._LocalizedBannerName;
        }
    }
    /// <summary>
    /// On first access, filters all world weapons to those with this kingdom's Id that are released
    /// and caches the array; an empty result is cached too, so the scan happens once.
    /// </summary>
    [JsonIgnore]
    public int[] WeaponIds
    {
        get
        {
            if (_WeaponIds == null)
            {
                var weaponIds = new System.Collections.Generic.List<int>();
                var weaponData = GWGameState.Inst.WorldData.Weapons;
                for (var weaponIndex = 0; weaponIndex < weaponData.Length; ++weaponIndex)
                {
                    if (weaponData[weaponIndex].KingdomId == Id && weaponData[weaponIndex].IsReleased)
                    {
                        weaponIds.Add(weaponData[weaponIndex].Id);
                    }
                }

                _WeaponIds = weaponIds.ToArray();
            }

            return _WeaponIds;
        }

    }
    /// <summary>
    /// Same one-time scan as WeaponIds, over the world's pets.
    /// </summary>
    [JsonIgnore]
    public int[] PetIds
    {
        get
        {
            if (_PetIds == null)
            {
                var petIds = new System.Collections.Generic.List<int>();
                var petData = GWGameState.Inst.WorldData.Pets;
                for (var petIndex = 0; petIndex < petData.Length; ++petIndex)
                {
                    if (petData[petIndex].KingdomId == Id && petData[petIndex].IsReleased)
                    {
                        petIds.Add(petData[petIndex].Id);
                    }
                }

                _PetIds = petIds.ToArray();
            }

            return _PetIds;
        }
    }

    //Only include released troops that are not marked as invisible.
    [JsonIgnore]
    public int[] ReleasedTroopIds
    {
        // Each listed id is looked up in GWTroopDataMgr; ids without troop data, unreleased troops
        // and invisible troops are dropped, and the order of TroopIds is kept.
        get
        {
            if (_ReleasedTroopIds == null)
            {
                var troopIds = new System.Collections.Generic.List<int>();
                for (var i = 0; i < TroopIds.Length; ++i)
                {
                    var troopId = TroopIds[i];
                    var troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);

                    if (troopData != null && troopData.IsReleased && !troopData.Invisible)
                    {
                        troopIds.Add(troopId);
                    }
                }

                _ReleasedTroopIds = troopIds.ToArray();
            }

            return _ReleasedTroopIds;
        }
    }

    /// <summary>
    /// Starts true and is not read from JSON; KingdomDataMgr.UpdateReleaseDates sets it false
    /// together with ReleaseDate.
    /// </summary>
    [JsonIgnore]
    public bool IsReleased = true;

    [JsonIgnore]
    public string ReleaseDate;

    public override string ToString()
    {
        return ReferenceName;
    }

    /// <summary>
    /// A kingdom on any map other than index 0 counts as linked; on map 0 it needs at least one
    /// non-negative entry in Links, so a null list or all-negative ids give false.
    /// </summary>
    public bool HasLinks()
    {
        if (MapIndex != 0)
            return true;

        if (Links != null)
        {
            for (int i = 0; i < Links.Length; ++i)
            {
                if (0 <= Links[i])
                {
                    return true;
                }
            }
        }

        return false;
    }

    public KingdomBattle GetBattle(int battleId)
    {
        // Each kingdom owns a block of 100 battle ids starting at 3000 + 100 × (Id - 3000), e.g.
        // kingdom 3002 with battle id 3205 gives 205 - 200 = 5, the sixth battle; an index outside
        // Battles returns null.
        int battleIndex = (battleId - BROKEN_SPIRE_ID) - ((Id - BROKEN_SPIRE_ID) * 100);
        if (0 <= battleIndex && battleIndex < Battles.Length)
            return Battles[battleIndex];

        return null;
    }

    /// <summary>
    /// Returns the first battle whose Type is exactly "Challenge", compared case-sensitively, with
    /// a matching ChallengeId, or null.
    /// </summary>
    public KingdomBattle GetChallengeBattle(int challengeId)
    {
        foreach (var battle in Battles)
        {
            if (battle.Type == "Challenge" && battle.ChallengeId == challengeId)
            {
                return battle;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the raw TroopIds, so unreleased and invisible troops count here, unlike in
    /// ReleasedTroopIds.
    /// </summary>
    public bool HasTroop(int troopId)
    {
        foreach (var id in TroopIds)
        {
            if (id == troopId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a new list on each call, keeping the order of Battles.
    /// </summary>
    public System.Collections.Generic.List<KingdomBattle> GetChallenges()
    {
        return new System.Collections.Generic.List<KingdomBattle>(System.Array.FindAll(Battles, battle => battle.Type == "Challenge"));
    }

    /// <summary>
    /// Gets a max 3 preferred colors for this kingdom, based on what mana types most of the enemies use
    /// </summary>
    public GemColor[] GetPreferredManaColors()
    {
        // Slot i counts the troops whose mana includes (GemColor)i, so indices 0 to 5 are treated
        // as the six gem colors.
        int[] counts = new int[6];
        // Add counts for all of the different mana types
        foreach (int id in TroopIds)
        {
            // Don't care about main quest troops
            if (id < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
                continue;

            GWTroopData td = GWTroopDataMgr.Inst.GetTroopData(id);
            for (int i = 0; i < 6; ++i)
            {
                // A troop with several colors adds one to each of them.
                if (td.ManaColors.HasColor((GemColor)i))
                    ++(counts[i]);
            }
        }

        // Get top 3 mana types for kingdom
        GemColor[] colors = new GemColor[3];
        // Counts start at -1, so any real count, even 0, beats an unfilled slot.
        int[] itemCounts = new int[3] { -1, -1, -1 };
        // Top-three insertion: a color takes the first slot that still holds GemColor.None or
        // whose count it strictly beats, pushing the lower slots down and dropping the third; on
        // equal counts the earlier index stays ahead.
        for (int i = 0; i < 6; ++i)
        {
            if (colors[0] == GemColor.None || itemCounts[0] < counts[i])
            {
                colors[2] = colors[1];
                colors[1] = colors[0];
                colors[0] = (GemColor)i;
                itemCounts[2] = itemCounts[1];
                itemCounts[1] = itemCounts[0];
                itemCounts[0] = counts[i];
            }
            else if (colors[1] == GemColor.None || itemCounts[1] < counts[i])
            {
                colors[2] = colors[1];
                colors[1] = (GemColor)i;
                itemCounts[2] = itemCounts[1];
                itemCounts[1] = counts[i];
            }
            else if (colors[2] == GemColor.None || itemCounts[2] < counts[i])
            {
                colors[2] = (GemColor)i;
                itemCounts[2] = counts[i];
            }
        }

        // Every slot gets filled because counts are never below 0, so colors with no troops can
        // appear when fewer than three colors are used.
        return colors;
    }

    public string GetTroopTypeString()
    {
        // The set keeps each type once; HashSet does not guarantee the order in which types are
        // listed.
        HashSet<string> types = new HashSet<string>();

        foreach (int id in TroopIds)
        {
            // Don't care about main quest troops
            if (id < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
                continue;

            GWTroopData td = GWTroopDataMgr.Inst.GetTroopData(id);
            // The same type array is added six times per troop, and the set keeps a single copy of
            // each type.
            for (int i = 0; i < 6; ++i)
            {
                foreach (string type in td.GetTroopTypeArray())
                    types.Add(type);
            }
        }

        string typeString = string.Empty;
        foreach (string type in types)
        {
            // Each type becomes a localization key such as "[TROOPTYPE_X]" for type "x", followed
            // by ", "; the trailing separator is cut below, and with no types the string stays
            // empty.
            typeString += LocalizationMgr.Inst.GetEntry(string.Format("[TROOPTYPE_{0}]", type.ToUpper())) + ", ";
        }

        // remove final ", "
        if (typeString.Length >= 2)
            typeString = typeString.Remove(typeString.Length - 2);

        return typeString;
    }
}

//Utility class to access KingdomData.
public class KingdomDataMgr : MonoBehaviour
{
    /// <summary>
    /// GetKingdomData takes a fast path when the kingdom with id 3000 + i sits at index i; other
    /// orders still work through a linear search.
    /// </summary>
    public KingdomData[] KingdomData;

    /// <summary>
    /// Null before any game state exists, so callers that may run during startup need to check it.
    /// </summary>
    public static KingdomDataMgr Inst
    {
        get
        {
            if (GWGameState.Inst == null)
                return null;

            return GWGameState.Inst.KingdomDataMgr;
        }
    }

    /// <summary>
    /// Each release-date entry not flagged released marks its kingdom unreleased and stores the
    /// date; released entries are skipped, nothing here sets IsReleased back to true, and a null
    /// date list changes nothing.
    /// </summary>
    public void UpdateReleaseDates()
    {
        var releaseDates = GWGameState.Inst.EconomyModel.KingdomReleaseDates;

        if (releaseDates == null)
            return;

        for (int dateIndex = 0; dateIndex < releaseDates.Length; ++dateIndex)
        {
            var releaseDate = releaseDates[dateIndex];
            if (releaseDate.IsReleased)
                continue;

            var kingdomData = GetKingdomData(releaseDates[dateIndex].KingdomId);
            if (kingdomData != null)
            {
                kingdomData.ReleaseDate = releaseDate.Date;
                kingdomData.IsReleased = false;
            }
        }
    }

    public List<KingdomData> GetReleasedKingdoms(int mapIndex = -1, bool includeNoLinkKingdoms = true)
    {
        // Map index 0 or 1 limits results to that map; a negative value or 2 and above takes
        // kingdoms from every map.
        bool includeAll = mapIndex < 0 || (2 <= mapIndex);
        List<KingdomData> result = new List<KingdomData>();
        foreach (var kingdom in KingdomData)
        {
            // Don't show the tutorial kingdom
            if (kingdom == null || (!includeAll && mapIndex != kingdom.MapIndex) || kingdom.Id == KingdomIds.BrokenSpireTutorial)
                continue;

            // Released kingdoms must also be Used and pass the link filter; unreleased ones are
            // added only when ShowUnreleasedTroopsAndKingdoms is set and their Name has a
            // localization entry, and for them Used and links are not checked.
            if (kingdom.IsReleased && kingdom.Used)
            {
                if (includeNoLinkKingdoms || kingdom.HasLinks())
                    result.Add(kingdom);
            }
            else if (!kingdom.IsReleased && GWGameState.ShowUnreleasedTroopsAndKingdoms && LocalizationMgr.Inst.EntryExists(kingdom.Name))
            {
                result.Add(kingdom);
            }
        }

        return result;
    }

    /// <summary>
    /// A non-numeric string returns null rather than throwing.
    /// </summary>
    public KingdomData GetKingdomData(string id)
    {
        int result;
        if (int.TryParse(id, out result))
            return GetKingdomData(result);

        return null;
    }

    /// <summary>
    /// Ids below 3000, including the negative placeholder ids, return null at once. Otherwise id -
    /// 3000 is tried as an index, e.g. 3036 checks slot 36; if that slot is past the end or holds
    /// another kingdom, Array.Find scans the whole array and returns null when nothing matches.
    /// </summary>
    public KingdomData GetKingdomData(int id)
    {
        int index = id - KingdomIds.BrokenSpire;
        if (index < 0)
            return null;

        if (index < KingdomData.Length && KingdomData[index].Id == id)
            return KingdomData[index];

        return System.Array.Find(KingdomData, delegate (KingdomData data) { return data.Id == id; });
    }

    public KingdomData[] GetKingdomDataAsArray(string id)
    {
        int result;
        if (int.TryParse(id, out result))
            return GetKingdomDataAsArray(result);

        return null;
    }

    /// <summary>
    /// Wraps a found kingdom in a one-element array, or returns null rather than an empty array.
    /// </summary>
    public KingdomData[] GetKingdomDataAsArray(int id)
    {
        var data = GetKingdomData(id);
        if (data != null)
            return new KingdomData[] { data };

        return null;
    }

    /// <summary>
    /// Exact string comparison on FileBase; the first match in array order wins.
    /// </summary>
    public KingdomData GetKingdomDataFromFileBase(string fileBase)
    {
        for (int i = 0; i < KingdomData.Length; i++)
        {
            if (this.KingdomData[i].FileBase == fileBase)
                return this.KingdomData[i];
        }

        return null;
    }

    public bool IsKingdomReleased(int id)
    {
        var data = GetKingdomData(id);

        return data.IsReleased;
    }

    /// <summary>
    /// Walks kingdoms from last to first, so results come in reverse array order; a troop listed
    /// twice in one kingdom adds that kingdom twice, and no match returns null instead of an empty
    /// array.
    /// </summary>
    public KingdomData[] GetTroopKingdoms(int troopId)
    {
        List<KingdomData> kingdomData = new List<KingdomData>(2);
        for (int kingdomIndex = this.KingdomData.Length - 1; 0 <= kingdomIndex; --kingdomIndex)
        {
            var kingdom = this.KingdomData[kingdomIndex];

            if (kingdom.TroopIds != null)
            {
                for (int troopIndex = 0; troopIndex < kingdom.TroopIds.Length; troopIndex++)
                {
                    if (kingdom.TroopIds[troopIndex] == troopId)
                        kingdomData.Add(kingdom);
                }
            }
        }

        if (kingdomData.Count <= 0)
            return null;

        return kingdomData.ToArray();
    }


    /// <summary>
    /// Counts Used kingdoms on the chosen map, using the same mapIndex rule as GetReleasedKingdoms,
    /// that are released or shown through ShowUnreleasedTroopsAndKingdoms. Passing includeHidden
    /// true clears visibleKingdoms, so kingdoms without links are counted. Unlike
    /// GetReleasedKingdoms, the tutorial kingdom is not excluded and no localization check is made.
    /// </summary>
    public int GetNumKingdomsUsed(int mapIndex = -1, bool visibleKingdoms = true, bool includeHidden = false)
    {
        // Hidden kingdoms are those with no links, which the world map does not show.
        visibleKingdoms &= !includeHidden;
        bool includeAll = mapIndex < 0 || (2 <= mapIndex);

        int count = 0;
        for (int i = 0; i < KingdomData.Length; ++i)
        {
            var kingdom = KingdomData[i];

            if (kingdom == null || (!includeAll && mapIndex != kingdom.MapIndex))
                continue;

            if (kingdom.Used && (kingdom.IsReleased || GWGameState.ShowUnreleasedTroopsAndKingdoms))
            {
                // Don't include kingdoms that have no links, these are not visible on the world map and should not be counted.
                // Unless this particular list is requesting invisible kingdoms.
                if (visibleKingdoms && !kingdom.HasLinks())
                    continue;

                ++count;
            }
        }

        return count;
    }

    // For Pocket Kingdom Challege
    public KingdomData GetRandomReleasedKingdom(int mapIndex = -1, bool includeNoLinkKingdoms = true)
    {
        // Picks from the same filtered list GetReleasedKingdoms builds, so both take the same map
        // and link filters.
        List<KingdomData> kingdoms = GetReleasedKingdoms(mapIndex, includeNoLinkKingdoms);
        return HelperFunctions.GetRandomValue(kingdoms);
    }

    /// <summary>
    /// Main-map and underworld owned counts go to their achievements only when an
    /// AchievementManager exists; the trophy calls below run regardless, each passing a trophy name
    /// with a number and a map type.
    /// </summary>
    public static void CheckKingdomCountTrophies()
    {
        AchievementManager achievementMgr = AchievementManager.Inst;
        if (achievementMgr != null)
        {
            int normalKingdoms = GWGameState.Inst.UserData.GetKingdomsOwned(WorldMapManager.MapType.Main).Count;
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0040, normalKingdoms);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0010, normalKingdoms);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0014, normalKingdoms);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0015, normalKingdoms);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0016, normalKingdoms);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0041, normalKingdoms);

            int underworldKingdoms = GWGameState.Inst.UserData.GetKingdomsOwned(WorldMapManager.MapType.Underworld).Count;
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0055, underworldKingdoms);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0064, underworldKingdoms);
        }

        var trophyMgr = GWTrophyMgr.Inst;
        trophyMgr.AwardMapTypeCountAward("Student", 1, WorldMapManager.MapType.Main);
        trophyMgr.AwardMapTypeCountAward("Robber Baron", 2, WorldMapManager.MapType.Main);
        trophyMgr.AwardMapTypeCountAward("Arch Duke", 5, WorldMapManager.MapType.Main);
        trophyMgr.AwardMapTypeCountAward("Prince Regent", 10, WorldMapManager.MapType.Main);
        trophyMgr.AwardMapTypeCountAward("King of Kings", 15, WorldMapManager.MapType.Main);
        trophyMgr.AwardMapTypeCountAward("The Emperor", 20, WorldMapManager.MapType.Main);
        trophyMgr.AwardMapTypeCountAward("A Whole New (Under)World", 1, WorldMapManager.MapType.Underworld);
        trophyMgr.AwardMapTypeCountAward("The Land Down Under", 5, WorldMapManager.MapType.Underworld);
    }

    /// <summary>
    /// A null kingdomProgress counts as zero renown. Exalted is checked against the economy model's
    /// MaxFactionRenown for this kingdom, and the other two trophies test total faction renown
    /// against 1000 and 5000.
    /// </summary>
    public static void CheckRenownAchievements(GWProgress kingdomProgress)
    {
        AchievementManager achievementMgr = AchievementManager.Inst;
        int totalRenown = GWGameState.Inst.UserData.TotalFactionRenown;
        int kingdomRenown = kingdomProgress != null ? kingdomProgress.Renown : 0;

        if (achievementMgr != null)
        {
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0056, kingdomRenown);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0065, totalRenown);
            achievementMgr.UpdateAchievement(AchievementType.Achieve_0067, totalRenown);
        }

        var trophyMgr = GWTrophyMgr.Inst;
        trophyMgr.AwardTrophyChecked("Exalted", kingdomRenown >= GWGameState.Inst.EconomyModel.MaxFactionRenown);
        trophyMgr.AwardTrophyChecked("Kind of a Big Deal", totalRenown >= 1000);
        trophyMgr.AwardTrophyChecked("People Know Me", totalRenown >= 5000);
    }
}
